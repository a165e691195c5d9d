/*
 * Describes dungeon fights: the monsters that appear, escape targets for up to four directions,
 * loot, level range and the arena scenes a fight may use. FightDefinition reads its fight element
 * and the nested fightdata element, while FightMonster and FightEscape each read one child node.
 * Each class also has a path without XML that fills debug defaults, using random monster ids.
 * getArena picks the scene only when it is called, choosing from the arena list.
 */
using System;
using System.Xml;
using System.Collections.Generic;
namespace PRIVIVAN
{
	namespace Model
	{
		public class FightMonster
		{
			public int monsterid;
			public int startin;

            private bool isDebugMonster;
            public bool IsDebugMonster
            {
                get { return isDebugMonster; }
                set { isDebugMonster = value; }
            }
			public FightMonster(XmlNode mdata)
			{
				this.monsterid = XmlTools.tryGetAttributeInt(mdata.Attributes["id"],0);
				this.startin = XmlTools.tryGetAttributeInt(mdata.Attributes["startin"],0);
			}
			
			/// <summary>
			/// UnityEngine.Random.Range with ints excludes the upper bound, so the id is 1 to 69.
			/// </summary>
			public FightMonster()
			{
				this.monsterid = UnityEngine.Random.Range(1,70);
				this.startin = 0;
			}
		}
		public class FightEscape
		{
			public UnityEngine.Vector3 escapeto;
			public int lookdir;
			
			private void init()
			{
				// Default escape target (1, 0, 1) with lookdir 0, used when no escape node is
				// given.
				this.escapeto = new UnityEngine.Vector3(1.0f,0.0f,1.0f);
				this.lookdir = 0;
			}
			
			public FightEscape(XmlNode edata)
			{
				if(edata != null)
				{
					// The floor attribute goes into the vector's y and the map y into its z, so
					// x=3 y=7 floor=1 gives (3, 1, 7).
					this.escapeto = new UnityEngine.Vector3(XmlTools.tryGetAttributeInt(edata.Attributes["x"],0),
															XmlTools.tryGetAttributeInt(edata.Attributes["floor"],0),
															XmlTools.tryGetAttributeInt(edata.Attributes["y"],0));
					this.lookdir = XmlTools.tryGetAttributeInt(edata.Attributes["lookdir"],0);
				}
				else
				{
					init();
				}
			}
			
			public FightEscape()
			{
				init();
			}
		}
		public class FightDefinition
		{
			
			public String name;
			public int extraAP;
			public int fdataid;
			public List<FightMonster> monster;
			public FightEscape[] escape;
			public ItemSet loot;
			protected List<String> arena = new List<String>();
			public String script;
            public int levelfrom;
            public int levelto;
			
			/// <summary>
			/// Debug fight: a fixed name and fdataid, default escapes in all four slots and three
			/// random monsters; loot and script stay null.
			/// </summary>
			private void init()
			{
				this.name = "DebugFight";
				this.extraAP = 0;
				this.fdataid = 4711;
				this.escape = new FightEscape[4];
				this.monster = new List<FightMonster>();
				for(int e=0;e<4;e++)
				{
					this.escape[e] = new FightEscape();
				}

                for (int e = 0; e < 3; e++)
                {
                    this.monster.Add(new FightMonster());
                }
			}
			
			public int awakechars = -1;

            public string forceawake = "";

			/// <summary>
			/// defclass selects the starting arena pool. An unknown value falls to default, which
			/// uses the stone list, and thorwal and ruin share one list.
			/// </summary>
			public FightDefinition(XmlNode fdata,String defclass = "stone")
			{
				arena = new List<string>();
				switch(defclass)
				{
					default:
					case "stone":
					arena.AddRange(new string[]{"felsendungeon_1","felsendungeon_2","felsendungeon_3","felsendungeon_4","felsendungeon_5"});
					break;
					case "thorwal":
					case "ruin":
					arena.AddRange(new string[]{"mauerdungeon_1","mauerdungeon_2","mauerdungeon_3","mauerdungeon_4"});
					break;
					case "ship":
					arena.AddRange(new string[]{"schiffdungeon_1","schiffdungeon_2","schiffdungeon_3","schiffdungeon_4"});
					break;
					case "house":
					arena.AddRange(new string[]{"hausdungeon_1","hausdungeon_2","hausdungeon_3","hausdungeon_4"});
					break;
				}
				// With no node, the arena pool from defclass is kept and init supplies the
				// remaining fields.
				if(fdata != null)
				{
					this.name = XmlTools.tryGetAttribute(fdata.Attributes["fightname"],"");
					this.extraAP = XmlTools.tryGetAttributeInt(fdata.Attributes["extraAP"],0);
					this.script = XmlTools.tryGetChild(fdata,"script","");
                    this.levelfrom = XmlTools.tryGetAttributeInt(fdata.Attributes["levelfrom"],0);
                    // Without levelfrom and levelto, the fight covers levels 0 to 99.
                    this.levelto = XmlTools.tryGetAttributeInt(fdata.Attributes["levelto"],99);
					
					// The fightdata child supplies the id, the monsters and the loot, so the fight
					// element is expected to contain one.
					XmlNode fightdata = fdata.SelectSingleNode("fightdata");
					this.fdataid = XmlTools.tryGetAttributeInt(fightdata.Attributes["id"],0);
					
					// Escape slots are indexed by the dir attribute, which is 0 when missing. A
					// direction with no escape element stays null, and a dir outside 0 to 3 throws
					// IndexOutOfRangeException.
					this.escape = new FightEscape[4];
					this.monster = new List<FightMonster>();

                    foreach(XmlNode edata in fdata.SelectNodes("escape"))
                    {
                        this.escape[XmlTools.tryGetAttributeInt(edata.Attributes["dir"],0)] = new FightEscape(edata);
                    }

                    foreach (XmlNode mdata in fightdata.SelectNodes("enemy/monster"))
                    {
                        this.monster.Add(new FightMonster(mdata));
                    }

					this.loot = new ItemSet();
					this.loot.read(fightdata.SelectSingleNode("loot"),1);
					   
					// Any arena element replaces the whole default pool rather than adding to it.
					XmlNodeList ar = fdata.SelectNodes("arena");
					// Überschreiben, wenn nötig
					if(ar.Count > 0 )
					{
						this.arena.Clear();
						foreach(XmlNode a in ar)
						{
							this.arena.Add(a.InnerText);
						}
					}
				}
				else
				{
					init();
				}
			}
			
			public FightDefinition()
			{
				init();
			}
			
			/// <summary>
			/// Range(0, Count) excludes the top, so each listed arena is equally likely; the fixed
			/// name is returned only for an empty list.
			/// </summary>
			public String getArena()
			{
				if(this.arena.Count > 0 )
				{
					return this.arena[UnityEngine.Random.Range(0,this.arena.Count)];
				}
				else return "felsendungeon_1";
			}
		}
	}
}
