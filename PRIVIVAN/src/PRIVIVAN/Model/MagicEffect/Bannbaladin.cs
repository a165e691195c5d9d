namespace PRIVIVAN.Model.MagicEffect
{
	/// <summary>
	/// Befriends the target: it fights for the caster's side (BattleAI reads "bannbaladin").
	/// </summary>
	public class Bannbaladin : BaseMagicEffect
	{
		public Bannbaladin(int skill, Character _caster) : base(skill, _caster)
		{
			cost = 7;
		}
		
		public override void applyEffect(Dice.SkillRoll res, Character chara) {
			casterDamage = 0;
			effectiveCost = cost;
			int magnitude = System.Math.Max(1, res.restskill);
			logDice(string.Format("Casting {0} on {1} with Magnitude {2} (RestSkill {3})", "Bannbaladin", chara.shortname, magnitude, res.restskill));
			var de = chara.addDurableEffect("bannbaladin");
			de.effects["bannbaladin"] = magnitude;
		}
	}
}
