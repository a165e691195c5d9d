namespace PRIVIVAN.Model.MagicEffect
{
	/// <summary>
	/// Frightens the target: a magnitude of FleeThreshold or more makes it flee (BattleAI), and it
	/// shuns the caster (horriphobus_origin holds the caster's battle id).
	/// </summary>
	public class Horriphobus : BaseMagicEffect
	{
		public static int FleeThreshold = 3;

		public Horriphobus(int skill, Character _caster) : base(skill, _caster)
		{
			cost = 7;
		}

		public override void applyEffect(Dice.SkillRoll res, Character chara) {
			casterDamage = 0;
			effectiveCost = cost;
			int magnitude = System.Math.Max(1, res.restskill);
			logDice(string.Format("Casting Horriphobus on {0} with Magnitude {1} (RestSkill {2})", chara.shortname, magnitude, res.restskill));
			var de = chara.addDurableEffect("horriphobus");
			de.effects["horriphobus"] = magnitude;
			if (caster.bc != null)
				de.effects["horriphobus_origin"] = caster.bc.uniqueid;
		}
	}
}
