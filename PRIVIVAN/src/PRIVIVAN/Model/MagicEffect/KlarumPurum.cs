/*
 * Removes poison effects from the target for a fixed 6 AE. The roll's rest points are logged but
 * don't change the cure.
 */
namespace PRIVIVAN.Model.MagicEffect
{
	/// <summary>
	/// Cleans the target of poison.
	/// </summary>
	public class KlarumPurum : BaseMagicEffect
	{
		public KlarumPurum(int skill, Character _caster) : base(skill, _caster)
		{
			cost = 6;
			isPositive = true;
		}
		
		public override void applyEffect(Dice.SkillRoll res, Character chara) {
			casterDamage = 0;
			effectiveCost = cost;
			logDice(string.Format("Casting {0} on {1} (RestSkill {2})", "KlarumPurum", chara.shortname, res.restskill));
			chara.removeDurableEffectByType(DurableEffectBase.Type.poison, -1);
		}
	}
}
