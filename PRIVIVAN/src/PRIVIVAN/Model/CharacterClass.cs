/*
 * Holds one character class as read from XML. The XML constructor builds a base entry with
 * fallback values, Merge lays mod XML over an existing entry, and the static repo keeps entries by
 * id. A character's own copy is made by setting cclass, which copies fields from the repo entry
 * with that id, else from one with that oldname, else from the viking entry; school must be set
 * after that. initSkillsAndSpells and initInventory then write start values, god gifts and start
 * items onto a PlayerCharacter. Under XmlSerializer, cclass and school are the only public
 * read/write members not ignored, so reloading goes through setClass again.
 */
using System.Collections.Generic;
using System.Xml;
using System.Text;
using UnityEngine;
using System.Xml.Serialization;
using System;
using System.Linq;

namespace PRIVIVAN.Model
{
    [System.Serializable]
    public class CharacterClass : ICloneable
    {
        /// <summary>
        /// Stat bound used by character generation. A node named min gives a lower bound and any
        /// other name gives an upper one; callers pass only min or max. The attrib attribute falls
        /// back to an empty string and the inner number falls back to 0.
        /// </summary>
        public class PreReq
        {
            public string attrib;
            public int val;
            public bool ismin;

            public PreReq(XmlNode x)
            {
                if (x.Name == "min") { ismin = true; }
                else { ismin = false; }

                attrib = XmlTools.tryGetAttribute(x.Attributes["attrib"], "");
                val = XmlTools.tryGetInnertextInt(x, 0);
            }
        }

        /// <summary>
        /// Cost and gain of the grand meditation, read from a grandmeditation node, with 10 and a
        /// Dice built from the string 1W6+2 as fallbacks.
        /// </summary>
        public class GrandMeditation
        {
            public int cost;
            public Dice gain;

            public GrandMeditation(XmlNode x)
            {
                cost = XmlTools.tryGetChildInt(x, "cost", 10);
                gain = new Dice(XmlTools.tryGetChild(x, "gain", "1W6+2"));
            }
        }

        /// <summary>
        /// Class entries keyed by class id, filled outside this class. setClass reads it. While it
        /// is null, setting cclass stores only the id, and the parameterless constructor leaves the
        /// class unset.
        /// </summary>
        public static Dictionary<string, CharacterClass> repo = null;

        // for localization
        protected string langid_m;
        protected string langid_f;
        // for battle character to spawn
        protected string battlechar_m;
        protected string battlechar_f;

        [XmlIgnore]
        public string id { get; private set; }
        [XmlIgnore]
        public string oldname { get; private set; }

        /// <summary>
        /// Set once a magic node has been read, and Merge can turn it on but never off. The start
        /// spell dictionaries are created only when it is true.
        /// </summary>
        [XmlIgnore]
        public bool candomagic { get; private set; }
        [XmlIgnore]
        public bool hasschool { get; private set; }
        /// <summary>
        /// Recomputed at the end of the XML constructor and of Merge. It is true only for magic
        /// users whose startspell has an analues entry.
        /// </summary>
        [XmlIgnore]
        public bool hasanalues { get; private set; }
        [XmlIgnore]
        public string shortkey { get; private set; }
        [XmlIgnore]
        public string schooltext { get; private set; }
        [XmlIgnore]
        public List<string> nameset;
        [XmlIgnore]
        public int minSize { get; private set; }
        [XmlIgnore]
        public int maxSize { get; private set; }
        [XmlIgnore]
        public int weightDelta { get; private set; }
        [XmlIgnore]
        public int mrmod { get; private set; }
        [XmlIgnore]
        public int skillUps { get; private set; }
        [XmlIgnore]
        public int spellUps { get; private set; }
        [XmlIgnore]
        public int posUps { get; private set; }
        [XmlIgnore]
        public int negUps { get; private set; }
        /// <summary>
        /// Start values by skill or weapon skill id. initSkillsAndSpells gives -19 to any id
        /// missing here.
        /// </summary>
        [XmlIgnore]
        public Dictionary<string, int> startskill;
        [XmlIgnore]
        public Dictionary<string, int> startspell;
        /// <summary>
        /// Start values that replace startspell for spells of the character's own school. This
        /// dictionary is created only for magic classes with schools.
        /// </summary>
        [XmlIgnore]
        public Dictionary<string, int> startspellschool;
        [XmlIgnore]
        public Dictionary<string, PreReq> prerequisites;
        [XmlIgnore]
        public Dictionary<Gender, List<string>> charimgs;
        [XmlIgnore]
        public Dictionary<int, string> schools;
        /// <summary>
        /// Template items by inventory slot key. initInventory gives each character a new Item
        /// built from each template.
        /// </summary>
        [XmlIgnore]
        public Dictionary<string, Item> startequip;
        [XmlIgnore]
        public Dice leveluple { get; private set; }
        [XmlIgnore]
        public Dice startle;
        [XmlIgnore]
        public Dice startae;
        [XmlIgnore]
        public List<string> AutoLevelUpPositive
        {
            get
            {
                return AutoLevelUpPositiveKV.Select(x => x.Key).ToList();
            }
        }

        [XmlIgnore]
        public List<string> AutoLevelUpNegative
        {
            get
            {
                return AutoLevelUpNegativeKV.Select(x => x.Key).ToList();
            }
        }

        [XmlIgnore]
        public List<string> AutoLevelUpSkills
        {
            get
            {
                return AutoLevelUpSkillsKV.Select(x => x.Key).ToList();
            }
        }

        [XmlIgnore]
        public List<string> AutoLevelUpMagic
        {
            get
            {
                return AutoLevelUpMagicKV.Select(x => x.Key).ToList();
            }
        }

        [XmlIgnore]
        public bool canUsePoison;
        [XmlIgnore]
        public Dictionary<string, MagicRitual> magicritual;
        [XmlIgnore]
        public GrandMeditation grandmedi;
        [XmlIgnore]
        public int magicMaxMove;
        /// <summary>
        /// Spell ids taken from autobattlespell. A magic class with no entries gets a built-in list
        /// of five, and Merge replaces the whole array when the mod lists any.
        /// </summary>
        [XmlIgnore]
        public string[] viableAIspells;
        [XmlIgnore]
        public bool hiddenInChargen;

        /// <summary>
        /// Each list pairs an id with a priority number and is kept sorted by that number in
        /// ascending order. An id listed twice in the base XML appears twice here.
        /// </summary>
        [XmlIgnore]
        public List<KeyValuePair<string, int>> AutoLevelUpPositiveKV;
        [XmlIgnore]
        public List<KeyValuePair<string, int>> AutoLevelUpNegativeKV;
        [XmlIgnore]
        public List<KeyValuePair<string, int>> AutoLevelUpSkillsKV;
        [XmlIgnore]
        public List<KeyValuePair<string, int>> AutoLevelUpMagicKV;

        /// <summary>
        /// When repo is loaded, setting this replaces id, flags, level-up data and school with
        /// those of a repo entry through setClass, so a school set earlier is lost.
        /// </summary>
        public string cclass
        {
            get { return id; }
            set { setClass(value); }
        }

        protected int _school;
        /// <summary>
        /// Reads as 0 and ignores writes while hasschool is false, so it must be set after cclass
        /// has copied hasschool in.
        /// </summary>
        public int school
        {
            get
            {
                if (hasschool)
                    return _school;
                else
                    return 0;
            }
            set
            {   // doesn't have schools => nothing to change
                if (hasschool)
                    _school = value;
            }
        }

        /// <summary>
        /// Builds the copy through docopy, and Clone uses this constructor.
        /// </summary>
        public CharacterClass(CharacterClass o)
        {
            docopy(o);
        }

        /// <summary>
        /// Copies identity, flags and level-up settings from o. magicritual, grandmedi and
        /// leveluple stay shared with o. The four auto-level lists get new lists and viableAIspells
        /// gets a cloned array, so editing those on the copy leaves o untouched.
        /// </summary>
        protected void docopy(CharacterClass o, bool withschool = true)
        {
            id = o.id;
            langid_m = o.langid_m;
            langid_f = o.langid_f;
            battlechar_m = o.battlechar_m;
            battlechar_f = o.battlechar_f;
            oldname = o.oldname;
            candomagic = o.candomagic;
            // hasschool must be assigned first, because the school setter drops its value while
            // hasschool is false. o.school itself reads 0 when o has no schools.
            hasschool = o.hasschool; school = o.school;
            hasanalues = o.hasanalues;
            magicritual = o.magicritual;
            grandmedi = o.grandmedi;
            magicMaxMove = o.magicMaxMove;
            shortkey = o.shortkey;
            mrmod = o.mrmod;
            skillUps = o.skillUps;
            spellUps = o.spellUps;
            posUps = o.posUps;
            negUps = o.negUps;
            leveluple = o.leveluple;
            canUsePoison = o.canUsePoison;
            AutoLevelUpPositiveKV = new List<KeyValuePair<string, int>>(o.AutoLevelUpPositiveKV);
            AutoLevelUpNegativeKV = new List<KeyValuePair<string, int>>(o.AutoLevelUpNegativeKV);
            AutoLevelUpSkillsKV = new List<KeyValuePair<string, int>>(o.AutoLevelUpSkillsKV);
            AutoLevelUpMagicKV = new List<KeyValuePair<string, int>>(o.AutoLevelUpMagicKV);

            // A null array on o leaves this one as it was.
            if (o.viableAIspells != null)
                this.viableAIspells = (string[])o.viableAIspells.Clone();
        }

        /// <summary>
        /// Merge the specified piece of mod XML with the current state
        /// </summary>
        /// <param name="x">The mod XML</param>
        public void Merge(XmlNode x)
        {
            // Each value falls back to the current one, so a mod only needs the nodes it changes.
            // nameset, prerequisites and viableAIspells are replaced whole when the mod has
            // entries for them. Schools, rituals, start skills, spells and equipment are merged
            // per key, and charimgs is appended to.
            XmlNode n;
            XmlNodeList nl;
            string str;

            if ((n = x.SelectSingleNode("langid")) != null)
            {
                langid_m = XmlTools.tryGetChild(n, "m", langid_m);
                langid_f = XmlTools.tryGetChild(n, "f", langid_f);
            }
            // Flag nodes keep the current value when absent, and otherwise count as true only for
            // the text true. Example: with hasschool true and no node, the fallback true keeps it
            // on, while a node with false turns it off. With hasschool false, the fallback is
            // empty, so the flag stays false.
            hasschool = XmlTools.tryGetChild(x, "hasschool", hasschool ? "true" : "") == "true";
            hiddenInChargen = XmlTools.tryGetChild(x, "hidden", hiddenInChargen ? "true" : "") == "true";
            // Schools are read only while hasschool is true, and that includes a mod that turns
            // schools on in this same node.
            if (hasschool)
            {
                if ((n = x.SelectSingleNode("schools")) != null)
                {
                    schooltext = XmlTools.tryGetChild(n, "choicetext", schooltext);
                    // A class whose base data had no schools block gets its dictionary here.
                    if (schools == null) schools = new Dictionary<int, string>();
                    foreach (XmlNode xn in n.SelectNodes("school"))
                    {
                        int schid = XmlTools.tryGetAttributeInt(xn.Attributes["id"], 0);
                        // The indexer adds or overwrites, unlike the constructor, which keeps the
                        // first entry for an id.
                        schools[schid] = xn.InnerText;
                    }
                }
            }
            canUsePoison = XmlTools.tryGetChild(x, "canusepoison", canUsePoison ? "true" : "") == "true";
            n = x.SelectSingleNode("magic");
            // A mod can turn magic on but never off. A class that had no magic gets its spell
            // dictionaries in the spell merge below.
            candomagic = (n != null) || candomagic;
            // magicritual always exists after the XML constructor, so rituals can be added even
            // when this merge has just turned magic on. A ritual with an id already present
            // replaces the old one.
            if (candomagic && n != null)
            {
                foreach (XmlNode xn in n.SelectNodes("ritual"))
                {
                    MagicRitual ritual = new MagicRitual(xn);
                    magicritual[ritual.id] = ritual;
                }
            }

            nl = x.SelectNodes("startskill/skill");
            foreach (XmlNode xn in nl)
            {
                string attrid = XmlTools.tryGetAttribute(xn.Attributes["id"], "");
                // -99 marks a missing or unreadable number. For an id already present, that value
                // removes the skill.
                int attval = XmlTools.tryGetInnertextInt(xn, -99);

                if (attrid != "")
                {
                    // if there's already an item with key attrid, replace with new value
                    if (startskill.ContainsKey(attrid))
                    {
                        if (attval == -99) { startskill.Remove(attrid); }
                        else { startskill[attrid] = attval; }
                    }
                    // else add new entry
                    else { startskill[attrid] = attval; }
                }
            }

            // Unlike the constructor, these calls update known ids in place, append new ones and
            // then re-sort. The magic path is read whether or not the class can do magic.
            ExtendAutoLevelPriorityData(x, "autolevelup/PosAttr/attribute", AutoLevelUpPositiveKV);
            ExtendAutoLevelPriorityData(x, "autolevelup/NegAttr/attribute", AutoLevelUpNegativeKV);
            ExtendAutoLevelPriorityData(x, "autolevelup/Skills/skill", AutoLevelUpSkillsKV);
            ExtendAutoLevelPriorityData(x, "magic/autobattlespell/spell", AutoLevelUpMagicKV);

            skillUps = XmlTools.tryGetChildInt(x, "skillups", skillUps);
            posUps = XmlTools.tryGetChildInt(x, "posups", posUps);
            negUps = XmlTools.tryGetChildInt(x, "negups", negUps);
            // An empty or missing leveluple keeps the current dice instead of falling back to a
            // default.
            str = XmlTools.tryGetChild(x, "leveluple", "");
            if (!string.IsNullOrEmpty(str))
            {
                leveluple = new Dice(str);
            }
            // Unlike the constructor, Merge needs an explicit key attribute. A key already present
            // is overwritten, and an Item without an itemid is skipped.
            foreach (XmlNode xn in x.SelectNodes("startequip/item"))
            {
                str = XmlTools.tryGetAttribute(xn.Attributes["key"], "");
                if (!string.IsNullOrEmpty(str))
                {
                    XmlNode item = xn.SelectSingleNode("Item");
                    int itemid = XmlTools.tryGetChildInt(item, "itemid", -1);
                    if (itemid != -1)
                    {
                        Item i = new Item(itemid);
                        int count = XmlTools.tryGetChildInt(item, "count", 1);
                        i.count = count;
                        startequip[str] = i;
                    }
                }
            }
            // support both, magic users with schools and without
            if (candomagic && n != null)
            {
                // These are created here for classes that only became magic through this merge.
                // Dictionaries that already exist are kept and merged into.
                if (startspell == null) startspell = new Dictionary<string, int>(35);
                if (hasschool && startspellschool == null) startspellschool = new Dictionary<string, int>(35);
                nl = n.SelectNodes("startspell/spell");
                foreach (XmlNode xn in nl)
                {
                    string attrid = XmlTools.tryGetAttribute(xn.Attributes["id"], "");
                    int attval = XmlTools.tryGetInnertextInt(xn, -99);

                    if (attrid != "")
                    {
                        // if there's already an item with key attrid, replace with new value
                        if (startspell.ContainsKey(attrid))
                        {
                            if (attval == -99) { startspell.Remove(attrid); }
                            else { startspell[attrid] = attval; }
                        }
                        // else add new entry
                        else { startspell[attrid] = attval; }
                    }

                    if (hasschool)
                    {
                        // The withschool attribute holds the start value for the spell within the
                        // character's school. When it is missing it reads -99, which removes an
                        // existing entry.
                        attval = XmlTools.tryGetAttributeInt(xn.Attributes["withschool"], -99);

                        if (attrid != "")
                        {
                            // if there's already an item with key attrid, replace with new value
                            if (startspellschool.ContainsKey(attrid))
                            {
                                if (attval == -99) { startspellschool.Remove(attrid); }
                                else { startspellschool[attrid] = attval; }
                            }
                            // else add new entry
                            else { startspellschool[attrid] = attval; }
                        }
                    }
                }

                XmlNode gm = n.SelectSingleNode("grandmeditation");
                if (gm != null)
                {
                    grandmedi = new GrandMeditation(gm);
                }

                // startae, like grandmedi above, changes only when the mod gives a value, and
                // otherwise keeps the constructor's value.
                str = XmlTools.tryGetChild(n, "ae", "");
                if (str != "")
                {
                    startae = new Dice(str);
                }

                spellUps = XmlTools.tryGetChildInt(n, "spellups", spellUps);
                magicMaxMove = XmlTools.tryGetChildInt(n, "maxupsmove", magicMaxMove);

                // Any autobattlespell entry replaces the whole viableAIspells array, and empty
                // texts are dropped. With no entries, the current array stays.
                nl = n.SelectNodes("autobattlespell/spell");
                if (nl.Count > 0)
                {
                    List<string> li = new List<string>(nl.Count);
                    foreach (XmlNode xn in nl)
                    {
                        if (xn.InnerText != "")
                            li.Add(xn.InnerText);
                    }
                    viableAIspells = li.ToArray();
                }
            }

            // Any prereq child replaces all earlier prerequisites. Each attrib may appear only
            // once among them, since Dictionary.Add throws ArgumentException on a repeated key.
            nl = x.SelectNodes("prereq/*");
            if (nl.Count > 0)
            {
                prerequisites = new Dictionary<string, PreReq>();
                foreach (XmlNode xn in nl)
                {
                    if (xn.Name == "min" || xn.Name == "max")
                    {
                        PreReq preq = new PreReq(xn);
                        prerequisites.Add(preq.attrib, preq);
                    }
                }
            }

            // Any set entry replaces the whole nameset. A duplicate text is kept only once, in the
            // order it was first seen.
            nl = x.SelectNodes("nameset/set");
            if (nl.Count > 0)
            {
                nameset = new List<string>();
                foreach (XmlNode xn in nl)
                {
                    if (!nameset.Contains(xn.InnerText))
                    {
                        nameset.Add(xn.InnerText);
                    }
                }
            }


            str = XmlTools.tryGetChild(x, "le", "");
            if (str != "")
            {
                startle = new Dice(str);
            }

            // Only the bounds present in the size node change, and the others keep their values.
            n = x.SelectSingleNode("size");
            if (n != null)
            {
                minSize = XmlTools.tryGetChildInt(n, "min", minSize);
                maxSize = XmlTools.tryGetChildInt(n, "max", maxSize);
            }
            weightDelta = XmlTools.tryGetChildInt(x, "weight", weightDelta);
            mrmod = XmlTools.tryGetChildInt(x, "mr", mrmod);

            // Images are appended to the existing lists, which are never cleared. Any child other
            // than m goes to Gender.w.
            nl = x.SelectNodes("charimg/*");
            foreach (XmlNode xn in nl)
            {
                Gender g = Gender.m;
                if (xn.Name == "m") { g = Gender.m; }
                else { g = Gender.w; }
                if (xn.InnerText != "")
                {
                    charimgs[g].Add(xn.InnerText);
                }
            }
            n = x.SelectSingleNode("battle/char");
            if (n != null)
            {
                battlechar_m = XmlTools.tryGetChild(n, "m", battlechar_m);
                battlechar_f = XmlTools.tryGetChild(n, "f", battlechar_f);
            }

            // For an entry built by the XML constructor, startspell is non-null here whenever
            // candomagic is true, because either the constructor or the block above created it.
            hasanalues = candomagic && startspell.ContainsKey("analues");
        }

        /// <summary>
        /// Builds a base entry with fixed fallbacks for missing values. Unlike Merge, a duplicate
        /// id in schools, start skills, spells or equipment keeps the first entry, and an
        /// unreadable start value is skipped instead of removing anything.
        /// </summary>
        public CharacterClass(XmlNode x)
        {
            // this is the base character repository that gets loaded and not saved

            id = XmlTools.tryGetChild(x, "id", "");

            XmlNode n = x.SelectSingleNode("langid");
            langid_m = XmlTools.tryGetChild(n, "m", "");
            langid_f = XmlTools.tryGetChild(n, "f", "");

            oldname = XmlTools.tryGetChild(x, "oldname", "");
            // Keeps only the first character, so abc gives a, and X is the fallback.
            shortkey = XmlTools.tryGetChild(x, "shortkey", "X").Substring(0, 1);
            hasschool = XmlTools.tryGetChild(x, "hasschool", "false") == "true";
            hiddenInChargen = XmlTools.tryGetChild(x, "hidden", "false") == "true";
            if (hasschool)
            {
                n = x.SelectSingleNode("schools");
                if (n != null)
                {
                    schooltext = XmlTools.tryGetChild(n, "choicetext", "");
                    schools = new Dictionary<int, string>();
                    foreach (XmlNode xn in n.SelectNodes("school"))
                    {
                        int schid = XmlTools.tryGetAttributeInt(xn.Attributes["id"], 0);
                        if (!schools.ContainsKey(schid))
                        {
                            schools.Add(schid, xn.InnerText);
                        }
                    }
                }
            }


            // Poison use falls back to true, while hasschool and hidden above fall back to false.
            canUsePoison = XmlTools.tryGetChild(x, "canusepoison", "true") == "true";
            n = x.SelectSingleNode("magic");
            candomagic = (n != null);

            // Created for every class, magic or not, so Merge can add rituals without a null
            // check.
            magicritual = new Dictionary<string, MagicRitual>();
            if (candomagic)
            {
                foreach (XmlNode xn in n.SelectNodes("ritual"))
                {
                    MagicRitual ritual = new MagicRitual(xn);
                    magicritual[ritual.id] = ritual;
                }
            }

            startskill = new Dictionary<string, int>(51);
            XmlNodeList nl = x.SelectNodes("startskill/skill");
            foreach (XmlNode xn in nl)
            {
                string attrid = XmlTools.tryGetAttribute(xn.Attributes["id"], "");
                int attval = XmlTools.tryGetInnertextInt(xn, -99);

                if (attrid != "" && attval != -99 && !startskill.ContainsKey(attrid))
                {
                    startskill.Add(attrid, attval);
                }
            }

            // Each list is read once and sorted by its number in ascending order.
            AutoLevelUpPositiveKV = ReadAutoLevelPriorityData(x, "autolevelup/PosAttr/attribute");
            AutoLevelUpNegativeKV = ReadAutoLevelPriorityData(x, "autolevelup/NegAttr/attribute");
            AutoLevelUpSkillsKV = ReadAutoLevelPriorityData(x, "autolevelup/Skills/skill");
            AutoLevelUpMagicKV = ReadAutoLevelPriorityData(x, "magic/autobattlespell/spell");

            skillUps = XmlTools.tryGetChildInt(x, "skillups", 20);
            posUps = XmlTools.tryGetChildInt(x, "posups", 1);
            negUps = XmlTools.tryGetChildInt(x, "negups", 1);
            // Non-magic classes keep 0 here, and magic classes read spellups below with 20 as the
            // fallback.
            spellUps = 0;
            leveluple = new Dice(XmlTools.tryGetChild(x, "leveluple", "1W6"));
            startequip = new Dictionary<string, Item>();
            XmlNodeList invx = x.SelectNodes("startequip/item");
            // Unkeyed items get the generated keys inventory01, inventory02 and so on. The counter
            // advances after every key containing inventory, explicit keys too, and it does so
            // before the itemid check. Example: an unkeyed first item gets inventory01. An
            // explicit inventory01 next is a duplicate and is dropped, but it still advances the
            // counter. A third unkeyed item then gets inventory03.
            int invidx = 1;
            foreach (XmlNode inv in invx)
            {
                string invstr = XmlTools.tryGetAttribute(inv.Attributes["key"], string.Format("inventory{0:D2}", invidx));
                if (invstr.Contains("inventory"))
                { invidx++; }
                XmlNode item = inv.SelectSingleNode("Item");
                int itemid = XmlTools.tryGetChildInt(item, "itemid", -1);
                if (itemid != -1)
                {
                    Item i = new Item(itemid);
                    int count = XmlTools.tryGetChildInt(item, "count", 1);
                    i.count = count;
                    if (!startequip.ContainsKey(invstr))
                    {
                        startequip.Add(invstr, i);
                    }
                }
            }

            // support both, magic users with schools and without
            if (candomagic)
            {
                // Only magic classes get startspell, and for others it stays null. hasanalues and
                // initSkillsAndSpells check candomagic first, so they never read it in that case.
                startspell = new Dictionary<string, int>(35);
                if (hasschool) { startspellschool = new Dictionary<string, int>(35); }
                nl = n.SelectNodes("startspell/spell");
                foreach (XmlNode xn in nl)
                {
                    string attrid = XmlTools.tryGetAttribute(xn.Attributes["id"], "");
                    int attval = XmlTools.tryGetInnertextInt(xn, -99);

                    if (attrid != "" && attval != -99 && !startspell.ContainsKey(attrid))
                    {
                        startspell.Add(attrid, attval);
                    }

                    if (hasschool)
                    {
                        attval = XmlTools.tryGetAttributeInt(xn.Attributes["withschool"], -99);

                        if (attrid != "" && attval != -99 && !startspellschool.ContainsKey(attrid))
                        {
                            startspellschool.Add(attrid, attval);
                        }
                    }
                }

                XmlNode gm = n.SelectSingleNode("grandmeditation");
                if (gm != null)
                {
                    grandmedi = new GrandMeditation(gm);
                }
                else { grandmedi = null; }

                startae = new Dice(n.SelectSingleNode("ae"));
                spellUps = XmlTools.tryGetChildInt(n, "spellups", 20);
                magicMaxMove = XmlTools.tryGetChildInt(n, "maxupsmove", 5);

                nl = n.SelectNodes("autobattlespell/spell");
                // A magic class without autobattlespell entries gets this fixed list of five spell
                // ids.
                if (nl.Count == 0)
                {
                    viableAIspells = new string[] { "fulminictus", "ignifaxius", "horriphobus", "boeserblick", "bannbaladin" };
                }
                else
                {
                    List<string> li = new List<string>(nl.Count);
                    foreach (XmlNode xn in nl)
                    {
                        if (xn.InnerText != "")
                            li.Add(xn.InnerText);
                    }
                    viableAIspells = li.ToArray();
                }
            }

            // Always created, even when empty, so lookups need no null check.
            prerequisites = new Dictionary<string, PreReq>();
            // If there are stats based prerequisites for this class, add them so char generator can enforce them
            nl = x.SelectNodes("prereq/*");
            foreach (XmlNode xn in nl)
            {
                if (xn.Name == "min" || xn.Name == "max")
                {
                    PreReq preq = new PreReq(xn);
                    prerequisites.Add(preq.attrib, preq);
                }
            }

            nameset = new List<string>();
            nl = x.SelectNodes("nameset/set");
            foreach (XmlNode xn in nl)
            {
                if (!nameset.Contains(xn.InnerText))
                {
                    nameset.Add(xn.InnerText);
                }
            }
            // A class without nameset entries falls back to the thorwal set.
            if (nameset.Count == 0)
            {
                nameset.Add("thorwal");
            }

            startle = new Dice(x.SelectSingleNode("le"));

            n = x.SelectSingleNode("size");
            // Size bounds fall back to 165 and 200, the weight delta to -100 and the mr modifier
            // to 0.
            minSize = XmlTools.tryGetChildInt(n, "min", 165);
            maxSize = XmlTools.tryGetChildInt(n, "max", 200);

            weightDelta = XmlTools.tryGetChildInt(x, "weight", -100);
            mrmod = XmlTools.tryGetChildInt(x, "mr", 0);

            // Both gender lists are created up front, so the loop below and Merge can append
            // without checks.
            charimgs = new Dictionary<Gender, List<string>>(2);
            charimgs[Gender.m] = new List<string>();
            charimgs[Gender.w] = new List<string>();
            nl = x.SelectNodes("charimg/*");
            foreach (XmlNode xn in nl)
            {
                Gender g = Gender.m;
                if (xn.Name == "m") { g = Gender.m; }
                else { g = Gender.w; }
                if (xn.InnerText != "")
                {
                    charimgs[g].Add(xn.InnerText);
                }
            }

            n = x.SelectSingleNode("battle/char");
            battlechar_m = XmlTools.tryGetChild(n, "m", "");
            battlechar_f = XmlTools.tryGetChild(n, "f", "");

            // The && keeps startspell from being read when it is null for non-magic classes.
            hasanalues = candomagic && startspell.ContainsKey("analues");
        }

        /// <summary>
        /// Prints a sorted list of skills to Unity Debug console
        /// Skills named in rankedLast are put last
        /// </summary>
        /// <param name="skillsList">Skills list</param>
        /// <param name="tagName">Tag name to use in the printed XML like skill or spell correspondingly</param>
        /// <param name="rankedLast">Ranked last.</param>
        private void PrintSortedSkillsList(Dictionary<string, int> skillsList, string tagName, List<string> rankedLast)
        {
            List<KeyValuePair<string, int>> startSkillsSorted = skillsList.ToList();

            // Sorts by value in descending order. List.Sort is unstable, so entries with equal
            // values may come out in either order.
            startSkillsSorted.Sort(
                delegate (KeyValuePair<string, int> a, KeyValuePair<string, int> b)
                {
                    return b.Value.CompareTo(a.Value);
                }
            );

            // Entries named in rankedLast are moved to the end and keep their descending order.
            // Example: a=5, b=9 and c=7 with rankedLast [b] print c, a, b.
            var rankedLastSkills = startSkillsSorted.FindAll(item => rankedLast.Contains(item.Key));

            startSkillsSorted.RemoveAll(item => rankedLastSkills.Contains(item));

            rankedLastSkills.ForEach(item => startSkillsSorted.Add(item));

            StringBuilder skillsLogTextBuilder = new StringBuilder();
            foreach (KeyValuePair<string, int> kv in startSkillsSorted)
            {
                // Each entry becomes one element line named by tagName, indented by four tabs.
                skillsLogTextBuilder.AppendLine($"\t\t\t\t<{tagName} id=\"{kv.Key}\">{kv.Value}</{tagName}>");
            }

            Debug.Log("ClassId = " + id);
            Debug.Log(skillsLogTextBuilder);
        }

        /// <summary>
        /// school is set after cclass, because the class copy overwrites school and its hasschool
        /// decides whether s is kept.
        /// </summary>
        public CharacterClass(string k, int s)
        {
            cclass = k;
            school = s;
        }

        /// <summary>
        /// Without a repo nothing is copied, and school stays 0 since hasschool is false.
        /// </summary>
        public CharacterClass()
        {
            if (repo != null)
                cclass = "viking";
            school = 0;
        }

        protected void setClass(string value)
        {
            // fall back if no repo is loaded
            if (repo == null)
            {
                this.id = value;
            }
            // normal case if there is a repo that includes value
            else if (repo.ContainsKey(value))
            {
                docopy(repo[value], false);
            }
            // otherwise look the value up by old name
            else
            {
                bool found = false;
                // The oldname search runs in dictionary order and copies the first match.
                foreach (string key in repo.Keys)
                {
                    if (repo[key].oldname == value)
                    {
                        found = true;
                        docopy(repo[key], false);
                        break;
                    }
                }
                if (!found)
                {
                    UnityEngine.Debug.LogWarning("Didn't find value " + value + " for setting class to, using viking with repo entries " + repo.Count);
                    // repo must contain viking, since the indexer throws KeyNotFoundException
                    // otherwise.
                    docopy(repo["viking"], false);
                }
            }
        }

        /// <summary>
        /// Collects id and number pairs under nodePath, skipping nodes without an id and reading an
        /// unreadable number as 0, then sorts them in ascending order. Example: a=3 and b=1 give [b
        /// 1, a 3]. Duplicate ids are all kept, and since the sort is unstable, pairs with equal
        /// numbers may come out in any order.
        /// </summary>
        private List<KeyValuePair<string, int>> ReadAutoLevelPriorityData(XmlNode root, string nodePath)
        {
            List<KeyValuePair<string, int>> priorityList = new List<KeyValuePair<string, int>>();

            XmlNodeList priorityNodes = root.SelectNodes(nodePath);

            foreach (XmlNode priorityNode in priorityNodes)
            {
                string id = XmlTools.tryGetAttribute(priorityNode.Attributes["id"], "");
                if (!string.IsNullOrEmpty(id))
                {
                    int value = XmlTools.tryGetInnertextInt(priorityNode, 0);
                    priorityList.Add(new KeyValuePair<string, int>(id, value));
                }

            }

            priorityList.Sort(
                delegate (KeyValuePair<string, int> x, KeyValuePair<string, int> y)
                {
                    return x.Value.CompareTo(y.Value);
                }
            );

            return priorityList;
        }

        /// <summary>
        /// Changes the caller's list in place. A node whose id is already listed replaces the first
        /// pair with that id, other nodes are appended, and then the whole list is re-sorted in
        /// ascending order. Example: [b 1, a 3] merged with a=0 and c=2 becomes [a 0, b 1, c 2].
        /// </summary>
        private void ExtendAutoLevelPriorityData(XmlNode root, string nodePath, List<KeyValuePair<string, int>> levelUpPriorityList)
        {
            XmlNodeList priorityNodes = root.SelectNodes(nodePath);

            foreach (XmlNode priorityNode in priorityNodes)
            {
                string id = XmlTools.tryGetAttribute(priorityNode.Attributes["id"], "");
                if (!string.IsNullOrEmpty(id))
                {
                    int value = XmlTools.tryGetInnertextInt(priorityNode, 0);
                    bool isIdFound = false;
                    for (int i = 0; i < levelUpPriorityList.Count; i++)
                    {
                        if (levelUpPriorityList[i].Key == id)
                        {
                            isIdFound = true;
                            levelUpPriorityList[i] = new KeyValuePair<string, int>(id, value);
                            break;
                        }
                    }
                    if (!isIdFound)
                    {
                        levelUpPriorityList.Add(new KeyValuePair<string, int>(id, value));
                    }
                }
            }

            levelUpPriorityList.Sort(
                delegate (KeyValuePair<string, int> x, KeyValuePair<string, int> y)
                {
                    return x.Value.CompareTo(y.Value);
                }
            );
        }

        /// <summary>
        /// Returns a new object made by docopy, so it shares the same members that docopy shares.
        /// </summary>
        public object Clone()
        {
            return new CharacterClass(this);
        }

        /// <summary>
        /// Gender.m gives the male key, and every other Gender value gives the female one;
        /// battlechar below picks the same way.
        /// </summary>
        public string langkey(Gender g)
        {
            switch (g)
            {
                case Gender.m:
                    return langid_m;
                default:
                    return langid_f;
            }
        }

        public string battlechar(Gender g)
        {
            switch (g)
            {
                case Gender.m:
                    return battlechar_m;
                default:
                    return battlechar_f;
            }
        }

        /// <summary>
        /// Sets every weapon skill, skill and spell of pc to its start value, or to -19 when the
        /// class defines none, and then adds the gifts of pc's god. Gifts are added on top of the
        /// start values, so writing the start values after them would erase the gifts.
        /// </summary>
        public void initSkillsAndSpells(PlayerCharacter pc)
        {
            int val;
            foreach (string key in pc.weaponskills.Keys)
            {
                if (!startskill.ContainsKey(key))
                {
                    UnityEngine.Debug.LogWarning("Start Weaponskill for " + key + " not defined, assuming -19");
                    val = -19;
                }
                else { val = startskill[key]; }
                pc.weaponskills[key].val = val;

                // Add AT because of start skill of > 0:
                if (pc.weaponskills[key].val > 0)
                {
                    // Takes the integer half of a positive start value and raises it by one if it
                    // is below the skill's current pabonus. Example: 5 gives 2; with pabonus 3 it
                    // becomes 3, and with pabonus 0 it stays 2.
                    pc.weaponskills[key].atbonus = pc.weaponskills[key].val / 2;
                    if (pc.weaponskills[key].atbonus < pc.weaponskills[key].pabonus) { pc.weaponskills[key].atbonus++; }
                }
            }

            foreach (string key in pc.skills.Keys)
            {
                if (!startskill.ContainsKey(key))
                {
                    UnityEngine.Debug.LogWarning("Start Skill for " + key + " not defined, assuming -19");
                    val = -19;
                }
                else { val = startskill[key]; }
                pc.skills[key].val = val;
            }

            if (candomagic)
            {
                foreach (string key in pc.magicskills.Keys)
                {
                    if (!hasschool)
                    {
                        if (startspell.ContainsKey(key))
                        {
                            pc.magicskills[key].val = startspell[key];
                        }
                        else
                        {
                            pc.magicskills[key].val = -19;
                        }
                    }
                    else
                    {
                        // With schools, a spell uses its startspellschool value only when its
                        // group equals the school of pc.klasse. Other known spells use startspell,
                        // and unknown ones get -19.
                        if (startspell.ContainsKey(key))
                        {
                            if (pc.magicskills[key].group == pc.klasse.school && startspellschool.ContainsKey(key))
                            {
                                pc.magicskills[key].val = startspellschool[key];
                            }
                            else
                            {
                                pc.magicskills[key].val = startspell[key];
                            }
                        }
                        else
                        {
                            pc.magicskills[key].val = -19;
                        }
                    }
                }
            }
            else
            {
                foreach (string key in pc.magicskills.Keys)
                {
                    pc.magicskills[key].val = -19;
                }
            }

            // The handful of GODS
            foreach (GlobalSettings.GodGift.Gift gift in GlobalSettings.godgift.gifts[pc.god])
            {
                // Each gift is applied on its own. A failing gift, such as one whose id is missing
                // from the target dictionary, is logged, and the loop moves on to the next.
                try
                {
                    switch (gift.type)
                    {
                        case ModifierType.skill:
                            pc.skills[gift.id].val += gift.val;
                            break;
                        case ModifierType.weaponskill:
                            pc.weaponskills[gift.id].val += gift.val;
                            // A weapon skill gift above 1 also raises atbonus by half the gift
                            // rounded down: 3 adds 1, 4 adds 2, and 1 adds nothing.
                            if (gift.val > 1)
                            {
                                pc.weaponskills[gift.id].atbonus += gift.val / 2;
                            }
                            break;
                        case ModifierType.spell:
                            pc.magicskills[gift.id].val += gift.val;
                            break;
                        default:
                            UnityEngine.Debug.LogWarning("Did not provide gift of type " + gift.type.ToString() + " (" + gift.id + ": " + gift.val + "), don't know how");
                            break;
                    }
                }
                catch (Exception ex)
                {
                    UnityEngine.Debug.LogWarning("Did not provide gift of type " + gift.type.ToString() + " (" + gift.id + ": " + gift.val + "), Exception " + ex);
                }
            }
        }

        public void initInventory(PlayerCharacter pc)
        {
            // doesn't matter if equipped or stashed, in any case the character has it, so we only need to put them into the inventory in the beginning
            // Hence we also so far only need to support copy, not null references!
            foreach (string key in startequip.Keys)
            {
                // Overwrites any inventory entry with the same key, and gives the slot a new Item
                // built from the template rather than the template object itself.
                pc.inventory[key] = new Item(startequip[key]);
            }
        }
    }
}
