/*
 * Describes one content package as read from its info XML node. It holds the combined settings
 * file name, the load version and order, the asset bundles, and loose files sorted into plain,
 * item-image and character-image lists, plus image directories. LoadFromNode fills everything
 * except ContentFolder and ContentType, which it never sets. Each AssetBundleInfo is built by
 * handing its own node to AssetBundleInfo.LoadFromNode.
 */
using System.Xml;
using System.Collections.Generic;
using System.Text;

namespace PRIVIVAN
{
	namespace Model
	{
		public class ContentInfo : AbstractLoadableFromNode
		{
			public string ContentFolder { get; set; }
			public ContentType ContentType { get; set; }
			public string CombinedSettingsFileName { get; set; }
			public List<AssetBundleInfo> AssetBundleInfos { get; set; }
			public List<string> SingleFile { get; set; }
            public List<string> CharImage { get; set; }
            public List<string> ItemImage { get; set; }
            public List<string> ImageDir { get; set; }
			public int LoadVersion { get; set; }
			public int LoadOrder { get; set; }

			/// <summary>
			/// All lists start empty so that LoadFromNode can append to them; calling it twice on
			/// one instance adds every entry again.
			/// </summary>
			public ContentInfo()
			{
				AssetBundleInfos = new List<AssetBundleInfo>();
				SingleFile = new List<string>();
                CharImage = new List<string>();
                ItemImage = new List<string>();
                ImageDir = new List<string>();
			}

			public override void LoadFromNode(XmlNode node)
			{
				CombinedSettingsFileName = XmlTools.tryGetChild(node, "combinedsettings");
				// These two values come from child elements, not attributes, with 0 as the
				// fallback.
				LoadVersion = XmlTools.tryGetChildInt(node, "loadversion", 0);
				LoadOrder = XmlTools.tryGetChildInt(node, "loadorder", 0);

				foreach (XmlNode assetbundleNode in node.SelectNodes("assetbundle"))
				{
					AssetBundleInfo info = new AssetBundleInfo();
					info.LoadFromNode(assetbundleNode);
					// A bundle node without a filename child is dropped instead of being stored
					// with an empty name.
					if (!string.IsNullOrEmpty(info.BundleFileName))
					{
						AssetBundleInfos.Add(info);
					}
				}

				foreach (XmlNode filesnode in node.SelectNodes("singlefile"))
				{
					// The type attribute defaults to "file". Only the exact values "item" and
					// "character" route the text elsewhere, so any other value, such as "texture",
					// lands in SingleFile.
					string fileType = XmlTools.tryGetAttribute(filesnode.Attributes["type"], "file");
                    if (fileType == "item")
                    {
                        ItemImage.Add(filesnode.InnerText);
                    }
                    else if (fileType == "character")
                    {
                        CharImage.Add(filesnode.InnerText);
                    }
                    else
                    {
                        SingleFile.Add(filesnode.InnerText);
                    }
				}

                foreach (XmlNode imagedirnode in node.SelectNodes("imagedirectory"))
                {
                    // Only the name attribute is read, and an imagedirectory with no name or an
                    // empty name is skipped.
                    string dir = XmlTools.tryGetAttribute(imagedirnode.Attributes["name"], "");
                    if (!string.IsNullOrEmpty(dir))
                    {
                        ImageDir.Add(dir);
                    }
                }
			}

			/// <summary>
			/// The string shows the asset bundles but leaves out the file, image and directory
			/// lists.
			/// </summary>
			public override string ToString ()
			{
				StringBuilder assetBundleFiles = new StringBuilder();
				assetBundleFiles.Append("[");
				AssetBundleInfos.ForEach(item =>
				{
					assetBundleFiles.Append(item.ToString() + ", ");
				});
				assetBundleFiles.Append("]");
				return "ContentInfo(" + 
					"ContentFolder: " + ContentFolder +
					", ContentType: " + ContentType +
					", CombinedSettingsFileName: " + CombinedSettingsFileName +
					", LoadVersion: " + LoadVersion +
					", LoadOrder: " + LoadOrder +
					", AssetBundles: " + assetBundleFiles +
					")";
			}
		}
	}
	
}
