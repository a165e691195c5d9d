namespace PRIVIVAN.Model.MagicEffect
{
	/// <summary>
	/// A magic shield that takes the magical damage meant for the target.
	/// </summary>
	public class Gardianum : BaseMagicEffect
	{
		public Gardianum(int skill, Character _caster) : base(skill, _caster)
		{
			cost = 5;
			isPositive = true;
		}
		
		public override void applyEffect(Dice.SkillRoll res, Character chara) {
			addBonusEffect(res, chara, "gardianum", "magicshield");
		}
	}
}
