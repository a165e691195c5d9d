/*
 * Holds one skill or spell definition parsed from an XML node, and provides its localized name and
 * check text.
 */
using System;
using System.Xml;

namespace PRIVIVAN.Model
{
	public class SkillType
	{
		public string langid;
		public string intname;
		public BaseType sktype; // Standard, Waffe, Fernwaffe, Magie
		public int groupid;
		public string attrib1;
		public string attrib2;
		public string attrib3;

		public SkillType ()
		{
		}
		
		public SkillType(XmlNode nd)
		{
			// Only skill and spell nodes are accepted; others throw NotSupportedException. The
			// type attribute picks weapon, ranged weapon or standard, with standard as the
			// default. Spell nodes are always magic. Weapon types never read attr1 to attr3, so
			// those stay null.
			if (nd.Name == "skill" || nd.Name == "spell") {
				langid = XmlTools.tryGetAttribute(nd.Attributes["langid"],"");
				groupid= XmlTools.tryGetAttributeInt(nd.Attributes["group"],0,true);
				intname = XmlTools.tryGetAttribute(nd.Attributes["intname"],"");
				switch (XmlTools.tryGetAttribute(nd.Attributes["type"],""))
				{
					case "waffe": sktype = BaseType.waffe; break;
					case "fw": sktype = BaseType.fernwaffe; break;
					case "std":
					default: sktype = BaseType.standard; break;
				}
				if (nd.Name == "spell") sktype = BaseType.magie;

				if (sktype == BaseType.magie || sktype == BaseType.standard) {
					attrib1 = XmlTools.tryGetAttribute(nd.Attributes["attr1"],"");
					attrib2 = XmlTools.tryGetAttribute(nd.Attributes["attr2"],"");
					attrib3 = XmlTools.tryGetAttribute(nd.Attributes["attr3"],"");
				}
			} else throw new NotSupportedException("Skill can only be read from 'Skill' member");
		}
		
		/// <summary>
		/// Builds the localized check label followed by the three localized attribute names,
		/// separated by slashes.
		/// </summary>
		public string getCheck()
		{
			CraftyLocalization loca = CraftyLocalization.instance;
			return String.Format("{0}: {1}/{2}/{3}",loca.Get("text_check"),loca.GetAttrib(attrib1,true),loca.GetAttrib(attrib2,true),loca.GetAttrib(attrib3,true));
		}
		
		public string getLoca()
		{
			return CraftyLocalization.Loca ("text_" + langid);
		}
	}
}
