using UnityEngine;
using System.Xml;

namespace PRIVIVAN.Model
{
    /**
     * XMLData for weapons with Base Damage and attack/parry mods.
     */
    public class WeaponDefinition : ItemDefinition, IItemBreakable
    {
        protected string _skill;
        protected int _pa;
        protected int _at;
        protected int _fk;
        protected int _bf;

        protected int _kkfrom;
        protected int _kkevery;
        protected int _minkk;

        protected Dice _basedamage;

        public string skill { get { return _skill; } }
        public int at { get { return _at; } }
        public int pa { get { return _pa; } }
        public int fk { get { return _fk; } }
        public int kkfrom { get { return _kkfrom; } }
        public int kkevery { get { return _kkevery; } }
        public int baseBF { get { return _bf; } }
        public Dice damage { get { return _basedamage; } }

        public WeaponDefinition() {

        }

        public override void load(XmlNode oneitem)
        {
            // Expects a <weapon> child node; the reads below do not check for its absence.
            base.load(oneitem);
            XmlNode defdata = oneitem.SelectSingleNode("weapon");
            _skill = XmlTools.tryGetAttribute(defdata.Attributes["skill"], "");
            _bf = XmlTools.tryGetAttributeInt(defdata.Attributes["bf"], 0, true);

            _at = XmlTools.tryGetAttributeInt(defdata.Attributes["at"], 0, true);
            _pa = XmlTools.tryGetAttributeInt(defdata.Attributes["pa"], 0, true);
            _fk = XmlTools.tryGetAttributeInt(defdata.Attributes["fk"], 0, true);

            _minkk = XmlTools.tryGetAttributeInt(defdata.Attributes["minkk"], 0, true);
            _kkfrom = XmlTools.tryGetAttributeInt(defdata.Attributes["kkfrom"], 0, true);
            _kkevery = XmlTools.tryGetAttributeInt(defdata.Attributes["kkevery"], 0, true);

            _basedamage = new Dice(defdata);

            // Only non-zero AT, PA and FK bonuses become equip effects.
            if (_at != 0)
                _effects.Add(new ItemEffect("equip", "AT", _at, _origid));
            if (_pa != 0)
                _effects.Add(new ItemEffect("equip", "PA", _pa, _origid));
            if (_fk != 0)
                _effects.Add(new ItemEffect("equip", "FK", _fk, _origid));
        }

        public int rollDamage(int kk)
        {
            // Below the minimum strength (KK) the weapon does no damage at all, not just reduced
            // damage.
            if (kk < _minkk) return 0;  // minimum kk needed for dmg > 0
            return _basedamage.roll() + kkmod(kk);
        }

        /**
         * calculate damage mod by kk. used to calculate the full damage.
         */
        public int kkmod(int kk)
        {
            int kkdmg = 0;
            // One point at kkfrom, plus one more for every full kkevery above it. Example: kkfrom
            // 14, kkevery 3, kk 19 gives 1 + 5/3 = 2. A kkfrom of 0 turns the bonus off; a
            // kkevery of 0 leaves the one point at kkfrom.
            if (_kkfrom > 0 && kk >= _kkfrom)
                kkdmg = 1 + (_kkevery > 0 ? (kk - _kkfrom) / _kkevery : 0);
            return kkdmg;
        }
    }
}
