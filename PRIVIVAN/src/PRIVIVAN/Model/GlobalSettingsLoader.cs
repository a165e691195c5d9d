/*
 * Reads the sections of globalsettings.xml into the static fields of GlobalSettings. For each
 * loaded file, each named child node is handed to LoadDataFromNode. That method decides whether
 * the field gets a fresh object, a full reload of its current object or a merge through
 * IExpandable. A section that is missing from a file leaves its field as it was, so earlier data
 * survives. Once loading is done, the loader logs a few counts and applies the system settings.
 */
using System.Xml;
using UnityEngine;

namespace PRIVIVAN.Model
{
    /**
	 * Class that loads configuration data from an XML file.
	 */
	public class GlobalSettingsLoader : AbstractSettingsLoader
	{
		protected override string DataFile
		{
			get
			{
				return "globalsettings.xml";
			}
		}
		
		protected override string RootNode
		{
			get
			{
				return "globalsettings";
			}
		}
				
		protected override void OnInitializeLoading()
		{}
		protected override void OnLoadIncremental(ContentType contentType, XmlNode root, string fullFilePath)
		{
			// The final flag chooses overwrite or merge for each section; the paths are traced
			// inside LoadDataFromNode.
			LoadDataFromNode(root, contentType, ref GlobalSettings.hostel,     "hostel",     true);
		    LoadDataFromNode(root, contentType, ref GlobalSettings.trader,     "trader",     false);
		    LoadDataFromNode(root, contentType, ref GlobalSettings.blacksmith, "blacksmith", false);
		    LoadDataFromNode(root, contentType, ref GlobalSettings.healer,     "healer",     false);
		    LoadDataFromNode(root, contentType, ref GlobalSettings.tavern,     "tavern",     false);
		    LoadDataFromNode(root, contentType, ref GlobalSettings.time,       "time",       false);
		    LoadDataFromNode(root, contentType, ref GlobalSettings.harbor,     "harbor",     true);
		    LoadDataFromNode(root, contentType, ref GlobalSettings.travel,     "travel",     true);
		    LoadDataFromNode(root, contentType, ref GlobalSettings.godgift,    "godgift",    false);
		    LoadDataFromNode(root, contentType, ref GlobalSettings.charset,    "character",  false);
		    LoadDataFromNode(root, contentType, ref GlobalSettings.camp,       "camp",       true);
		    LoadDataFromNode(root, contentType, ref GlobalSettings.help,       "help",       false);
		    LoadDataFromNode(root, contentType, ref GlobalSettings.sys,        "system",     false);
		    LoadDataFromNode(root, contentType, ref GlobalSettings.magic,      "magic",      false);
		    LoadDataFromNode(root, contentType, ref GlobalSettings.alchemy,    "alchemy",    false);
		    LoadDataFromNode(root, contentType, ref GlobalSettings.battle,     "battle",     true);
            LoadDataFromNode(root, contentType, ref GlobalSettings.comp,       "companion",  false);
            LoadDataFromNode(root, contentType, ref GlobalSettings.openingHours, "openingHours", true);
            LoadDataFromNode(root, contentType, ref GlobalSettings.openingDays, "openingDays", false);

            LoadDataFromNode(root, contentType, ref GlobalSettings.town,       "townsettings", false);
	    }
		
		protected override void OnFinalizeLoading()
		{
			if (GlobalSettings.alchemy != null && GlobalSettings.alchemy.recipe != null) Debug.Log("Num Alchemy Recipes = " + GlobalSettings.alchemy.recipe.Count);
            if (GlobalSettings.comp != null && GlobalSettings.comp.companions != null) Debug.Log("Num Companions = " + GlobalSettings.comp.companions.Count);
            if (GlobalSettings.openingDays != null && GlobalSettings.openingDays.openingDays != null) Debug.Log("Num Opening Days = " + GlobalSettings.openingDays.openingDays.Count);
            // sys is dereferenced without a null check, so a "system" section must have been
            // loaded by this point.
            GlobalSettings.sys.apply();
		}

        private void LoadDataFromNode<T>(XmlNode root, ContentType settingsType, ref T dataObject,
            string xmlNodeName, bool overwriteDataObject = true) where T : AbstractLoadableFromNode, new()
        {
            XmlNode dataNode = root.SelectSingleNode(xmlNodeName);
            if (dataNode != null)
            {
                bool initializeNewUntouched = false;
                // A fresh object is made when the field is null, or when overwriting is asked for
                // and the type is not IExpandable. An IExpandable field that is already set is
                // never replaced here, whatever the flag says.
                if (dataObject == null || (overwriteDataObject && !(dataObject is IExpandable)))
                {
                    dataObject = new T();
                    initializeNewUntouched = true;
                }
                // The cases play out as follows. If the object is new, or the overwrite flag is
                // true, or the type is not IExpandable, LoadFromNode reads the whole node into it.
                // Only an IExpandable object that is already set and has the flag false goes to
                // ExpandFromNode. For example, a second file with a "trader" node merges into an
                // IExpandable trader, but fully reloads a non-expandable one.
                if (initializeNewUntouched || overwriteDataObject || !(dataObject is IExpandable)) dataObject.LoadFromNode(dataNode);
                else (dataObject as IExpandable).ExpandFromNode(dataNode);

                // Only sections that come from non-Core content are recorded in LogString.
                if (settingsType != ContentType.Core)
                {
                    LogString.AppendLine("Updating entry with id '" + xmlNodeName + "' from " + settingsType.ToString());
                }
            }
        }
	}
}
