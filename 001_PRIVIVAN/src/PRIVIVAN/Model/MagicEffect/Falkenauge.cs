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
			casterDamage = 0;
			effectiveCost = cost;
			int bonus = System.Math.Max(1, res.restskill);
			logDice(string.Format("Casting {0} on {1} with Bonus {2} (RestSkill {3})", "Falkenauge", chara.shortname, bonus, res.restskill));
			var de = chara.addDurableEffect("scharfesauge");
			de.effects["FK"] = bonus;
		}
	}
}
