namespace PRIVIVAN.Model.MagicEffect
{
	/// <summary>
	/// Strengthens the target's magic resistance by the spell's rest points.
	/// </summary>
	public class ArcanoPsychostabilis : BaseMagicEffect
	{
		public ArcanoPsychostabilis(int skill, Character _caster) : base(skill, _caster)
		{
			cost = 6;
			isPositive = true;
		}
		
		public override void applyEffect(Dice.SkillRoll res, Character chara) {
			casterDamage = 0;
			effectiveCost = cost;
			int bonus = System.Math.Max(1, res.restskill);
			logDice(string.Format("Casting {0} on {1} with Bonus {2} (RestSkill {3})", "ArcanoPsychostabilis", chara.shortname, bonus, res.restskill));
			var de = chara.addDurableEffect("arcano");
			de.effects["MR"] = bonus;
		}
	}
}
