namespace PRIVIVAN.Model.MagicEffect
{
	/// <summary>
	/// Raises one attribute of the target, chosen by the setting as an index into order, by the
	/// spell's rest points.
	/// </summary>
	public class Attributo : BaseMagicEffect
	{
		public static string[] order = { "MU", "KL", "CH", "FF", "GE", "IN", "KK" };

		public Attributo(int skill, Character _caster) : base(skill, _caster)
		{
			cost = 7;
			isPositive = true;
		}

		public override bool needSettings { get { return true; } }
		public override int setMax { get { return order.Length - 1; } }
		public override string settingsText { get { return "attributo_setting"; } }

		public override void applyEffect(Dice.SkillRoll res, Character chara) {
			casterDamage = 0;
			effectiveCost = cost;
			int bonus = System.Math.Max(1, res.restskill);
			logDice(string.Format("Casting Attributo on {0}: {1} +{2} (RestSkill {3})", chara.shortname, order[setting], bonus, res.restskill));
			var de = chara.addDurableEffect("attributo");
			de.effects[order[setting]] = bonus;
		}
	}
}
