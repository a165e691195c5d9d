/*
 * Writes a magnitude from the casting roll into the target's grverwirrung durable effect, keyed by
 * the same name, for a fixed cost of 6.
 */
namespace PRIVIVAN.Model.MagicEffect
{
	/// <summary>
	/// Confuses the target: its checks get harder.
	/// </summary>
	public class GrVerwirrung : BaseMagicEffect
	{
		public GrVerwirrung(int skill, Character _caster) : base(skill, _caster)
		{
			cost = 6;
		}
		
		public override void applyEffect(Dice.SkillRoll res, Character chara) {
			casterDamage = 0;
			effectiveCost = cost;
			// A rest of 0 still gives 1, and a rest of 6 gives 6.
			int magnitude = System.Math.Max(1, res.restskill);
			logDice(string.Format("Casting {0} on {1} with Magnitude {2} (RestSkill {3})", "GrVerwirrung", chara.shortname, magnitude, res.restskill));
			var de = chara.addDurableEffect("grverwirrung");
			de.effects["grverwirrung"] = magnitude;
		}
	}
}
