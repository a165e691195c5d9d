/*
 * Describes one effect of an item: a trigger (on), the value it changes (type), an optional
 * variant (which), a spell, a prerequisite, and a modifier with a duration. It is built either
 * from an effect XML node or directly in code, as ArmorDefinition does for its stats. Through the
 * Effect base members it presents itself as a single type-to-mod pair, named after the item id,
 * trigger and type.
 */
using System;
using System.Xml;

namespace PRIVIVAN.Model
{
    [Serializable]
    public class ItemEffect : Effect
    {
        protected string _on;			// on what? dagger? encounter? message? 
        protected string _type;		// what to change? uses? att, etc.
        protected string _which;		// if multiple variables with same name? mp1, mp2...
        protected string _spell;		// for when on = trigger, which spell?
        protected string _prereq;		// for "bark", prerequisites
        protected int _prereqval;		// value of prerequisite
        protected int _mod;			// modification value
        protected int _duration;   // duration

        protected int _itemid;


        public string on
        {
            get { return _on; }
        }

        public string type
        {
            get { return _type; }
        }

        public string which
        {
            get { return _which; }
        }

        public string spell
        {
            get { return _spell; }
        }

        public string prereq
        {
            get { return _prereq; }
        }

        public int prereqval
        {
            get { return _prereqval; }
        }

        public int mod
        {
            get { return _mod; }
        }

        public int duration
        {
            get { return _duration; }
        }
        
        public string effGroup { get; private set; }
        public Item ofitem;

        /// <summary>
        /// Combines the item id, trigger and type, so item 12 with equip and AT gives 12_equip_AT;
        /// assignments are ignored.
        /// </summary>
        public override string intname 
        { 
            get
            {
                return (_itemid + "_" + _on + "_" + _type);
            }
            set {}
        }
        /// <summary>
        /// Builds a new one-entry dictionary on each read, mapping type to mod.
        /// </summary>
        public override SerializableStringDictionary<int> effects 
        {
			get
            {
                SerializableStringDictionary<int> sd = new SerializableStringDictionary<int>();
                sd.Add(_type, mod);
                return (sd);
            }
		}
        
        /// <summary>
        /// Matches only on type, ignoring on and which; a miss reports 0.
        /// </summary>
        public override bool TryGetEffect(string name, out int value)
        {
            if (_type == name)
            {
                value = mod;
                return (true);
            }
            value = 0;
            return (false);
        }

        /// <summary>
        /// on and type are mandatory and throw MissingFieldException when absent. The other
        /// attributes fall back through XmlTools, with mod, prereqval and duration defaulting to 0.
        /// The item id is kept for intname.
        /// </summary>
        public ItemEffect(XmlNode eff, int itemid)
        {

            if (eff.Attributes["on"] == null)
            {
                throw (new MissingFieldException("ItemEffect mandatory attribute on missing"));
            }
            if (eff.Attributes["type"] == null)
            {
                throw (new MissingFieldException("ItemEffect mandatory attribute type missing"));
            }
            _on = eff.Attributes["on"].Value;
            _type = eff.Attributes["type"].Value;
            _which = XmlTools.tryGetAttribute(eff.Attributes["which"]);
            _spell = XmlTools.tryGetAttribute(eff.Attributes["spell"]);
            _prereq = XmlTools.tryGetAttribute(eff.Attributes["prereq"]);
            _mod = XmlTools.tryGetAttributeInt(eff.Attributes["mod"], 0);
            _prereqval = XmlTools.tryGetAttributeInt(eff.Attributes["prereqval"], 0);
            _mod = XmlTools.tryGetAttributeInt(eff.Attributes["mod"], 0);
            _duration = XmlTools.tryGetAttributeInt(eff.Attributes["duration"], 0);
            effGroup = XmlTools.tryGetAttribute(eff.Attributes["group"]);
            _itemid = itemid;
        }

        /// <summary>
        /// Code-built effects set only on, type, mod and the item id; which, spell and prereq stay
        /// null. hasSpecificEffect with an empty which therefore does not match them, while
        /// getSpecificEffect treats an empty which as a wildcard and still does.
        /// </summary>
        public ItemEffect(string on, string type, int mod, int itemid)
        {
            _on = on;
            _type = type;
            _mod = mod;
            _itemid = itemid;
            effGroup = "";
        }

        public override string ToString()
        {
            // OTW stands for the on, type and which values that follow, then the mod.
            return String.Format("[ItemEffect OTW {0} {1} {2}, mod {3}]", _on, _type, _which, _mod);
        }

    }
}
