namespace PRIVIVAN.Model.MagicEffect
{
	/// <summary>
	/// A light that shows the way.
	/// </summary>
	public class FlimFlam : BaseMagicEffect
	{
		public FlimFlam(int skill, Character _caster) : base(skill, _caster)
		{
			cost = 2;
			isPositive = true;
		}
		
		public override void applyEffect(Dice.SkillRoll res, Character chara) {
			addBonusEffect(res, chara, "flimflam", "flimflam");
		}
	}
}
