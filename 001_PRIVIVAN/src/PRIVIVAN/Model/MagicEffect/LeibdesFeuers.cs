namespace PRIVIVAN.Model.MagicEffect
{
	/// <summary>
	/// Makes the target's body proof against fire.
	/// </summary>
	public class LeibdesFeuers : BaseMagicEffect
	{
		public LeibdesFeuers(int skill, Character _caster) : base(skill, _caster)
		{
			cost = 8;
			isPositive = true;
		}
		
		public override void applyEffect(Dice.SkillRoll res, Character chara) {
			casterDamage = 0;
			effectiveCost = cost;
			int bonus = System.Math.Max(1, res.restskill);
			logDice(string.Format("Casting {0} on {1} with Bonus {2} (RestSkill {3})", "LeibdesFeuers", chara.shortname, bonus, res.restskill));
			var de = chara.addDurableEffect("feuerbann");
			de.effects["feuerbann"] = bonus;
		}
	}
}
