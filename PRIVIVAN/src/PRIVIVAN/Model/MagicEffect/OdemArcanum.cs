namespace PRIVIVAN.Model.MagicEffect
{
	/// <summary>
	/// Senses the magic of the target's belongings: its unknown items become known.
	/// </summary>
	public class OdemArcanum : BaseMagicEffect
	{
		public OdemArcanum(int skill, Character _caster) : base(skill, _caster)
		{
			cost = 3;
			isPositive = true;
		}
		
		public override void applyEffect(Dice.SkillRoll res, Character chara) {
			casterDamage = 0;
			effectiveCost = cost;
			logDice(string.Format("Casting {0} on {1} (RestSkill {2})", "OdemArcanum", chara.shortname, res.restskill));
			if (chara is PlayerCharacter)
				(chara as PlayerCharacter).getInventoryIdentified(true, 0);
		}
	}
}
