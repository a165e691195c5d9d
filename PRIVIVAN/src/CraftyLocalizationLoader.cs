/*
 * Loads one language's texts into the CraftyLocalization singleton through AbstractSettingsLoader
 * hooks. The data file is the language code plus ".xml", the root node is "texts", and in combined
 * files the node whose language attribute matches is chosen. Each text node becomes a LocaEntry
 * under its key attribute.
 */
using UnityEngine;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml.XPath;

using System.Threading;
using System.Globalization;

using PRIVIVAN.Model;
using PRIVIVAN;

public class CraftyLocalizationLoader : AbstractSettingsLoader
{
    public string LanguageToLoad
    {
        get;
        set;
    }

    protected override string DataFile
    {
        get
        {
            return LanguageToLoad + ".xml";
        }
    }

    protected override string RootNode
    {
        get
        {
            return "texts";
        }
    }
	
	protected override void OnInitializeLoading ()
	{
		Debug.Log("Loading Loca "+DataFile);
		CraftyLocalization lbase = CraftyLocalization.mInst;
		// Clears mInst's dictionary, which discards the previous language and requires a
		// registered CraftyLocalization.
		lbase.MDictionary.Clear();

		string language = LanguageToLoad;
		string culturename = "--";
		// Only "de" and "en" map to named cultures; other codes try "--". If construction throws,
		// the error goes to MCPIF.LogError, and ci and the thread culture stay unchanged.
		if (language == "de")
		{
			culturename = "de-DE";
		}
		else if (language == "en")
		{
			culturename = "en-US";
		}

		try
		{
			lbase.ci = new CultureInfo(culturename);
			Thread.CurrentThread.CurrentCulture = lbase.ci;
		}
		catch (System.Exception x)
		{
			MCPIF.LogError( "Failed initializing culture " + culturename + ": "+x.Message);
		}
		
	}

    protected override void OnLoadIncremental(ContentType contentType, XmlNode root, string fullFilePath)
    {
        CraftyLocalization lbase = CraftyLocalization.mInst;

		string key;
		foreach (XmlNode node in root.SelectNodes("alltexts/text")) {
			key = node.Attributes["key"].Value;
			// voKey is optional and defaults to "". Every entry starts in EVOState.check.
			string voKey = XmlTools.tryGetAttribute(node.Attributes["voKey"], "");
			CraftyLocalization.LocaEntry loca = new CraftyLocalization.LocaEntry (node.InnerText, EVOState.check, voKey);
			         
			AddIncremental<string,CraftyLocalization.LocaEntry>(lbase.MDictionary, key, loca, contentType, fullFilePath);
		}
    }

    protected override XmlNode OnSelectNodeFromCombined(XmlNode root, string fullFilePath)
    {
		return SelectNodeFromCombinedByStringAttribute (root, fullFilePath, "language", LanguageToLoad);
    }


}
