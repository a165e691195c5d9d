/*
 * Stores a magnitude from the casting roll under boeserblick in the durable effect of that name on
 * the target, for a fixed cost of 6.
 */
namespace PRIVIVAN.Model.MagicEffect
{
	/// <summary>
	/// The evil eye: the target loses courage (MU).
	/// </summary>
	public class BoeserBlick : BaseMagicEffect
	{
		public BoeserBlick(int skill, Character _caster) : base(skill, _caster)
		{
			cost = 6;
		}
		
		public override void applyEffect(Dice.SkillRoll res, Character chara) {
			casterDamage = 0;
			effectiveCost = cost;
			// Even a bare success gives magnitude 1, and a rest of 3 gives 3.
			int magnitude = System.Math.Max(1, res.restskill);
			logDice(string.Format("Casting {0} on {1} with Magnitude {2} (RestSkill {3})", "BoeserBlick", chara.shortname, magnitude, res.restskill));
			var de = chara.addDurableEffect("boeserblick");
			de.effects["boeserblick"] = magnitude;
		}
	}
}
