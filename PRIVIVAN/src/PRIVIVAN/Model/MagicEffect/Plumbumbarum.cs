/*
 * Saves a magnitude from the casting roll in the target's plumbumbarum durable effect, under the
 * same key, for a fixed cost of 3.
 */
namespace PRIVIVAN.Model.MagicEffect
{
	/// <summary>
	/// Makes the target's arm heavy as lead: its AT drops.
	/// </summary>
	public class Plumbumbarum : BaseMagicEffect
	{
		public Plumbumbarum(int skill, Character _caster) : base(skill, _caster)
		{
			cost = 3;
		}
		
		public override void applyEffect(Dice.SkillRoll res, Character chara) {
			casterDamage = 0;
			effectiveCost = cost;
			// A failed-looking rest of 0 still counts as 1, and a rest of 2 gives 2.
			int magnitude = System.Math.Max(1, res.restskill);
			logDice(string.Format("Casting {0} on {1} with Magnitude {2} (RestSkill {3})", "Plumbumbarum", chara.shortname, magnitude, res.restskill));
			var de = chara.addDurableEffect("plumbumbarum");
			de.effects["plumbumbarum"] = magnitude;
		}
	}
}
