/*
 * Loads item definitions from the items data file into ItemDefinition.repo, driven by the settings
 * loader base class. That class calls the initialize, incremental and finalize hooks. The repo is
 * reset when loading starts, each item node becomes a definition of the fitting subclass and is
 * added under its origid, and the final count is logged at the end.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

namespace PRIVIVAN.Model
{
    public class ItemDefinitionLoader : AbstractSettingsLoader
    {
        protected override string DataFile
        {
            get { return "items2b.xml"; }
        }

        protected override string RootNode
        {
            get { return "items"; }
        }

        protected override void OnInitializeLoading()
        {
            // A new dictionary for each loading run; later OnLoadIncremental calls add into this
            // map.
            ItemDefinition.repo = new Dictionary<int, ItemDefinition>();
        }

        /// <summary>
        /// Chooses the class per node: an armor child with attributes wins over a weapon child, and
        /// nodes with neither become a plain ItemDefinition. load runs before the add because the
        /// key is _origid, which load sets.
        /// </summary>
        protected override void OnLoadIncremental(ContentType contentType, XmlNode root, string fullFilePath)
        {
            ItemDefinition data;
            XmlNodeList itemlist = root.SelectNodes("item");


            string missimg = "";
            foreach (XmlNode oneitem in itemlist)
            {
                if (oneitem.SelectSingleNode("armor") != null && oneitem.SelectSingleNode("armor").Attributes.Count > 0)
                {
                    data = new ArmorDefinition();
                }
                else if (oneitem.SelectSingleNode("weapon") != null && oneitem.SelectSingleNode("weapon").Attributes.Count > 0)
                {
                    data = new WeaponDefinition();
                }
                else
                {
                    data = new ItemDefinition();
                }
                data.load(oneitem);
                AddIncremental(ItemDefinition.repo, data._origid, data, contentType, fullFilePath);
            }
            if (missimg != "")
            {
                Debug.LogWarning("Item Image missing with: " + missimg + "for settings type: " + contentType);
            }
        }

        protected override void OnFinalizeLoading()
        {
            // Logs how many definitions the repo holds after all incremental loads.
            UnityEngine.Debug.Log("Read " + ItemDefinition.repo.Count + " items");
        }
    }
}
