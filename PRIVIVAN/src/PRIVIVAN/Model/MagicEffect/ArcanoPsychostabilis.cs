namespace PRIVIVAN.Model.MagicEffect
{
	/// <summary>
	/// Strengthens the target's magic resistance by the spell's rest points.
	/// </summary>
	public class ArcanoPsychostabilis : BaseMagicEffect
	{
		public ArcanoPsychostabilis(int skill, Character _caster) : base(skill, _caster)
		{
			cost = 6;
			isPositive = true;
		}
		
		public override void applyEffect(Dice.SkillRoll res, Character chara) {
			addBonusEffect(res, chara, "arcano", "MR");
		}
	}
}
