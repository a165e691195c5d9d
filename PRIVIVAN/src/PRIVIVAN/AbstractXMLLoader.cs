using System;
using System.Xml;
using System.IO;
using System.Collections.Generic;

namespace PRIVIVAN
{
	namespace Model
	{
		/// <summary>
		/// Base class for XML-backed data files. Parsed documents are cached by full path across
		/// all loaders.
		/// </summary>
		public abstract class AbstractXMLLoader
		{
			/// <summary>
			/// Shared by all loaders. It stays null until the first parse, and FinalizeLoading only
			/// clears it.
			/// </summary>
			public static Dictionary<string,XmlNode> rootNodeCache;

			protected abstract string DataFile { get; }
			public abstract void Load();

			protected string GetFullContentFilePath(string path)
			{
				string directorySeparator = "/";
				if (UnityEngine.Application.platform == UnityEngine.RuntimePlatform.XBOX360)
				{
					directorySeparator = "\\";
				}
				if(!(path.EndsWith(directorySeparator)))
				{
					path = path + directorySeparator;
				}
				return path + DataFile;
			}

			/// <summary>
			/// Retrieve the root node of the XML document of the settings file.
			/// The settings file itself is read from the directory that is specified in <code>path</code>.
			/// For example: It is possible to specify the StreamingAssets folder as <code>path</code>.
			/// </summary>
			/// <returns>The root node.</returns>
			/// <param name="path">Path to the directory that contains the settings file.</param>
			protected XmlNode GetRootNode(string path)
			{
				string settingsFilePath = GetFullContentFilePath(path);
				return GetRootNodeFromFullFilePath(settingsFilePath);
			}
			
			/// <summary>
			/// Retrieve the root node of the XML document of the settings file.
			/// </summary>
			/// <returns>The root node.</returns>
			/// <param name="fullFilePath">The full path to the settings file.</param>
			protected XmlNode GetRootNodeFromFullFilePath(string fullFilePath)
			{
				XmlNode root = null;
				if(rootNodeCache == null)
				{
					rootNodeCache = new Dictionary<string,XmlNode>();
				}
				// A missing file returns null and is not cached. A cached path returns its earlier
				// root, even if the file has changed since.
				if (File.Exists(fullFilePath) && !rootNodeCache.TryGetValue(fullFilePath, out root))
				{
					using (FileStream stream = File.OpenRead(fullFilePath))
					{
						XmlDocument settingsDocument = new XmlDocument();
						// External entity and DTD references in settings files are not resolved.
						settingsDocument.XmlResolver = null;
						settingsDocument.Load(stream);
						root = settingsDocument.DocumentElement;
						rootNodeCache[fullFilePath] = root;
					}
				}
				return root;
			}

			/// <summary>
			/// Throws NullReferenceException if called before any file has been parsed.
			/// </summary>
			public static void FinalizeLoading()
			{
				rootNodeCache.Clear();
			}
		}
	}
}
