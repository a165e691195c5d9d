/*
 * Holds a list of item entries (item, price, count, spawn chance and origin) for trader
 * assortments and similar collections. read fills the list from item child nodes,
 * rollChanceAndPrice then drops entries by chance and scales prices, and sort orders the rest.
 * SetItem, SetItemEntry and AddItem find an entry by a key and create it when missing, and they
 * share one convention: a lookup miss returns a fresh entry whose item is null. Merge overlays
 * another set by item id, and ContainerCount and TotalWeight sum over all entries.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace PRIVIVAN.Model
{
    /**
     * ItemSet als Datenstruktur für Händler, Händlersortimente und ähnliches
     */
    public class ItemSet
    {
        public List<ItemEntry> entry;

        public ItemSet()
        {
            entry = new List<ItemEntry>();
        }

        /// <summary>
        /// Builds each entry through the ItemEntry copy constructor, so each entry and its Item are
        /// new objects; a null source or source list gives an empty set.
        /// </summary>
        public ItemSet(ItemSet copyfrom)
        {
            entry = new List<ItemEntry>();
            if (copyfrom != null && copyfrom.entry != null)
                for (int ix = 0; ix < copyfrom.entry.Count; ++ix)
                {
                    entry.Add(new ItemEntry(copyfrom.entry[ix]));
                }
        }


        /// <summary>
        /// Walks backwards so that RemoveAt does not shift an entry that has not been checked yet
        /// into the current index.
        /// </summary>
        public void cleanup()
        {
            for (int x = entry.Count - 1; x >= 0; --x)
                if (entry[x].item.count == 0) entry.RemoveAt(x);
        }

        public void read(XmlNode root, int defaultcount = 1)
        {
            // A null root returns before Clear, so the existing entries stay as they are.
            if (root == null) return;

            XmlNodeList one = root.SelectNodes("item");

            // Clearing comes before the loop, so a root without item nodes leaves the set empty.
            entry.Clear();
            foreach (XmlNode oneitem in one)
            {
                ItemEntry itm = new ItemEntry();
                try
                {
                    // The node's inner text is the price, with 0 as the default.
                    itm.price  = XmlTools.tryGetInnertextInt(oneitem, 0, false);

                    int itemid = XmlTools.tryGetAttributeInt(oneitem.Attributes["id"], -1, true);
                    // The default of -1 marks a missing id; the throw is caught below, which logs
                    // the node and skips only that entry.
                    if (itemid == -1) throw new Exception("ItemSet XML-Read: Missing required attribute id");

                    int count = XmlTools.tryGetAttributeInt(oneitem.Attributes["count"], defaultcount, false);

                    itm.item = new Item(itemid);
                    itm.item.count = count;

                    itm.chance = XmlTools.tryGetAttributeInt(oneitem.Attributes["chance"], 100, false);

                    entry.Add(itm);
                }
                catch (Exception e)
                {
                    // Datenfehler
                    MCPIF.LogWarning("Error reading node " + oneitem.OuterXml + ": " + e);
                }
            }
        }

        public void sort()
        {
            entry.Sort(new Comparison<ItemEntry>(SortList));
        }

        /// <summary>
        /// Each entry is kept when an integer roll in 0..99 is below its chance, so chance 100
        /// always stays and chance 0 always goes; chance 30 stays on rolls 0 to 29. A kept price is
        /// scaled and rounded: price 50 with a factor of 1.2 becomes 60.
        /// </summary>
        public void rollChanceAndPrice(float minPriceMult, float maxPriceMult, int randseed = -1)
        {
            int ix = 0;
            int origseed = UnityEngine.Random.seed;
            // A randseed of -1 leaves the global random state as it is; any other value gives a
            // repeatable result, and the previous seed is put back afterwards.
            if (randseed != -1) UnityEngine.Random.seed = randseed;
            while (ix < entry.Count)
            {
                ItemEntry ie = entry[ix];
                if ((UnityEngine.Random.Range(0, 100)) >= ie.chance)
                {
                    // The index does not advance after a removal, because the next entry has moved
                    // into this slot.
                    entry.RemoveAt(ix);
                }
                else
                {
                    ie.price = UnityEngine.Mathf.RoundToInt(ie.price * UnityEngine.Random.Range(minPriceMult, maxPriceMult));
                    ix++;
                }
            }
            if (randseed != -1) UnityEngine.Random.seed = origseed;
        }

        /// <summary>
        /// Matches by item id only. A new entry stores the passed Item object itself and takes the
        /// given price; an existing entry keeps its price and only gets the new count.
        /// </summary>
        public void SetItem(Item itm, int count, int price)
        {
            ItemEntry ie = GetItem(itm);
            if (ie.item == null)
            {
                ie.item = itm;
                ie.price = price;
                ie.item.count = count;
                entry.Add(ie);
            }

            ie.item.count = count;
        }

        public bool ContainsItem(Item item)
        {
            return entry.Exists((ItemEntry entryItem) => entryItem.item.itemid == item.itemid);
        }

        /// <summary>
        /// On a miss this returns a new entry that is not in the list and has a null item, which is
        /// how the callers detect a miss.
        /// </summary>
        public ItemEntry GetItem(Item itm)
        {
            foreach (ItemEntry ie in entry) if (ie.item.itemid == itm.itemid) return ie;
            return new ItemEntry();
        }

        /// <summary>
        /// Matches on origin party member, origin slot, level, uses and item id, so equal items
        /// from different origins stay in separate entries.
        /// </summary>
        public ItemEntry GetItemEntry(ItemEntry itme)
        {
            foreach (ItemEntry ie in entry)
                if (ie.originpc == itme.originpc && ie.originslot == itme.originslot
                        && ie.item.level == itme.item.level
                        && ie.item.uses == itme.item.uses
                        && ie.item.itemid == itme.item.itemid)
                    return ie;
            return new ItemEntry();
        }

        public void SetItemEntry(ItemEntry itme, int count, int price)
        {
            ItemEntry ie = GetItemEntry(itme);
            if (ie.item == null)
            {
                ie.item = new Item(itme.item.itemid);
                ie.originpc = itme.originpc;
                ie.originslot = itme.originslot;
                ie.price = price;
                ie.item.count = count;
                entry.Add(ie);
            }

            ie.item.count = count;
        }

        /// <summary>
        /// The probe entry keeps originpc 0 and an empty originslot, so only entries with those
        /// origin values can match; a miss adds a new Item built from itm, starting at count 0, and
        /// then adds count.
        /// </summary>
        public void AddItem(Item itm, int count = 1)
        {
            ItemEntry entry = new ItemEntry();
            entry.item = itm;
            ItemEntry ie = GetItemEntry(entry);

            if (ie.item == null)
            {
                ie.item = new Item(itm);
                ie.item.count = 0;
                this.entry.Add(ie);
            }

            ie.item.count += count;
        }

        /// <summary>
        /// Orders by equip slot, then by weapon skill when both items have WeaponDefinition base
        /// items, then by price ascending.
        /// </summary>
        private int SortList(ItemEntry a, ItemEntry b)
        {
            int res = a.item.slot.CompareTo(b.item.slot);
            if (res != 0) return res;

            if (a.item.slot == Item.EquipType.weapon)
            {
                WeaponDefinition wep1 = a.item.baseitem as WeaponDefinition;
                WeaponDefinition wep2 = b.item.baseitem as WeaponDefinition;

                if (wep1 != null && wep2 != null)
                {
                    res = wep1.skill.CompareTo(wep2.skill);
                    if (res != 0) return res;
                }
            }
            return a.price.CompareTo(b.price);
        }


        /**
         *  Itemset-Debugausgabe
         */
        public override string ToString()
        {
            string ret = "[Itemset:\n";
            foreach (ItemEntry itme in entry)
                ret += itme.item.count.ToString() + "x " + itme.item.name + " (" + itme.item.itemid.ToString() + ")\n";
            ret += "]";
            return ret;
        }

        /**
         * Merge one itemset into this one
         */
        public void Merge(ItemSet m)
        {
            // An incoming entry whose item id is already present replaces the first matching
            // entry, and others are appended; in both cases the same entry object is stored in
            // this set.
            foreach (ItemEntry itme in m.entry)
            {
                if (ContainsItem(itme.item))
                {
                    for (int i = 0; i < entry.Count; i++)
                    {
                        if (itme.item.itemid == entry[i].item.itemid)
                        {
                            entry[i] = itme;
                            break;
                        }
                    }
                }
                else
                {
                    entry.Add(itme);
                }
            }
        }

        public int ContainerCount
        {
            get
            {
                // A stackable entry needs its count divided by the stack size, rounded up: 25
                // items with 10 per stack take 2 + 1 = 3 slots; each non-stackable item takes one
                // slot.
                int slotsNeeded = 0;
                foreach (ItemEntry ie in entry)
                {
                    if (ie.item.isStackable)
                    {
                        slotsNeeded += ie.ItemCount/ie.item.baseitem.itemsPerStack
                            + ((ie.ItemCount % ie.item.baseitem.itemsPerStack) > 0 ? 1 : 0);
                    }
                    else
                    {
                        slotsNeeded += ie.ItemCount;
                    }
                }
                return slotsNeeded;
            }
        }
        public int TotalWeight
        {
            get
            {
                int res = 0;
                foreach (ItemEntry ie in entry)
                {
                    res += ie.item.weight;
                }
                return res;
            }
        }

        /**
         *  nur zugehörige Datenstruktur, Speichert einen Eintrag
         */
        public class ItemEntry
        {
            public int price;
            public int originpc;  // 0 = Pool, sonst Partycount
            public string originslot;
            public Item item;
            public int chance;

            /// <summary>
            /// Returns 0 when the entry has no item, which is the state of a lookup miss.
            /// </summary>
            public int ItemCount
            {
                get
                {
                    if (item == null) return 0;
                    return item.count;
                }
            }

            /// <summary>
            /// Price per item times ItemCount, so an entry without an item totals 0.
            /// </summary>
            public int TotalPrice
            {
                get { return price * ItemCount; }
            }

            public ItemEntry()
            {
                originslot = "";
            }

            public ItemEntry(ItemEntry copyfrom)
            {
                price = copyfrom.price;
                originpc = copyfrom.originpc;
                originslot = copyfrom.originslot;
                item = new Item(copyfrom.item);
                chance = copyfrom.chance;
            }

            public override string ToString()
            {
                return "ItemEntry(price: " + price + ", Item: "
                    + item.ToString() + ")";
            }
        }

    }
}
