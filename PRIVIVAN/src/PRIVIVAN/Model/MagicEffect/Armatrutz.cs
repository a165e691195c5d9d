namespace PRIVIVAN.Model.MagicEffect
{
	/// <summary>
	/// Raises the target's armour protection by the spell's rest points.
	/// </summary>
	public class Armatrutz : BaseMagicEffect
	{
		public Armatrutz(int skill, Character _caster) : base(skill, _caster)
		{
			cost = 5;
			isPositive = true;
		}
		
		public override void applyEffect(Dice.SkillRoll res, Character chara) {
			addBonusEffect(res, chara, "armatrutz", "RS");
		}
	}
}
