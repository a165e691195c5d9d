namespace PRIVIVAN.Model.MagicEffect
{
	/// <summary>
	/// Calls a flight of crows onto the target: 2W6 damage plus the spell's rest points.
	/// </summary>
	public class Kraehenruf : BaseMagicEffect
	{
		public Kraehenruf(int skill, Character _caster) : base(skill, _caster)
		{
			cost = 6;
		}
		
		public override void applyEffect(Dice.SkillRoll res, Character chara) {
			casterDamage = 0;
			effectiveCost = cost;
			int damage = Dice.roll(6, System.Math.Max(0, res.restskill), 2);
			logDice(string.Format("Casting {0} on {1} for {2} damage (RestSkill {3})", "Kraehenruf", chara.shortname, damage, res.restskill));
			targetDamage = chara.dealDamage("kraehenruf", damage, Damagetype.magical);
		}
	}
}
