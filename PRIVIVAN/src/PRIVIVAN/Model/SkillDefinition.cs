/*
 * Loads skills.xml into two static lookup tables, both keyed by intname: skills for ordinary
 * skills and magicskills for spells. It then fills a character's skill collections from these
 * tables. Loading can start only while skills is still null. Each incremental file adds entries to
 * the tables, and finalization logs both counts.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PRIVIVAN.Model
{
    public class SkillDefinitionLoader : AbstractSettingsLoader
    {
        protected override string DataFile
        {
            get
            {
                return "skills.xml";
            }
        }

        protected override string RootNode
        {
            get
            {
                return "SkillDefinition";
            }
        }

        protected override void OnInitializeLoading()
        {
            // Because this throws whenever skills is already set, a second load needs the tables
            // cleared first.
            if (SkillDefinition.skills != null)
                throw new System.Exception("Skill Definitions already loaded. Not loading twice.");
			
			SkillDefinition.skills = new Dictionary<string,SkillType>();
			SkillDefinition.magicskills = new Dictionary<string, MagicSkillType>();
        }
        
        protected override void OnLoadIncremental(ContentType contentType, System.Xml.XmlNode root, string fullFilePath)
        {
            // Non-magical Skills
            System.Xml.XmlNodeList nl = root.SelectNodes("StandardSkill/skill");
			SkillType genSkillType = null;

			foreach (System.Xml.XmlNode nd in nl) {
				genSkillType = new SkillType(nd);
				this.AddIncremental<string, SkillType>(SkillDefinition.skills, genSkillType.intname, genSkillType, contentType, fullFilePath);
			}

            // Magische Skills
            System.Xml.XmlNodeList spl = root.SelectNodes("StandardSkill/spell");
			MagicSkillType magSkillType = null;
			foreach (System.Xml.XmlNode nd in spl) {
				magSkillType = new MagicSkillType(nd);
                this.AddIncremental<string, MagicSkillType>(SkillDefinition.magicskills, magSkillType.intname, magSkillType, contentType, fullFilePath);
            }
        }

        protected override void OnFinalizeLoading()
        {
            Debug.Log("Read " + SkillDefinition.skills.Count + " Skills and " + SkillDefinition.magicskills.Count + " Spells");
        }
    }
    
    public static class SkillDefinition
	{
		//Standardsklass / Zauber ist der was man normal auswÃ¤hlen darf
		public static Dictionary<string,SkillType> skills;
		public static Dictionary<string,MagicSkillType> magicskills;
		
		/// <summary>
		/// Creates a fresh StandardSkill for each standard type and overwrites any entry with the
		/// same name. A failure on one name is logged, and the loop goes on.
		/// </summary>
		public static void initStandardSkills(SerializableStringDictionary<StandardSkill> charskills)
		{
			StandardSkill s;
			foreach (string name in SkillDefinition.skills.Keys)
			{
				try {
					if (SkillDefinition.skills[name].sktype == BaseType.standard) 
					{
						s = new StandardSkill(SkillDefinition.skills[name]);
						charskills[name] = s;
					}
				} catch (Exception ex) {
					MCPIF.LogError("Exception on initStandardSkills: "+ex.Message+" when assigning "+name);
				}
			}
		}
		/// <summary>
		/// Follows the same pattern for melee and ranged weapon types, but without per-name error
		/// handling.
		/// </summary>
		public static void initWeaponSkills(SerializableStringDictionary<WeaponSkill> charskills)
		{
			WeaponSkill s;
			foreach (string name in SkillDefinition.skills.Keys)
			{
				if (SkillDefinition.skills[name].sktype == BaseType.waffe || SkillDefinition.skills[name].sktype == BaseType.fernwaffe) 
				{
					s = new WeaponSkill(SkillDefinition.skills[name]);
					charskills[name] = s;
				}
			}
		}
		
		/// <summary>
		/// Adds every loaded spell, not a chosen subset.
		/// </summary>
		public static void initSpells(SerializableStringDictionary<MagicSkill> charskills)
		{
			MagicSkill s;
			foreach (string name in SkillDefinition.magicskills.Keys)
			{
				s = new MagicSkill(SkillDefinition.magicskills[name]);
				charskills[name] = s;
			}
		}
		
		/// <summary>
		/// Looks only in the ordinary skill table, so unknown names, including spell names, come
		/// back unchanged.
		/// </summary>
		public static string getSkillLoca(string skillname)
		{
			if (skills.ContainsKey(skillname)) return skills[skillname].getLoca();
			else return skillname;
		}

	}
}
