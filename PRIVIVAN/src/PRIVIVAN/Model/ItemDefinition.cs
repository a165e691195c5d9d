/*
 * Holds the fixed, shared data of one item kind as read from an item XML node. This covers slot,
 * image, value, weight, stack and flag settings, the class grid for canuse, and a list of
 * ItemEffect entries. All loaded definitions live in the static repo keyed by id, which Item
 * instances and getIdByOn look up. The query methods scan the effect list by its on, type and
 * which fields; they are how callers find out what an item does on equip, spawn, data or other
 * triggers.
 */
using System.Collections.Generic;
using System.Xml;

namespace PRIVIVAN.Model
{
    // ItemDefinition is a fixed properties display of items that the user interface uses
    // It reads properties of an item from database and delivers them via v atiables
	// Instances of an item in the inventory of a player are represented by a "Item" objeect
	// which is a modified progression display of this item then
    public class ItemDefinition
    {
        protected string _slot;
        protected string _canusegrid;
        protected int _value;
        protected int _weight;
        protected bool _stackable;
        protected bool _personal;
        protected bool _magical;
        protected bool _twohanded;
        protected int _itemsperstack;
        protected ItemType _itemtype;

        protected int _uses=0;
        protected List<ItemEffect> _effects;
        public string _image { get; protected set;}

        public int _origid { get; protected set;}

        /// <summary>
        /// ItemDefinitionLoader replaces this with a new dictionary at the start of a loading run
        /// and fills it keyed by each definition's origid.
        /// </summary>
        public static Dictionary<int, ItemDefinition> repo;

        public string image
        {
            get { return _image; }
        }

        public string slot
        {
            get { return _slot; }
        }

        public int val
        {
            get { return _value; }
        }

        public int id
        {
            get { return _origid; }
        }

        public int weight
        {
            get { return _weight; }
        }

        public bool stackable
        {
            get { return _stackable; }
        }

        public bool personal
        {
            get { return _personal; }
        }

        public bool magical
        {
            get { return _magical; }
        }

        public bool twohanded
        {
            get { return _twohanded; }
        }

        public bool quest { get; private set; }

        public int itemsPerStack
        {
            get { return _itemsperstack; }
        }

        public ItemType itemtype
        {
            get { return _itemtype; }
        }

        public bool idable { get; private set;}

        public string prefdisp {get; private set;}
        public string dispclass { get; private set;}

        public ItemDefinition()
        {
        }

        /// <summary>
        /// Scans every definition and collects, in repo key order, the ids with at least one effect
        /// whose on matches.
        /// </summary>
        public static List<int> getIdByOn(string _on)
        {
            List<int> result = new List<int>();
            foreach(int r in repo.Keys)
            {
                if (repo[r].hasOn(_on))
                {
                    result.Add(r);
                }
            }
            return result;
        }


        /// <summary>
        /// Fills the common fields from one item node; subclasses call this first and then add
        /// their own effects. Flags are true only for the exact text 1, missing numbers use the
        /// given defaults (itemsperstack 20), and a missing or negative type gives
        /// ItemType.General.
        /// </summary>
        virtual public void load(XmlNode oneitem)
        {
            _slot = XmlTools.tryGetAttribute(oneitem.Attributes["slot"]);
            _image = XmlTools.tryGetAttribute(oneitem.Attributes["image"]);
            _value = XmlTools.tryGetAttributeInt(oneitem.Attributes["value"], 0);
            _origid = XmlTools.tryGetAttributeInt(oneitem.Attributes["origid"], 0);
            _weight = XmlTools.tryGetAttributeInt(oneitem.Attributes["weight"], 0);
            _stackable = XmlTools.tryGetAttribute(oneitem.Attributes["stackable"]) == "1";
            _personal = XmlTools.tryGetAttribute(oneitem.Attributes["personal"]) == "1";
            _magical = XmlTools.tryGetAttribute(oneitem.Attributes["magical"]) == "1";
            _twohanded = XmlTools.tryGetAttribute(oneitem.Attributes["twohanded"]) == "1";
            quest = XmlTools.tryGetAttribute(oneitem.Attributes["quest"]) == "1";
            _itemsperstack = XmlTools.tryGetAttributeInt(oneitem.Attributes["itemsperstack"], 20);
            idable = XmlTools.tryGetAttribute(oneitem.Attributes["idable"]) == "1";
            _canusegrid = XmlTools.tryGetAttribute(oneitem.Attributes["canuse"]);
            int _ixtype = XmlTools.tryGetAttributeInt(oneitem.Attributes["type"], -1);
            if (_ixtype > -1)
            {
                _itemtype = (ItemType)_ixtype;
            }
            else
            {
                _itemtype = ItemType.General;
            }

            prefdisp = XmlTools.tryGetAttribute(oneitem.Attributes["prefdisp"]);
            dispclass = XmlTools.tryGetAttribute(oneitem.Attributes["dispclass"]);
            _uses = 0;

            // effects
            XmlNodeList effl = oneitem.SelectNodes("effects/effect");
            // The list is recreated on every load, and each effects/effect child becomes an
            // ItemEffect, which throws if its on or type attribute is absent.
            _effects = new List<ItemEffect>(effl.Count);
            foreach (XmlNode eff in effl)
            {
                _effects.Add(new ItemEffect(eff, _origid));
            }
            if (_origid == 14)
            {
                MCPIF.LogWarning("Itemstatus: " + this.ToString());
            }

        }

        public bool hascanuse
        {
            get { return _canusegrid != "";}
        }

        public string canusegrid
        {
            get { return _canusegrid; }
        }

        /// <summary>
        /// An empty grid allows every class. Otherwise the class shortkey only has to occur
        /// somewhere in the grid string, so grid ABC with shortkey B gives true.
        /// </summary>
        public bool canuse(CharacterClass cc)
        {
            if (_canusegrid == "")
            {
                return (true);
            }
            string c = cc.shortkey;
            return (!(_canusegrid.IndexOf(c) == -1));
        }

        /// <summary>
        /// Keeps effect order. An effect is added once per matching condition, so passing the same
        /// condition twice returns it twice.
        /// </summary>
        public List<ItemEffect> getByCondition(params string[] cond)
        {

            List<ItemEffect> res = new List<ItemEffect>();
            foreach(ItemEffect e in _effects)
            {
                foreach(string r in cond)
                {
                    if (e.on == r)
                    {
                        res.Add(e);
                    }
                }
            }
            return res;

        }

        public bool hasEffect(string _type)
        {
            foreach (ItemEffect e in _effects)
            {
                if (e.type == _type)
                {
                    return (true);
                }
            }
            return (false);
        }

        /// <summary>
        /// Returns which of the first data effect with that type, or an empty string when there is
        /// none.
        /// </summary>
        public string hasStringData(string _type)
        {
            foreach (ItemEffect e in _effects)
            {
                if (e.type == _type && e.on == "data")
                {
                    return (e.which);
                }
            }
            return ("");
        }

        public bool hasSpecificEffect(string _on, string _type, string _which)
        {
            foreach(ItemEffect e in _effects)
            {
                if (e.type == _type && e.on == _on && e.which == _which)
                {
                    return (true);
                }
            }
            return (false);
        }

        /// <summary>
        /// Matches like hasSpecificEffect, but an effect with a prereq only counts when the prereq
        /// name equals _prereq and its prereqval is at most _prereqval. An effect needing level 3
        /// matches for level 3 or 5, not for 2. Effects without a prereq always match, and a
        /// definition without an effect list yields false.
        /// </summary>
        public bool hasSpecificEffectWithPrereq(string _on, string _type, string _which, string _prereq, int _prereqval)
        {
            if (_effects == null)
            {
                return (false);
            }

            foreach(ItemEffect e in _effects)
            {
                if (e.type == _type && e.on == _on && e.which == _which)
                {
                    if (string.IsNullOrEmpty(e.prereq) || (e.prereq == _prereq && e.prereqval <= _prereqval))
                    {
                        return true;
                    }
                }
            }

            return (false);
        }


        public bool hasOn(string _on)
        {
            foreach(ItemEffect e in _effects)
            {
                if (e.on == _on)
                {
                    return (true);
                }
            }
            return (false);
        }

        /// <summary>
        /// Empty arguments act as wildcards. The first effect in list order that fits is returned,
        /// or null if none does.
        /// </summary>
        public ItemEffect getSpecificEffect(string _on, string _type, string _which)
        {
            foreach (ItemEffect e in _effects)
            {
                if (e.type == _type || _type == "")
                {
                    if (e.on == _on || _on == "")
                    {
                        if (e.which == _which || _which == "")
                        {
                            return e;
                        }
                    }
                }
            }
            return (null);
        }


        /// <summary>
        /// Performs the same test as hasOn.
        /// </summary>
        public bool hasAction(string _on)
        {
            return (hasOn(_on));
        }
    }
}
