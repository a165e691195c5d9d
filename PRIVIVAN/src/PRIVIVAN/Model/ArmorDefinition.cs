/*
 * Reads an armor item's extra stats from its armor child node on top of the common item data, and
 * mirrors each nonzero stat into the inherited effect list as an equip ItemEffect. Other code can
 * therefore read armor modifiers through the same effect queries as any other item effect. The
 * plain getters only expose the raw values.
 */
using System.Xml;

namespace PRIVIVAN.Model
{
    public class ArmorDefinition : ItemDefinition
    {
        /// <summary>
        /// Raw values from the armor node; load also copies each nonzero one into the inherited
        /// effect list.
        /// </summary>
        protected int _armor;
        protected int _pa;
        protected int _at;
        protected int _fk;
        protected int _be;

        public int armor { get { return _armor;}}

        public int at { get { return _at;}}
        public int pa { get { return _pa;}}
        public int fk { get { return _fk; }}
        public int be { get { return _be; } }

        public ArmorDefinition()
        {            
        }

        /// <summary>
        /// base.load must run first, because it sets _origid and creates _effects, and the Add
        /// calls below use both. The armor node is read without a null check; this holds because
        /// the loader only creates an ArmorDefinition when that node exists with attributes.
        /// Missing numbers fall back to 0.
        /// </summary>
        override public void load(XmlNode oneitem)
        {
            base.load(oneitem);

            XmlNode cur = oneitem.SelectSingleNode("armor");
            _armor = XmlTools.tryGetAttributeInt(cur.Attributes["armor"], 0);

            _at = XmlTools.tryGetAttributeInt(cur.Attributes["at"], 0);
            _pa = XmlTools.tryGetAttributeInt(cur.Attributes["pa"], 0);

            _fk = XmlTools.tryGetAttributeInt(cur.Attributes["fk"], 0);

            if (cur.Attributes["be"] != null)
            {
                _be = XmlTools.tryGetAttributeInt(cur.Attributes["be"], 0);
            }
            else
            {
                // Without an explicit be, the value is the negated sum of at and pa: at -1 and pa
                // -2 give be = -(-3) = 3.
                _be = - (_at + _pa);
            }

            // Only nonzero stats become equip effects, so an armor with just armor=2 gets a single
            // RS effect with mod 2, tagged with the item id.
            if (_be != 0)
            {
                _effects.Add(new ItemEffect("equip", "BE", _be, _origid));	
            }

            if (_at != 0)
            {
                _effects.Add(new ItemEffect("equip", "AT", _at, _origid));
            }
            if (_pa != 0)
            {
                _effects.Add(new ItemEffect("equip", "PA", _pa, _origid));
            }
            if (_fk != 0)
            {
                _effects.Add(new ItemEffect("equip", "FK", _fk, _origid));
            }
            if (_armor != 0)
            {
                _effects.Add(new ItemEffect("equip", "RS", _armor, _origid));
            }
        }

    }
}
