namespace PRIVIVAN.Model.MagicEffect
{
	/// <summary>
	/// Conjures a ghost (monster 3 unless the spell's settings name another) to fight on the
	/// caster's side.
	/// </summary>
	public class Geisterruf : BaseMagicEffectSpawn
	{
		public Geisterruf(int skill, Character _caster) : base(skill, _caster)
		{
			cost = 10;
		}

		public override void applyEffect(Dice.SkillRoll res, Character chara) {
			casterDamage = 0;
			effectiveCost = cost;
			conjure(chara, 3);
		}
	}
}
