/*
 * A fire ray whose strength is the chosen setting: each point adds one W6 of fire damage and 4 AE
 * of cost. The roll's rest points add nothing.
 */
namespace PRIVIVAN.Model.MagicEffect
{
	/// <summary>
	/// A ray of fire: the setting is the number of W6 of fire damage, each costing 4 AE.
	/// </summary>
	public class Ignifaxius : BaseMagicEffect
	{
		public Ignifaxius(int skill, Character _caster) : base(skill, _caster)
		{
			cost = 4;
			setting = 1;
		}

		public override bool needSettings { get { return true; } }
		public override int setMin { get { return 1; } }
		/// <summary>
		/// Kept at least 1, so the range from setMin 1 is never empty when sk is 0 or less.
		/// </summary>
		public override int setMax { get { return System.Math.Max(1, sk); } }
		public override string settingsText { get { return "ignifaxius_setting"; } }

		public override int setting {
			get { return base.setting; }
			// Cost follows every change of setting and is at least 4: a setting of 3 gives cost
			// 12, and a setting of 0 still charges 4.
			set { base.setting = value; cost = 4 * System.Math.Max(1, value); }
		}

		public override void applyEffect(Dice.SkillRoll res, Character chara) {
			casterDamage = 0;
			effectiveCost = cost;
			int damage = Dice.roll(6, 0, System.Math.Max(1, setting));
			logDice(string.Format("Casting Ignifaxius {0}W6 on {1} for {2} damage", setting, chara.shortname, damage));
			targetDamage = chara.dealDamage("ignifaxius", damage, Damagetype.fire);
		}
	}
}
