namespace PRIVIVAN.Model.MagicEffect
{
	/// <summary>
	/// A magic shield that takes the magical damage meant for the target.
	/// </summary>
	public class Gardianum : BaseMagicEffect
	{
		public Gardianum(int skill, Character _caster) : base(skill, _caster)
		{
			cost = 5;
			isPositive = true;
		}
		
		public override void applyEffect(Dice.SkillRoll res, Character chara) {
			casterDamage = 0;
			effectiveCost = cost;
			int bonus = System.Math.Max(1, res.restskill);
			logDice(string.Format("Casting {0} on {1} with Bonus {2} (RestSkill {3})", "Gardianum", chara.shortname, bonus, res.restskill));
			var de = chara.addDurableEffect("gardianum");
			de.effects["magicshield"] = bonus;
		}
	}
}
