/*
 * Stores a magnitude from the casting roll in a durable effect named herrtierreich on the target,
 * for a fixed cost of 9.
 */
namespace PRIVIVAN.Model.MagicEffect
{
	/// <summary>
	/// Commands an animal: it fights for the caster's side.
	/// </summary>
	public class HerrTierreich : BaseMagicEffect
	{
		public HerrTierreich(int skill, Character _caster) : base(skill, _caster)
		{
			cost = 9;
		}
		
		public override void applyEffect(Dice.SkillRoll res, Character chara) {
			casterDamage = 0;
			effectiveCost = cost;
			int magnitude = System.Math.Max(1, res.restskill);
			logDice(string.Format("Casting {0} on {1} with Magnitude {2} (RestSkill {3})", "HerrTierreich", chara.shortname, magnitude, res.restskill));
			var de = chara.addDurableEffect("herrtierreich");
			// The value goes under the bannbaladin key, not herrtierreich. Code that reads
			// bannbaladin therefore treats this target like one under Bannbaladin, and renaming
			// the key would break that link.
			de.effects["bannbaladin"] = magnitude;
		}
	}
}
