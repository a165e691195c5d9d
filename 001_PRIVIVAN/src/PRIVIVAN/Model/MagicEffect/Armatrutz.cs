namespace PRIVIVAN.Model.MagicEffect
{
	/// <summary>
	/// Raises the target's armour protection by the spell's rest points.
	/// </summary>
	public class Armatrutz : BaseMagicEffect
	{
		public Armatrutz(int skill, Character _caster) : base(skill, _caster)
		{
			cost = 5;
			isPositive = true;
		}
		
		public override void applyEffect(Dice.SkillRoll res, Character chara) {
			casterDamage = 0;
			effectiveCost = cost;
			int bonus = System.Math.Max(1, res.restskill);
			logDice(string.Format("Casting {0} on {1} with Bonus {2} (RestSkill {3})", "Armatrutz", chara.shortname, bonus, res.restskill));
			var de = chara.addDurableEffect("armatrutz");
			de.effects["RS"] = bonus;
		}
	}
}
