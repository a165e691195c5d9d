namespace PRIVIVAN.Model.MagicEffect
{
	/// <summary>
	/// Makes the target faster: more movement points in battle.
	/// </summary>
	public class Axxeleratus : BaseMagicEffect
	{
		public Axxeleratus(int skill, Character _caster) : base(skill, _caster)
		{
			cost = 7;
			isPositive = true;
		}
		
		public override void applyEffect(Dice.SkillRoll res, Character chara) {
			casterDamage = 0;
			effectiveCost = cost;
			int bonus = System.Math.Max(1, res.restskill);
			logDice(string.Format("Casting {0} on {1} with Bonus {2} (RestSkill {3})", "Axxeleratus", chara.shortname, bonus, res.restskill));
			var de = chara.addDurableEffect("axxeleratus");
			de.effects["BP"] = bonus;
		}
	}
}
