/*
 * Reads a ritual and its ordered list of levels from XML; each level records the item it consumes,
 * the skill check and its modifier, the cost, and the item it produces. The ritual constructor
 * builds one Level per "level" child and passes itself in, so each level built there can reach its
 * ritual through mr.
 */
using System.Xml;
using System.Collections.Generic;

namespace PRIVIVAN.Model
{
	public class MagicRitual
	{

		public string id { get; private set; }
		public string langid { get;  private set; }
		public string name { get { return CraftyLocalization.Loca (langid); } }
		public string blockeffect {get; private set;}
		public List<Level> level;

		public class Level
		{
			public string langid { get; private set; }
			public string name { get { return CraftyLocalization.Loca(langid); } }
			public int itemid {get; private set; }
			public int level {get; private set;}
			public string checkskill {get; private set;}
			public int checkmod {get; private set;}
			public int cost {get; private set;}
			public int resultitemid {get; private set;}
			public int resultitemlevel {get; private set;}
			public Level(XmlNode x, MagicRitual parent)
			{
				if (x != null)
				{
					langid = XmlTools.tryGetAttribute (x.Attributes["langid"], "");
					// The level attribute is read only when an item child was found. With the -1
					// default as the item id, the level stays 0.
					itemid = XmlTools.tryGetChildInt (x, "item", -1, true);
					if (itemid != -1)
						level = XmlTools.tryGetAttributeInt (x.SelectSingleNode ("item").Attributes ["level"], 0, true);
					else
						level = 0;
					XmlNode checkNode = x.SelectSingleNode ("check");
					// A missing check node and a check node with missing children both fall back
					// to skill "magiek" with modifier 0.
					if (checkNode != null)
					{
						checkskill = XmlTools.tryGetChild (checkNode, "skill", "magiek", true);
						checkmod = XmlTools.tryGetChildInt (checkNode, "mod", 0, true);
					}
					else
					{
						checkskill = "magiek";
						checkmod = 0;
					}
					// A level with no cost child costs 20.
					cost = XmlTools.tryGetChildInt (x, "cost", 20, true);
					XmlNode resultNode = x.SelectSingleNode ("result");
					// Without a result node, the ritual upgrades the input item by one level. For
					// example, item 7 at level 2 yields item 7 at level 3. With a result node but
					// no item child, resultitemid is -1 and resultitemlevel stays 0.
					if (resultNode != null)
					{
						resultitemid = XmlTools.tryGetChildInt (resultNode, "item", -1, true);
						if (resultitemid != -1)
							resultitemlevel = XmlTools.tryGetAttributeInt (resultNode.SelectSingleNode ("item").Attributes ["level"], 0, true);
					}
					else
					{
						resultitemid = itemid;
						resultitemlevel = level + 1;
					}

					mr = parent;
				}
			}

			public MagicRitual mr { get; private set; }

		}

		public MagicRitual(XmlNode x)
		{


			id = XmlTools.tryGetAttribute (x.Attributes ["id"], "ritual");
			langid = XmlTools.tryGetAttribute (x.Attributes ["langid"], "");
			blockeffect = XmlTools.tryGetChild (x, "effect", "", true);
			level = new List<Level> ();
			// Levels are appended in document order, so list index follows the XML order.
			foreach (XmlNode n in x.SelectNodes("level"))
			{
				level.Add(new Level(n, this));
			}
		}
	}
}
