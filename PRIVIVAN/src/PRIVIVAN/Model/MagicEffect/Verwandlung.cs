/*
 * Removes bad-spell effects from the target for a fixed 8 AE. Unlike BeherrschungBrechen it leaves
 * possession in place, and the rest points are only logged.
 */
namespace PRIVIVAN.Model.MagicEffect
{
	/// <summary>
	/// Ends a transformation: removes the target's bad spells.
	/// </summary>
	public class Verwandlung : BaseMagicEffect
	{
		public Verwandlung(int skill, Character _caster) : base(skill, _caster)
		{
			cost = 8;
			isPositive = true;
		}
		
		public override void applyEffect(Dice.SkillRoll res, Character chara) {
			casterDamage = 0;
			effectiveCost = cost;
			logDice(string.Format("Casting {0} on {1} (RestSkill {2})", "Verwandlung", chara.shortname, res.restskill));
			chara.removeDurableEffectByType(DurableEffectBase.Type.badspell, -1);
		}
	}
}
