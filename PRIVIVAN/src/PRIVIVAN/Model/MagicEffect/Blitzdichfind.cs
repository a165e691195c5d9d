namespace PRIVIVAN.Model.MagicEffect
{
	/// <summary>
	/// Blinds the target for a moment: its AT and PA drop.
	/// </summary>
	public class Blitzdichfind : BaseMagicEffect
	{
		public Blitzdichfind(int skill, Character _caster) : base(skill, _caster)
		{
			cost = 3;
		}
		
		public override void applyEffect(Dice.SkillRoll res, Character chara) {
			casterDamage = 0;
			effectiveCost = cost;
			int magnitude = System.Math.Max(1, res.restskill);
			logDice(string.Format("Casting {0} on {1} with Magnitude {2} (RestSkill {3})", "Blitzdichfind", chara.shortname, magnitude, res.restskill));
			var de = chara.addDurableEffect("blitz");
			de.effects["blitz"] = magnitude;
		}
	}
}
