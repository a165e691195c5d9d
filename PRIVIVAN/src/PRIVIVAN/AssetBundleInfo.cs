using System.Xml;
using System.Collections.Generic;
using System.Text;

namespace PRIVIVAN
{
	namespace Model
	{
		/// <summary>
		/// Describes one asset bundle: its file name, its version, and the assets it lists.
		/// </summary>
		public class AssetBundleInfo : AbstractLoadableFromNode
		{
			public string BundleFileName { get; set; }
			public int BundleVersion { get; set; }
			private List<AssetBundleItem> Assets { get; set; }

			public override void LoadFromNode(XmlNode node)
			{
				BundleFileName = XmlTools.tryGetChild(node, "filename");
				BundleVersion = XmlTools.tryGetAttributeInt(node.Attributes["version"], 0);

				Assets = new List<AssetBundleItem>();
				LoadAssetsFromNode(node);
			}

			private void LoadAssetsFromNode(XmlNode node)
			{
				foreach (XmlNode assetNode in node.SelectNodes("asset"))
				{
					string filePath = XmlTools.tryGetChild(assetNode, "path");
					string assetTypeString = XmlTools.tryGetChild(assetNode, "type");
					// A missing or unknown type leaves the default type instead of aborting the
					// whole bundle.
					AssetType type;
					System.Enum.TryParse(assetTypeString, out type);
					if (!string.IsNullOrEmpty(filePath))
					{
						Assets.Add(new AssetBundleItem()
						{
							AssetType = type,
							RelativeFilePath = filePath
						});
					}
				}
			}

			/// <summary>
			/// Determines whether this instance contains an asset that ends with assetName.
			/// 
			/// Example:
			/// If you request the assetName "MyBow"
			/// All files are files from the AssetBundle:
			///  - "Assets/Content/Core/Equipment/MyBow.asset" -> returns true
			///  - "Content/Core/Equipment/MyBow.asset" -> returns true
			///  - "Assets/Content/Core/Equipment/NotTheFileYouAreLookingFor.asset" -> returns false
			/// </summary>
			/// <returns><c>true</c> if this instance contains asset the specified assetName assetType; otherwise, <c>false</c>.</returns>
			/// <param name="assetName">Asset name.</param>
			/// <param name="assetType">Asset type.</param>
			public bool ContainsAsset(string assetName, AssetType assetType)
			{
				// assetType is ignored; only a suffix match on the path, with or without its
				// extension, is checked, starting at a folder boundary.
				return Assets.Exists(item =>
				                     {
					return ("/" + item.RelativeFilePathWithoutExtension).EndsWith("/" + assetName) || ("/" + item.RelativeFilePath).EndsWith("/" + assetName);
				});
			}

			public override string ToString ()
			{
				StringBuilder assetsAsString = new StringBuilder();
				assetsAsString.Append("[");
				Assets.ForEach(item =>
				{
					assetsAsString.Append(item.ToString() + ", ");
				});
				assetsAsString.Append("]");
				return "AssetBundleInfo(" +
					"BundleFileName: " + BundleFileName + 
					", BundleVersion: " + BundleVersion + 
					", Assets: " + assetsAsString +
					")";
			}
		}
	}
}
