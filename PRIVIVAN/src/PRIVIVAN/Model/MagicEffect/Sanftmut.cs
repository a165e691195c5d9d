/*
 * Records a magnitude from the casting roll in the target's sanftmut durable effect, keyed by the
 * same name, for a fixed cost of 4.
 */
namespace PRIVIVAN.Model.MagicEffect
{
	/// <summary>
	/// Calms an animal so it does not act.
	/// </summary>
	public class Sanftmut : BaseMagicEffect
	{
		public Sanftmut(int skill, Character _caster) : base(skill, _caster)
		{
			cost = 4;
		}
		
		public override void applyEffect(Dice.SkillRoll res, Character chara) {
			casterDamage = 0;
			effectiveCost = cost;
			// At least 1: a rest of -3 gives 1, and a rest of 7 gives 7.
			int magnitude = System.Math.Max(1, res.restskill);
			logDice(string.Format("Casting {0} on {1} with Magnitude {2} (RestSkill {3})", "Sanftmut", chara.shortname, magnitude, res.restskill));
			var de = chara.addDurableEffect("sanftmut");
			de.effects["sanftmut"] = magnitude;
		}
	}
}
