/*
 * Holds one asset entry of a bundle: its relative path and its type. It also offers two path views
 * produced through KGFUtility, and each view is empty when the path is null or empty.
 */
namespace PRIVIVAN
{
	namespace Model
	{
		public class AssetBundleItem
		{
			public string RelativeFilePath { get; set; }
			public AssetType AssetType { get; set; }
			public string RelativeFilePathWithoutExtension
			{
				get
				{
					if(!string.IsNullOrEmpty(RelativeFilePath))
					{
						return KGFUtility.RemoveFileExtension(RelativeFilePath);
					}
					return "";
				}
			}
			public string NameWithoutExtension
			{
				get
				{
					if(!string.IsNullOrEmpty(RelativeFilePath))
					{
						return KGFUtility.RemoveFileExtension(KGFUtility.GetFileNameFromFilePath(RelativeFilePath));
					}
					return "";
				}
			}

			/// <summary>
			/// Prints the name without its extension, not the full relative path.
			/// </summary>
			public override string ToString ()
			{
				return "AssetBundleItem(" +
					"AssetName: " + NameWithoutExtension +
					", AssetType: " + AssetType +
					")";
			}
		}
	}
}
