namespace PRIVIVAN.Model.MagicEffect
{
	/// <summary>
	/// A light that shows the way.
	/// </summary>
	public class FlimFlam : BaseMagicEffect
	{
		public FlimFlam(int skill, Character _caster) : base(skill, _caster)
		{
			cost = 2;
			isPositive = true;
		}
		
		public override void applyEffect(Dice.SkillRoll res, Character chara) {
			casterDamage = 0;
			effectiveCost = cost;
			int bonus = System.Math.Max(1, res.restskill);
			logDice(string.Format("Casting {0} on {1} with Bonus {2} (RestSkill {3})", "FlimFlam", chara.shortname, bonus, res.restskill));
			var de = chara.addDurableEffect("flimflam");
			de.effects["flimflam"] = bonus;
		}
	}
}
