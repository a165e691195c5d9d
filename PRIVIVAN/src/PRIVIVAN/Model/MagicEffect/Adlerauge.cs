/*
 * A spell effect with fixed cost 4 that, when applied, gives the target a durable "adlerauge"
 * effect whose "sinnensch" value is the roll's restskill, floored at 1, so a restskill of 0 or
 * below still gives 1.
 */
using Lang = CraftyLocalization;

namespace PRIVIVAN.Model.MagicEffect
{
	public class Adlerauge : BaseMagicEffect
	{
		public Adlerauge(int skill, Character _caster) : base(skill, _caster)
		{
			cost = 4;
		}
		
		public override void applyEffect(Dice.SkillRoll res, Character chara) {
			casterDamage = 0; // no(t yet) used
			effectiveCost = cost;
			
			int bonus = System.Math.Max(1, res.restskill);

			logDice(string.Format("Casting Adlerauge with Duration 1h and Bonus {0} (RestSkill {1})", bonus,res.restskill));
			var de = chara.addDurableEffect("adlerauge");
			de.effects["sinnensch"] = bonus;
		}
	}
}
