namespace PRIVIVAN.Model.MagicEffect
{
	/// <summary>
	/// Conjures the monster that the spell's settings name, at the spell's cost.
	/// </summary>
	public class GenericSpawn : BaseMagicEffectSpawn
	{
		public GenericSpawn(int skill, Character _caster, MagicSkillType type) : base(skill, _caster)
		{
			int c;
			cost = int.TryParse(type.cost, out c) ? c : 10;
		}

		public override void applyEffect(Dice.SkillRoll res, Character chara) {
			casterDamage = 0;
			effectiveCost = cost;
			conjure(chara, 0);
		}
	}
}
