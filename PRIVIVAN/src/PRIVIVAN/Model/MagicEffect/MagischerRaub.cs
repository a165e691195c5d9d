/*
 * Moves astral energy from the target to the caster for a fixed 4 AE.
 */
namespace PRIVIVAN.Model.MagicEffect
{
	/// <summary>
	/// Steals astral energy: the target loses AE that the caster gains.
	/// </summary>
	public class MagischerRaub : BaseMagicEffect
	{
		public MagischerRaub(int skill, Character _caster) : base(skill, _caster)
		{
			cost = 4;
		}
		
		public override void applyEffect(Dice.SkillRoll res, Character chara) {
			casterDamage = 0;
			effectiveCost = cost;
			// The drain is the rest points, at least 1, capped by the target's cAE: a rest of 5
			// against 2 cAE drains 2.
			int drain = System.Math.Min(chara.attribs["cAE"].val, System.Math.Max(1, res.restskill));
			logDice(string.Format("Casting {0} on {1}, stealing {2} AE (RestSkill {3})", "MagischerRaub", chara.shortname, drain, res.restskill));
			chara.attribs["cAE"].val -= drain;
			// The caster's gain is capped at its AE: with 18 cAE, AE 20 and a drain of 5, the
			// caster ends at 20.
			caster.attribs["cAE"].val = System.Math.Min(caster.attr("AE"), caster.attribs["cAE"].val + drain);
		}
	}
}
