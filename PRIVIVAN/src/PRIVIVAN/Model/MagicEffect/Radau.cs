namespace PRIVIVAN.Model.MagicEffect
{
	/// <summary>
	/// Conjures a poltergeist that makes a racket (monster 4 unless the spell's settings name another) to fight on the
	/// caster's side.
	/// </summary>
	public class Radau : BaseMagicEffectSpawn
	{
		public Radau(int skill, Character _caster) : base(skill, _caster)
		{
			cost = 10;
		}

		public override void applyEffect(Dice.SkillRoll res, Character chara) {
			casterDamage = 0;
			effectiveCost = cost;
			conjure(chara, 4);
		}
	}
}
