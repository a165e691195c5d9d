using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;

using UnityEngine;


namespace PRIVIVAN.Model {
	/// <summary>
	/// Manages settings for DLCs and Usermods. Requires that there is a file with the name 'contentinfo.xml' in each folder
	/// in the DLC or Usermod data folder respectively.
	/// </summary>
	public class ContentInfoLoader : AbstractXMLLoader {
		private static ContentInfoLoader instance;

		protected override string DataFile {
			get {
				return "contentinfo.xml";
			}
		}

		private Dictionary<ContentType, Dictionary<string, ContentInfo>> ContentInfoMap { get; set; }

		private ContentInfoLoader() {
			// Initialise the map
			ContentInfoMap = new Dictionary<ContentType, Dictionary<string, ContentInfo>>();
			// Both types are always present in the map, so the ContainsKey checks below fail only
			// for a type other than DLC or Usermod.
			ContentInfoMap[ContentType.DLC] = new Dictionary<string, ContentInfo>();
			ContentInfoMap[ContentType.Usermod] = new Dictionary<string, ContentInfo>();
		}

		public static ContentInfoLoader Instance {
			get {
				// The instance is created and loaded lazily on first access. There is no locking,
				// so this relies on being accessed from a single thread.
				if(instance == null) {
					instance = new ContentInfoLoader();
					// Load runs only once per instance. Packages installed after the first access
					// are not seen unless Load is called again.
					instance.Load();
				}
				return instance;
			}
		}

		#region Loading

		public override void Load() {
			List<ContentType> contentTypes = new List<ContentType>() {
				ContentType.DLC,
				ContentType.Usermod
			};

			// On this platform only DLC folders are scanned, so the Usermod map stays empty but
			// still exists.
			if(Application.platform == RuntimePlatform.XBOX360) {
				contentTypes = new List<ContentType>() {
					ContentType.DLC
				};
			}

			foreach(ContentType type in contentTypes) {
				string path = GlobalSettings.GetDataPath(type);
				// A missing data folder is skipped without an error, and that type then
				// contributes no packages.
				if(Directory.Exists(path)) {
					string[] directories = Directory.GetDirectories(path);
					foreach(string directory in new List<string>(directories)) {
						LoadFromDirectory(directory, type);
					}
				}
			}

			Debug.Log("Finished loading content info.");
			Debug.Log(this.ToString());
		}

		/// <summary>
		/// Loads the actual information from the configuration file inside the given directory.
		/// The content info is added to the global config structure.
		/// </summary>
		/// <param name="path">Directory, i.e. root of content package.</param>
		/// <param name="contentType">Type of content.</param>
		private void LoadFromDirectory(string path, ContentType contentType) {
			string filePath = GetFullContentFilePath(path);

			// Any failure while reading one package is logged and swallowed, so one broken
			// contentinfo.xml does not stop the other packages from loading. That package is
			// simply absent from the map.
			try {
				XmlNode node = GetRootNode(path);

				if(node != null) {
					// Retrieve the content package's folder name
					string containerName = GetLastFolderPart(path);

					ContentInfo contentInfo = new ContentInfo() {
						ContentFolder = containerName,
						ContentType = contentType
					};
					contentInfo.LoadFromNode(node);

					// Save the content info
					ContentInfoMap[contentType][containerName] = contentInfo;
				} else {
					Debug.LogError("Did not find Root node for Module defined in " + filePath);
				}
			} catch(Exception e) {
				Debug.LogError("Failed to read settings from file '" + filePath + "'. Caught an exception: " + e);
			}
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Gets the content information entry for the given content type and folder name.
		/// </summary>
		/// <returns>The content info if it was found, otherwise null.</returns>
		/// <param name="contentType">Content type.</param>
		/// <param name="fullFolderPath">Full folder path.</param>
		public ContentInfo GetContentInfo(ContentType contentType, string fullFolderPath) {
			// Returns null when the entry is not found. Callers have to check for that, since the
			// error is only logged.
			ContentInfo contentInfo = null;
			if(ContentInfoMap.ContainsKey(contentType)) {
				Dictionary<string, ContentInfo> map = ContentInfoMap[contentType];
				// Lookups use only the last folder segment, so any full path ending in the package
				// folder finds the same entry, with or without a trailing slash or backslashes.
				string folderName = GetLastFolderPart(fullFolderPath);

				if(map.ContainsKey(folderName)) {
					contentInfo = map[folderName];
				} else {
					Debug.LogError("Failed to load content info for contentType '" + contentType + "' and folder name '" + folderName + "' (fullFolderPath: " + fullFolderPath + ")");
				}
			} else {
				Debug.LogError("Failed to load content info for contentType '" + contentType + "'");
			}

			return contentInfo;
		}

		private String GetFolder(string fullFolderPath) {
			fullFolderPath = fullFolderPath.Replace('\\', '/');
			fullFolderPath = fullFolderPath.TrimEnd(new char[] { '/' });
			return fullFolderPath;
		}

		/// <summary>
		/// Backslashes are normalised and trailing slashes are trimmed first, so "C:\\mods\\foo\\"
		/// and "C:/mods/foo" both reduce to "foo".
		/// </summary>
		private string GetLastFolderPart(string fullFolderPath) {
			fullFolderPath = fullFolderPath.Replace('\\', '/');
			fullFolderPath = fullFolderPath.TrimEnd(new char[] { '/' });
			fullFolderPath = KGFUtility.GetLastPart(fullFolderPath, '/');
			return fullFolderPath;
		}
		#endregion

		/// <summary>
		/// Determines whether the given asset is in an asset bundle.
		/// </summary>
		/// <returns><c>true</c> if the asset is in an asset bundle; otherwise, <c>false</c>.</returns>
		/// <param name="assetName">Asset name.</param>
		/// <param name="assetType">Asset type.</param>
		public bool IsAssetInAssetBundle(string assetName, AssetType assetType) {
			return !string.IsNullOrEmpty(FindAssetInAssetBundles(assetName, assetType));
		}

		/// <summary>
		/// Searches all asset bundles for the given asset.
		/// </summary>
		/// <returns>The path to the asset bundle containing the asset if it was found, otherwise an empty string.</returns>
		/// <param name="assetName">Asset name.</param>
		/// <param name="assetType">Asset type.</param>
		public string FindAssetInAssetBundles(string assetName, AssetType assetType) {
			// Get all content infos, first the ones with higher priority
			List<ContentInfo> contentInfos = GetOrderedContentInfos(true);
			// Search each content info for the file
			foreach(ContentInfo contentInfo in contentInfos) {
				string dataPath = GlobalSettings.GetDataPath(contentInfo.ContentType);
				foreach(AssetBundleInfo info in contentInfo.AssetBundleInfos) {
					// The first match in descending load order wins, so a package with a higher
					// LoadOrder hides the same asset in packages with a lower one. For example,
					// with packages at LoadOrder 1 and 5, the bundle from the package at 5 is
					// returned.
					if(info.ContainsAsset(assetName, assetType))
						return dataPath + contentInfo.ContentFolder + "/" + info.BundleFileName;
				}
			}
			// Couldn't find the asset in the asset bundles
			return "";
		}

		public string FindSingleFile(string filename) {
			// Get all content infos in ascending load order.
			List<ContentInfo> contentInfos = GetOrderedContentInfos(false);
			// Search each content info for the file
			foreach(ContentInfo contentInfo in contentInfos) {
				string dataPath = GlobalSettings.GetDataPath(contentInfo.ContentType);
				foreach(string file in contentInfo.SingleFile) {
					// The listed path matches when it is filename or ends in "/" + filename. For
					// example, "map.xml" matches "data/map.xml" but not "data/worldmap.xml".
					if(("/" + file).EndsWith("/" + filename))
						return dataPath + contentInfo.ContentFolder + "/" + file;
				}
			}
			// Couldn't find the file
			return "";
		}

		/// <summary>
		/// Gathers all CharImage paths from all content packages.
		/// </summary>
		/// <returns>The charimage list.</returns>
		public string[] GetCharimageList() {
			// Each entry is prefixed with its package's data path and folder, so the returned
			// paths can be used directly. Packages contribute in ascending load order.
			List<string> lst = new List<string>();

			// Get all content infos, the order doesn't matter.
			List<ContentInfo> contentInfos = GetOrderedContentInfos(false);
			// Search each content info
			foreach(ContentInfo contentInfo in contentInfos) {
				string dataPath = GlobalSettings.GetDataPath(contentInfo.ContentType);
				foreach(string path in contentInfo.CharImage) {
					lst.Add(dataPath + contentInfo.ContentFolder + "/" + path);
				}
			}
			return lst.ToArray();
		}

		/// <summary>
		/// Gathers all ItemImage paths from all content packages.
		/// </summary>
		/// <returns>The itemimage list.</returns>
		public string[] GetItemimageList() {
			List<string> lst = new List<string>();

			// Get all content infos, the order doesn't matter.
			List<ContentInfo> contentInfos = GetOrderedContentInfos(false);
			// Search each content info
			foreach(ContentInfo contentInfo in contentInfos) {
				string dataPath = GlobalSettings.GetDataPath(contentInfo.ContentType);
				foreach(string path in contentInfo.ItemImage) {
					lst.Add(dataPath + contentInfo.ContentFolder + "/" + path);
				}
			}
			return lst.ToArray();
		}

		/// <summary>
		/// Gathers all ImageDir paths from all content packages.
		/// </summary>
		/// <returns>The general image folder list.</returns>
		public string[] GetGeneralImageFolderList() {
			List<string> lst = new List<string>();

			// Get all content infos, the order doesn't matter.
			List<ContentInfo> contentInfos = GetOrderedContentInfos(false);
			// Search each content info
			foreach(ContentInfo contentInfo in contentInfos) {
				string dataPath = GlobalSettings.GetDataPath(contentInfo.ContentType);
				foreach(string path in contentInfo.ImageDir) {
					lst.Add(dataPath + contentInfo.ContentFolder + "/" + path);
				}
			}
			return lst.ToArray();
		}

		/// <summary>
		/// Gets an ordered list of all content infos from content packages. The content packages are sorted by their
		/// load order. If one package's load order is lower than another's, then the first one has a higher
		/// importance than the the second one.
		/// Use <paramref name="reverseOrder"/> to change the order to the other way around.
		/// </summary>
		/// <returns>The ordered list of content infos.</returns>
		/// <param name="reverseOrder">The content packages are sorted ascendingly by their load order. If you use this
		/// option, they will be sorted descendingly.</param>
		public List<ContentInfo> GetOrderedContentInfos(bool reverseOrder = false) {
			List<ContentInfo> contentInfos = new List<ContentInfo>();

			contentInfos.AddRange(GetContentInfos(ContentType.DLC));
			contentInfos.AddRange(GetContentInfos(ContentType.Usermod));

			// Ties on LoadOrder fall back to the folder name, so the order does not depend on
			// dictionary enumeration. DLC and Usermod packages share one list, so two packages
			// with the same folder name under both types compare equal and keep no fixed order
			// relative to each other.
			contentInfos.Sort((ContentInfo a, ContentInfo b) => {
				// If the load orders are the same, then sort by content package names (so it's basically deterministic).
				if(a.LoadOrder != b.LoadOrder) {
					return a.LoadOrder.CompareTo(b.LoadOrder);
				} else {
					return a.ContentFolder.CompareTo(b.ContentFolder);
				}
			});

			if(reverseOrder) {
				contentInfos.Reverse();
			}

			return contentInfos;
		}

		/// <summary>
		/// Gets a list with all content infos of all content packages of the given type.
		/// </summary>
		/// <returns>List with content infos.</returns>
		/// <param name="contentType">Content type.</param>
		private List<ContentInfo> GetContentInfos(ContentType contentType) {
			List<ContentInfo> contentInfos = new List<ContentInfo>();

			// Returns a copy of the values, so callers can sort or reverse the list without
			// changing the map.
			if(ContentInfoMap.ContainsKey(contentType)) {
				contentInfos = new List<ContentInfo>(ContentInfoMap[contentType].Values);
			} else {
				Debug.LogError("Failed to load content infos for contentType '" + contentType + "'");
			}

			return contentInfos;
		}

		public override String ToString() {
			StringBuilder builder = new StringBuilder();

			// The Usermod count can be zero here even on platforms that skip scanning, because its
			// map is always created.
			foreach(ContentType contentType in ContentInfoMap.Keys) {
				builder.Append(contentType.ToString());
				builder.Append(": ");
				builder.Append(ContentInfoMap[contentType].Count);
				builder.Append(", ");
			}
			builder.Append("\n");

			foreach(ContentType contentType in ContentInfoMap.Keys) {
				Dictionary<String, ContentInfo> map = ContentInfoMap[contentType];

				builder.AppendLine("Loaded " + map.Count + " packages for " + contentType);

				foreach(string key in map.Keys) {
					ContentInfo contentInfo = map[key];
					builder.AppendLine("- " + key + ", " + contentInfo.ToString());
				}
			}

			return builder.ToString();
		}
	}
}
