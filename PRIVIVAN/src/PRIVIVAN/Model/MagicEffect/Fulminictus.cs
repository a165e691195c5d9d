namespace PRIVIVAN.Model.MagicEffect
{
	/// <summary>
	/// Strikes the target with 2W6 damage plus the spell's rest points.
	/// </summary>
	public class Fulminictus : BaseMagicEffect
	{
		public Fulminictus(int skill, Character _caster) : base(skill, _caster)
		{
			cost = 4;
		}
		
		public override void applyEffect(Dice.SkillRoll res, Character chara) {
			casterDamage = 0;
			effectiveCost = cost;
			int damage = Dice.roll(6, System.Math.Max(0, res.restskill), 2);
			logDice(string.Format("Casting {0} on {1} for {2} damage (RestSkill {3})", "Fulminictus", chara.shortname, damage, res.restskill));
			targetDamage = chara.dealDamage("fulminictus", damage, Damagetype.magical);
		}
	}
}
