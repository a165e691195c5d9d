/*
 * Represents one concrete item or stack held by a character. Fixed data comes from a shared
 * ItemDefinition in the static repo, and per-instance state is kept on top: count, break value,
 * uses, level, expiry and flags. Setting itemid resolves the definition, and most other members
 * read through it, so itemid has to be set before anything that consults baseitem. Breakability,
 * quality and damage captions, display names, slot usage and tooltip text are all derived on
 * demand. They come from the definition, localization lookups and global settings rather than
 * being stored.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;

namespace PRIVIVAN.Model
{
	// Item is an instance of an actual item in the inventory of a player
	// It reads item metrics from a ItemDefinition that is looked up in a central repo
	public class Item
	{
		/// <summary>
		/// Names of equipment slots; slot parses the definition's slot string against these names,
		/// and canEquipOn compares the result with the character puppet map.
		/// </summary>
		public enum EquipType
		{
			inventory = 0,
			weapon = 1,
			shield,
			ring,
			leg,
			underleg,
			shoe,
			arm,
			upperarm,
			chest,
			belly,
			coat,
			neck,
			head,
			noequip,
			autoequip,
			container
		};


		/// <summary>
		/// Shared definition from ItemDefinition.repo; it is assigned only through the itemid
		/// setter and read by nearly every derived property.
		/// </summary>
		protected ItemDefinition _base;
		protected int _count;
		/// <summary>
		/// Current break value; a value above baseBF counts as damage in bfcaption and GetTooltip.
		/// </summary>
		protected int _bf;
		protected int _uses;
		protected bool _broken;
		protected bool _magical;
		/// <summary>
		/// -1 means no value has been chosen yet; itemrep then picks one lazily.
		/// </summary>
		protected int _itemrep = -1;
		[XmlIgnore]
		public string hlpslot;

		protected PRIVIVANTime _expire;

		public bool recognized;
		
		public int level;
		public string varusestype;


		public int itemid
		{
			get { return _base.id; }
			// Looks the id up in the repo. An unknown nonzero id logs a warning and recurses with
			// id 0, so the item falls back to the definition stored under 0. The magical flag is
			// taken from the definition on every assignment, so a different value has to be set
			// afterwards, as the copy constructor does.
			set
			{
				if (ItemDefinition.repo.TryGetValue(value, out _base) == false)
				{
					Debug.LogWarning("Item with id " + value + " is unknown, replacing with itemid 0");
					if (value != 0)
					{
						itemid = 0;
						return;
					}
				}
				_magical = _base.magical;
			}
		}

		public PRIVIVANTime expires
		{
			get
			{
				return _expire;
			}	
			set
			{
				_expire = value;
			}
		}

		public int weight
		{
			get
			{
				return _base.weight * _count;
			}
		}

		public int BF
		{
			get { return _bf; }
			// A value of 0 means "reset to the definition's baseBF", except for unbreakable items
			// (baseBF -1), where 0 is stored as is.
			set
			{
				if (value == 0 && baseBF != -1)
				{
                    _bf = baseBF;
                }
                else
                {
                    _bf = value;
                }
            }
		}

		public int itemrep
		{
			get
			{
				// The first read picks a random value from 0 to 999 (the int overload of Range
				// excludes its upper bound) and keeps it, so later reads return the same number
				// until it is set.
				if (_itemrep == -1)
				{
					_itemrep = UnityEngine.Random.Range(0, 1000);
				}
				return _itemrep;
			}
            set
            {
				_itemrep = value;
            }
        }

		public int baseBF
		{
			get
			{
				// Returns the definition's baseBF through IItemBreakable, or -1 for anything that
				// isUnbreakable reports as unbreakable.
				if(!isUnbreakable)
				{
                    return ((baseitem as IItemBreakable).baseBF);
                }
				return -1;
			}
		}

		public string bfcaption
		{
			get
			{
				if (isUnbreakable)
				{
					return "";
				}
				CraftyLocalization cl = CraftyLocalization.instance;
				if (isBroken)
				{					
					return cl.Get("text_inventoryflyoverbroken");
				}
				if (_bf == baseBF)
				{
					return cl.Get("text_itemdamage_none");
				}
				// Damage above baseBF is shown in six steps: _bf 8 over baseBF 3 gives 5, so the
				// key is text_itemdamage_5. Differences above 6 show as 6, and a _bf below baseBF
				// clamps up to 1.
				int displayrange = Mathf.Clamp(_bf - baseBF, 1, 6);
				return cl.Get("text_itemdamage_" + displayrange);
			}
		}

		public bool isUnbreakable
		{
			get
			{
				// True if any of these holds: the definition is not IItemBreakable; it has an
				// exist/unbreakable effect whose level prereq this item's level meets; its baseBF
				// is below 1; or the active difficulty turns off WeaponDestruction. Evaluation
				// stops at the first true term, so the cast in the third term is only reached for
				// breakable definitions.
				return (!(baseitem is IItemBreakable) || (baseitem != null && baseitem.hasSpecificEffectWithPrereq("exist", "unbreakable", "", "level", level))  || ((baseitem as IItemBreakable).baseBF < 1) || (MCPIF.diff != null && !MCPIF.diff.WeaponDestruction));
			}
		}

		public string quality
		{
			get
			{
				if (baseitem is IItemBreakable)
				{
					// The caption key is built from baseBF; for example, baseBF 4 reads
					// text_basebfquality_4.
					return CraftyLocalization.Loca("text_basebfquality_" + baseBF);
				}
				else
				{
					return ("");
				}
			}
		}

		public bool isMagical
		{
			get {return _magical;}
			set {_magical=value;}
		}
		
		public bool isBroken
		{
			get {return _broken;}
			set {_broken=value;}
		}

		public bool isStackable
		{
			get { return _base.stackable; }
		}

		public bool isPersonal
		{
			// Personal either through the definition flag or through an exist/personal effect
			// whose level prereq this item meets.
			get { return (_base.personal || (baseitem.hasSpecificEffectWithPrereq("exist", "personal", "", "level", level)));}
		}

		public bool isQuest
		{
			get { return _base.quest; }
		}
		
		public int uses
		{
			get { return _uses; }
			set { _uses = value; }
		}

		public ItemDefinition baseitem
		{
			get { return _base; }
		}
		
		public int count
		{
			get { return _count; }
			set { _count = value; }
		}
		
		public EquipType	slot
		{
			get {
				// Unknown or unparseable slot strings, including a null slot, fall back to noequip
				// instead of throwing.
				EquipType _type = EquipType.noequip;
				try
				{
					_type = (EquipType)Enum.Parse(typeof(EquipType), _base.slot);				
				}
				
				
				catch (Exception) {}
				
				return _type;
			}
		}

		public Texture2D image
		{
			get
			{
				// Prefers an image registered as item art under the plain name, otherwise loads it
				// with the item/ path prefix.
				if (GlobalImgRepo.ContainsItem(_base.image))
				{
					return GlobalImgRepo.GetItem(_base.image);
				}
				else
				{
					return (GlobalImgRepo.Get("item/" + _base.image));
				}
			}
		}

		public string name
		{
			get
			{
				// Ids above 10000 use the localization keys of the id 10000 lower; for example,
				// 10042 reads item_42_sin.
				if (_base.id > 10000)
				{
					return CraftyLocalization.instance.Get("item_" + (_base.id - 10000) + "_sin");
				}
				return CraftyLocalization.instance.Get("item_" + _base.id + "_sin");
			}
		}

		public string plname
		{
			get
			{
				if (_base.id > 10000)
				{
					return CraftyLocalization.instance.Get("item_" + (_base.id - 10000) + "_plu");
				}
				return CraftyLocalization.instance.Get("item_" + _base.id + "_plu");
			}
		}

		public string desc
		{
			get
			{
				return CraftyLocalization.instance.Get("item_" + _base.id + "_desc");
			}
		}

		public int slots
		{
			get
			{
				// Each stack holds itemsPerStack pieces, and a partial stack still takes a slot.
				// Count 45 with 20 per stack gives 2 full stacks plus 1, so 3 slots. Non-stackable
				// items take one slot per piece.
				if (_base.stackable)
				{
					int s = _count / _base.itemsPerStack;
					if ((_count % _base.itemsPerStack) > 0)
					{
						s++;
					}
					return s;
				}
				else
				{
					return _count;
				}
			}
		}

		private void writeToLog(string txt)
		{
			MCPIF.LogDiceroll(txt, ConsoleLogType.general);
		}

		public bool checkBF()
		{
			int dummy = 0;
			return (checkBF(ref dummy));
		}

		/// <summary>
		/// Rolls a fresh Dice(6, 0, 2) and returns true, meaning the item breaks, when the roll is
		/// not above the current break value. A higher _bf therefore makes breaking more likely.
		/// The roll is handed back through res and written to the dice log.
		/// </summary>
		public bool checkBF(ref int res)
		{
			Dice d = new Dice(6, 0, 2);
			res = d.roll();
			bool r = (res <= _bf);
			writeToLog(String.Format("Check BF on {0} (BF {1}): Threw {2}, so {3}", name, _bf, res, r ? "broken" : "success"));
			return (r);
		}

		/// <summary>
		/// Any target name containing inventory accepts every item. Otherwise the item needs a real
		/// slot, and the puppet map must list the target with exactly that slot type.
		/// </summary>
		public bool canEquipOn(string targetslot)
		{
			if (targetslot.Contains("inventory"))
			{
				return (true);
			}
			if (slot == EquipType.noequip)
			{
				return (false);
			}
			if (!GlobalSettings.charset.puppet.ContainsKey(targetslot))
			{
				return (false);
			}
			if (GlobalSettings.charset.puppet[targetslot] != slot)
			{
				return (false);
			}
			return (true);
		}


		/// <summary>
		/// This constructor leaves _base unset, so itemid must be assigned before any property that
		/// reads the definition is used.
		/// </summary>
		public Item()
		{
			_count = 1;
			_bf = 0;
			recognized = false;
			varusestype = "";
			level = 0;
			_uses = 0;
		}

		public Item(int _itemid)
		{
			_itemrep = -1;
			_count = 1;
			_broken = false;
			// Order matters here. itemid resolves the definition that executeOnSpawn reads, and
			// spawn effects may set level. isUnbreakable checks that level before BF takes baseBF.
			itemid = _itemid;
			level = 0;
			recognized = false;
			varusestype = "";
			executeOnSpawn();
			BF = baseBF;
		}

		/// <summary>
		/// Applies the definition's spawn effects to this instance; a later effect of the same type
		/// overwrites an earlier one. An expire effect sets expiry to the current time plus
		/// duration hours, so duration 24 means one day from now.
		/// </summary>
		public void executeOnSpawn()
		{
			List<ItemEffect> es = _base.getByCondition(new string[] { "spawn" });
			foreach (ItemEffect e in es)
			{
				if (e.type == "uses")
				{
					_uses = e.mod;
				}
				if (e.type == "level")
				{
					level = e.mod;
				}
				if (e.type == "varusestype")
				{
					varusestype = e.which;
				}
				if (e.type == "expire")
				{
					expires = new PRIVIVANTime(MCPIF.currentTimeL + (PRIVIVANTime.oneHourLong * e.duration));
				}
			}	
		}

		public Item(Item copyfrom)
		{
			_itemrep = copyfrom._itemrep;
			_count = copyfrom._count;
			_broken = copyfrom._broken;
			_uses = copyfrom._uses;
			itemid = copyfrom.itemid;	// assures refernece in ItemDefinition is copied, too
			// Must run after itemid, because the BF setter consults baseBF; a copied 0 becomes the
			// definition's baseBF for breakable items.
			BF = copyfrom.BF;
			recognized = copyfrom.recognized;
			level = copyfrom.level;
			varusestype = copyfrom.varusestype;
			// Copied after itemid so the source item's flag replaces the one the itemid setter
			// took from the definition.
			_magical = copyfrom._magical;
			_expire = copyfrom._expire;
		}

		public override string ToString ()
		{
			return (String.Format("[Item {0} (ID {1}), Uses {2}, Count {3}, broken {4}, BF {5}, level {6}, varusestype {7}]", name, baseitem.id, _uses, _count, _broken, BF, level, varusestype));
		}

		public string[] GetTooltip(PlayerCharacter pc = null)
		{
			// Returns two strings. The first is the title: the plural name only for stackable
			// items with a count above 1. The second is a body of stat lines, protections, state
			// flags, quality and weight. pc only adds the KK-based damage bonus.
			string result = String.Empty;
			CraftyLocalization cl = CraftyLocalization.instance;
			if (isStackable)
			{
				if (count > 1)
				{
					result += plname;
				}
				else
				{
					result += name;
				}
			}
			else
			{
				result = name;
			}

			string extrainfo = "";
			

			ItemEffect eff;
			if (baseitem is WeaponDefinition)
			{
				WeaponDefinition weapon = baseitem as WeaponDefinition;
				int kkbonus = 0;
				string kkbonusline = "";
				// Without a character, the KK bonus stays 0 and no bonus line is added.
				if (pc != null)
				{
					kkbonus = weapon.kkmod(pc.attr("KK", false));
					kkbonusline = cl.Get("text_inventoryweaponkkmod", kkbonus);
				}
				
				string dmgdisp = "";
				// damagedisplay 0 shows the damage range shifted by the bonus. Other values show
				// the damage text with the signed bonus appended: bonus 2 adds " +2", bonus -1
				// adds " -1".
				if (MCPIF.cp.damagedisplay == 0)
				{
					dmgdisp = cl.Get("text_inventoryweapondamagerange", weapon.damage.rangeL + kkbonus, weapon.damage.rangeU + kkbonus);
				}
				else
				{
					dmgdisp = weapon.damage.ToString();
					if (kkbonus > 0)
					{
						dmgdisp = dmgdisp + " +" + kkbonus;
					}
					else if (kkbonus < 0)
					{
						dmgdisp = dmgdisp + " " + kkbonus;
					}
				}
				extrainfo += cl.Get("text_inventoryweaponinfo", dmgdisp, weapon.at, weapon.pa, cl.Get("text_" + SkillDefinition.skills[weapon.skill].langid));
				// The KK scaling line appears only for weapons with a kkfrom above 0; the
				// character's own bonus line is added only when that bonus is nonzero.
				if (weapon.kkfrom > 0)
				{
					extrainfo += "\n" + cl.Get("text_inventoryweaponinfokk", weapon.kkfrom, weapon.kkevery);
					if (kkbonus != 0)
					{
						extrainfo += "\n" + kkbonusline;
					}
				}
			}
			else if (baseitem is ArmorDefinition)
			{
				ArmorDefinition armor = baseitem as ArmorDefinition;
				extrainfo += cl.Get("text_inventoryarmorinfo", armor.armor, (armor.at), (armor.pa));
			}

			// An empty on and which act as wildcards, so the first protectcold effect under any
			// trigger is shown.
			eff = baseitem.getSpecificEffect("", "protectcold", "");
			if (eff != null)
			{
				extrainfo += "\n" + cl.Get("text_inventoryprotectcold", eff.mod);
			}
			eff = baseitem.getSpecificEffect("", "protectwet", "");
			if (eff != null)
			{
				extrainfo += "\n" + cl.Get("text_inventoryprotectwet", eff.mod);
			}

			if (isMagical)
			{
				extrainfo += "\n" + cl.Get("text_inventoryflyovermagical");
			}

			if (isBroken)
			{
				extrainfo += "\n" + cl.Get("text_inventoryflyoverbroken");
			}
			else if (BF > baseBF && baseitem is IItemBreakable)
			{
				extrainfo += "\n" + bfcaption;
			}

			if (baseitem is IItemBreakable)
			{
				extrainfo += "\n" + quality;
			}

			// Separates the optional lines above from the weight line, which is always present; a
			// total weight line follows for counts above 1.
			if (extrainfo != "")
			{
				extrainfo += "\n";
			}
			extrainfo += cl.Get("text_inventoryiteminfo", cl.GetWeight(baseitem.weight));
			
			if (count > 1)
			{
				extrainfo += "\n" + cl.Get("text_inventoryiteminfototal", cl.GetWeight(baseitem.weight * count));
			}
			// Turns [hl] highlight markup in the localized text into color tags.
			extrainfo = extrainfo.Replace("[hl]", "[FF0000]").Replace("[/hl]", "[-]");

			return (new string[2]{result, extrainfo});
		}

		// for what = 0 basis, 1 stats, 2 effects
		public string GetSpecialInfo(int which, PlayerCharacter pc = null)
		{
			// For weapons, which 1 gives damage with at and pa, which 2 gives the skill name, and
			// any other value gives the KK scaling line when kkfrom is above 0. Armors contribute
			// only for which 1. With which 2, the protectcold and protectwet values are then
			// appended for every item type.
			string result = "";
			CraftyLocalization cl = CraftyLocalization.instance;
			if (baseitem is WeaponDefinition)
			{
				WeaponDefinition weapon = baseitem as WeaponDefinition;
				if (which == 1)
				{
					int kkbonus = 0;
					if (pc != null)
					{
						kkbonus = weapon.kkmod(pc.attr("KK", false));
					}

					string dmgdisp = "";
					if (MCPIF.cp.damagedisplay == 0)
					{
						dmgdisp = cl.Get("text_inventoryweapondamagerange", weapon.damage.rangeL + kkbonus, weapon.damage.rangeU + kkbonus);
					}
					else
					{
						dmgdisp = weapon.damage.ToString();
						if (kkbonus > 0)
						{
							dmgdisp = dmgdisp + " +" + kkbonus;
						}
						else if (kkbonus < 0)
						{
							dmgdisp = dmgdisp + " " + kkbonus;
						}
					}
					result = cl.Get("text_iteminfoweaponinfo_1", dmgdisp, weapon.at, weapon.pa);
				}
				else if (which == 2)
				{
					result = cl.Get("text_iteminfoweaponinfo_2", cl.Get("text_" + SkillDefinition.skills[weapon.skill].langid));
				}
				else if (weapon.kkfrom > 0)
				{
					result = cl.Get("text_iteminfoweaponinfo_3", weapon.kkfrom, weapon.kkevery);
				}
				else
				{
					result = "";
				}
			}
			else if (baseitem is ArmorDefinition)
			{
				ArmorDefinition armor = baseitem as ArmorDefinition;
				if (which == 1)
				{
					result += cl.Get("text_iteminfoarmorinfo_1", armor.armor, (armor.at), (armor.pa));
				}
			}

			if (which == 2)
			{
				ItemEffect eff = baseitem.getSpecificEffect("", "protectcold", "");
				if (eff != null)
				{
					result += cl.Get("text_inventoryprotectcold", eff.mod) + "\n";
				}
				eff = baseitem.getSpecificEffect("", "protectwet", "");
				if (eff != null)
				{
					result += cl.Get("text_inventoryprotectwet", eff.mod);
				}
			}
			return (result);
		}
	}
}
