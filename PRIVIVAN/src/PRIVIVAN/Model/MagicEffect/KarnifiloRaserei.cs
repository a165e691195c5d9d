namespace PRIVIVAN.Model.MagicEffect
{
	/// <summary>
	/// Battle rage: the target attacks harder and defends worse.
	/// </summary>
	public class KarnifiloRaserei : BaseMagicEffect
	{
		public KarnifiloRaserei(int skill, Character _caster) : base(skill, _caster)
		{
			cost = 6;
			isPositive = true;
		}
		
		public override void applyEffect(Dice.SkillRoll res, Character chara) {
			addBonusEffect(res, chara, "karnifilo", "karnifilo");
		}
	}
}
