/*
 * Models one dungeon level loaded from XML: its numeric id, the named fights, the triggers, and
 * the door and chest tile data keyed by id. The XML constructor builds every collection and
 * reports duplicate or missing ids as Unity warnings instead of failing. Where an id repeats, the
 * first entry is kept. Merge overlays a second level onto this one, so content read later can
 * replace or extend entries. DungeonState holds per-level runtime state in string-keyed
 * serializable dictionaries, separate from the definition.
 */
using System;
using System.Xml;
using System.Collections.Generic;
namespace PRIVIVAN
{
	namespace Model
	{
		public class Dungeonlevel
		{
			
			public int level;
			public List<Dungeontrigger> trigger;
			public Dictionary<string, FightDefinition> fight;
			public Dictionary<int, DungeonDoorData> door;
			public Dictionary<int, DungeonChestData> chest;
			/// <summary>
			/// Linear scan that returns the first trigger whose name compares equal to the given
			/// name, or null when none does.
			/// </summary>
			public Dungeontrigger findTrigger(string name)
			{
				foreach(Dungeontrigger t in this.trigger)
				{
					if (t.name.CompareTo(name) == 0)
						return t;
				}
				return null;
			}
			
			/// <summary>
			/// Leaves every collection null, so findTrigger and Merge need collections built by the
			/// XML constructor or assigned first.
			/// </summary>
			public Dungeonlevel()
			{
				
			}
			
			/// <summary>
			/// Entries of m win: fights, doors and chests with the same key are overwritten. A
			/// trigger with a matching name replaces the old one at its list position, and new
			/// names are appended. For example, triggers [a, b] merged with [b', c] give [a, b',
			/// c].
			/// </summary>
			public void Merge (Dungeonlevel m)
			{
				foreach (string ky in m.fight.Keys)
				{
					this.fight[ky] = m.fight[ky];
				}
				foreach (int ky in m.door.Keys)
				{
					this.door[ky] = m.door[ky];
				}
				foreach (int ky in m.chest.Keys)
				{
					this.chest[ky] = m.chest[ky];
				}
				foreach (Dungeontrigger t in m.trigger)
				{
					bool found = false;
					for(int i = 0; i < this.trigger.Count; i++)
					{
						if (this.trigger[i].name == t.name)
						{
							this.trigger[i] = t;
							found = true;
							break;
						}
					}
					if (!found)
					{
						this.trigger.Add(t);
					}
				}
			}
			
			public Dungeonlevel(XmlNode dungeon,String arenaclass = "stone")
			{
				this.trigger = new List<Dungeontrigger>();
				this.fight = new Dictionary<string, FightDefinition>();
				this.door = new Dictionary<int, DungeonDoorData>();
				this.chest = new Dictionary<int, DungeonChestData>();
				
				this.level = XmlTools.tryGetAttributeInt(dungeon.Attributes["id"],0);
				
				// A child arenaclass element overrides the argument, and the result picks the
				// arena pool for every fight of this level.
				arenaclass = XmlTools.tryGetChild(dungeon,"arenaclass",arenaclass);
				
				XmlNodeList fights = dungeon.SelectNodes("fights/fight");
				foreach(XmlNode node in fights)
				{
					FightDefinition f = new FightDefinition(node,arenaclass);
					// When a fightname repeats, the first fight is kept and the later one is only
					// logged.
					if (!this.fight.ContainsKey(f.name))
					{
						this.fight.Add(f.name,f);
					}
					else
					{
						UnityEngine.Debug.LogWarning("Duplicate Fight ID " + f.name + " in Dungeonlevel " + this.level);
					}
				}
				
				XmlNodeList trigger = dungeon.SelectNodes("triggers/trigger");
				foreach(XmlNode node in trigger)
				{
					this.trigger.Add(new Dungeontrigger(node));
				}
				
				XmlNodeList tiles = dungeon.SelectNodes("tiles/tile");
				foreach(XmlNode node in tiles)
				{
					// A tile counts as a chest only when its type is "chest". Every other tile,
					// including one without a type, is treated as a door and needs cdoorid.
					if(XmlTools.tryGetAttribute(node.Attributes["type"],"none") == "chest")
					{
						// -1 marks a missing id, so a chest tile without chestid is logged and
						// skipped.
						int chestid = XmlTools.tryGetAttributeInt(node.Attributes["chestid"],-1);
						if (chestid != -1)
						{
							if (!this.chest.ContainsKey(chestid))
							{
								this.chest.Add(chestid,new DungeonChestData(node));
							}
							else
							{
								UnityEngine.Debug.LogWarning("Duplicate ChestID " + chestid + " in Dungeonlevel " + this.level);
							}
						}
						else
						{
							UnityEngine.Debug.LogWarning("ChestID missing on tile " + node + " in Dungeonlevel " + this.level);
						}
					}
					else
					{
						// Door ids come from the cdoorid attribute. As with chests, -1 means
						// missing, and the first door with a given id wins.
						int doorid = XmlTools.tryGetAttributeInt(node.Attributes["cdoorid"],-1);
						if (doorid != -1)
						{
							if (!this.door.ContainsKey(doorid))
							{
								this.door.Add(doorid,new DungeonDoorData(node));
							}
							else
							{
								UnityEngine.Debug.LogWarning("Duplicate DoorID " + doorid + " in Dungeonlevel " + this.level);
							}
						}
						else
						{
							UnityEngine.Debug.LogWarning("DoorID missing on tile " + node + " in Dungeonlevel " + this.level);
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Runtime counterpart of a level: item sets, door and chest lock states and trigger
		/// states, all keyed by string, on top of the shared fog-of-war data.
		/// </summary>
		[Serializable]
		public class DungeonState : LocationDataState
		{
			public SerializableStringDictionary<ItemSet> itemset;
			public SerializableStringDictionary<LockableState> door;
			public SerializableStringDictionary<LockableState> chest;
			public SerializableStringDictionary<TriggerState> trigger;
			public DungeonState() : base()
			{
				trigger = new SerializableStringDictionary<TriggerState>();
				itemset = new SerializableStringDictionary<ItemSet>();
				door = new SerializableStringDictionary<LockableState>();
				chest = new SerializableStringDictionary<LockableState>();
			}
		}
	}
}
