namespace PRIVIVAN.Model.MagicEffect
{
	/// <summary>
	/// Rest of the body: the target recovers 1W6 LE plus the spell's rest points.
	/// </summary>
	public class RuheKoerper : BaseMagicEffect
	{
		public RuheKoerper(int skill, Character _caster) : base(skill, _caster)
		{
			cost = 4;
			isPositive = true;
		}
		
		public override void applyEffect(Dice.SkillRoll res, Character chara) {
			casterDamage = 0;
			effectiveCost = cost;
			int heal = Dice.roll(6, System.Math.Max(0, res.restskill), 1);
			logDice(string.Format("Casting {0} on {1}, healing {2} LE (RestSkill {3})", "RuheKoerper", chara.shortname, heal, res.restskill));
			chara.healDamage(heal, false, true);
		}
	}
}
