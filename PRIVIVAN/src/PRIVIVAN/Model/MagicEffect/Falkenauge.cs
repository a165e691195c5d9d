namespace PRIVIVAN.Model.MagicEffect
{
	/// <summary>
	/// A sharp eye: the target's ranged attacks get better.
	/// </summary>
	public class Falkenauge : BaseMagicEffect
	{
		public Falkenauge(int skill, Character _caster) : base(skill, _caster)
		{
			cost = 3;
			isPositive = true;
		}
		
		public override void applyEffect(Dice.SkillRoll res, Character chara) {
			addBonusEffect(res, chara, "scharfesauge", "FK");
		}
	}
}
