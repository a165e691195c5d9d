/*
 * Base for a character's skill entry, stored in XML as a name and a value. The name resolves to a
 * shared SkillType from SkillDefinition.skills.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

namespace PRIVIVAN.Model
{
	[System.Serializable]
	public class Skill
	{	
		[System.Xml.Serialization.XmlAttribute("name")]
		public virtual string skillname {
			get {
				return sktype.intname;
			}
			set {
				// An unknown name logs a warning and keeps the previous type, such as the empty
				// one created by the parameterless constructor.
				try {
					sktype = SkillDefinition.skills[value];
				} catch (System.Collections.Generic.KeyNotFoundException) {
					Debug.LogWarning("Key " + value + " not found in Standardskills");
				}
			}
		}

		public SkillType type {
			get {
				return sktype;
			}
		}
		
		[System.Xml.Serialization.XmlAttribute("value")]
		public int val {
			get {
				return _val;
			}
			set {
				_val = value;
			}
		}

		protected SkillType sktype;
		protected int _val;
		public Skill ()
		{
			sktype = new SkillType();
		}

		public Skill(SkillType type)
		{
			sktype = type;
			_val = 0;
		}
	}
}
