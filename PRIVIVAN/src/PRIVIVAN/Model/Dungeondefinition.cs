/*
 * Loads the dungeon definitions from the "dungeons" data into a static dictionary keyed by
 * intname. It also describes the XML-backed parts a dungeon is built from: floors, item sets, an
 * exit location, triggers, and lockable doors and chests. The loader first replaces the
 * dictionary, then builds one Dungeondefinition per dungeon node in every loaded file and hands it
 * to AddIncremental, and finally logs the count. A definition fills itself in load, and Merge
 * folds another definition of the same dungeon into it by appending scripts, replacing item sets
 * by id and merging floors by floor id. getDD only reads the dictionary, so the loader's
 * initialization must have run first.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

namespace PRIVIVAN.Model
{
    public class DungeondefinitionLoader : AbstractSettingsLoader
    {
        protected override string DataFile => "dungeon.xml";

        protected override string RootNode => "dungeons";

        protected override void OnInitializeLoading()
        {
            // Replacing the static dictionary here drops every definition from an earlier load, so
            // getDD only sees what this loading run adds.
            Dungeondefinition.repo = new Dictionary<string, Dungeondefinition>();
        }

        protected override void OnLoadIncremental(ContentType contentType, XmlNode root, string fullFilePath)
        {
            var dungeonsExtra = root.SelectNodes("dungeon");
            foreach (XmlNode node in dungeonsExtra)
            {
                Dungeondefinition dungeon = new Dungeondefinition();
                dungeon.load(node);
                // The key is intname, which becomes "-unset-" when the node has no intname
                // attribute, so all unnamed dungeons share that one key.
                this.AddIncremental(Dungeondefinition.repo, dungeon.intname, dungeon, contentType, fullFilePath);
            }
        }

        protected override void OnFinalizeLoading()
        {
             Debug.Log("Read " + Dungeondefinition.repo.Count + " dungeons");
        }

    }

    public class Dungeondefinition : IMergable<Dungeondefinition>
    {
        /// <summary>
        /// Null until the loader's initialization step has run, so getDD must not be called before
        /// loading starts.
        /// </summary>
        public static Dictionary<string, Dungeondefinition> repo;
        public string intname = "";
        public string scene;
        public Dictionary<int, Dungeonlevel> level; // floorid
        public SerializableStringDictionary<ItemSet> itemset;
        public string script;
        public LocationState exitloc;
        public bool exitlocset = false;
        public string exitscript = "";
        public Dungeondefinition()
        {
            level = new Dictionary<int, Dungeonlevel>();
            intname = "";
            exitlocset = false;
        }
        /// <summary>
        /// Returns null instead of throwing when the name is unknown.
        /// </summary>
        public static Dungeondefinition getDD(string intname)
        {
            if (repo.ContainsKey(intname))
            {
                return repo[intname];
            }
            return null;
        }
        #region IMergable<Dungeondefinition> Member

        public void Merge(Dungeondefinition m)
        {
            // Scripts are joined with a newline, keeping the base text first and the added text
            // after it; an empty base script still leaves a leading newline.
            this.script = this.script + "\n" + m.script;
            // The exit is only taken over when the merged definition had its own exit node;
            // otherwise the base exit stays.
            if (m.exitlocset)
            {
                this.exitloc = m.exitloc;
                this.exitscript = m.exitscript;
            }

            // Item sets with an existing id are replaced, and new ids are added.
            foreach (var pair in m.itemset)
            {
                this.itemset[pair.Key] = pair.Value;
            }

            foreach (var pair in m.level)
            {
                // A floor id present in both definitions is merged into the existing floor; a new
                // id adopts the incoming floor object itself.
                if (this.level.ContainsKey(pair.Key))
                {
                    this.level[pair.Key].Merge(pair.Value);
                }
                else
                {
                    this.level[pair.Key] = pair.Value;
                }
            }
        }
        #endregion
        public void load(XmlNode root)
        {
            // Every collection and text is reset first, so a reused instance keeps nothing from an
            // earlier load.
            this.level = new Dictionary<int, Dungeonlevel>();
            this.itemset = new SerializableStringDictionary<ItemSet>();
            this.script = "";
            this.exitloc = null;
            this.exitscript = "";
            this.intname = XmlTools.tryGetAttribute(root.Attributes["intname"], "-unset-");
            // Without a scene child, the scene name falls back to the dungeon's intname.
            this.scene = XmlTools.tryGetChild(root, "scene", this.intname);
            var lvlnodes = root.SelectNodes("floor");

            // The arena class defaults to "stone" and is handed to every floor of this dungeon.
            string aclass = XmlTools.tryGetChild(root, "arenaclass", "stone");
            foreach (XmlNode lvlnode in lvlnodes)
            {
                Dungeonlevel dl = new Dungeonlevel(lvlnode, aclass);
                // For duplicate floor ids the first floor wins, and later ones are only logged.
                if (!this.level.ContainsKey(dl.level))
                {
                    this.level.Add(dl.level, dl);
                }
                else
                {
                    Debug.LogWarning("Duplicate Dungeon Levelid " + dl.level + ", ignoring");
                }
            }

            this.itemset = new SerializableStringDictionary<ItemSet>();

            XmlNodeList isets = root.SelectNodes("itemsets/itemset");
            foreach (XmlNode iset in isets)
            {
                ItemSet set = new ItemSet();
                set.read(iset, 1);
                string id = XmlTools.tryGetAttribute(iset.Attributes["id"], "--none--");
                // Item sets without an id are skipped, and a repeated id keeps the first set read.
                if (id == "--none--")
                {
                    Debug.LogError("Error Reading Itemsets, id missing on iset " + iset);
                    continue;
                }
                if (this.itemset.ContainsKey(id))
                {
                    Debug.LogError("Error Reading Itemsets, id " + id + " is already in the list");
                    continue;
                }
                this.itemset.Add(id, set);
            }

            this.exitloc = new LocationState();

            XmlNode xex = root.SelectSingleNode("exit");
            // exitlocset only records whether an exit node exists; Merge relies on it to decide
            // whether to copy the exit.
            if (xex != null)
            {
                this.exitlocset = true;
            }
            this.exitloc.dungeon = XmlTools.tryGetChild(xex, "dungeon", "map");
            // An exit dungeon of "script" means the exit is given as the text of the script child
            // instead of coordinates. Any other value, "map" by default, is a place whose coords
            // and rot are read. For example,
            // <exit><dungeon>script</dungeon><script>…</script></exit> sets only exitscript.
            if (this.exitloc.dungeon == "script")
            {
                this.exitscript = XmlTools.tryGetChild(xex, "script", "");
            }
            else if (xex != null)
            {
                var xcrd = xex.SelectSingleNode("coords");
                this.exitloc.coords = new Vector3(XmlTools.tryGetChildFloat(xcrd, "x"), XmlTools.tryGetChildFloat(xcrd, "y"), XmlTools.tryGetChildFloat(xcrd, "z"));
                this.exitloc.rotation = XmlTools.tryGetChildInt(xex, "rot");
            }

            this.script = XmlTools.tryGetChild(root, "script", "");
        }
    }

    /// <summary>
    /// A rectangular trigger area read from a node's attributes: an x/y start, a width and height
    /// defaulting to 3, a type defaulting to "trigger" and an optional linkto.
    /// </summary>
    public class Dungeontrigger
    {
        public Vector2 start;
        public Vector2 size;
        public string name;
        public string linkto;
        public string type;
        public bool oneshot;
        public Dungeontrigger(XmlNode n)
        {
            this.start = new Vector2(XmlTools.tryGetAttributeFloat(n.Attributes["x"]),
            XmlTools.tryGetAttributeFloat(n.Attributes["y"]));
            this.size = new Vector2(XmlTools.tryGetAttributeFloat(n.Attributes["width"], 3),
            XmlTools.tryGetAttributeFloat(n.Attributes["height"], 3));
            this.type = XmlTools.tryGetAttribute(n.Attributes["type"], "trigger");
            this.linkto = XmlTools.tryGetAttribute(n.Attributes["linkto"], "");
            // name is read without a default, so the node must carry this attribute.
            this.name = n.Attributes["name"].Value;
            // Stairs can always fire again; any other type fires once unless multi is exactly
            // "true".
            if (this.type == "stair")
            {
                this.oneshot = false;
            }
            else
            {
                string multi = XmlTools.tryGetAttribute(n.Attributes["multi"], "");
                this.oneshot = (multi != "true");
            }
        }
    }
    /// <summary>
    /// The state attribute is parsed case-insensitively and defaults to locked. The parameterless
    /// constructor sets both modifiers to 2 and leaves state at the enum's default value.
    /// </summary>
    public class DungeonInteractionObjectData
    {
        public int foramenmod;
        public int lockpickmod;
        public LockableState state;
        public DungeonInteractionObjectData(XmlNode xn)
        {
            this.foramenmod = XmlTools.tryGetAttributeInt(xn.Attributes["foramenmod"]);
            this.lockpickmod = XmlTools.tryGetAttributeInt(xn.Attributes["lockpickmod"]);
            this.state = (LockableState)Enum.Parse(typeof(LockableState), XmlTools.tryGetAttribute(xn.Attributes["state"], "locked"), true);
        }
        public DungeonInteractionObjectData() 
        {
            this.foramenmod = 2;
            this.lockpickmod = 2;
        }
    }

    public class DungeonDoorData : DungeonInteractionObjectData
    {
        public int runindiff;
        public DungeonDoorData(XmlNode xn) : base(xn)
        {
            // The attribute is named runinmod but is stored in runindiff, with a default of 2.
            this.runindiff = XmlTools.tryGetAttributeInt(xn.Attributes["runinmod"], 2);
        }
    }
    public class DungeonChestData : DungeonInteractionObjectData
    {
        public string trapType;
        public Dice trapDamage;
        public Damagetype trapDamageType;
        public string addeffect;
        public DungeonChestData(XmlNode xn): base(xn)
        {
            this.trapType = XmlTools.tryGetAttribute(xn.Attributes["trap"], "none");
            // Damage data is only read for a trapped chest; with trap "none", trapDamage and
            // addeffect stay null.
            if (this.trapType != "none")
            {
                this.trapDamage = new Dice(xn);
                this.trapDamageType = Damagetype.physical;
                // The trap name doubles as the damage type when it names a Damagetype member,
                // compared case-insensitively. Otherwise Enum.Parse throws, the exception is
                // swallowed and the type stays physical.
                try
                {
                    this.trapDamageType = (Damagetype)Enum.Parse(typeof(Damagetype), trapType, true);
                }
                catch (Exception)
                { }
                this.addeffect = XmlTools.tryGetAttribute(xn.Attributes["addeffect"], "");
            }
        }
    }
}
