namespace PRIVIVAN.Model.MagicEffect
{
	/// <summary>
	/// Makes the target faster: more movement points in battle.
	/// </summary>
	public class Axxeleratus : BaseMagicEffect
	{
		public Axxeleratus(int skill, Character _caster) : base(skill, _caster)
		{
			cost = 7;
			isPositive = true;
		}
		
		public override void applyEffect(Dice.SkillRoll res, Character chara) {
			addBonusEffect(res, chara, "axxeleratus", "BP");
		}
	}
}
