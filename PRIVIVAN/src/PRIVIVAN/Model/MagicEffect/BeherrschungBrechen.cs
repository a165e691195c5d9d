/*
 * Lifts possession and bad-spell effects from the target for a fixed 5 AE. The roll's rest points
 * are only logged and change nothing.
 */
namespace PRIVIVAN.Model.MagicEffect
{
	/// <summary>
	/// Breaks a domination: ends the target's possession and bad spells.
	/// </summary>
	public class BeherrschungBrechen : BaseMagicEffect
	{
		public BeherrschungBrechen(int skill, Character _caster) : base(skill, _caster)
		{
			cost = 5;
			isPositive = true;
		}
		
		public override void applyEffect(Dice.SkillRoll res, Character chara) {
			casterDamage = 0;
			effectiveCost = cost;
			logDice(string.Format("Casting {0} on {1} (RestSkill {2})", "BeherrschungBrechen", chara.shortname, res.restskill));
			// Both types are cleared in one cast, so a target that is possessed and also under a
			// bad spell needs no second casting.
			chara.removeDurableEffectByType(DurableEffectBase.Type.possession, -1);
			chara.removeDurableEffectByType(DurableEffectBase.Type.badspell, -1);
		}
	}
}
