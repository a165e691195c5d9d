namespace PRIVIVAN.Model.MagicEffect
{
	/// <summary>
	/// Heals the target: 1W6 LE plus the spell's rest points.
	/// </summary>
	public class Balsam : BaseMagicEffect
	{
		public Balsam(int skill, Character _caster) : base(skill, _caster)
		{
			cost = 5;
			isPositive = true;
		}
		
		public override void applyEffect(Dice.SkillRoll res, Character chara) {
			casterDamage = 0;
			effectiveCost = cost;
			int heal = Dice.roll(6, System.Math.Max(0, res.restskill), 1);
			logDice(string.Format("Casting {0} on {1}, healing {2} LE (RestSkill {3})", "Balsam", chara.shortname, heal, res.restskill));
			chara.healDamage(heal, false, true);
		}
	}
}
