namespace PRIVIVAN.Model.MagicEffect
{
	/// <summary>
	/// Lets the target see through walls.
	/// </summary>
	public class Penetrizzel : BaseMagicEffect
	{
		public Penetrizzel(int skill, Character _caster) : base(skill, _caster)
		{
			cost = 4;
			isPositive = true;
		}
		
		public override void applyEffect(Dice.SkillRoll res, Character chara) {
			casterDamage = 0;
			effectiveCost = cost;
			int bonus = System.Math.Max(1, res.restskill);
			logDice(string.Format("Casting {0} on {1} with Bonus {2} (RestSkill {3})", "Penetrizzel", chara.shortname, bonus, res.restskill));
			var de = chara.addDurableEffect("penetrizzel");
			de.effects["penetrizzel"] = bonus;
		}
	}
}
