/*
 * Describes one trader, meaning gender, type, sell multiplier, avatar, race and assortment, built
 * from a trader XML node. The static market and townTraderData dictionaries, filled by the loader,
 * hold the loaded templates, and getMarket hands out copies of market traders. Merge overlays
 * another trader and copies only the attributes that trader's node actually set, as recorded in
 * valsSet. GetSalePricePercent picks a sale percentage by checking the assortment first, then the
 * native item types for the trader type, and otherwise a random foreign percentage that is cached
 * per item id.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using QuestScripting.QuestUnity;
using UnityEngine;

namespace PRIVIVAN.Model
{
    public class TraderData : IMergable<TraderData>
    {
        public static SerializableStringDictionary<TraderData> market;

        public static SerializableStringDictionary<TownTraderData> townTraderData;

        /**
         * Get "special" TraderData for Inside-Map-Merchants
         */
        public static TraderData getMarket(TriggerType which) {
            // Any trigger type other than the weapon and herb markets uses the mixed market.
            var subtype = "gemischt";
            switch (which) {
                case TriggerType.marktplatz_waffen: subtype = "waffen"; break;
                case TriggerType.marktplatz_kraeuter: subtype = "kraeuter"; break;
            }

            // Returns a copy, so changes to the returned trader's items and prices do not touch
            // the stored template.
            return new TraderData(market[subtype]);
        }

        public bool female { get; private set; }  // Händler weiblich?
        public ItemSet items;       // dessen Sortiment

        public string type { get; private set; }  // "gemischt" | "kraeuter" | "waffen"
        public float sellmultiplier = 0.33f;

        public string avatar { get; private set; }
        public string race { get; private set; }

        private int _id = 0;
        private string _town = "";
        private Dictionary<int, float> foreignSalePrice;
        /// <summary>
        /// Marks which of fem, type, sellmult, avatar and race were present in the XML, in that
        /// order, and Merge relies on that order.
        /// </summary>
        private bool[] valsSet;

        public string name {
            get {
                // The localization key is the town and id joined by an underscore, for example
                // town "x" and id 3 give "x_3". When Get returns the key unchanged, the name falls
                // back to the text for the trader type.
                var traderKey = _town + "_" + _id;
                var locaInst = CraftyLocalization.instance;
                var value = locaInst.Get(traderKey);
                if (value != traderKey)
                    return value;
                switch (type) {
                    case "kraeuter":
                        return locaInst.Get("text_bldtype_marketherbs");
                    case "waffen":
                        return locaInst.Get("text_bldtype_marketweapons");
                    case "gemischt":
                    default:
                        return locaInst.Get("text_bldtype_marketmixed");
                }
            }
        }

        public TraderData(XmlNode tr, string town, int id)
        {
            _town = town;
            _id = id;
            items = new ItemSet();
            female = XmlTools.tryGetAttribute(tr.Attributes["fem"], "false") == "true";
            type = XmlTools.tryGetAttribute(tr.Attributes["type"], "gemischt");
            sellmultiplier = XmlTools.tryGetAttributeFloat(tr.Attributes["sellmult"], 0.33f, true);
            avatar = XmlTools.tryGetAttribute(tr.Attributes["avatar"], "");
            race = XmlTools.tryGetAttribute(tr.Attributes["race"], "human");

            valsSet = new[] {
                tr.Attributes["fem"] != null,
                tr.Attributes["type"] != null,
                tr.Attributes["sellmult"] != null,
                tr.Attributes["avatar"] != null,
                tr.Attributes["race"] != null
                };

            foreignSalePrice = new Dictionary<int, float>();
            // The trader node itself is the root here, so its item child nodes make up the
            // assortment.
            items.read(tr);
        }

        /**
         * Copy for traveltrader
         */
        public TraderData(TraderData src)
        {
            _town = src._town;
            _id = src._id;
            female = src.female;
            type = src.type;
            sellmultiplier = src.sellmultiplier;
            avatar = src.avatar;
            race = src.race;
            // All flags are true, so merging a copy overwrites every attribute of the target.
            valsSet = new[] { true, true, true, true, true };

            items = new ItemSet(src.items);
            foreignSalePrice = new Dictionary<int, float>();
        }

        /**
         * Constructor in Case that an obsolete trader is referenced
         */
        public TraderData()
        {
            _town = "map";
            _id = -999;
            female = false;
            type = "traveltrader";
            // All flags are false, so merging this trader changes only the items.
            valsSet = new[] { false, false, false, false, false };

            items = new ItemSet();
            foreignSalePrice = new Dictionary<int, float>();
        }

        public void Merge(TraderData m) {
            if (m.valsSet[0]) female = m.female;
            if (m.valsSet[1]) type = m.type;
            if (m.valsSet[2]) sellmultiplier = m.sellmultiplier;
            if (m.valsSet[3]) avatar = m.avatar;
            if (m.valsSet[4]) race = m.race;

            items.Merge(m.items);
        }

        /**
         * Retrieves the sale-percentage for a given item.
         */
        public float GetSalePricePercent(Item item) {

            float salePercent = 1.0f;
            if (IsStockItem(item)) {
                salePercent = GlobalSettings.trader.salePriceStock;
            } else if (IsNativeItem(item)) {
                salePercent = GlobalSettings.trader.salePriceNative;
            }
            else {
                // The first lookup for a foreign item draws a random percentage and stores it, so
                // repeated queries on this instance return the same value. Each instance starts
                // with its own empty cache, so a copy draws again.
                if (foreignSalePrice.ContainsKey(item.itemid)) {
                    salePercent = foreignSalePrice[item.itemid];
                } else {
                    salePercent = UnityEngine.Random.Range(GlobalSettings.trader.salePriceForeignMin, GlobalSettings.trader.salePriceForeignMax);
                    UnityEngine.Debug.Log("Saleprice multiplier for Item " + item + " will be " + salePercent);
                    foreignSalePrice.Add(item.itemid, salePercent);                    
                }
            }
            return salePercent;
        }

        /**
         * Checks if this item is part of the sale-inventory.
         */
        public bool IsStockItem(Item item) {
            // Matches by item id only, so level, uses and count do not matter.
            return items.ContainsItem(item);
        }

        /**
         * Checks if the item is considered a native item by its type and the trader type.
         */
        public bool IsNativeItem(Item item) {
            List<ItemType> types = GetNativeItemTypes();
            var itemType = item.baseitem.itemtype;
            return types.Contains(itemType);
        }

        /// <summary>
        /// Any type other than herbs or weapons, including "traveltrader", gets the mixed goods
        /// types.
        /// </summary>
        private List<ItemType> GetNativeItemTypes() {
            List<ItemType> types = new List<ItemType>();
            switch (type) {
                case "kraeuter":
                    types = new List<ItemType>() { ItemType.Herb, ItemType.Ingredient, ItemType.Poison, ItemType.Potion };
                    break;
                case "waffen":
                    types = new List<ItemType>() { ItemType.Ammo, ItemType.Armor, ItemType.Weapon };
                    break;
                default: //gemischt
                    types = new List<ItemType>() { ItemType.General, ItemType.Equippable, ItemType.Tool, ItemType.Document, ItemType.Jewelry };
                    break;
            }
            return types;
        }
    }
}
