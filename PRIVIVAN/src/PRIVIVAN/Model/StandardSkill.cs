/*
 * A plain skill with no behaviour beyond the Skill base.
 */
using System;

namespace PRIVIVAN.Model
{
	[System.Serializable]
	public class StandardSkill : Skill
	{
		public StandardSkill ()
		{
		}
		
		public StandardSkill(SkillType type):base(type)
		{
		}
	}
}
