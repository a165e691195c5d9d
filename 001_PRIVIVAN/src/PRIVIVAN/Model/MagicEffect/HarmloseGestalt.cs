namespace PRIVIVAN.Model.MagicEffect
{
	/// <summary>
	/// Makes the target look harmless.
	/// </summary>
	public class HarmloseGestalt : BaseMagicEffect
	{
		public HarmloseGestalt(int skill, Character _caster) : base(skill, _caster)
		{
			cost = 4;
			isPositive = true;
		}
		
		public override void applyEffect(Dice.SkillRoll res, Character chara) {
			casterDamage = 0;
			effectiveCost = cost;
			int bonus = System.Math.Max(1, res.restskill);
			logDice(string.Format("Casting {0} on {1} with Bonus {2} (RestSkill {3})", "HarmloseGestalt", chara.shortname, bonus, res.restskill));
			var de = chara.addDurableEffect("harmlos");
			de.effects["harmlos"] = bonus;
		}
	}
}
