/*
 * Stores a magnitude from the casting roll in the durable effect that addDurableEffect returns for
 * bandundfessel on the target, for a fixed cost of 5.
 */
namespace PRIVIVAN.Model.MagicEffect
{
	/// <summary>
	/// Binds the target so it can't move.
	/// </summary>
	public class BandundFessel : BaseMagicEffect
	{
		public BandundFessel(int skill, Character _caster) : base(skill, _caster)
		{
			cost = 5;
		}
		
		public override void applyEffect(Dice.SkillRoll res, Character chara) {
			casterDamage = 0;
			effectiveCost = cost;
			// At least 1: a rest of 0 or -2 still gives magnitude 1, and a rest of 4 gives 4.
			int magnitude = System.Math.Max(1, res.restskill);
			logDice(string.Format("Casting {0} on {1} with Magnitude {2} (RestSkill {3})", "BandundFessel", chara.shortname, magnitude, res.restskill));
			var de = chara.addDurableEffect("bandundfessel");
			de.effects["bandundfessel"] = magnitude;
		}
	}
}
