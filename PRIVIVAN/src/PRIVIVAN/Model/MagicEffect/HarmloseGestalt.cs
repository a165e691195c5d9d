/*
 * Hands the whole cast to addBonusEffect with harmlos as both the effect name and the key, at cost
 * 4.
 */
namespace PRIVIVAN.Model.MagicEffect
{
	/// <summary>
	/// Makes the target look harmless.
	/// </summary>
	public class HarmloseGestalt : BaseMagicEffect
	{
		public HarmloseGestalt(int skill, Character _caster) : base(skill, _caster)
		{
			cost = 4;
			isPositive = true;
		}
		
		public override void applyEffect(Dice.SkillRoll res, Character chara) {
			addBonusEffect(res, chara, "harmlos", "harmlos");
		}
	}
}
