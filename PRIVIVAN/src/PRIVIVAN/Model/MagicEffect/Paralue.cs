namespace PRIVIVAN.Model.MagicEffect
{
	/// <summary>
	/// Turns the target to stone: it can neither act nor move.
	/// </summary>
	public class Paralue : BaseMagicEffect
	{
		public Paralue(int skill, Character _caster) : base(skill, _caster)
		{
			cost = 8;
		}
		
		public override void applyEffect(Dice.SkillRoll res, Character chara) {
			casterDamage = 0;
			effectiveCost = cost;
			int magnitude = System.Math.Max(1, res.restskill);
			logDice(string.Format("Casting {0} on {1} with Magnitude {2} (RestSkill {3})", "Paralue", chara.shortname, magnitude, res.restskill));
			var de = chara.addDurableEffect("paralue");
			de.effects["paralue"] = magnitude;
		}
	}
}
