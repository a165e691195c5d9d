namespace PRIVIVAN.Model.MagicEffect
{
	/// <summary>
	/// Lets the target see through walls.
	/// </summary>
	public class Penetrizzel : BaseMagicEffect
	{
		public Penetrizzel(int skill, Character _caster) : base(skill, _caster)
		{
			cost = 4;
			isPositive = true;
		}
		
		public override void applyEffect(Dice.SkillRoll res, Character chara) {
			addBonusEffect(res, chara, "penetrizzel", "penetrizzel");
		}
	}
}
