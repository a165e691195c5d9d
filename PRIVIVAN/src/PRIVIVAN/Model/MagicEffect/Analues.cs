namespace PRIVIVAN.Model.MagicEffect
{
	/// <summary>
	/// Reads the magic of the target's belongings: its unknown items become known.
	/// </summary>
	public class Analues : BaseMagicEffect
	{
		public Analues(int skill, Character _caster) : base(skill, _caster)
		{
			cost = 6;
			isPositive = true;
		}
		
		public override void applyEffect(Dice.SkillRoll res, Character chara) {
			casterDamage = 0;
			effectiveCost = cost;
			logDice(string.Format("Casting {0} on {1} (RestSkill {2})", "Analues", chara.shortname, res.restskill));
			if (chara is PlayerCharacter)
				(chara as PlayerCharacter).getInventoryIdentified(true, 0);
		}
	}
}
