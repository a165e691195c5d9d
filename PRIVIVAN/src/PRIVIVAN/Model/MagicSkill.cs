/*
 * Represents a character's spell as a skill whose name resolves to a MagicSkillType. A cast runs
 * in order: prepare builds the effect from the spell type and setSpellSetting may adjust it. Then
 * exec applies the effect and deducts its cost from the caster's cAE, or fail deducts a failure
 * cost instead.
 */
using UnityEngine;
using System.Xml;

namespace PRIVIVAN.Model
{
	[System.Serializable]
	public class MagicSkill : Skill
	{
		[System.Xml.Serialization.XmlIgnore]
		public BaseMagicEffect eff {
			get;
			private set;
		}
		protected MagicSkillType msktype;
		
		[System.Xml.Serialization.XmlAttribute("name")]
		public override string skillname {
			get {
				if (msktype!=null) return msktype.intname;
				else return "";
			}
			// Both type references come from the magic dictionary. A missing key only logs a
			// warning and keeps the previous types.
			set {
				try {
					sktype = SkillDefinition.magicskills[value];
					msktype = SkillDefinition.magicskills[value];
				} catch (System.Collections.Generic.KeyNotFoundException) {
					Debug.LogWarning("Key " + value + " not found in Magicskills");
				}
			}
		}

		public int group {
			get {
				return msktype.groupid;
			}
		}

		/// <summary>
		/// For zfw ranges the current skill value is the range, so a value of 0 still gives 1.
		/// </summary>
		public int range {
			get {
				// ZfW must be at least 1
				if (msktype.rangezfw) return Mathf.Max(1,val);
				else return msktype.range;
			}
		}

		public bool rangezfw {
			get {
				return msktype.rangezfw;
			}
		}

		/// <summary>
		/// Difficulty 3 against a target with MR 4 on an MR-resisted spell gives -7, before any
		/// effect modifier is subtracted.
		/// </summary>
		public int getModifier(Character target)
		{
			int mod = -msktype.difficulty;
			if (msktype.resistMR) mod -= target.attr("MR",false);
			if (eff!=null)
				mod -= eff.additionalModifier(target);
			return mod;
		}

		/// <summary>
		/// The charge is at least 1 but never more than the current cAE. For example, forcecost 5
		/// with costmod -2 and 2 cAE left deducts 2. Returns a text suffix that reports the charged
		/// amount.
		/// </summary>
		public string forcedcost(Character _caster, int forcecost)
		{
			int costmod;
			int finalcost = 0;
			costmod = _caster.getEffect("spellcostmod");
			// Kostenspanne beachten!
			finalcost = forcecost + costmod;
			finalcost = Mathf.Min(_caster.attribs["cAE"].val,Mathf.Max(1,finalcost));
			// BetrÃ¤gt die effektive KP fÃ¼r Misslungene Zauber!
			_caster.attribs["cAE"].val -= finalcost;

			string extra = string.Format(", final cost {1}AE",skillname,finalcost);
			if (costmod != 0) extra += string.Format("(incl. {0:+#;-#;} spellcostmod)",costmod);

			return extra;
		}

		public MagicSkill()
		{
		}

		public MagicSkill(MagicSkillType type):base(type)
		{
			msktype = type;
			sktype = type; // sktype has to be set due to magicskill saving xml
		}

		/// <summary>
		/// Without a prepared effect, the type's cost text is parsed and spellcostmod is ignored.
		/// Non-numeric cost text gives 0.
		/// </summary>
		public int calculateCost(int spellcostmod = 0)
		{
			if (eff!=null) return Mathf.Max(1,eff.cost+spellcostmod);
			// Costs can never be negative -> Mathf.Max Construct
 			else
			{
				int ucost = 0;
				int.TryParse(msktype.cost, out ucost);
				return ucost;
			}
		}

		public void prepare(int effVal,Character caster)
		{
			eff = msktype.executor(effVal,caster);
		}

		public void setSpellSetting(int x)
		{
			// -99 leaves the effect's setting unchanged.
			if (x!=-99) eff.setting = x;
		}

		/// <summary>
		/// Needs prepare first. Unlike fail, this charge is not capped by the remaining cAE, and
		/// the minimum of 1 is skipped when the effect allows a negative cost.
		/// </summary>
		public void exec (Dice.SkillRoll res, Character target, Character _caster)
		{
			eff.caster = _caster;
			eff.applyEffect(res, target);
			int finalcost = eff.effectiveCost + _caster.getEffect("spellcostmod");
			if (!eff.CanHaveNegativeCost) finalcost = Mathf.Max(1,finalcost);
			// Costs can be negative from effect
			_caster.attribs["cAE"].val -= finalcost;
			MCPIF.LogDiceroll(string.Format("Spell {0} final cost {1}AE", this.skillname, finalcost), ConsoleLogType.magic);
			Debug.Log(string.Format("MagicSkill execute _caster {0}, cAE current {1}, original cost {2}, final cost {3}, delta {4}", _caster.shortname,_caster.attribs["cAE"].val, eff.cost, eff.effectiveCost, (eff.cost - finalcost) ));
		}

		/// <summary>
		/// A non-zero forcecost replaces the failure cost. Otherwise a bad failure doubles it, so
		/// failureCost 3 with costmod 1 charges 7, before the same clamp as forcedcost.
		/// </summary>
		public string fail (Dice.SkillRoll res, Character _caster, int forcecost = 0)
		{
			int finalcost = 0;
			int costmod;

			costmod = _caster.getEffect("spellcostmod");
			string extra = "";
			// Kostenspanne beachten!
			if (forcecost != 0) {
				finalcost = forcecost + costmod;
			} else {
				// Der KP-Faktor bei misslungenen bzw. AuÃŸergewÃ¶hnlich MiÃŸlungenen Zaubern wird aus den Zaubern genommen, da dieser bei einzelnen Zaubern verschieden ist
				if (res.isBadFail) {
					finalcost = eff.failureCost * 2 + costmod;
					extra = "bad fail ";
				} else {
					finalcost = eff.failureCost + costmod;
				}
			}

			finalcost = Mathf.Min(_caster.attribs["cAE"].val,Mathf.Max(1,finalcost));
			// BetrÃ¤gt die effektive KP fÃ¼r Misslungene Zauber!
			_caster.attribs["cAE"].val -= finalcost;

			extra = string.Format(", {2}final cost {1}AE",skillname,finalcost,extra);
			if (costmod != 0) extra += string.Format("(incl. {0:+#;-#;} spellcostmod)",costmod);

			return extra;
		}
	}
}
