namespace PRIVIVAN.Model.MagicEffect
{
	/// <summary>
	/// Makes the target's body proof against fire.
	/// </summary>
	public class LeibdesFeuers : BaseMagicEffect
	{
		public LeibdesFeuers(int skill, Character _caster) : base(skill, _caster)
		{
			cost = 8;
			isPositive = true;
		}
		
		public override void applyEffect(Dice.SkillRoll res, Character chara) {
			addBonusEffect(res, chara, "feuerbann", "feuerbann");
		}
	}
}
