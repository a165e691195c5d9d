namespace PRIVIVAN.Model.MagicEffect
{
	/// <summary>
	/// Conjures a skeleton (monster 2 unless the spell's settings name another) to fight on the
	/// caster's side.
	/// </summary>
	public class Skelettarius : BaseMagicEffectSpawn
	{
		public Skelettarius(int skill, Character _caster) : base(skill, _caster)
		{
			cost = 10;
		}

		public override void applyEffect(Dice.SkillRoll res, Character chara) {
			casterDamage = 0;
			effectiveCost = cost;
			conjure(chara, 2);
		}
	}
}
