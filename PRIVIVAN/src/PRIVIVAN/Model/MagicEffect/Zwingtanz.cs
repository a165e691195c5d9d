/*
 * Stores a magnitude from the casting roll in the target's zwingtanz durable effect, keyed by the
 * same name, for a fixed cost of 5.
 */
namespace PRIVIVAN.Model.MagicEffect
{
	/// <summary>
	/// Forces the target to dance: it can't act.
	/// </summary>
	public class Zwingtanz : BaseMagicEffect
	{
		public Zwingtanz(int skill, Character _caster) : base(skill, _caster)
		{
			cost = 5;
		}
		
		public override void applyEffect(Dice.SkillRoll res, Character chara) {
			casterDamage = 0;
			effectiveCost = cost;
			// A rest of 0 still gives 1, and a rest of 3 gives 3.
			int magnitude = System.Math.Max(1, res.restskill);
			logDice(string.Format("Casting {0} on {1} with Magnitude {2} (RestSkill {3})", "Zwingtanz", chara.shortname, magnitude, res.restskill));
			var de = chara.addDurableEffect("zwingtanz");
			de.effects["zwingtanz"] = magnitude;
		}
	}
}
