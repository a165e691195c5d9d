using System;
using System.Xml;
using System.IO;
using System.Text;
using System.Collections.Generic;

namespace PRIVIVAN
{
	namespace Model
	{
		/// <summary>
		/// Loads one settings file from the core data, then from each DLC or mod in load order.
		/// Later content overrides or merges into earlier entries through AddIncremental.
		/// </summary>
		public abstract class AbstractSettingsLoader : AbstractXMLLoader
		{
			protected abstract string RootNode { get; }

			protected abstract void OnInitializeLoading();
			protected abstract void OnLoadIncremental(ContentType contentType, XmlNode root, string fullFilePath);

			protected StringBuilder LogString { get; set; }

			public override void Load()
			{
				LogString = new StringBuilder();

				try
				{
					// If initialization fails, nothing is loaded and OnFinalizeLoading is not
					// called.
					OnInitializeLoading();
				}
				catch (Exception ex)
				{
					UnityEngine.Debug.LogError("Failed to initialize " + this.ToString() + ". Aborting loading. Exception: " + ex);
					return;
				}

				LoadAll();

				OnFinalizeLoading();
			}

			private void LoadAll()
			{
				LoadFromDirectory(GlobalSettings.GetDataPath(ContentType.Core), ContentType.Core);

				foreach (ContentInfo item in ContentInfoLoader.Instance.GetOrderedContentInfos())
				{
					// Content without a combined settings file contributes nothing to settings.
					if (!string.IsNullOrEmpty(item.CombinedSettingsFileName))
					{
						string path = GlobalSettings.GetDataPath(item.ContentType) + item.ContentFolder + "/";
						LoadFromDirectory(path, item.ContentType);
					}
				}

				UnityEngine.Debug.Log(LogString);
			}

			private int GetRootAttributeInt(string path, ContentType contentType, string attributeName)
			{
				int value = 0;

				XmlNode root = GetSettingsRootNode(path, contentType);
				if (root != null)
				{
					value = XmlTools.tryGetAttributeInt(root.Attributes[attributeName], 0);
				}

				return value;
			}

			private XmlNode GetSettingsRootNode(string path, ContentType contentType)
			{
				string settingsFilePath = GetFullSettingsFilePath(path, contentType);
				return GetRootNodeFromFullFilePath(settingsFilePath);
			}
			
			private string GetFullSettingsFilePath(string path, ContentType contentType)
			{
				string directorySeparator = "/";
				// Xbox 360 paths use backslashes; all other platforms use forward slashes.
				if (UnityEngine.Application.platform == UnityEngine.RuntimePlatform.XBOX360)
				{
					directorySeparator = "\\";
				}
				if(!(path.EndsWith(directorySeparator)))
				{
					path = path + directorySeparator;
				}

				string xmlFileName = path + DataFile;
				// DLC and mods keep their settings in the combined file named by their
				// ContentInfo. Without one, the path is empty and File.Exists makes the load be
				// skipped with an error.
				if (contentType == ContentType.DLC || contentType == ContentType.Usermod)
				{
					ContentInfo info = ContentInfoLoader.Instance.GetContentInfo(contentType, path);
					if (info != null)
					{
						xmlFileName = path + info.CombinedSettingsFileName;
					}
					else
					{
						LogString.AppendLine("Failed to find ContentInfo for " + contentType + " content in folder " + path);
						xmlFileName = "";
					}
				}

				return xmlFileName;
			}
			
			private void LoadFromDirectory(string path, ContentType contentType)
			{
				string settingsFilePath = GetFullSettingsFilePath(path, contentType);
				if (File.Exists(settingsFilePath))
				{
					try
					{
						XmlNode root = GetSettingsRootNode(path, contentType);
						// if the RootNode could not be found, return
						if (root == null) { return; }
						// loadversion is read before the DLC node selection, so it comes from the
						// document root. It is only logged here.
						int loadVersion = XmlTools.tryGetAttributeInt(root.Attributes["loadversion"], 0);
						if (contentType == ContentType.DLC || contentType == ContentType.Usermod)
						{
							// Combined files hold settings for several loaders, so each loader
							// picks its own section.
							root = OnSelectNodeFromCombined(root, settingsFilePath);
						}

						// if the selected item node could not be found, return
						if (root == null) { return; }

						LogString.AppendLine("Loading: " + this.ToString() + " (" + settingsFilePath + ", loadversion = " + loadVersion + ")");
						OnLoadIncremental(contentType, root, settingsFilePath);
					}
					catch (Exception ex)
					{
						UnityEngine.Debug.LogError("Failed to read settings from file '" + settingsFilePath + "'. Caught an exception: " + ex.ToString());
					}
				}
				else
				{
					UnityEngine.Debug.LogError("Failed to read settings from file '" + settingsFilePath + "' because the file does not exist.");
				}
			}

			protected virtual void OnFinalizeLoading()
			{
			}

			protected virtual XmlNode OnSelectNodeFromCombined(XmlNode root, string fullFilePath)
			{
				return root.SelectSingleNode(RootNode);
			}

			/// <summary>
			/// A Core duplicate is only logged. When both the old and new values are IMergable, the
			/// old one absorbs the new one and keeps its identity; otherwise the new value replaces
			/// it.
			/// </summary>
			protected void AddIncremental<TKey, TValue>(Dictionary<TKey, TValue> dict, TKey key, TValue value, ContentType contentType, string fullFilePath)
			{
				// if a key value pair, with the given key, already exists
				if (dict.ContainsKey(key))
				{
					// if the content is not DLC or Usermod content, we write a warning to our log file, since
					// overwriting Core or other content settings is not desired
					if (ContentType.Core == contentType)
					{
						LogString.AppendLine("Potential duplicate entry found in '" + fullFilePath + "'. Check entry with id '" + key + "'");
					}
					if(value is IMergable<TValue> && dict[key] is IMergable<TValue>)
					{
						IMergable<TValue> existing = dict[key] as IMergable<TValue>;
						existing.Merge(value);
						return;
					}
				}

				// just set the given value for the given key
				// Note: the value for the given key will be overwritten if the key already existed before this method was called.
				dict[key] = value;
			}

			/// <summary>
			/// Select a XML node from a combined settings file by a string attribute value.
			/// 
			/// For example: 
			/// - We call the method and provide the XmlNode with the root element "items" and the requiredAttributeValue "item_1".
			/// - The combined settings file looks like this:
			/// 
			/// <loadorder>100</loadorder>
			/// <items loadversion="1">
			///		<item id="item_1">
			///			<name>Vorderlader-Feuerwaffen</name>
			///		</item>
			///	</items>
			///	
			///	- The method would then return the item node with the id "item_1".
			/// </summary>
			/// <returns>The XML node that has an ID attribute with the provided ID attribute string value.</returns>
			/// <param name="root">The XML document root from a combined settings file.</param>
			/// <param name="fullFilePath">The full file path to the combined settings file.</param>
			/// <param name="attributeName">The attribute name of the attribute that shall be compared with the required attribute value.</param>
			/// <param name="requiredAttributeValue">The string attribute value that the node must have.</param>
			protected XmlNode SelectNodeFromCombinedByStringAttribute(XmlNode root, string fullFilePath, string attributeName, string requiredAttributeValue)
			{
				XmlNodeList nodes = root.SelectNodes(RootNode);
				XmlNode selectedNode = null;
				foreach (XmlNode node in nodes)
				{
					if(XmlTools.tryGetAttribute(node.Attributes[attributeName]) == requiredAttributeValue)
					{
						selectedNode = node;
						LogString.AppendLine("Selected proper node from combined settings file '" + fullFilePath + "'. attributeValue = " + requiredAttributeValue);
						break;
					}
				}

				return selectedNode;
			}
		}
	}
}
