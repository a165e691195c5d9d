namespace PRIVIVAN.Model.MagicEffect
{
	/// <summary>
	/// Battle rage: the target attacks harder and defends worse.
	/// </summary>
	public class KarnifiloRaserei : BaseMagicEffect
	{
		public KarnifiloRaserei(int skill, Character _caster) : base(skill, _caster)
		{
			cost = 6;
			isPositive = true;
		}
		
		public override void applyEffect(Dice.SkillRoll res, Character chara) {
			casterDamage = 0;
			effectiveCost = cost;
			int bonus = System.Math.Max(1, res.restskill);
			logDice(string.Format("Casting {0} on {1} with Bonus {2} (RestSkill {3})", "KarnifiloRaserei", chara.shortname, bonus, res.restskill));
			var de = chara.addDurableEffect("karnifilo");
			de.effects["karnifilo"] = bonus;
		}
	}
}
