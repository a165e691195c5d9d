/*
 * Player-side character model that adds slot-based inventory, skill and spell tables, hunger and
 * thirst, item use, level-up and XML save/load on top of Character. The inventory dictionary holds
 * backpack slots inventory01 to inventory21 plus one slot per key of
 * GlobalSettings.charset.puppet. Most inventory edits end in inventoryChanged, which runs
 * sanitycheck to rebuild item effects and derived attributes (KO, AU, MR, AT/PA, FK), then
 * recomputes carried weight and BP. Checks combine attributes, skill values and modifiers from
 * effects, items and party members, roll through Dice and log via MCPIF. Level-up runs in order:
 * startLevelup creates the LUInfo the raise methods need, and finalizeLevelup clears it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Text.RegularExpressions;
using System.IO;
using System.Xml.Serialization;
using System.Linq;

namespace PRIVIVAN.Model
{
	/// <summary>
	/// Saved by saveCharacter through XmlSerializer. Members marked XmlIgnore (charpicTex,
	/// groupedEffect, god, DidIgnoreItems) are not written; doLoad and sanitycheck rebuild them,
	/// and god is derived from the Gottheit attribute.
	/// </summary>
	[Serializable]
	public class PlayerCharacter : Character
	{
		/// <summary>
		/// Inventory key of the wielded weapon. AT/PA selection, weapon damage, two-handed and
		/// poison rules, full-weight counting and DamageWeapon all look the weapon up under this
		/// key.
		/// </summary>
		public const string inventorySlotWeapon = "weapon";
		/// <summary>
		/// Backpack keys are this prefix plus a two-digit number ("inventory" + i.ToString("D2")).
		/// Many methods treat any key containing the prefix as "not equipped", so a puppet key
		/// containing it would be handled as a backpack slot.
		/// </summary>
		public const string inventoryLeftSlotsPrefix = "inventory";

		#region Characterattribs
		/// <summary>
		/// Keyed by skill name. Only skills whose SkillDefinition type is not standard live here;
		/// compatWeaponSkills enforces this split on load.
		/// </summary>
		public SerializableStringDictionary<WeaponSkill> weaponskills;
		/// <summary>
		/// Holds the standard-type skills from SkillDefinition.skills. skillval and checkSkill
		/// throw NotSupportedException for keys that are missing here.
		/// </summary>
		public SerializableStringDictionary<StandardSkill> skills;
		/// <summary>
		/// Spell values keyed by spell name. For magic-capable classes, compatMagicSkills keeps
		/// this in step with SkillDefinition.magicskills on load.
		/// </summary>
		public SerializableStringDictionary<MagicSkill> magicskills;
		/// <summary>
		/// The key set is fixed once initInventory and sanitycheck have run. A null value means the
		/// slot is empty; methods assign null rather than removing keys.
		/// </summary>
		public SerializableStringDictionary<Item> inventory;
		
		/// <summary>
		/// Entries have the form "reason: amount", written by awardXP. The parameterless
		/// constructor leaves this null, so awardXP creates the list on first use.
		/// </summary>
		public List<string> xplog;
        /// <summary>
        /// Ids recorded by addUniqueWonder and queried by hadUniqueWonder. Add does not check for
        /// duplicates, so an id can appear more than once.
        /// </summary>
        public List<int> receivedwonders;

        public BCAData charsetup;

		protected string _sname;
		protected string _name;
		protected string _charpic;
		public bool escaped = false;

		protected int _id;
		protected int _charpicid = 0;

		public Gender geschlecht;
		public CharacterClass klasse;
		//Calculated around here
		protected string _cweaponskill;
		
		/// <summary>
		/// Cached total weight. Only updateInventoryWeight writes it, so it is stale between an
		/// inventory edit and the next inventoryChanged call.
		/// </summary>
		protected int _invweight = 0;
		public bool isCompanion = false;

		/// <summary>
		/// Set by the name and picture setters and by dealDamage. It is cleared only by reading the
		/// changed property.
		/// </summary>
		protected bool _datachange;
		/// <summary>
		/// Snapshot of the inventory keys, built the first time sanitycheck runs and reused
		/// afterwards. doLoad, getItemCount, removeItemFromInventory and the other invkeys loops
		/// depend on sanitycheck having run first; otherwise they iterate a null array.
		/// </summary>
		private string[] invkeys;
		public string campDuty;
		public int magicUses;
		public int birthday;
		/// <summary>
		/// Null outside a level-up. startLevelup sets it and finalizeLevelup clears it; every raise
		/// method checks it before doing anything.
		/// </summary>
		private LUInfo levelupinfo;
		/// <summary>
		/// Number of backpack slots. Slot loops run from 1 to this value inclusive, giving keys
		/// inventory01 to inventory21.
		/// </summary>
		private int invSlotCount = 21;

        /// <summary>
        /// XmlSerializer needs a parameterless constructor, and saveCharacter serializes this type.
        /// This path creates only empty slots, caches and setup data; attributes, skills and xplog
        /// are expected to come from the deserialized data.
        /// </summary>
        public PlayerCharacter()
            : base(true)
        {
            receivedwonders = new List<int>();
            // For both party caches, -1 means "not computed yet". canMoveParty and needCarry fill
            // them lazily, and resetCached puts them back to -1.
            _partyCanmoveCached = -1;
            _partyNeedcarryCached = -1;
            initInventory();
            charsetup = new BCAData();
            _charpicid = 0;
        }

		/// <summary>
		/// Rebuilds the dictionary from scratch. Backpack slots are added first, then one empty
		/// slot per puppet key. When GlobalSettings.charset is null, only the 21 backpack slots
		/// exist.
		/// </summary>
		private void initInventory()
        {
			inventory = new SerializableStringDictionary<Item>();
			for (int x = 1; x <= invSlotCount; x++)
            {
				inventory.Add ( string.Format("inventory{0:D2}", x), null );
			}
            if(GlobalSettings.charset!=null)
    			foreach(string ps in GlobalSettings.charset.puppet.Keys)
    			{
    				inventory.Add(ps, null);
    			}
		}

		/// <summary>
		/// Gives a new character its starting attribute values and fresh skill, spell and
		/// weapon-skill tables from SkillDefinition. The base constructor call with false happens
		/// before this runs.
		/// </summary>
		private void init(string sn, string n)
		{
			initInventory();
			// XP starts at 0, so BaseSettings.getLevel(0) decides the first level reported by
			// EffectiveLevel and levelupAvailable.
			attribs.Add("XP", new Attribute(0));
			attribs.Add("Geld", new Attribute(0));
			// Gottheit is the stored backing value of the god property. The starting value of 1
			// reads back as (GodChoice)23.
			attribs.Add("Gottheit", new Attribute(1));
			attribs.Add ( "size", new Attribute( 180 ) );
			attribs.Add ( "weight", new Attribute( 3000 ) );
			attribs.Add ( "hunger", new Attribute( 20 ) );
			attribs.Add ( "thirst", new Attribute( 100 ) );
			attribs.Add ( "AG", new Attribute( 7 ) );
			attribs.Add ( "HA", new Attribute( 7 ) );
			attribs.Add ( "RA", new Attribute( 7 ) );
			attribs.Add ( "GG", new Attribute( 7 ) );
			attribs.Add ( "TA", new Attribute( 7 ) );
			attribs.Add ( "NG", new Attribute( 7 ) );
			attribs.Add ( "JZ", new Attribute( 7 ) );
			attribs.Add ( "AU", new Attribute( 20 ) );
			birthday = 1;

			skills = new SerializableStringDictionary<StandardSkill>();
			SkillDefinition.initStandardSkills(skills);
			
			magicskills = new SerializableStringDictionary<MagicSkill>();
			SkillDefinition.initSpells(magicskills);
			
			weaponskills = new SerializableStringDictionary<WeaponSkill>();
			SkillDefinition.initWeaponSkills(weaponskills);
			
			geschlecht = Gender.m;
			klasse = new CharacterClass(CharClass.zwerg.ToString(), 0);
			
			_sname = sn;
			_name = n;
			_invweight = 0;
			charsetup = new BCAData();
		}

		/// <summary>
		/// Constructor for new characters: takes the short name and the long name. Unlike the
		/// parameterless path, it runs init, so attributes and skills exist right away.
		/// </summary>
		public PlayerCharacter(string sn, string n)
            : base(false)
        {
            receivedwonders = new List<int>();
            xplog = new List<string>();
			init(sn, n);
		}
		#endregion

        /// <summary>
        /// Long display name. Setting it marks the character as changed.
        /// </summary>
        public string longname
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
                _datachange = true;
                
            }
        }

        /// <summary>
        /// Short name used in every log line and in the save file name. Setting it marks the
        /// character as changed.
        /// </summary>
        public override string shortname
        {
            get
            {
                return _sname;
            }
            set
            {
                _sname = value;
                _datachange = true;
            }
        }

        /// <summary>
        /// Picture path that doLoad resolves to charpicTex. Setting it marks the character as
        /// changed.
        /// </summary>
        public string charpic
        {
            get
            {
                return _charpic;
            }
            set
            {
                _charpic = value;
                _datachange = true;
            }
        }

        /// <summary>
        /// Unlike the name setters, this setter does not set _datachange, so reading changed does
        /// not report an edit made here.
        /// </summary>
        public int charpicid
        {
            get
            {
                return _charpicid;
            }
            set
            {
                _charpicid = value;
            }
        }

        /// <summary>
        /// Read-only alias that returns the same value as charpicid.
        /// </summary>
        public int battletexture
        {
            get
            {
                return _charpicid;
            }
        }

        public string uniqueid { get; set; }

        /// <summary>
        /// Not serialized itself. It maps to attribs["Gottheit"] with an offset of 22 in both
        /// directions: setting (GodChoice)25 stores 3, and a stored 3 reads back as 25.
        /// </summary>
        [XmlIgnore]
        public GodChoice god
        {
            get
            {
                return (GodChoice)(attribs["Gottheit"].val + 22);
            }
            set
            {
                attribs["Gottheit"].val = (int)value - 22;
            }
        }

        /// <summary>
        /// Read-and-clear flag. The first read after a change returns true and resets it, so a
        /// second reader sees false until the next change.
        /// </summary>
        public bool changed
        {
            get
            {
                if (_datachange)
                {
                    _datachange = false;
                    return true;
                }
                return false;
            }
        }

        public int id
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
            }
        }

        public int atbase
        {
            // The three attributes are summed and divided by 5 before rounding. For example MU 12,
            // GE 11 and KK 13 give 36/5 = 7.2, so the base is 7. pabase and fkbase follow the same
            // pattern with their own attributes.
            get { return Mathf.RoundToInt((attr("MU") + attr("GE") + attr("KK")) / 5f); }
        }

        public int pabase
        {
            get { return Mathf.RoundToInt((attr("IN") + attr("GE") + attr("KK")) / 5f); }
        }

        public int fkbase
        {
            get { return Mathf.RoundToInt((attr("IN") + attr("FF") + attr("KK")) / 5f); }
        }

        /// <summary>
        /// FK is returned when the current weapon skill is ranged. Both values come from
        /// updateATPA, so they reflect the weapon as of the last sanitycheck.
        /// </summary>
        public int currat
        {
            get
            {
                if (isRangedWeapon)
                    return attr("FK");
                return attr("AT");
            }
        }

        public int currpa
        {
            get { return attr("PA"); }
        }

        public override int evadeTarget
        {
            // Clamped so the target never drops below 1. For example pabase 8 with a BE effect of
            // 9 gives max(1, -1) = 1.
            get { return Mathf.Max(1, pabase - getEffect("BE")); }
        }

        public string class_langkey
        {
            get { return klasse.langkey(geschlecht); }
        }

        /// <summary>
        /// Level implied by current XP. It can be above the stored level until a level-up is
        /// finished.
        /// </summary>
        public int EffectiveLevel
        {
            get { return BaseSettings.getLevel(attr("XP")); }
        }

        public override bool isDead
        {
            get { return hasDurableEffect("dead"); }
        }

        public override bool canDoMagic
        {
            get { return klasse.candomagic; }
        }

        public bool levelupAvailable
        {
            // True when XP points to a higher level than the stored one. startLevelup applies the
            // same test and throws when it fails.
            get { return level < BaseSettings.getLevel(attr("XP")); }
        }

        /// <summary>
        /// When a weapon is wielded, returns a new Dice copy of its damage with the weapon's KK
        /// modifier added to the modifier. Unarmed, it returns a fixed Dice(6, 0, 1). A copy is
        /// made so the weapon definition's own Dice is not changed.
        /// </summary>
        public Dice currentWeaponDamage
        {
            get
            {
                Item weap = inventory[inventorySlotWeapon];
                if (weap != null && weap.baseitem is WeaponDefinition)
                {
                    WeaponDefinition wdef = weap.baseitem as WeaponDefinition;
                    Dice dmg = new Dice(wdef.damage);
                    dmg.modifier = dmg.modifier + wdef.kkmod(attr("KK"));
                    return dmg;
                }
                return new Dice(6, 0, 1);
            }
        }

        public string currentWeaponSkill
        {
            get { return _cweaponskill; }
        }

        /// <summary>
        /// Depends on _cweaponskill, which only updateATPA sets. A weapon change is not reflected
        /// until sanitycheck or updateATPA runs.
        /// </summary>
        public bool isRangedWeapon
        {
            get { return _cweaponskill == "schusswaffen" || _cweaponskill == "wurfwaffen"; }
        }

        public int invweight
        {
            get { return _invweight; }
        }

        public int bp
        {
            get { return attr("BP"); }
        }

        /// <summary>
        /// Counts empty backpack slots only. Equipment slots are never counted.
        /// </summary>
        public int freeInvSlots
        {
            get
            {
                int free = 0;
                for (int i = 1; i <= invSlotCount; i++)
                {
                    if (inventory[inventoryLeftSlotsPrefix + i.ToString("D2")] == null)
                        free++;
                }
                return free;
            }
        }

        [XmlIgnore]
        public Texture2D charpicTex;

        /// <summary>
        /// Calls doSave on each durable effect, then points durableEffectStore at the live list so
        /// the serializer writes it. saveCharacter calls this right before serializing.
        /// </summary>
        public override void doSave()
        {
            foreach (DurableEffect effect in durableEffect)
            {
                effect.doSave();
            }
            durableEffectStore = durableEffect;
        }

        [XmlIgnore]
        public Dictionary<string, int> groupedEffect;
        [XmlIgnore]
        public int DidIgnoreItems { get; private set; }

        /// <summary>
        /// Restores a deserialized character. The steps are: rebind durable effects, rebuild
        /// derived state, migrate skill tables, load the portrait, convert and drop items, then
        /// fill defaults.
        /// </summary>
        public override void doLoad()
        {
            durableEffect = durableEffectStore;
            foreach (DurableEffect effect in durableEffect)
            {
                effect.pc = this;
                effect.doLoad();
            }

            // Has to come before the invkeys loops below. It runs sanitycheck, which builds
            // invkeys on first use, and then the weight and BP update.
            inventoryChanged();
            compatMagicSkills();
            compatSkills();
            compatWeaponSkills();

            // A null picture path is turned into "" so the asset lookups below get a string.
            if (_charpic == null)
                _charpic = "";

            charpicTex = null;
            // When the picture name, without extension, is in an asset bundle, the texture is
            // loaded from that bundle by file name. The bundle is then unloaded with false, so the
            // loaded texture stays in memory.
            if (ContentInfoLoader.Instance.IsAssetInAssetBundle(KGFUtility.RemoveFileExtension(_charpic), AssetType.Asset))
            {
                string abpath = ContentInfoLoader.Instance.FindAssetInAssetBundles(KGFUtility.RemoveFileExtension(_charpic), AssetType.Asset);
                Debug.Log("Loading charimage  '" + _charpic + "' from asset bundle '" + abpath + "'.");
                AssetBundle ab = AssetBundle.CreateFromFile(abpath);
                if (ab != null)
                {
                    string assetname = KGFUtility.RemoveFileExtension(KGFUtility.GetFileNameFromFilePath(_charpic));
                    charpicTex = ab.Load(assetname) as Texture2D;
                    ab.Unload(false);
                }
            }

            // Fallback order when no bundle texture was found: the gender-aware repository lookup,
            // then the same path without gender, then a gender-specific dummy image.
            if (charpicTex == null)
            {
                charpicTex = GlobalImgRepo.Get(_charpic, geschlecht);

                if (charpicTex == null)
                {
                    charpicTex = GlobalImgRepo.Get(charpic, false);
                    if (charpicTex == null)
                    {
                        charpicTex = GlobalImgRepo.Get("images/dummy_" + (geschlecht == Gender.w ? "fe" : "") + "male", false);
                    }
                }
            }
            // Items with itemid 133 get converted in two passes. First, a uses value of 0 becomes
            // 1. Then, if level is still 0, the uses value moves into level and uses resets. For
            // example uses 0 and level 0 become uses 1, then level 1 and uses 0.
            foreach (string slot in invkeys)
            {
                if (inventory[slot] != null && inventory[slot].itemid == 133)
                    if (inventory[slot].uses == 0)
                        inventory[slot].uses = 1;
            }
            // iteration two
            foreach (string slot in invkeys)
            {
                if (inventory[slot] != null && inventory[slot].itemid == 133)
                {
                    if (inventory[slot].level == 0 && inventory[slot].uses > 0)
                    {
                        inventory[slot].level = inventory[slot].uses;
                        inventory[slot].uses = 0;
                    }
                }

            }

            // Items with itemid 0 are removed from their slot. DidIgnoreItems keeps how many were
            // dropped during this load.
            DidIgnoreItems = 0;
            foreach (string slot in invkeys)
            {
                if (inventory[slot] != null && inventory[slot].itemid == 0)
                {
                    inventory[slot] = null;
                    DidIgnoreItems++;
                }
            }
            foreach (DurableEffect e in durableEffect)
            {
                e.pc = this;
            }
            // MR is recomputed from the loaded attributes, level and class instead of trusting the
            // saved value.
            attribs["MR"].val = calculateMR();

            // Characters without an id get a new GUID string, so every loaded character has a
            // non-empty uniqueid.
            if (string.IsNullOrEmpty(uniqueid))
                uniqueid = System.Guid.NewGuid().ToString();

            // Any stance outside 1 to 3 is reset to 2.
            if (battleStance < 1 || battleStance > 3)
                battleStance = 2;
        }

        /// <summary>
        /// Non-magic classes keep their spell table untouched. Otherwise, spells no longer in
        /// SkillDefinition are removed, and missing ones are added with the class start value or
        /// -19. Keys are collected before removal because changing a dictionary while enumerating
        /// it throws.
        /// </summary>
        private void compatMagicSkills()
        {
            if (!klasse.candomagic)
                return;
            string logmsg = "";
            List<string> todel = new List<string>();
            foreach (string key in magicskills.Keys)
            {
                if (!SkillDefinition.magicskills.ContainsKey(key))
                {
                    todel.Add(key);
                }
            }
            foreach (string key in todel)
            {
                logmsg += "Removing magic skill " + key + "\n";
                magicskills.Remove(key);
            }

            // Indexing by klasse.id throws when the class is not in the repository. This only
            // happens if a spell actually needs checking, since the early return above skips
            // non-magic classes.
            CharacterClass repo = CharacterClass.repo[klasse.id];
            foreach (string key in SkillDefinition.magicskills.Keys)
            {
                if (!magicskills.ContainsKey(key))
                {
                    logmsg += "Adding magic skill " + key + "\n";
                    MagicSkill newsk = new MagicSkill();
                    newsk.skillname = key;
                    if (repo.startspell.ContainsKey(key))
                        newsk.val = repo.startspell[key];
                    else
                        newsk.val = -19;
                    magicskills.Add(key, newsk);
                }
            }

            if (logmsg != "")
                Debug.Log("Modifying MagicSkill set of " + shortname + ":\n" + logmsg);
        }

        /// <summary>
        /// Keeps the standard-skill table in step with SkillDefinition. It drops unknown keys and
        /// keys whose type is no longer standard, then adds missing standard skills with the class
        /// start value or -19. The changes are logged in one Debug.Log message.
        /// </summary>
        private void compatSkills()
        {
            string logmsg = "";
            List<string> todel = new List<string>();
            foreach (string key in skills.Keys)
            {
                if (!SkillDefinition.skills.ContainsKey(key) || SkillDefinition.skills[key].sktype != BaseType.standard)
                {
                    todel.Add(key);
                }
            }
            foreach (string key in todel)
            {
                logmsg += "Removing standard skill " + key + "\n";
                skills.Remove(key);
            }

            CharacterClass repo = CharacterClass.repo[klasse.id];
            foreach (string key in SkillDefinition.skills.Keys)
            {
                if (SkillDefinition.skills[key].sktype == BaseType.standard)
                {
                    if (!skills.ContainsKey(key))
                    {
                        logmsg += "Adding standard skill " + key + "\n";
                        StandardSkill newsk = new StandardSkill();
                        newsk.skillname = key;
                        if (repo.startskill.ContainsKey(key))
                            newsk.val = repo.startskill[key];
                        else
                            newsk.val = -19;
                        skills.Add(key, newsk);
                    }
                }
            }

            if (logmsg != "")
                Debug.Log("Modifying Skill set of " + shortname + ":\n" + logmsg);
        }

        /// <summary>
        /// Mirror of compatSkills for weapon skills. Here a key belongs when its SkillDefinition
        /// type is anything but standard. New entries take their start value from repo.startskill,
        /// the same table used for standard skills.
        /// </summary>
        private void compatWeaponSkills()
        {
            string logmsg = "";
            List<string> todel = new List<string>();
            foreach (string key in weaponskills.Keys)
            {
                if (!SkillDefinition.skills.ContainsKey(key) || SkillDefinition.skills[key].sktype == BaseType.standard)
                {
                    todel.Add(key);
                }
            }
            foreach (string key in todel)
            {
                logmsg += "Removing weaponskill " + key + "\n";
                weaponskills.Remove(key);
            }

            CharacterClass repo = CharacterClass.repo[klasse.id];
            foreach (string key in SkillDefinition.skills.Keys)
            {
                if (SkillDefinition.skills[key].sktype != BaseType.standard && !weaponskills.ContainsKey(key))
                {
                    logmsg += "Adding weaponskill " + key + "\n";
                    WeaponSkill newsk = new WeaponSkill();
                    newsk.skillname = key;
                    if (repo.startskill.ContainsKey(key))
                        newsk.val = repo.startskill[key];
                    else
                        newsk.val = -19;
                    // Only positive start values give an AT bonus, equal to half the value rounded
                    // up. Value 5 gives atbonus 3, value 4 gives 2. Zero or negative values leave
                    // the bonus at its default.
                    if (newsk.val > 0)
                        newsk.atbonus = Mathf.CeilToInt(newsk.val / 2f);
                    weaponskills.Add(key, newsk);
                }
            }

            if (logmsg != "")
                Debug.Log("Modifying WeaponSkill set of " + shortname + ":\n" + logmsg);
        }

		/// <summary>
		/// Adds the amount to the XP attribute without any level check; callers use
		/// levelupAvailable for that. It also appends a "reason: amount" line to xplog and writes
		/// to the XP console log.
		/// </summary>
		public void awardXP(string reason, int amount)
		{
			attribs["XP"].val += amount;
			if( xplog == null )
            {
                xplog = new List<string>();
			}
			xplog.Add( string.Format("{0}: {1}", reason, amount) );
			MCPIF.LogDiceroll(string.Format("{0} received {1} XP: {2}", shortname, amount, reason), ConsoleLogType.xplog);
		}
		
		/// <summary>
		/// Throws RPGException("twohanded") when a two-handed weapon goes into the weapon slot
		/// while a shield is worn, or a shield goes in while a two-handed weapon is wielded. The
		/// swap partner is checked separately by the caller.
		/// </summary>
		private void checkTwohanded (Item itm, string pos)
		{
			if (pos == inventorySlotWeapon && itm.baseitem.twohanded && inventory ["shield"] != null)
			{
				throw new RPGException ("twohanded", new object[] {itm});
			}
			if (pos == "shield" && (inventory [inventorySlotWeapon] != null) && inventory [inventorySlotWeapon].baseitem.twohanded)
			{
				throw new RPGException ("twohanded", new object[] {itm});
			}
		}
		
        /// <summary>
        /// Swaps the contents of two slots after checking both directions of the swap. Unknown
        /// slots or an empty source slot throw NotSupportedException, and rule violations throw
        /// RPGException. No slot changes unless every check passes. Returns true when an item came
        /// back into oldpos.
        /// </summary>
        public bool moveInventoryItem(string oldpos, string newpos)
        {
			Item sItm = null;
			if ( ! inventory.TryGetValue(oldpos, out sItm) )
			{
				throw new NotSupportedException( "Trying to move item from " + oldpos + " to " + newpos + ", but " + oldpos + " is unknown" );
			}
			
			Item tItm = null;
			if ( ! inventory.TryGetValue(newpos, out tItm) )
			{
				throw new NotSupportedException( "Trying to move item from " + oldpos + " to " + newpos + ", but " + newpos + " is unknown" );
			}
			
			if ( sItm == null )
			{
				throw new NotSupportedException( "Trying to move item from " + oldpos + " to " + newpos + ", but there is no item at " + oldpos );
			}
			
			
			// Checks both directions: the moved item must fit newpos, and any displaced item must
			// fit oldpos. The error data carries the puppet slot definition of the slot that was
			// refused.
			if (!sItm.canEquipOn (newpos))
			{
				throw new RPGException ("slotrestriction", new object[]{sItm, GlobalSettings.charset.puppet [newpos]});
			}
			if (tItm != null && !tItm.canEquipOn (oldpos))
			{
				throw new RPGException ("slotrestriction", new object[]{tItm, GlobalSettings.charset.puppet [oldpos]});
			}
			
			// Class restrictions apply only when the destination is not a backpack slot. Any class
			// can carry any item, but can only equip what baseitem.canuse allows.
			if (!newpos.Contains (inventoryLeftSlotsPrefix) && !sItm.baseitem.canuse (klasse))
			{
				throw new RPGException ("classrestriction", new object[]{sItm, newpos});
			}
			if (!oldpos.Contains (inventoryLeftSlotsPrefix) && tItm != null && !tItm.baseitem.canuse (klasse))
			{
				throw new RPGException ("classrestriction", new object[]{tItm, oldpos});
			}
			
			
			checkTwohanded (sItm, newpos);
			if( tItm != null )
				checkTwohanded (tItm, oldpos);
			
			// Classes without poison use may not put into the weapon slot an item that carries a
			// poison type and has uses left. This applies to both the moved item and the displaced
			// one.
			if (!klasse.canUsePoison)
			{
				if (newpos == inventorySlotWeapon)
				{
					if (sItm.varusestype != "" && sItm.uses > 0)
						throw new RPGException ("poisonrestriction", new object[]{sItm, newpos});
				}
				if (oldpos == inventorySlotWeapon)
				{
					if (tItm != null && tItm.varusestype != "" && tItm.uses > 0)
						throw new RPGException ("poisonrestriction", new object[]{tItm, oldpos});
				}
			}
			
			// Assigned in this order, a move into an empty slot leaves null in oldpos. A move onto
			// an occupied slot is a full swap.
			inventory[newpos] = sItm;
			inventory[oldpos] = tItm;
			
			inventoryChanged ();
			return tItm != null;
		}
		
        /// <summary>
        /// Central refresh after any inventory edit. sanitycheck rebuilds effects and combat values
        /// first, and then weight and BP are recomputed from the new contents.
        /// </summary>
        public void inventoryChanged()
        {
            sanitycheck ();
			updateInventoryWeight ();
		}

		/// <summary>
		/// Skill value plus all effect modifiers for that key. Hidden durable effects are skipped
		/// here because getCheckModifier adds them when a check is rolled. An unknown key throws
		/// NotSupportedException.
		/// </summary>
		public int skillval(string key)
		{
			StandardSkill skill;
			if( ! skills.TryGetValue(key, out skill) )
			{
				throw new NotSupportedException( shortname + ": Unknown Character Skill " + key );
			}
			int modifier = 0;
            {
                int mods;
                for (int i = 0; i < effect.Count; i++)
                    if (effect[i].effects.TryGetValue(key, out mods))
                        if(!(effect[i] is DurableEffect) || !(effect[i] as DurableEffect).hidden)
                            modifier += mods;
            }
			
			return skill.val + modifier;
		}
		
		/// <summary>
		/// Uses a different formula per skill type. Ranged skills give fkbase plus the skill value.
		/// Melee skills give atbase plus atbonus when checkat is true, or pabase plus pabonus when
		/// it is false.
		/// </summary>
		public int weaponskillval(string key, bool checkat)
		{
			WeaponSkill skill;
			if( ! weaponskills.TryGetValue(key, out skill) )
			{
				throw new NotSupportedException( shortname + ": Unknown Character Weapon Skill " + key );
			}
			int t = 0;
			if( skill.type.sktype == BaseType.fernwaffe )
				t = (fkbase + skill.val);
			else if( checkat )
				t = (atbase + skill.atbonus);
			else
				t = (pabase + skill.pabonus);
			return t;
		}
		
		/// <summary>
		/// Unlike skillval, every effect modifier for the key is added, hidden durable effects
		/// included.
		/// </summary>
		public int spellval(string key)
		{
			MagicSkill skill;
			if( ! magicskills.TryGetValue(key, out skill) )
			{
				throw new NotSupportedException( shortname + ": Unknown Character Spell " + key );
			}
			int modifier = 0;
            {
                int mods;
                for (int i = 0; i < effect.Count; i++)
                    if (effect[i].effects.TryGetValue(key, out mods))
                        modifier += mods;
            }
			
			return skill.val + modifier;
		}

		public override string ToString()
		{
			return "[PlayerChar '" + shortname + "']";
		}

		/// <summary>
		/// Returns the first empty backpack slot in numeric order, or "" when all 21 are full.
		/// Callers test for "" instead of null.
		/// </summary>
		public string findFreeInventorySlot ()
		{
			for (int i=1; i<=invSlotCount; i++)
			{
				if (inventory [inventoryLeftSlotsPrefix + i.ToString ("D2")] == null)
					return inventoryLeftSlotsPrefix + i.ToString ("D2");
			}
			return "";
		}
		/// <summary>
		/// Searches only backpack slots. A slot matches when it holds the same itemid, has the same
		/// broken state, and its count is below itemsPerStack, so broken and intact items never
		/// share a stack.
		/// </summary>
		public string findNonfullItemStack (int itemid, bool isbroken = false)
		{
			for (int i=1; i<=invSlotCount; i++)
			{
				Item itm = inventory [inventoryLeftSlotsPrefix + i.ToString ("D2")];
				if (itm != null && itm.itemid == itemid && itm.isBroken == isbroken && itm.count < itm.baseitem.itemsPerStack)
					return inventoryLeftSlotsPrefix + i.ToString ("D2");
			}
			return "";
		}
		
		/// <summary>
		/// True only when both slots exist and hold the same itemid in the same broken state, and
		/// the item in pos1 is stackable and still below its stack limit. Only pos1's capacity
		/// matters, because pos2 is what gets poured into it.
		/// </summary>
		public bool checkStack (string pos1, string pos2)
		{
			if (!inventory.ContainsKey (pos1) || !inventory.ContainsKey (pos2))
				return false;
			Item s = inventory [pos1];
			Item t = inventory [pos2];
			return s != null && t != null &&
				s.itemid == t.itemid &&
				s.isStackable && s.baseitem.itemsPerStack > s.count &&
				s.isBroken == t.isBroken;
		}
		
		/// <summary>
		/// Moves as much of pos2's stack into pos1 as fits and returns how many stay in pos2. For
		/// example, with limit 20, pos1 at 15 and pos2 at 8, 5 move over and 3 remain. Unknown
		/// slots return 999; incompatible items return pos2's count, or 0 when pos2 is empty.
		/// </summary>
		public int stackItems (string pos1, string pos2)
		{
			if (!inventory.ContainsKey (pos1) || !inventory.ContainsKey (pos2))
				return 999;
			Item s = inventory [pos1];
			Item t = inventory [pos2];
			if (checkStack (pos1, pos2))
			{
				int diff = s.baseitem.itemsPerStack - s.count;
				if (diff >= t.count)
				{
					s.count += t.count;
					inventory [pos2] = null;
					return 0;
				}
				else
				{
					s.count += diff;
					t.count -= diff;
					return t.count;
				}
			}
			return t == null ? 0 : t.count;
		}
		
		/// <summary>
		/// Puts a traded or returned entry back into its original slot. When that slot holds the
		/// same stackable item, it tops up the stack. Any overflow, or any slot taken by a
		/// different item, goes to addToInventory(Item). With limit 20, an existing 15 and an
		/// incoming 8, the slot reaches 20 and 3 go elsewhere.
		/// </summary>
		public void addToInventory (ItemSet.ItemEntry ie)
		{
			// Goes over the carry limit throw RPGException("maxcarryweight") before anything is
			// changed. The Item overload repeats this check for the overflow.
			if (ie.item.weight + invweight > maxCarryWeight)
				throw new RPGException ("maxcarryweight");
			
			if (!inventory.ContainsKey (ie.originslot))
			{
				throw new NotSupportedException ("PC inventory doesn't contain target slot '" + ie.originslot + "'");
			}
			
			if( inventory [ie.originslot] != null )
			{
				Item existing = inventory [ie.originslot];
				if (existing.itemid == ie.item.itemid && existing.isStackable)
				{
					int diff = existing.baseitem.itemsPerStack - existing.count;
					if (diff >= ie.item.count)
					{
						existing.count += ie.item.count;
						inventoryChanged ();
						return;
					}
					else
					{
						existing.count += diff;
						ie.item.count -= diff;
						addToInventory (ie.item);
						return;
					}
				}
				else
				{
					addToInventory (ie.item);
					return;
				}
			}
			
			inventory [ie.originslot] = ie.item;
			inventoryChanged ();
		}
		
		/// <summary>
		/// Fills partial stacks of the same item and broken state first, then puts the rest into
		/// the first free backpack slot. When no slot is free, it throws NotImplementedException;
		/// counts already merged into stacks by that point stay merged.
		/// </summary>
		public void addToInventory (Item itm)
		{
			
			if (itm.weight + invweight > maxCarryWeight)
				throw new RPGException ("maxcarryweight");

			String target;
			if (itm.isStackable)
			{
				// Loops because one partial stack may not take everything. Each pass fills one
				// stack and looks again until the item is used up or no non-full stack is left.
				while (itm.count > 0)
				{
					target = findNonfullItemStack (itm.itemid, itm.isBroken);
					if (target == "")
						break;
					int diff = itm.baseitem.itemsPerStack - inventory [target].count;
					if (diff >= itm.count)
					{
						inventory [target].count += itm.count;
						itm.count = 0;
						inventoryChanged ();
						return;
					}
					else
					{
						inventory [target].count += diff;
						itm.count -= diff;
					}
				}

			}
			target = findFreeInventorySlot ();
			if (target != "")
			{
				if (itm.level > 0)
					Debug.Log ("Adding item with level " + itm.level);
				inventory [target] = itm;
			}
			else
				throw new NotImplementedException ("No more Space in the inventory of the character");
			inventoryChanged ();
		}
		
		/// <summary>
		/// Backpack slots, the weapon slot and the shield slot count at full weight. Every other
		/// equipped slot counts half, rounded down, so a worn item of weight 7 adds 3. BP is
		/// refreshed afterwards because it depends on this total.
		/// </summary>
		public void updateInventoryWeight()
		{
			_invweight = 0;
			foreach(string key in inventory.Keys)
			{
				Item itm = inventory[key];
				if( itm != null)
				{
					if( key.Contains(inventoryLeftSlotsPrefix) || key == inventorySlotWeapon || key == "shield")
					{
						_invweight += itm.weight;
					}
					else
					{
						_invweight += Mathf.FloorToInt(itm.weight/2);
					}
				}
			}
			updateBP();
		}
		
		/// <summary>
		/// Takes the current weapon skill from the wielded weapon's definition, or "waffenlos" when
		/// there is none or it is not a weapon. It writes FK and PA for ranged skills and AT and PA
		/// for melee skills. The skill name must exist in weaponskills, or the indexer throws.
		/// </summary>
		public void updateATPA()
		{
			Item weap = inventory[inventorySlotWeapon];
			_cweaponskill = "waffenlos";
			if( weap != null && weap.baseitem is WeaponDefinition )
				_cweaponskill = (weap.baseitem as WeaponDefinition).skill;

            // Ranged weapons use the weapon skill only for FK; PA falls back to the plain base
            // with no skill bonus.
            if (isRangedWeapon)
            {
                attribs["FK"].val = fkbase + this.weaponskills[_cweaponskill].val;
                attribs["PA"].val = pabase;
            }
            else
            {
                attribs["AT"].val = atbase + this.weaponskills[_cweaponskill].atbonus;
                attribs["PA"].val = pabase + this.weaponskills[_cweaponskill].pabonus;
            }
		}
		
		/// <summary>
		/// Adds BP with value 8 when the attribute is missing, then overwrites it with the limit
		/// that GlobalSettings.sys.GetBPLimit gives for the current KK and carried weight.
		/// </summary>
		private void updateBP ()
		{
			int kk = attr("KK");
			if (!attribs.ContainsKey ("BP"))
				attribs.Add ("BP", new Attribute ( 8 ) );
			attribs ["BP"].val = GlobalSettings.sys.GetBPLimit (kk, this.invweight).bp;
		}
		
		/// <summary>
		/// Carry limit grows linearly with KK, using the configured multiplier. addToInventory
		/// compares the item weight plus invweight against it.
		/// </summary>
		public int maxCarryWeight
		{
			get { return attr("KK") * GlobalSettings.sys.maxCarryWeightMultiplier; }
		}

		/// <summary>
		/// Rolls a standard skill against its three attributes. The modifier is the caller's mod
		/// plus checkbonus effects from the given items, the equipped items, hidden durable effects
		/// and party members. The skill value comes from skillval, which already includes visible
		/// effect modifiers.
		/// </summary>
		public Dice.SkillRoll checkSkill(string which, int mod, params Item[] useditems)
		{
			StandardSkill skill;
			if( ! skills.TryGetValue(which, out skill) )
			{
				throw new NotSupportedException("Unknown Skill " + which + " when trying to check against " + mod );
			}
			List<ItemEffect> conds = new List<ItemEffect>();
			foreach( Item itm in useditems )
				conds.AddRange(itm.baseitem.getByCondition("use"));
			
			int checkmod = getCheckModifier(which, conds);

			int check1 = attr( skill.type.attrib1 );
			int check2 = attr( skill.type.attrib2 );
			int check3 = attr( skill.type.attrib3 );
			int skillv = skillval( which );
			
			int totalmod = mod + checkmod;
			
			Dice.SkillRoll result = Dice.rollSkill( check1, check2, check3, skillv, mod+checkmod );
			// The zero section of "+#;-#;" is empty, so 3 prints as "+3", -2 as "-2" and 0 as
			// nothing in the log line.
			string modstr = totalmod.ToString("+#;-#;");
			MCPIF.LogDiceroll(string.Format("{0} check Skill {1}{8} (Value {9}) ({2}/{3}/{4}, {5}/{6}/{7}, Checkmod {10}, Personalmod {11}): ", shortname, which, skill.type.attrib1, skill.type.attrib2, skill.type.attrib3, check1, check2, check3, modstr, skillv, mod, checkmod) + string.Format("{0}/{1}/{2} = {3}", result.r1, result.r2, result.r3, result.res.ToString() ), ConsoleLogType.skill);
			return result;
		}

		/// <summary>
		/// Rolls a combined check whose value is derived from several skills. Each skill adds its
		/// value plus its own check modifier. The rolled value is the rounded-up average, capped by
		/// the lowest raw skill. The three attributes come from metaAttribs, so it needs at least
		/// three entries.
		/// </summary>
		public Dice.SkillRoll checkMetaSkill(string metaName, string[] metaSkills, string[] metaAttribs, int mod, params Item[] useditems)
		{
			int skillsum = 0;
			int minskill = 999;
			int modsum = 0;
			string preplog = "";
			List<ItemEffect> condsAll = new List<ItemEffect>();
			if(useditems!=null)
				foreach( Item itm in useditems ) condsAll.AddRange(itm.baseitem.getByCondition("use"));
			
			for( int i = 0; i < metaSkills.Length; i++ )
			{
				string sk = metaSkills[i];
				StandardSkill skill;
				if( ! skills.TryGetValue(sk, out skill) )
				{
					throw new NotSupportedException("Unknown Skill " + sk + " when trying to check Metaskills against " + mod );
				}
				if (skill.val < minskill)
					minskill = skill.val;
				// getCheckModifier appends to the list it receives, so each skill gets a fresh
				// copy of the item conditions. Otherwise, equipped bonuses would pile up from one
				// skill to the next.
				List<ItemEffect> condInstance = new List<ItemEffect>();
				condInstance.AddRange(condsAll);
				modsum = getCheckModifier(sk, condInstance);
				preplog += "Preparation skill " + sk + ", Value: " + ( skill.val + modsum) + " (" + skill.val + ")\n";
				skillsum += (skill.val + modsum);
			}
			// The cap is twice the lowest raw skill when that is positive, or the lowest skill
			// itself when it is negative. Skills 4 and 10 give an average of 7 and a cap of 8, so
			// 7. Skills 2 and 10 give an average of 6 and a cap of 4, so 4. Skills -3 and 5 give
			// an average of 1 and a cap of -3, so -3.
			int avskill = Mathf.Min(Mathf.Max(minskill*2, minskill), Mathf.CeilToInt( (skillsum*1.0f)/metaSkills.Length ));
			List<ItemEffect> condInstance2 = new List<ItemEffect>();
			condInstance2.AddRange(condsAll);
			int checkmod = getCheckModifier(metaName, condsAll);
			
			int check1 = attr( metaAttribs[0] );
			int check2 = attr( metaAttribs[1] );
			int check3 = attr( metaAttribs[2] );

			Dice.SkillRoll result = Dice.rollSkill( check1, check2, check3, avskill, mod+checkmod );
			MCPIF.LogDiceroll(string.Format("{0} check MetaSkill {1}{8:+#;-#;}(Value {9} Checkmod {10:+#;-#;0} personalmod {11:+#;-#;0}) ({2}/{3}/{4}, {5}/{6}/{7}): ", shortname, metaName, metaAttribs[0], metaAttribs[1], metaAttribs[2], check1, check2, check3, (mod+checkmod), avskill, mod, checkmod) + string.Format("{0}/{1}/{2} = {3}\n{4}", result.r1, result.r2, result.r3, result.res.ToString(), preplog), ConsoleLogType.skill);
			return result;
		}

		/// <summary>
		/// Rolls a spell and handles its cost outcome. Cost is forcecost when positive, otherwise
		/// the skill's own calculation with the spellcostmod effect. Too little current AE throws
		/// before rolling. On failure, or when forcefailure is set, the skill's fail handling runs
		/// and its text is added to the log.
		/// </summary>
		public override Dice.SkillRoll checkSpell(string which, int mod = 0, int adddata = 0, int forcecost = 0, bool forcefailure = false)
		{
			MagicSkill skill;
			if( ! magicskills.TryGetValue(which, out skill) )
			{
				throw new NotSupportedException( string.Format("Unknown Spell {0} when trying to check against {1}", which, mod) );
			}
			
			int cost;
			if (forcecost > 0)
				cost = forcecost;
			else
				cost = skill.calculateCost( getEffect("spellcostmod") );
			if (attr("cAE") < cost)
				throw new RPGException( string.Format("Not enough AE ({0}) to cast Spell {1}, cost {2}", attr("cAE"), which, cost), new object[]{attr("cAE"), which, cost} );
			
			string attr3 = skill.type.attrib3;
			// For this spell the third attribute is not fixed; adddata indexes
			// MagicEffect.Attributo.order to choose it.
			if( which == "chsteigern" )
				attr3 = MagicEffect.Attributo.order[adddata];
			
			int check1 = attr( skill.type.attrib1 );
			int check2 = attr( skill.type.attrib2 );
			int check3 = attr( attr3 );
			int skillv = spellval( which );
			
			int checkmod = getCheckModifier(which, new List<ItemEffect>());
			int totalmod = mod + checkmod;
			
			Dice.SkillRoll result = Dice.rollSkill( check1, check2, check3, skillv, totalmod );
			string modstr = totalmod.ToString("+#;-#;");
			string skillvstr = skillv.ToString();
			if(checkmod != 0) skillvstr += checkmod.ToString("+#;-#;0");
			string msg = string.Format("{0} check Spell {1}{8} (Value {9}) ({2}/{3}/{4}, {5}/{6}/{7}, Checkmod {10:+#;-#;}, Personalmod {11:+#;-#;}): ", shortname, which, skill.type.attrib1, skill.type.attrib2, attr3, check1, check2, check3, modstr, skillvstr, mod, checkmod);
			msg += string.Format( "{0}/{1}/{2} = {3}", result.r1, result.r2, result.r3, result.res.ToString() );
			// A successful roll with forcefailure set is changed to failure before fail handling,
			// so callers see a failed result.
			if (!result.isSuccess || forcefailure)
			{
				if (result.isSuccess)
				{
					result.res = Dice.RollResult.failure;
					msg += ", forced failure";
				}
				// Half the forced cost rounded up is passed on. forcecost 5 gives 3, and forcecost
				// 0 gives 0.
				msg += skill.fail(result, this, (forcecost+1)/2);
			}
			else if (forcecost > 0)
				msg += skill.forcedcost(this, forcecost);
			
			MCPIF.LogDiceroll( msg, ConsoleLogType.magic );
			return result;
		}
		
		/// <summary>
		/// Chooses the target value by name: "AT" and "PA" use the current combat values, "evade"
		/// uses evadeTarget, and a weapon-skill key uses weaponskillval. Any other name rolls
		/// against 0.
		/// </summary>
		public override Dice.SingleRoll checkWeapon(string which, int mod = 0, bool checkat = true)
		{
			int target;
			if (which == "AT") {
				target = currat;
			} else if (which == "PA") {
				target = currpa;
			} else if (which == "evade") {
				target = evadeTarget;
			} else if (weaponskills.ContainsKey (which)) {
				target = weaponskillval (which, checkat);
			} else {
				target = 0;
			}
			Dice.SingleRoll result = Dice.rollBattle( target, mod );
			
			string modstr = "";
			if (mod > 0)
				modstr = "+" + mod;
			else if (mod < 0)
				modstr = mod.ToString();
			MCPIF.LogDiceroll(string.Format("{0} check Single {1}{2} ({3}): ", shortname, which, modstr, target) + string.Format("{0} (Confirm: {1}) = {2}", result.roll, result.confirm, result.res.ToString()), ConsoleLogType.skill);
			return result;
		}

		#region Effects
		
		/// <summary>
		/// Filters the effect list down to item effects of one type. Because sanitycheck rebuilds
		/// the list, this reflects the equipment as of the last inventoryChanged.
		/// </summary>
		public List<ItemEffect> hasItemEffect(string type)
		{
			List<ItemEffect> res = new List<ItemEffect>();
			foreach( Effect e in effect)
			{
				if( e is ItemEffect )
				{
					ItemEffect iEff = e as ItemEffect;
					if( iEff.type == type)
					{
						res.Add(iEff);
					}
				}
			}
			return res;
		}
		
		/// <summary>
		/// Total check modifier from three sources. First, checkbonus item effects in inlist and on
		/// this character. Second, hidden durable effects. Third, checkbonusap effects of every
		/// character in this character's party part, this one included. Each contribution is
		/// logged.
		/// </summary>
		public int getCheckModifier( string checkOn, List<ItemEffect> inlist )
		{
			int modifier = 0;
			// This changes the caller's list, so callers that reuse a list across checks should
			// pass a copy.
			inlist.AddRange(hasItemEffect("checkbonus"));//Those are fine
			foreach( ItemEffect cond in inlist)
			{
				if( cond.type == "checkbonus" && cond.which == checkOn )
				{
					modifier += cond.mod;
					MCPIF.LogDiceroll("check " + checkOn + " modified by " + cond.mod + " from " + "item " + cond.ofitem.name, ConsoleLogType.effect);
				}
			}
			foreach( DurableEffect effect in durableEffect )
			{
				int mods;
				if (effect.hidden)
					if (effect.effects.TryGetValue(checkOn, out mods))
					{
						modifier += mods;
						MCPIF.LogDiceroll("check " + checkOn + " modified by " + mods + " from hidden durableEffect " + effect.intname, ConsoleLogType.effect);
					}
			}
			// Party bonuses apply only when MCPIF.cp finds a party part for this character; -1
			// means none, and the section is skipped.
			int ppI = MCPIF.cp.getPartypartForCharacter(this);
			if( ppI != -1 )//actively carried effects
			{
				PartyPart pp = MCPIF.cp.partypart[ ppI];
				List<ItemEffect> condItems = new List<ItemEffect>();
				foreach( PlayerCharacter pc in pp.character )
				{
					condItems.AddRange( pc.hasItemEffect("checkbonusap") );
				}
				foreach( ItemEffect cond in condItems)
				{
					if( cond.which == checkOn )
					{
						modifier += cond.mod;
						MCPIF.LogDiceroll("check " + checkOn + " modified by item " + cond.mod + " from " + "activeparty-item " + cond.ofitem.name, ConsoleLogType.effect);
					}
				}
			}
			return modifier;
		}
		
		/// <summary>
		/// Sums stack counts of matching items. Equipped slots are included only when includeWorn
		/// is true. removeItemFromInventory uses this for its pre-check.
		/// </summary>
		public int getItemCount(int itemid, bool includeWorn = false)
		{
			int count = 0;
			foreach( string key in invkeys )
			{
				if( includeWorn || key.Contains(PlayerCharacter.inventoryLeftSlotsPrefix))
				{
					Item itm = inventory[key];
					if( itm != null && itm.itemid == itemid )
					{
						count+= itm.count;
					}
				}
			}
			return count;
		}
		
		protected int _partyCanmoveCached;
		protected int _partyNeedcarryCached;
		
		/// <summary>
		/// Computed once from durable effects and then cached. A blocking effect added later is not
		/// seen until resetCached runs, which sanitycheck does.
		/// </summary>
		public bool canMoveParty
		{
			get
			{
				if( _partyCanmoveCached == -1 )
				{
					foreach( DurableEffect de in durableEffect )
					{
						if( de.cantmove )
						{
							_partyCanmoveCached = 0;
							return false;
						}
					}
					_partyCanmoveCached = 1;
					return true;
				}
				return _partyCanmoveCached == 1;
			}
		}
		/// <summary>
		/// Not cached, unlike canMoveParty and needCarry; it scans the durable effects on every
		/// read.
		/// </summary>
		public bool canRegenerate
		{
			get
			{
				foreach( DurableEffect de in durableEffect )
				{
					if( de.cantregen )
						return false;
				}
				return true;
			}
		}
        /// <summary>
        /// Returns the internal name of the first durable effect that blocks regeneration, or ""
        /// when nothing blocks.
        /// </summary>
        public string getRegenerateBlock()
        {
            if (canRegenerate)
                return "";

            foreach (DurableEffect de in durableEffect)
            {
                if (de.cantregen)
                    return de.intname;
            }
            return "";
        }
		
		/// <summary>
		/// Same lazy cache pattern as canMoveParty, with 1 meaning a carry is needed and 0 meaning
		/// not.
		/// </summary>
		public bool needCarry
		{
			get
			{
				if( _partyNeedcarryCached == -1 )
				{
					foreach( DurableEffect de in durableEffect )
					{
						if( de.needcarry )
						{
							_partyNeedcarryCached = 1;
							return true;
						}
					}
					_partyNeedcarryCached = 0;
					return false;
				}
				return _partyNeedcarryCached == 1;
			}
		}
		
		
		/// <summary>
		/// Returns the item in any slot that has the effect and the highest base value, and records
		/// its slot in hlpslot. Broken items are skipped on the first pass. When nothing intact is
		/// found, it runs again allowing broken items, so a broken item is returned only as the
		/// last resort.
		/// </summary>
		public Item getBestWithEffect( string which, bool unbroken = true )
		{
			Item res = null;
			foreach( string key in invkeys )
			{
				if( inventory[key] != null && inventory[key].baseitem.hasEffect( which ) && !( inventory[key].isBroken && unbroken) )
				{
					// Because the comparison is strict, the first slot in invkeys order wins on
					// equal base values.
					if( res == null || ( res != null && res.baseitem.val < inventory[key].baseitem.val ) )
					{
						res = inventory[key];
						res.hlpslot = key;
					}
				}
			}
			if( res == null && unbroken )
				return getBestWithEffect( which, false );
			return res;
		}

		/// <summary>
		/// First slot in invkeys order whose item has the given effect, or "" when none has it.
		/// </summary>
		public string getWithItemeffect(string on, string type, string which)
		{
			foreach( string key in invkeys )
			{
				if( inventory[key] != null && inventory[key].baseitem.hasSpecificEffect( on, type, which ) )
				{
					return key;
				}
			}
			return "";
		}
		
		/// <summary>
		/// Returns the first item whose action modifies the requested attribute. Items that also
		/// modify uses on that action qualify only while uses are above 0; items without that
		/// effect always qualify.
		/// </summary>
		public string findConsumeableItem( string action, string type )
		{
			foreach( string key in invkeys )
			{
				if( inventory[key] != null && inventory[key].baseitem.hasSpecificEffect( action, "modifyattr", type ) )
				{
					if(
						inventory[key].baseitem.hasSpecificEffect( action, "modifyuses", "" )
						)
					{
						if( inventory[key].uses > 0 )
							return key;
					}
					else
						return key;
				}
			}
			return "";
		}
		
		/// <summary>
		/// Lists backpack items that may be sold, leaving out personal and quest items. Equipped
		/// items are never offered.
		/// </summary>
		public ItemSet getInventoryForSale(TraderData td, int originpc)
		{
			ItemSet s = new ItemSet();
			
			for (int i=1; i<=invSlotCount; i++)
			{
				string key = inventoryLeftSlotsPrefix + i.ToString ("D2");
				Item itm = inventory [key];
				if (itm != null && !itm.isPersonal && !itm.isQuest )
				{
					ItemSet.ItemEntry ie = new ItemSet.ItemEntry ();
					ie.originpc = originpc;
					ie.originslot = key;
					ie.item = itm;
					ie.item.count = itm.count;
					// The price is the base value times the trader's sale percent, at least 1 and
					// rounded. Value 50 at 0.4 gives 20. Broken items always cost 1.
					ie.price = Mathf.RoundToInt (Mathf.Max (1, itm.baseitem.val * td.GetSalePricePercent (itm)));
					if (itm.isBroken)
						ie.price = 1;
					
					s.entry.Add (ie);
				}
			}
			
			return s;
		}

		/// <summary>
		/// Creates a collection of broken items
		/// </summary>
        /// <param name="baseCost">Base cost per point of BF</param>
        /// <param name="valueMult">Percentage of items base value used as a  for cost calculation</param>
        /// <param name="originpc">The PlayerCharacter we return the data from</param>
        /// <returns>A collection up item entries with all broken items on that PlayerCharacter</returns>
        public ItemSet getInventoryForRepair(float baseCost, float valueMult, int originpc, bool includebroken = true)
        {
			ItemSet s = new ItemSet();
			
			foreach(string key in invkeys)
			{
				Item itm = inventory[ key ];
				if( itm != null )
				{
					if( itm.baseBF > 0 )
					{
						if( itm.BF > itm.baseBF || ( itm.isBroken && includebroken ) )
						{
							ItemSet.ItemEntry ie = new ItemSet.ItemEntry();
							ie.originpc = originpc;
							ie.originslot = key;
							ie.item = itm;
							ie.item.count = itm.count;
							if( valueMult > 0.0f )
							{
								// Price per entry is base value times valueMult times missing BF.
								// Value 100, multiplier 0.1 and BF 4 against a base BF of 1 give
								// 30. A broken item uses the blacksmith's broken multiplier
								// instead of the BF gap.
								float missingBF = itm.BF - itm.baseBF;
								if( itm.isBroken )
									missingBF = GlobalSettings.blacksmith.brokenmult;
								ie.price = Mathf.RoundToInt( Mathf.Max( 1, itm.baseitem.val * valueMult * missingBF ) );
							}
							else ie.price = 0;
							
							s.entry.Add( ie );
						}
					}
				}
			}
			
			return s;
		}
		
		/// <summary>
		/// Creates a collection of identifiable items.
		/// </summary>
		/// <param name="unrecognized">
		/// If set, returns the appropriate magic items, otherwise the same non-magic items
		/// </param>
		/// <param name="originpc">
		/// PlayerCharacter we return the data from
		/// </param>
		/// <returns>
		/// A collection of item entities with all idable items
		/// </returns>
		public ItemSet getInventoryIdentified(bool unrecognized, int originpc)
        {
			ItemSet s = new ItemSet();
			
			foreach(string key in invkeys)
			{
				Item itm = inventory[ key ];
				if( itm != null )
				{
					// Keeps the items whose recognized flag differs from the argument, and marks
					// every returned item recognized as a side effect of building the list.
					if( itm.baseitem.idable && itm.recognized != unrecognized )
					{
						ItemSet.ItemEntry ie = new ItemSet.ItemEntry();
						ie.originpc = originpc;
						ie.originslot = key;
						itm.recognized = true;
						ie.item = itm;
						s.entry.Add( ie );
					}
				}
			}
			
			return s;
		}

		/// <summary>
		/// With notequipped set, keys must start with "inv", which limits the result to backpack
		/// slots. An empty or null filter accepts every itemid.
		/// </summary>
		public ItemSet getInventorySelection(int originpc, bool notequipped = true, int[] filter = null)
		{
			ItemSet s = new ItemSet();
            
			List<int> flist = new List<int>();
            if (filter != null)
			    flist.AddRange(filter);
			foreach(string key in invkeys)
			{
				Item itm = inventory[ key ];
				if( itm != null && ( ! notequipped || key.Substring(0,3) == "inv" ) )
				{
					if( flist.Count == 0 || flist.Contains(itm.itemid) )
					{
						ItemSet.ItemEntry ie = new ItemSet.ItemEntry();
						ie.originpc = originpc;
						ie.originslot = key;
						ie.item = itm;
						ie.item.count = itm.count;
						s.entry.Add( ie );
					}
				}
			}
			return s;
		}
		
		/// <summary>
		/// Unlike the other overload, this one ignores the equipped state and leaves originpc unset
		/// on the entries. The filter must not be null, because the list constructor is given it
		/// directly.
		/// </summary>
		public ItemSet getInventorySelection( int[] filter)
		{
			ItemSet s = new ItemSet();
			
            List<int> flist = new List<int>(filter);
			foreach(string key in invkeys)
			{
				Item itm = inventory[ key ];
				if( itm != null && flist.Contains(itm.itemid) )
				{
						ItemSet.ItemEntry ie = new ItemSet.ItemEntry();
						ie.originslot = key;
						ie.item = itm;
						ie.item.count = itm.count;
						s.entry.Add( ie );
				}
			}
			return s;
		}
		/// <summary>
		/// Subtracts the entry's count from the slot it came from and clears the slot once it
		/// reaches 0 or below. The slot must still hold an item, or the count access throws.
		/// </summary>
		public void removeItemFromInventory (ItemSet.ItemEntry e)
		{
			inventory [e.originslot].count -= e.item.count;
			
			if (inventory [e.originslot].count <= 0)
			{
				inventory [e.originslot] = null;
			}
			
			inventoryChanged ();
		}

        /// <summary>
        /// Every durable effect flagged followupAfterSleep is removed from the effect list. Those
        /// with a followup also add that followup effect, using the followup's own unique flag, and
        /// contribute their after-sleep message.
        /// </summary>
        public string[] effectsAfterSleep()
        {
            List<DurableEffect> eff = new List<DurableEffect>();
            foreach (DurableEffect effect in durableEffect)
            {
                if (effect.followupAfterSleep)
                    eff.Add(effect);
            }
            List<string> rmsg = new List<string>(eff.Count);
            foreach (DurableEffect effect in eff)
            {
                if (!string.IsNullOrEmpty(effect.followup))
                {
                    addDurableEffect(effect.followup, DurableEffect.repo[effect.followup].unique);
                    rmsg.Add(effect.afterSleepMessage);
                }
                this.effect.Remove(effect);
            }
            return rmsg.ToArray();
        }

		/// <summary>
		/// Removes count items of an id in invkeys order. Equipped slots are skipped while
		/// notequipped is true. Stacks are emptied whole until the last one is only reduced. When
		/// the total is too small, it throws before touching anything. The localized error names
		/// the item, the total and the count.
		/// </summary>
		public void removeItemFromInventory (int itemid, int count, bool notequipped=true)
		{
			
			int totalcount = getItemCount (itemid, !notequipped);
            Item itm = new Item(itemid);
			if (totalcount < count)
				throw new RPGException (CraftyLocalization.Loca("text_notenoughitems", new object[]{ itm.name, totalcount, count }));
			
			string logm = "removing " + count + " Items of id " + itemid + "\n";
			foreach (string key in invkeys)
			{
				if (notequipped)
				{
					if (!key.Contains (PlayerCharacter.inventoryLeftSlotsPrefix))
					{
						logm += "Skipping slot " + key + " because of notequipped\n";
						continue;
					}

				}
				Item slot = inventory [key];
				if (slot == null)
				{
					logm += "Skipping slot " + key + " because it is empty\n";
					continue;
				}
				if (slot.itemid == itemid)
				{
					if (slot.count > count)
					{
						slot.count -= count;
						count = 0;
						logm += "Removing remaining " + count + " items from slot " + key + ", slot now contains " + slot.count + "\n";
						break;
					}
					else
					{
						logm += "Removing " + slot.count + " items from slot " + key + ", slot is now empty\n";
						count -= slot.count;
						inventory [key] = null;
						if (count == 0)
							break;
					}
				}
				else
					logm += "Skipping slot " + key + " because it doesn't contain item " + itemid + "\n";
			}
			logm += "Done searching, remaining count is " + count;
			if (count > 0)
			{
				Debug.LogWarning("Failed to remove itemid " + itemid + " count " + count + " even AFTER checking it all\n" + logm);
				throw new RPGException (CraftyLocalization.Loca("text_notenoughitems", new object[]{ itm.name, totalcount, count} ));
			}
			else
				Debug.Log (logm);
		}
		
		
		/// <summary>
		/// A single item is just flagged broken. From a stack, one copy is split off as a broken
		/// item into a free backpack slot; if there is none, that copy is dropped from the stack.
		/// sanitycheck then removes effects of items that are now broken.
		/// </summary>
		public void breakItem (string itemSlot)
		{
			Item itm = inventory [itemSlot];
			if (itm != null)
			{
				if (itm.count == 1)
				{
					itm.isBroken = true;
				}
				else
				{
					string slot = findFreeInventorySlot ();
					if (slot != "")
					{
						Item broken = new Item (itm);
						broken.count = 1;
						broken.isBroken = true;
						inventory [slot] = broken;
						itm.count -= 1;
					}
					else
					{
						Debug.Log ("no more free space in inventory to split broken " + itm.name + ", simply removing from stack");
						itm.count -= 1;
					}

				}
				//something broke, trigger sanity check
				sanitycheck ();
			}
		}
		
		#endregion

		#region Inventoryhandling
		#region Effects
        /// <summary>
        /// Only positive amounts do anything. Outside battle, a hit also triggers the party-death
        /// check when MCPIF provides one. The base class result is passed through.
        /// </summary>
        public override int dealDamage(string reason, int finalamount, Damagetype tp = Damagetype.physical, bool mandatory = false)
        {
            if (finalamount > 0)
            {
                _datachange = true;
                int amt = base.dealDamage(reason, finalamount, tp, mandatory);
                if (MCPIF.checkPartyDeath != null && !MCPIF.cp.inBattle)
                    MCPIF.checkPartyDeath(true);
                return amt;
            }
            return 0;
        }

        /// <summary>
        /// Rebuilds all derived state. It adds missing attributes and backpack slots, drops every
        /// ItemEffect from the effect list, and adds back effects of intact items that meet their
        /// prereqs. It then recomputes KO, AU, MR and AT/PA/FK and clears the party caches.
        /// </summary>
        public override void sanitycheck()
        {
            if (!attribs.ContainsKey("size"))
                attribs.Add("size", new Attribute(180));
            if (!attribs.ContainsKey("weight"))
                attribs.Add("weight", new Attribute(3000));
            if (!attribs.ContainsKey("hunger"))
                attribs.Add("hunger", new Attribute(20));
            if (!attribs.ContainsKey("thirst"))
                attribs.Add("thirst", new Attribute(100));
            if (!attribs.ContainsKey("ini"))
                attribs.Add("ini", new Attribute(0));
            if (!attribs.ContainsKey("KO"))
                attribs.Add("KO", new Attribute(0));
            if (!attribs.ContainsKey("FK"))
                attribs.Add("FK", new Attribute(0));
            // Adds the last three backpack slots when they are missing. This runs before invkeys
            // is first built, so those keys are part of the snapshot.
            if (!inventory.ContainsKey("inventory19"))
                inventory.Add("inventory19", null);
            if (!inventory.ContainsKey("inventory20"))
                inventory.Add("inventory20", null);
            if (!inventory.ContainsKey("inventory21"))
                inventory.Add("inventory21", null);
            // Index-based removal. i advances only when nothing was removed, so consecutive item
            // effects are not skipped.
            for (int i = 0; i < effect.Count; )
            {
                if (effect[i] is ItemEffect)
                    effect.RemoveAt(i);
                else
                    i++;
            }
            if (invkeys == null)
            {
                List<string> ikeys = new List<string>(inventory.Keys.Count);
                ikeys.AddRange(inventory.Keys);
                invkeys = ikeys.ToArray();
            }
            // Dead characters get no item effects back, and the list keeps only non-item effects.
            if(!isDead)
            {
                groupedEffect = new Dictionary<string, int>();
                // Equip effects come only from puppet slots, but the carry loop below walks every
                // slot. A worn item can therefore add both its equip and its carry effects.
                foreach(string key in GlobalSettings.charset.puppet.Keys)
                {
                    if( inventory[key] != null )
                    {
                        Item itm = inventory[key];
                        if (!itm.isBroken)
                        {
                            foreach (ItemEffect ie in itm.baseitem.getByCondition("equip"))
                            {
                                //CASE: no-prereq or (prereq == uses and >= uses ) or ( prereq == level and >= level )
                                if (ie.prereq != "uses" || ie.prereqval <= itm.uses)
                                    if (ie.prereq != "level" || ie.prereqval <= itm.level)
                                    {
                                        ie.ofitem = itm;
                                        //CASES:
                                        // - not in eGroup
                                        // - in eGroup, none yet
                                        // - in eGroup, other already
                                        if (ie.effGroup != "")
                                        {
                                            // Within an effect group only the highest mod applies.
                                            // groupedEffect holds the list index of the group's
                                            // current effect, which a stronger effect replaces in
                                            // place. With mods 2 and 5 in the same group, only 5
                                            // stays.
                                            if (groupedEffect.ContainsKey(ie.effGroup))
                                            {
                                                if ((this.effect[groupedEffect[ie.effGroup]] as ItemEffect).mod < ie.mod)
                                                    this.effect[groupedEffect[ie.effGroup]] = ie;
                                            }
                                            else
                                            {
                                                effect.Add(ie);
                                                groupedEffect.Add(ie.effGroup, effect.Count - 1);
                                            }
                                        }
                                        else
                                        {
                                            effect.Add(ie);
                                        }
                                    }
                            }
                        }
                    }

                }

                foreach (string key in invkeys)
                {
                    if (inventory[key] != null)
                    {
                        Item itm = inventory[key];
                        if (!itm.isBroken)
                        {
                            foreach (ItemEffect ie in itm.baseitem.getByCondition("carry"))
                            {
                                //CASE: no-prereq or (prereq == uses and >= uses ) or ( prereq == level and >= level )
                                if (ie.prereq != "uses" || ie.prereqval <= itm.uses)
                                    if (ie.prereq != "level" || ie.prereqval <= itm.level)
                                    {
                                        ie.ofitem = itm;
                                        //CASES:
                                        // - not in eGroup
                                        // - in eGroup, none yet
                                        // - in eGroup, other already
                                        if (ie.effGroup != "")
                                        {
                                            if (groupedEffect.ContainsKey(ie.effGroup))
                                            {
                                                if ((this.effect[groupedEffect[ie.effGroup]] as ItemEffect).mod < ie.mod)
                                                    this.effect[groupedEffect[ie.effGroup]] = ie;
                                            }
                                            else
                                            {
                                                effect.Add(ie);
                                                groupedEffect.Add(ie.effGroup, effect.Count - 1);
                                            }
                                        }
                                        else
                                        {
                                            effect.Add(ie);
                                        }

                                    }
                            }
                        }
                    }
                }
            }

            // KO is half of GE+KK rounded down, plus (LE-30)/10 rounded down. GE 12, KK 13 and LE
            // 45 give 12 + 1 = 13. LE 25 gives -1 in the second term.
            attribs["KO"].val = Mathf.FloorToInt((attr("GE") + attr("KK")) / 2.0f) +  Mathf.FloorToInt((attr("LE") - 30.0f) / 10.0f);
            calculateAU();
            attribs["MR"].val = calculateMR();
            updateATPA();
            // Clears the cached movement and carry answers, so durable-effect changes reach
            // canMoveParty and needCarry.
            resetCached();
            // Outside battle, a character who can no longer act triggers the party-death check.
            if (!canAct && MCPIF.checkPartyDeath != null && MCPIF.cp != null && !MCPIF.cp.inBattle)
                MCPIF.checkPartyDeath(true);
        }
		

		
		/// <summary>
		/// AU is twice GE plus KK, so GE 12 and KK 13 give 37. cAU is created at full AU when
		/// missing, and lowered to AU when it exceeds the new maximum.
		/// </summary>
		public void calculateAU()
		{
			attribs["AU"].val = ( attr("GE") * 2 + attr("KK") );
			if( ! attribs.ContainsKey("cAU") )
				attribs.Add("cAU", new Attribute( attribs["AU"].val ) );
			if( attr("cAU") > attr("AU") )
			{
				attribs["cAU"].val = attr("AU");
			}
		}

		/// <summary>
		/// The base is (MU + KL + level) / 3 rounded up, minus twice AG, plus the class modifier.
		/// MU 12, KL 11 and level 1 give 8; with AG 2 that becomes 8 - 4 plus the class modifier.
		/// </summary>
		public int calculateMR()
		{
			int baseval = Mathf.CeilToInt( (attr("MU") + attr("KL") + level ) / 3.0f );
			int agility = attr("AG");
			int mrmod = klasse.mrmod;
			return baseval - ( agility * 2 ) + mrmod;
		}
		
		/// <summary>
		/// With no weapon the character is always ready. A broken weapon fails. When needammo
		/// effects exist, each one needs a provideammo effect with the same which. Failures throw a
		/// localized RPGException unless dothrow is false, in which case it returns false.
		/// </summary>
		public bool checkWeaponReady(bool dothrow = true)
		{
			if (inventory [inventorySlotWeapon] != null)
			{
				if (inventory [inventorySlotWeapon].isBroken)
				{
					if (dothrow)
						throw new RPGException ("battletext_weapbroken");
					return false;
				}
				List<ItemEffect> desireds = hasItemEffect("needammo"); // desired ammo
				if (desireds.Count > 0)
				{
					List<ItemEffect> excs = hasItemEffect("provideammo"); // excessive ammo
					int excIndex = 0;
					// Counts how many ammo needs have a matching supply. With two needs and one
					// match the count is 1, below 2, so the check fails and the message names the
					// first need's ammo type.
					foreach (ItemEffect desired in desireds)
					{
						foreach (ItemEffect exc in excs)
						{
							if (desired.which == exc.which)
							{
								excIndex++;
								break;
							}
						}
					}
					if (excIndex < desireds.Count)
					{
						if (dothrow)
							throw new RPGException (string.Format (CraftyLocalization.Loca ("battletext_needammo"), CraftyLocalization.Loca ("battletext_ammo" + desireds [0].which), shortname));
						return false;
					}
				}
			}
			return true;
		}

        public bool HasWeaponInHand()
        {
            return inventory[inventorySlotWeapon] != null;
        }

		#endregion
		#region charachange
        /// <summary>
        /// Appearance setup data. Both texture ids start at -1, and the id and acc lists start
        /// empty.
        /// </summary>
        public class BCAData
        {
            public int maintexid;
            public int weaptexid;
            public List<int> id;
            public List<string> acc;

            public BCAData()
            {
                maintexid = -1;
                weaptexid = -1;
                id = new List<int>();
                acc = new List<string>();
            }
            /// <summary>
            /// Copies the values into this instance's own lists instead of sharing o's list
            /// objects, so later changes to o do not show up here.
            /// </summary>
            public void copy(BCAData o)
            {
                maintexid = o.maintexid;
                weaptexid = o.weaptexid;
                id.Clear();
                id.AddRange(o.id);
                acc.Clear();
                acc.AddRange(o.acc);
            }
            public override string ToString()
            {
                return "[BCAData: " + string.Format("MT{0} / WT{1}\n{2} / {3}]", maintexid, weaptexid, KGFUtility.JoinToString(id, ", "), KGFUtility.JoinToString(acc, ", "));
            }
        }
		/// <summary>
		/// Pairs a slot name with the equip type it accepts.
		/// </summary>
		public class PuppetSlot
		{
			public string name;
			public Item.EquipType etype;
			public PuppetSlot( string n, Item.EquipType et )
			{
				name = n;
				etype = et;
			}
		}
		/// <summary>
		/// State of one level-up in progress. The delta fields and the remaining skillUps,
		/// spellUps, posUps and negUps budgets are spent by the raise methods. tries and incs count
		/// attempts and net gains per skill, spell or attribute name for the per-ruleset limits.
		/// </summary>
		public class LUInfo
		{
			public int ledelta;
			public int aedelta;
			public int skillUps;
			public int spellUps;
			public int posUps;
			public int negUps;
			public bool upsMoveDone;
			public bool grandMediDone;
			public Dictionary<string, int> tries;
			public Dictionary<string, int> incs;

			public LUInfo()
			{
				upsMoveDone = false;
				grandMediDone = false;
				tries = new Dictionary<string, int>();
				incs = new Dictionary<string, int>();
			}
		}
		/// <summary>
		/// Battle sprite resource chosen by class and gender.
		/// </summary>
		public override string battleCharResource {
			get {
				return klasse.battlechar(geschlecht);
			}
		}
		/// <summary>
		/// Puts both party caches back to the "not computed" state; the next read recomputes them.
		/// </summary>
		public void resetCached()
		{
			_partyCanmoveCached = -1;
			_partyNeedcarryCached = -1;
		}
		#endregion
		#endregion
		
		
        #region realHS
        /// <summary>
        /// delta is divided by 3600 and multiplied by the configured hourly rate, so delta 7200 at
        /// rate 5 adds 10. Hunger and thirst each run only when enabled for the difficulty and not
        /// blocked by nohunger or nothirst. Returns null when there is no message.
        /// </summary>
        internal List<string> applyHungerAndThirst(int delta)
        {
            GlobalSettings.CharacterSettings cset = GlobalSettings.charset;
            List<string> msgs = null;
            // A zero delta runs even for dead characters, so modifyHunger and modifyThirst can
            // re-evaluate them. A non-zero delta skips the dead.
            if (delta == 0 || !isDead)
            {
                string msg = "";
                if (MCPIF.diff.Hunger && getEffect("nohunger") == 0)
                {
                    msg = handleHS(whichHS.hunger, delta / (60f * 60f) * cset.hunger, cset.maxHunger);
                    if (msg != "")
                    {
                        msgs = new List<string>();
                        msgs.Add(CraftyLocalization.Loca("chartext_hunger_" + msg, new object[] { shortname, CraftyLocalization.Loca("text_pp_" + (geschlecht == Gender.w ? "female" : "male")) }));
                    }
                }

                if (MCPIF.diff.Thirst && getEffect("nothirst") == 0)
                {
                    msg = handleHS(whichHS.thirst, delta / (60f * 60f) * cset.thirst, cset.maxThirst);
                    if (msg != "")
                    {
                        if (msgs == null)
                            msgs = new List<string>();
                        msgs.Add(CraftyLocalization.Loca("chartext_thirst_" + msg, new object[] { shortname, CraftyLocalization.Loca("text_pp_" + (geschlecht == Gender.w ? "female" : "male")) }));
                    }
                }
            }
            return msgs;
        }


        /// <summary>
        /// Clamps thirst to 0 through maxThirst, then re-evaluates with delta 0, so crossing a
        /// threshold immediately eats or drinks, or adds or removes the suffering effect.
        /// </summary>
        public void modifyThirst(float mod)
        {
            float oThirst = attribs["thirst"].floatval;
            attribs["thirst"].floatval = Mathf.Clamp(oThirst + mod, 0f, GlobalSettings.charset.maxThirst);
            applyHungerAndThirst(0);
        }
        public void modifyHunger(float mod)
        {
            float oHunger = attribs["hunger"].floatval;
            attribs["hunger"].floatval = Mathf.Clamp(oHunger + mod, 0f, GlobalSettings.charset.maxHunger);
            applyHungerAndThirst(0);
        }
        private enum whichHS
        {
            hunger,
            thirst
        }
        /// <summary>
        /// Handles one need. It adds the delta to the attribute's fraction and caps the value at
        /// 100. At half the maximum or more, it eats or drinks one item, from its own inventory
        /// first, otherwise from a party member. At the maximum, it takes 1W6 sickness damage once
        /// and adds the durable effect. Returns "", "lastration" or "suffer".
        /// </summary>
        private string handleHS(whichHS wHS, float delta, float max)
        {
            string ret = "";
            string attr, dura;
            if (wHS == PlayerCharacter.whichHS.hunger)
            {
                attr = "hunger";
                dura = "eff_hunger";
            }
            else
            {
                attr = "thirst";
                dura = "eff_thirst";
            }
            attribs[attr].fraction += delta;
            attribs[attr].val = Mathf.Min(this.attr(attr), 100);
            // With a maximum of 100, the need is fed from 50 on. When the item consumed was the
            // last suitable one, "lastration" is returned.
            if (this.attr(attr) >= max / 2f)
            {
                string type = attr == "thirst" ? "drink" : "eat";
                string slot = findConsumeableItem(type, attr);
                if (slot != "")
                {
                    consumeItem(slot, true);
                    slot = findConsumeableItem(type, attr);
                    if (slot == "")
                    {
                        ret = "lastration";
                    }
                }
                else
                {
                    //try partymember food/drink
                    int pid = MCPIF.cp.getPartypartForCharacter(this);
                    // Takes the first other party member in the party part who has a suitable
                    // item. The item is consumed from their slot, but its effects go to this
                    // character.
                    if (pid != -1)
                    {
                        PartyPart p = MCPIF.cp.partypart[pid];
                        PlayerCharacter pc2 = null;
                        foreach (PlayerCharacter pc in p.character)
                        {
                            if (pc != this)
                            {
                                slot = pc.findConsumeableItem(type, attr);
                                if( slot != "" )
                                {
                                    pc2 = pc;
                                    break;
                                }
                            }
                        }

                        if (slot != "")
                        {
                            Item itm = pc2.inventory[slot];
                            MCPIF.LogDiceroll(shortname+" consumes some of "+pc2.shortname+"'s "+itm.name, ConsoleLogType.general);
                            consumeForeignItem( slot, this, pc2, false );
                        }
                    }
                }
            }
            // Damage and the durable effect are applied only while the effect is absent, so
            // staying at the maximum does not hurt again every call. Dropping below the maximum
            // removes the effect.
            if (this.attr(attr) >= max)
            {
                if (!hasDurableEffect(dura))
                {
                    dealDamage(attr, new Dice("1W6"), Damagetype.sickness, true);
                    addDurableEffect(dura, true);
                    ret = "suffer";
                }
            }
            else
            {
                if (hasDurableEffect(dura))
                    this.removeDurableEffect(dura, true);
            }
            return ret;
        }
        #endregion

        /// <summary>
        /// Writes the character as XML under a name made from the lowercased short name with
        /// invalid file-name characters removed. When that file exists, it tries the suffixes 001,
        /// 002 and so on, and gives up with an exception after 1000 tries. Any write error is
        /// rethrown as RPGException.
        /// </summary>
        public void saveCharacter()
        {
            string filename = shortname.ToLower();
            string invalidChars = new string(Path.GetInvalidFileNameChars());
            filename = new Regex(string.Format("[{0}]", Regex.Escape(invalidChars))).Replace(filename, "");
            string path = GlobalSettings.CharacterPath + filename + ".privivan1char";
            int counter = 0;
            while (File.Exists(path))
            {
                if (counter >= 1000)
                    throw new RPGException("Speichern fehlgeschlagen: 1000 Charakter mit gleichem Namen erreicht!");
                counter++;
                path = GlobalSettings.CharacterPath + string.Format("{0}{1:D3}.privivan1char", filename, counter);
            }
            try
            {
                using StreamWriter writer = new StreamWriter(path);
                // Runs before serializing, so the durable effects are copied into
                // durableEffectStore and written.
                doSave();
                new XmlSerializer(typeof(PlayerCharacter)).Serialize(writer, this);
                writer.Close();
            }
            catch (Exception e)
            {
                throw new RPGException("Speichern fehlgeschlagen: " + e.Message);
            }
        }

        /// <summary>
        /// Resets hunger and thirst to 0, since the clamp stops -100 at zero, before the base death
        /// handling.
        /// </summary>
        public override void die()
        {
            modifyHunger(-100f);
            modifyThirst(-100f);
            base.die();
        }

		/// <summary>
		/// Handles hunger and thirst changes here so they go through the clamp and re-evaluation.
		/// Everything else goes to the base class first; only effects the base does not handle
		/// reach the switch. Returns true in every case.
		/// </summary>
		protected override bool applyItemEffect (ItemEffect itme, ref string msg, ItemEffect addinfo = null)
        {
			if (itme.type == "modifyattr" && ( itme.which == "hunger" || itme.which == "thirst" ) )
			{
				if (itme.which == "hunger")
					modifyHunger(itme.mod);
				else
					modifyThirst(itme.mod);
				return true;
			}
            if (!base.applyItemEffect(itme, ref msg, addinfo))
            {
                switch (itme.type)
                {
                    // These types do nothing here; operateItem reacts to "consume" and "script"
                    // itself after the effects are applied.
                    case "script":
                    case "consume":
                    case "chooseitem":
                        break;

                    // Creates the item with id mod and adds it normally. A full inventory or
                    // weight limit is only logged as a warning, and the effect still counts as
                    // applied.
                    case "spawnitem":
                        try
                        {
                            Item itm = new Item(itme.mod);
                            addToInventory(itm);
                        }
                        catch (Exception e)
                        {
                            Debug.LogWarning("Error Applying spawnitem effect: " + e.Message);
                        }
                        break;
					
					// Changes the item in place to another id, runs its spawn logic, then
					// refreshes the inventory so the new item's effects apply.
					case "replace":
						itme.ofitem.itemid = itme.mod;
						itme.ofitem.executeOnSpawn();
						inventoryChanged();
						break;
					
                    // A negative change on an item with 0 uses throws. Otherwise uses change by
                    // mod and are capped by the mod of the item's usestype data effect.
                    case "modifyuses":
                        if (itme.mod < 0 && itme.ofitem.uses == 0)
                        {
                            throw new RPGException("nomoreuses", new object[] { itme });
                        }
                        itme.ofitem.uses += itme.mod;
                        if (itme.ofitem.baseitem.hasEffect("usestype"))
                        {
                            ItemEffect maxEffect = itme.ofitem.baseitem.getSpecificEffect("data", "usestype", "");
                            if (itme.ofitem.uses > maxEffect.mod)
                                itme.ofitem.uses = maxEffect.mod;
                        }
						// For poison application, the poison type comes from the triggering
						// effect's spell name. Without a trigger the type is cleared.
						if( itme.on == "applypoison" )
						{
							if( addinfo != null )
							{
								itme.ofitem.varusestype = addinfo.spell;
							}
							else
							{
								itme.ofitem.varusestype = "";
								Debug.LogWarning("ApplyPoison origin effect is null, unknown poison uses applied!");
							}
						}
                        break;
                    case "zechencheck":
                        handleZechenCheck();
                        break;
                    // The expiry is set duration hours after the current time; runItemExpiration
                    // handles it once passed.
                    case "expire":
                        itme.ofitem.expires = new PRIVIVANTime(MCPIF.currentTimeL + itme.duration * PRIVIVANTime.oneHourLong);
                        break;
                    // Adds the recipe to the party's known list only once. The message says
                    // whether it was new or already known.
                    case "addrecipe":
                        if (!MCPIF.cp.knownRecipes.Contains(itme.which))
                        {
                            msg += CraftyLocalization.Loca("inv_reciperead", new object[] { itme.ofitem.name });
                            MCPIF.cp.knownRecipes.Add(itme.which);
                        }
                        else
                            msg += CraftyLocalization.Loca("inv_recipeknown", new object[] { itme.ofitem.name });
                        break;
                    // Quest states only move forward; a target step at or below the current one is
                    // ignored.
                    case "setqueststate":
                        {
                            Debug.Log("setqueststate effect, " + itme.which + " to " + itme.mod);
                            QuestState qs = MCPIF.cp.getQuestState(itme.which);
                            if (qs.step < itme.mod)
                            {
                                MCPIF.cp.setQuestState(itme.which, itme.mod);
                            }
                            else
                                Debug.Log("Quest already at Step " + qs.step);
                        }
                        break;
                    // Cannot repair broken items. Otherwise BF changes by mod but stays at least
                    // one above base BF. BF 6, base 2 and mod -5 give 1, raised to 3, and the "as
                    // much as possible" message is added.
                    case "modifybf":
                        {
                            if (itme.ofitem.isBroken)
                                msg += CraftyLocalization.Loca("inv_repairedatblacksmith", new object[] { itme.ofitem.name });
                            else
                            {
                                int maxBF = itme.ofitem.BF + itme.mod;
                                itme.ofitem.BF = Mathf.Max(maxBF, itme.ofitem.baseBF + 1);
                                if (maxBF != itme.ofitem.BF)
                                    msg += CraftyLocalization.Loca("inv_repairedasmuchaspossible", new object[] { itme.ofitem.name });
                            }
                        }
                        break;
                    // Items with use-based prereqs and no uses left only add a message. Otherwise
                    // the spell's effect is applied with a ready-made successful roll whose
                    // remaining skill is the effect's mod, so no real check is rolled.
                    case "castspell":
                        if (itme.prereq == "uses" && itme.ofitem.uses <= 0)
                        {
                            msg += CraftyLocalization.Loca("itemuses_nomoreuses_casts", new object[] { itme.ofitem.name });
                            break;
                        }
                        else if (!SkillDefinition.magicskills.ContainsKey(itme.which))
                            msg += CraftyLocalization.Loca("inv_unknownspell", new object[] { itme.which });
                        else
                        {
                            BaseMagicEffect bme = SkillDefinition.magicskills[itme.which].executor(itme.mod, this);
                            if (bme.needSettings)
                                bme.setting = itme.mod;
                            Dice.SkillRoll force = new Dice.SkillRoll();
                            force.restskill = itme.mod;
                            force.res = Dice.RollResult.success;
                            bme.applyEffect(force, this);
                        }
                        if (itme.prereq == "uses")
                        {
                            itme.ofitem.uses--;
                        }
                        break;
                    default:
                        Debug.LogWarning("Unknown Item effect: " + itme.type + " (" + itme.on + ")");
                        break;
                }
            }
            return true;
        }
		
		/// <summary>
		/// A failed zechen check adds the betrunken effect, with its start set to now. When the
		/// effect cannot be added, nothing more is done.
		/// </summary>
		private void handleZechenCheck()
        {
            if (!checkSkill("zechen", 0).isSuccess)
            {
                DurableEffect deff = addDurableEffect("betrunken", true);
                if (deff == null)
                    return;
                deff.effectStart = MCPIF.currentTime;
            }
		}
		
		/// <summary>
		/// The consumer gets the item's eat and drink effects, and the owner's inventory is
		/// reduced. Items whose usestype is water or food keep their slot and count, since their
		/// uses are handled by the effects. Other items lose one from the stack, or the slot is
		/// cleared.
		/// </summary>
		private void consumeForeignItem (string inventorypos, PlayerCharacter consumer, PlayerCharacter owner, bool skiphs = false)
		{
			if (!owner.inventory.ContainsKey (inventorypos))
			{
				throw new KeyNotFoundException ("consumeItem: Char " + owner.shortname + " Inventorypos " + inventorypos + " unknown");
			}
			Item itm = owner.inventory [inventorypos];
			if (itm == null)
			{
				throw new RPGException ("useItem: Char " + owner.shortname + " Inventorypos " + inventorypos + " does not contain an item");
			}
			
			List<ItemEffect> ied = itm.baseitem.getByCondition("eat", "drink");
			string msg2 = "";
			foreach( ItemEffect ie in ied )
			{
				ie.ofitem = itm;
				//Ignore messages during war rations
				consumer.applyItemEffect( ie, ref msg2 );
			}
			if(!itm.baseitem.hasSpecificEffect( "data", "usestype", "water" ) && 
				!itm.baseitem.hasSpecificEffect( "data", "usestype", "food" ) )
			{
				if( itm.count > 1 )
				{
					itm.count--;
				}
				else
				{
					owner.inventory[ inventorypos ] = null;
				}
			}
			// Unless skipped, the consumer's needs are re-evaluated at zero delta. Any resulting
			// messages are only logged as a warning, not shown.
			if( !skiphs )
			{
				List<string> msgs = consumer.applyHungerAndThirst(0);
				if (msgs != null && msgs.Count > 0)
					Debug.LogWarning("consumeItem " + consumer.shortname + " of " + owner.shortname + ": Received messages from applyHungerAndThirst( 0f ): " + KGFUtility.JoinToString(msgs, ","));
			}
		}
		
		/// <summary>
		/// Consumes from this character's own inventory onto itself.
		/// </summary>
		public void consumeItem (string inventorypos, bool skiphs = false)
		{
			consumeForeignItem (inventorypos, this, this, skiphs);
		}

		/// <summary>
		/// Runs the item in the entry's slot through operateItem and turns the resulting exceptions
		/// into inventory changes. Each "consume" exception reduces the stack count, or else uses,
		/// or else clears the slot, and is replaced by one carrying the collected message. A single
		/// exception without data comes back as the return value; otherwise it is rethrown, and
		/// several are wrapped in "multiplestuff".
		/// </summary>
		public string operateItem (ItemSet.ItemEntry which, string what, ItemEffect addinfo = null)
		{
			if (!inventory.ContainsKey (which.originslot)) {
				throw new KeyNotFoundException ("operateItem: Inventorypos " + which.originslot + " unknown");
			}
			Item itm = inventory [which.originslot];
			if (itm == null) {
				throw new RPGException ("operateItem: Inventorypos " + which.originslot + " does not contain an item");
			}
			try {
				return operateItem (itm, what, addinfo);
			}
			catch (RPGException e) {
				List<RPGException> exceptions = new List<RPGException> (1);
				// "multiplestuff" carries an array of exceptions in its data, so each one is
				// handled the same way as a single one.
				if (e.Message == "multiplestuff")
					exceptions.AddRange (e.data as RPGException[]);
				else
					exceptions.Add (e);
				for (int ei=0; ei<exceptions.Count; ei++) {
					if (exceptions [ei].Message == "consume") {
						if (itm.count > 1) {
							itm.count--;
						} else if (itm.uses > 1) {
							itm.uses--;
						} else {
							inventory[which.originslot] = null;
						}
						exceptions [ei] = new RPGException (exceptions [ei].data [0] as string);
					}
				}
				if (exceptions.Count == 1) {
					if (exceptions [0].data == null)
						return exceptions [0].Message;
					else
						throw exceptions [0];
				} else
					throw new RPGException ("multiplestuff", exceptions.ToArray ());
			}
		}

		/// <summary>
		/// Applies every effect of the item for the given condition. "consume" and "script" are not
		/// acted on here; they are collected and thrown after all effects ran, one alone or several
		/// as "multiplestuff". Without them it returns the message.
		/// </summary>
		public string operateItem (Item itm, string what, ItemEffect addinfo = null)
        {
			if (itm == null) {
				throw new RPGException ("operateItem: Given item is null");
			}
			List<ItemEffect> ied = itm.baseitem.getByCondition (what) ;
			bool mustconsume = false;
			string msg = "";
			List<RPGException> toThrow = new List<RPGException>();
			foreach (ItemEffect ie in ied) {
				ie.ofitem = itm;
				// A successful checkskill effect runs the item again for the condition named in
				// its prereq, so item actions can chain. The item description is added whether or
				// not it succeeded.
				if (ie.type == "checkskill") {
					if (checkSkill (ie.which, ie.mod).isSuccess) {
						operateItem (itm, ie.prereq, addinfo);
						msg += itm.desc;
					} else {
						msg += itm.desc;
					}
				} else {
					applyItemEffect (ie, ref msg, addinfo);
				}
				if (ie.type == "consume") {
					mustconsume = true; //Don't consume and break, instead collect all other useAfter effects first
				} else if (ie.type == "script") {
					toThrow.Add (new RPGException ("executescript", new object[]{ie.which}));
				}
			}
			if (mustconsume)
				toThrow.Add (new RPGException ("consume", new object[]{msg}));
			if (toThrow.Count == 1)
				throw toThrow [0];
			else if (toThrow.Count > 1) {
				throw new RPGException ("multiplestuff", toThrow.ToArray ());
			}
            return msg;
        }


        /// <summary>
        /// Starts the level-up: raises Level by one and rolls the class LE gain. Non-magic classes
        /// get it at once. Magic classes also get spellUps and receive LE and AE later through
        /// setAEDelta. It throws when XP does not allow a new level.
        /// </summary>
        public LUInfo startLevelup()
        {
            if (BaseSettings.getLevel(attr("XP")) <= level)
                throw new RPGException("No Levelup available");

            LUInfo i = new LUInfo();
            i.ledelta = klasse.leveluple.roll();
            i.aedelta = 0;
            i.skillUps = klasse.skillUps;
            attribs["Level"].val += 1;
            if(canDoMagic)
                i.spellUps = klasse.spellUps;
            else //Directly apply LE as no magic use is available
            {
                attribs["LE"].val += i.ledelta;
                attribs["cLE"].val += i.ledelta;
            }
            i.posUps = klasse.posUps;
            i.negUps = klasse.negUps;
            levelupinfo = i;
            return i;
        }

        /// <summary>
        /// Moves which points of the rolled LE gain into AE and applies both. With ledelta 10 and
        /// which 3, LE goes up by 7 and AE by 3. Values above the remaining ledelta are refused.
        /// </summary>
        public void setAEDelta(int which)
        {
            if (levelupinfo == null)
                throw new RPGException("Not in Levelup mode");
            if (!canDoMagic)
                throw new RPGException("not a magic user");
            if (which > levelupinfo.ledelta)
                throw new RPGException("max value " + levelupinfo.ledelta);
            levelupinfo.ledelta -= which;
            levelupinfo.aedelta += which;
            attribs["LE"].val = attribs["LE"].val + levelupinfo.ledelta;
            attribs["cLE"].val = attribs["cLE"].val + levelupinfo.ledelta;
            attribs["AE"].val = attribs["AE"].val + levelupinfo.aedelta;
            attribs["cAE"].val = attribs["cAE"].val + levelupinfo.aedelta;
        }

        /// <summary>
        /// Once per level-up, spends the class's grand meditation cost in spellUps and rolls its
        /// gain straight into AE and cAE. The gain also counts toward aedelta.
        /// </summary>
        public int applyGrandMeditation()
        {
            if (levelupinfo == null)
                throw new RPGException("Not in Levelup mode");
            if (!canDoMagic)
                throw new RPGException("not a magic user");
            if (klasse.grandmedi == null)
                throw new RPGException("class doesn't have grand meditation");
            if (levelupinfo.spellUps < klasse.grandmedi.cost)
                throw new RPGException("need at least " + klasse.grandmedi.cost + " spellups, but only have " + levelupinfo.spellUps);
            if (levelupinfo.grandMediDone)
                throw new RPGException("grand meditation only once per Levelup");

            levelupinfo.grandMediDone = true;
            levelupinfo.spellUps -= klasse.grandmedi.cost;
            int v = klasse.grandmedi.gain.roll();
            MCPIF.LogDiceroll(string.Format("Grand Meditation Rolling {0}, Result {1}", klasse.grandmedi.gain.ToString(), v), ConsoleLogType.general);
            attribs["AE"].val = attribs["AE"].val + v;
            attribs["cAE"].val = attribs["cAE"].val + v;
            levelupinfo.aedelta += v;
            return v;
        }

        /// <summary>
        /// Shifts points between the skill and spell budgets once per level-up, at most
        /// magicMaxMove in either direction. spellUps 2, skillUps 10 and delta 3 give 5 and 7; a
        /// negative delta moves the other way. Neither budget may go below zero.
        /// </summary>
        public void moveSkillupsSpellups(int delta)
        {
            if (levelupinfo == null)
                throw new RPGException("Not in Levelup mode");
            if (!canDoMagic)
                throw new RPGException("not a magic user");
            if (Math.Abs(delta) > klasse.magicMaxMove)
                throw new RPGException("Maximum allowed movement is " + klasse.magicMaxMove);
            if (levelupinfo.upsMoveDone)
                throw new RPGException("Skillups / SpellUps moveing already done");
            if (levelupinfo.spellUps + delta < 0)
                throw new RPGException(string.Format("cannot move, would make spellUps fall below zero ({0} + {1} = {2}) ", levelupinfo.spellUps, delta, levelupinfo.spellUps + delta));
            if (levelupinfo.skillUps - delta < 0)
                throw new RPGException(string.Format("cannot move, would make skillUps fall below zero ({0} - {1} = {2}) ", levelupinfo.skillUps, delta, levelupinfo.skillUps - delta));
            levelupinfo.upsMoveDone = true;
            levelupinfo.spellUps += delta;
            levelupinfo.skillUps -= delta;
        }

        /// <summary>
        /// Whether any configured positive attribute is below the maximum, or, for pos false, any
        /// negative attribute is above the minimum.
        /// </summary>
        public bool canIncrease(bool pos)
        {
            if (pos)
            {
                foreach (string att in GlobalSettings.charset.levelup.positiveAttributes)
                {
                    if (attribs[att].val < GlobalSettings.charset.maxAttr)
                        return true;
                }
                return false;
            }
            else
            {
                foreach (string att in GlobalSettings.charset.levelup.negativeAttributes)
                {
                    if (attribs[att].val > GlobalSettings.charset.minAttr)
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Spends one positive attempt on a configured positive attribute. The roll is chosen by
        /// the current value; the attribute rises by one only when all three rolls exceed that
        /// value, and the gain is recorded in incs.
        /// </summary>
        public bool tryIncreaseAttribute(string which)
        {
            List<string> posattr = new List<string>();
            posattr.AddRange(GlobalSettings.charset.levelup.positiveAttributes);
            if (!attribs.ContainsKey(which))
                throw new RPGException("Attribute " + which + " unknown");
            if (!posattr.Contains(which))
                throw new RPGException("Attribute " + which + " not increasable");

            if (levelupinfo == null)
                throw new RPGException("Not in Levelup mode");

            if (levelupinfo.posUps == 0)
                throw new RPGException("chartext_nomoretries");

            int refv = attribs[which].val;
            if (refv >= GlobalSettings.charset.maxAttr)
                throw new RPGException("already max " + refv + " >= " + GlobalSettings.charset.maxAttr);

            Dice target = GlobalSettings.charset.levelup.posattrib.getRoll(refv);
            int r1 = target.roll();
            int r2 = target.roll();
            int r3 = target.roll();
            bool succ = Mathf.Min(r1, r2, r3) > refv;
            MCPIF.LogDiceroll(string.Format("Trying to increase {0}, current {1}, Roll {2}/{4}/{5}, Result {3}", which, refv, r1, succ ? "success" : "failed", r2, r3), ConsoleLogType.general);
            if (succ)
            {
                attribs[which].val = attribs[which].val + 1;
                if (levelupinfo.incs.ContainsKey(which))
                    levelupinfo.incs[which]++;
                else
                    levelupinfo.incs.Add(which, 1);
            }
            // The attempt is spent whether or not it succeeded.
            levelupinfo.posUps--;
            return succ;
        }

        /// <summary>
        /// Spends one negative attempt. The attribute drops by one when the lowest of three rolls
        /// is at or below its current value. Unlike increases, every attempt is counted in tries,
        /// and a success counts as -1 in incs.
        /// </summary>
        public bool tryDecreaseAttribute(string which)
        {
            List<string> posattr = new List<string>();
            posattr.AddRange(GlobalSettings.charset.levelup.negativeAttributes);
            if (!attribs.ContainsKey(which))
                throw new RPGException("Attribute " + which + " unknown");
            if (!posattr.Contains(which))
                throw new RPGException("Attribute " + which + " not increasable");

            if (levelupinfo == null)
                throw new RPGException("Not in Levelup mode");

            if (levelupinfo.negUps == 0)
                throw new RPGException("chartext_nomoretries");

            int refv = attribs[which].val;
            if (refv <= GlobalSettings.charset.minAttr)
                throw new RPGException("already min " + refv + " <= " + GlobalSettings.charset.minAttr);

            Dice target = GlobalSettings.charset.levelup.negattrib.getRoll(refv);
            int r1 = target.roll();
            int r2 = target.roll();
            int r3 = target.roll();
            bool succ = Mathf.Min(r1, r2, r3) <= refv;
            MCPIF.LogDiceroll(string.Format("Trying to decrease {0}, current {1}, Roll {2}/{4}/{5}, Result {3}", which, refv, r1, succ ? "success" : "failed", r2, r3), ConsoleLogType.general);
            if (levelupinfo.tries.ContainsKey(which))
                levelupinfo.tries[which]++;
            else
                levelupinfo.tries.Add(which, 1);

            if (succ)
            {
                attribs[which].val = attribs[which].val - 1;
                if (levelupinfo.incs.ContainsKey(which))
                    levelupinfo.incs[which]--;
                else
                    levelupinfo.incs.Add(which, -1);
            }
            levelupinfo.negUps--;
            return succ;
        }

        /// <summary>
        /// Side-effect-free version of enhanceSkill's checks, returning false where that method
        /// would throw. Both must stay in step.
        /// </summary>
        public bool canEnhanceSkill(string which, bool weapon)
        {
            GlobalSettings.CharacterSettings.Levelup  lu = GlobalSettings.charset.levelup;
            GlobalSettings.CharacterSettings.LevelupRuleset trylu = lu.skill;
            // && binds tighter than ||, so this reads as (weapon and unknown weapon skill) or (not
            // weapon and unknown standard skill).
            if( weapon && !weaponskills.ContainsKey(which) || !weapon && !skills.ContainsKey(which))
                return false;

            if (levelupinfo == null)
                return false;

            if (levelupinfo.skillUps <= 0)
                return false;
            int refv;
            Skill sk;
            if (weapon)
                sk = weaponskills[which];
            else
                sk = skills[which];
            refv = sk.val;
            // The ruleset depends on the skill's group: the harder one, else the easier one, else
            // the default skill ruleset. This sets the try and increase limits and the roll.
            if (lu.skillharder.group.Contains(sk.type.groupid))
                trylu = lu.skillharder;
            else if (lu.skilleasier.group.Contains(sk.type.groupid))
                trylu = lu.skilleasier;
            if (levelupinfo.tries.ContainsKey(which) && levelupinfo.tries[which] >= trylu.tries)
                return false;

            if (levelupinfo.incs.ContainsKey(which) && levelupinfo.incs[which] >= trylu.incs)
                return false;

            if (refv >= GlobalSettings.charset.maxSkill)
                return false;

            return true;
        }

        /// <summary>
        /// Spends one skill point. The roll is chosen by the current value and must exceed it to
        /// raise the skill by one. Per-skill try and increase limits of the chosen ruleset, and the
        /// global maximum, are checked first and throw localized keys.
        /// </summary>
        public bool enhanceSkill(string which, bool weapon)
        {
            GlobalSettings.CharacterSettings.Levelup lu = GlobalSettings.charset.levelup;
            GlobalSettings.CharacterSettings.LevelupRuleset trylu = lu.skill;
            if (weapon && !weaponskills.ContainsKey(which) || !weapon && !skills.ContainsKey(which))
                throw new RPGException("Skill " + which + " is unknown");

            if (levelupinfo == null)
                throw new RPGException("Not in Levelup mode");

            if (levelupinfo.skillUps <= 0)
                throw new RPGException("chartext_nomoreskillspellups");
            int refv;
            Skill sk;
            if (weapon)
                sk = weaponskills[which];
            else
                sk = skills[which];
            refv = sk.val;
            if (lu.skillharder.group.Contains(sk.type.groupid))
                trylu = lu.skillharder;
            else if (lu.skilleasier.group.Contains(sk.type.groupid))
                trylu = lu.skilleasier;


            if (levelupinfo.tries.ContainsKey(which) && levelupinfo.tries[which] >= trylu.tries)
                throw new RPGException("chartext_nomoretries");

            if (levelupinfo.incs.ContainsKey(which) && levelupinfo.incs[which] >= trylu.incs)
                throw new RPGException("chartext_nomoreincs");

            if (refv >= GlobalSettings.charset.maxSkill)
                throw new RPGException("chartext_alreadymax");

            int roll = trylu.getRoll(refv).roll();

            // Tries are counted before the result is known, so failed attempts also use up the
            // per-skill try limit.
            if (levelupinfo.tries.ContainsKey(which))
                levelupinfo.tries[which]++;
            else
                levelupinfo.tries.Add(which, 1);
            bool succ = roll > refv;
            MCPIF.LogDiceroll(string.Format("Trying to increase skill {0}, current {1}, Roll {2}, Result {3}", which, refv, roll, succ ? "success" : "failed"), ConsoleLogType.general);

            if (succ)
            {
                if (levelupinfo.incs.ContainsKey(which))
                    levelupinfo.incs[which]++;
                else
                    levelupinfo.incs.Add(which, 1);
                sk.val++;
            }
            levelupinfo.skillUps--;
            return succ;
        }

		/// <summary>
		/// First slot in invkeys order holding the id, equipped slots included, or "" when none
		/// does.
		/// </summary>
		public string findInventoryItemWithId( int itemid )
		{
			foreach( string key in invkeys )
			{
				if( inventory[key] != null && inventory[key].itemid == itemid )
					return key;
			}
			return "";
		}

        /// <summary>
        /// Same flow as enhanceSkill for spells. Spells of the class's own school use the
        /// spellschool ruleset; all others use the spell ruleset. The global spell maximum is
        /// checked.
        /// </summary>
        public bool enhanceSpell(string which)
        {
            if (!magicskills.ContainsKey(which))
                throw new RPGException("Skill " + which + " is unknown");

            if (levelupinfo == null)
                throw new RPGException("Not in Levelup mode");

            if (levelupinfo.spellUps <= 0)
                throw new RPGException("chartext_nomoreskillspellups");

            if (!klasse.candomagic)
                throw new RPGException("cantDoMagic");

            MagicSkill ms = magicskills[which];
            GlobalSettings.CharacterSettings.LevelupRuleset trylu;

            if (klasse.hasschool && klasse.school == ms.group)
                trylu = GlobalSettings.charset.levelup.spellschool;
            else
                trylu = GlobalSettings.charset.levelup.spell;

            if (levelupinfo.tries.ContainsKey(which) && levelupinfo.tries[which] >= trylu.tries)
                throw new RPGException("chartext_nomoretries");

            if (levelupinfo.incs.ContainsKey(which) && levelupinfo.incs[which] >= trylu.incs)
                throw new RPGException("chartext_nomoreincs");

            if (ms.val >= GlobalSettings.charset.maxSpell)
                throw new RPGException("chartext_alreadymax");

            int roll = trylu.getRoll(ms.val).roll();

            if (levelupinfo.tries.ContainsKey(which))
                levelupinfo.tries[which]++;
            else
                levelupinfo.tries.Add(which, 1);
            bool succ = roll > ms.val;
            MCPIF.LogDiceroll(string.Format("Trying to increase spell {0}, current {1}, Roll {2}, Result {3}", which, ms.val, roll, succ ? "success" : "failed"), ConsoleLogType.general);

            if (succ)
            {
                if (levelupinfo.incs.ContainsKey(which))
                    levelupinfo.incs[which]++;
                else
                    levelupinfo.incs.Add(which, 1);
                ms.val++;
            }
            levelupinfo.spellUps--;
            return succ;
        }

        /// <summary>
        /// True once all four budgets are spent; callers then finish with finalizeLevelup.
        /// </summary>
        public bool levelupDone()
        {
            return levelupinfo.posUps == 0 && levelupinfo.negUps == 0 && levelupinfo.skillUps == 0 && levelupinfo.spellUps == 0;
        }
        /// <summary>
        /// Ends the level-up, after which the raise methods throw, and recomputes derived values
        /// from the new attributes.
        /// </summary>
        public void finalizeLevelup()
        {
            levelupinfo = null;
            sanitycheck();
        }

        /// <summary>
        /// Refills uses on every item of the given usestype, equipped ones included, to the mod of
        /// its spawn "uses" effect. Items without that effect are left alone.
        /// </summary>
        public void fillUsesType(string which)
        {
            foreach (KeyValuePair<string, Item> item in inventory)
            {
                if (item.Value != null)
                {
                    Item itm = item.Value;
                    if (itm.baseitem.hasSpecificEffect("data", "usestype", which))
                    {
                        ItemEffect spawneff;
                        if ((spawneff = itm.baseitem.getSpecificEffect("spawn", "uses", "")) != null)
                            itm.uses = spawneff.mod;
                    }
                }
            }
        }

        /// <summary>
        /// Returns false for ranged weapons when meleeonly is set, and when unarmed. A mandatory
        /// hit raises BF unless the weapon is unbreakable. A non-mandatory hit runs the item's
        /// break check, then either breaks the weapon or raises BF.
        /// </summary>
        public bool DamageWeapon(string reason, int amount = 1, bool meleeonly = true, bool mandatory = true)
        {
            if (meleeonly && isRangedWeapon)
                return false;
            if (currentWeaponSkill == "waffenlos")
                return false;
            Item itm = inventory[inventorySlotWeapon];

            if (mandatory)
            {
                if (!itm.isUnbreakable)
                {
                    itm.BF += amount;
                    MCPIF.LogDiceroll(string.Format("Damage to Weapon {0} of {3} because of {1}, new BF {2}", itm.name, reason, itm.BF, shortname), ConsoleLogType.general);
                }
                else
                    MCPIF.LogDiceroll(string.Format("Damage to Weapon {0} of {2} because of {1} prevented because it is indestructible", itm.name, reason, shortname), ConsoleLogType.general);
            }
            else
            {
                if (!itm.isUnbreakable)
                {
                    int bdmg = 0;
                    bool brk = itm.checkBF(ref bdmg);
                    // A break-check result of 12 cancels both the break and the BF increase for
                    // this hit.
                    if (bdmg == 12)
                        brk = false;

                    if (brk)
                    {
                        breakItem(inventorySlotWeapon);
                    }
                    else
                    {
                        if (bdmg != 12)
                            itm.BF += amount;
                    }

                    MCPIF.LogDiceroll(string.Format("Breakcheck to Weapon {0} of {4} because of non-mandatory {1}, new BF {2}, (broken {3})", itm.name, reason, itm.BF, itm.isBroken, shortname), ConsoleLogType.general);
                }
            }

            return true;
        }

        /// <summary>
        /// Needs a magic class that can act, no active block effect, an intact item matching the
        /// ritual's id and level, and enough current AE. The outcome depends on a skill check.
        /// </summary>
        public bool executeRitual(MagicRitual.Level level, int modifier)
        {

            if (!canDoMagic)
                throw new RPGException("cantDoMagic");

            if (!canAct)
                throw new RPGException("cantact");

            if (hasDurableEffect(level.mr.blockeffect))
                throw new RPGException("blockeffect", new object[] { level.mr.blockeffect });

            MagicRitual.Level l = level;

            Item itm = null;
            // The loop variable is reset to null on every non-matching slot, so after the loop it
            // is non-null only when a match was found.
            foreach (string inventorypos in invkeys)
            {
                itm = inventory[inventorypos];
                if (itm != null && itm.itemid == l.itemid && itm.level == l.level && !itm.isBroken)
                {
                    itm = inventory[inventorypos];
                    break;
                }
                else
                {
                    if(inventory[inventorypos] != null)
                        Debug.Log("Looking for ritual item: Item id " + itm.itemid + " != " + l.itemid + " or " + itm.level + " != " + l.level + " or " + itm.isBroken.ToString() + " != " + false.ToString());
                    itm = null;
                }
            }
            if (itm == null)
                throw new RPGException("ritualitemmissing", new object[] { l.itemid });
            if (attr("cAE") < l.cost)
                throw new RPGException("notenoughae");

            Dice.SkillRoll result = checkSkill(l.checkskill, l.checkmod + modifier);

            // The item is upgraded only on success and only when the ritual's result id equals the
            // item's id. It then gets the result level and becomes magical and recognized.
            if (result.isSuccess && l.resultitemid == itm.itemid)
            {
                Debug.Log("Success Ritual, setting itemid " + itm.itemid + " Uses to " + l.resultitemlevel);
                itm.level = l.resultitemlevel;
                itm.isMagical = true;
                itm.recognized = true;
            }
            // The block effect and the AE cost apply whether the check succeeded or not.
            addDurableEffect(level.mr.blockeffect, true);
            attribs["cAE"].val = attribs["cAE"].val - l.cost;
            sanitycheck();
            updateATPA();
            return result.isSuccess;
        }
		
		/// <summary>
		/// Runs the expire action of every item whose expiry time has passed, after clearing its
		/// expiry so it fires once. When the action left the id unchanged, one item is removed from
		/// the stack. Returns whether anything expired, after refreshing the inventory.
		/// </summary>
		public bool runItemExpiration()
		{
			bool mustsanity = false;
			string msg = "";
			foreach (string invpos in invkeys)
			{
				Item slot = inventory[invpos];
				if (slot != null)
				{
					if (slot.expires != null && MCPIF.ctime > slot.expires)
					{
						ItemSet.ItemEntry ie = new ItemSet.ItemEntry ();
						slot.expires = null;
						ie.item = slot;
						ie.originslot = invpos;
						int oldid = slot.itemid;
						operateItem (ie, "expire");
						msg += "Item " + slot.name + " [" + invpos + "] expired\n";
						// A changed id means the expire action turned the item into something
						// else, so it is kept.
						if (slot.itemid == oldid)
						{
							if (slot.count > 1)
								slot.count--;
							else
								inventory [invpos] = null;
						}
						mustsanity = true;
					}
				}
			}
			if( msg != "" )
				MCPIF.LogDiceroll (MCPIF.currentTime + ": "+msg, ConsoleLogType.general);
			if( mustsanity )
				inventoryChanged();
			return mustsanity;
		}

        public void addUniqueWonder(int wonderid)
        {
            receivedwonders.Add(wonderid);
        }

        public bool hadUniqueWonder(int wonderid)
        {
            return receivedwonders.Contains(wonderid);
        }
		
		/// <summary>
		/// Resets hunger and thirst to 0 and re-evaluates them. It then recomputes AU, combat
		/// values and MR, and fills current AU to the new maximum.
		/// </summary>
		public void addCharRecalc()
		{
			attribs["hunger"].val = 0;
			attribs["thirst"].val = 0;
			applyHungerAndThirst(0);
			calculateAU();
			updateATPA();
			attribs["cAU"].val = attribs["AU"].val;
			attribs["MR"].val = calculateMR();
		}
        /// <summary>
        /// Empties the whole effect list, item effects included, until the next sanitycheck adds
        /// item effects back.
        /// </summary>
        public void ClearEffects()
        {
            effect.Clear();
        }
        /// <summary>
        /// Removes effects whose start lies after the given time; earlier effects stay in order.
        /// </summary>
        public void ClearFutureEffects(PRIVIVANTime ctime)
        {
            int i = 0;
            while (i < effect.Count)
            {
                if (effect[i].effectStart > ctime.timestamp)
                    effect.RemoveAt(i);
                else
                    i++;
            }
        }

        /// <summary>
        /// Removes every durable effect of the five harmful types: bad spells, curses, poisons,
        /// possessions and sicknesses.
        /// </summary>
        public void SanitizeEffects()
        {
            removeDurableEffectByType(DurableEffectBase.Type.badspell, -1);
            removeDurableEffectByType(DurableEffectBase.Type.curse, -1);
            removeDurableEffectByType(DurableEffectBase.Type.poison, -1);
            removeDurableEffectByType(DurableEffectBase.Type.possession, -1);
            removeDurableEffectByType(DurableEffectBase.Type.sickness, -1);
        }
        
        
        
    }
}
