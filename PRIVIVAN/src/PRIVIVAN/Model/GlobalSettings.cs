/*
 * Holds process-wide game settings. Static path helpers build the data, DLC, user-mod and per-user
 * folders from the data path, the folder separator and fixed folder names, and some of them create
 * the folder as a side effect. Tip counts are found by probing the localization for numbered keys
 * and are cached on first read. Each nested settings class reads one XmlNode through LoadFromNode,
 * with XmlTools helpers supplying per-tag defaults; some keep constructor defaults or earlier
 * values for absent tags, some rebuild their collections on every call, and others keep
 * dictionaries across calls so a later node overrides or extends earlier entries. Some loaders
 * depend on call order: HelpSettings.ExpandFromNode needs LoadFromNode first, MagicSettings needs
 * SkillDefinition.magicskills, and towns need a default node.
 */
using UnityEngine;
using System.Xml;
using System.Linq;
using System;
using System.IO;
using System.Collections.Generic;

namespace PRIVIVAN.Model
{
  public class GlobalSettings
  {
    #region Constants
    /// <summary>
    /// Separator used for every path this class builds. The static constructor switches it to a
    /// backslash on XBOX360, and GetPersonalPath also rewrites its result to match it.
    /// </summary>
    public static string folderDelimiter = "/";
    public static string languagePrefsKey = "chosenlanguage";
    #endregion
    #region TipCounts
    /// <summary>
    /// -1 is the "not yet counted" marker that makes each tips property run the key probe on its
    /// first read.
    /// </summary>
    static int twaffmax = -1, tkraeutermax = -1, tgemischtmax = -1;
    /// <summary>
    /// Public static slots for the settings objects. This class never assigns them, so each stays
    /// null until it is set from outside and then loaded from its XML node.
    /// </summary>
    public static GlobalSettings.HostelSettings hostel;
    public static GlobalSettings.TraderSettings trader;
    public static GlobalSettings.BlacksmithSettings blacksmith;
    public static GlobalSettings.HealerSettings healer;
    public static GlobalSettings.TavernSettings tavern;

    public static GlobalSettings.HarborSettings harbor;
    public static GlobalSettings.TravelSettings travel;

    public static GlobalSettings.GodGift godgift;
    public static GlobalSettings.CharacterSettings charset;
    public static GlobalSettings.CampSettings camp;
    public static GlobalSettings.HelpSettings help;
    public static GlobalSettings.SystemSettings sys;
    public static GlobalSettings.MagicSettings magic;
    public static GlobalSettings.AlchemySettings alchemy;
    public static GlobalSettings.TownSettings town;
    public static GlobalSettings.BattleSettings battle;
    public static GlobalSettings.CompanionSettings comp;
    public static GlobalSettings.OpeningHours openingHours;
    public static GlobalSettings.OpeningDays openingDays;
    public static GlobalSettings.TimeSettings time;

    /// <summary>
    /// Runs before any static member is used, so every path built afterwards already uses the
    /// platform's separator.
    /// </summary>
    static GlobalSettings()
    {
      if (Application.platform == RuntimePlatform.XBOX360)
      {
        folderDelimiter = @"\";
      }
    }

    /// <summary>
    /// Probes prefix+"0", prefix+"1", … until a key is missing and returns the last index found.
    /// With keys tipswaffen_0 to tipswaffen_4, i stops at 5 and the result is 4. If prefix+"0" is
    /// missing the result is -1, and a gap in the numbering ends the count early: with _0, _1 and
    /// _3 the result is 1.
    /// </summary>
    static int findLastKeyId(string prefix)
    {
      int i = 0;
      var cl = CraftyLocalization.instance;
      while (cl.KeyExists(prefix + i))
        ++i;
      // i is one past the last existing key, so subtracting 1 gives the highest valid index rather
      // than the number of keys.
      return i - 1;
    }

    /// <summary>
    /// The amount of weapon tips available in your current language
    /// </summary>
    /// <returns>The waffen max.</returns>
    public static int tipsWaffenMax
    {
      get
      {
        // findLastKeyId can itself return -1 when no key exists. That value equals the marker, so
        // in that case the probe runs again on every read.
        if (twaffmax == -1)
        {
          twaffmax = findLastKeyId("tipswaffen_");
        }
        return twaffmax;
      }
    }

    /// <summary>
    /// The amount of herb tips available in your current language
    /// </summary>
    /// <returns>The kraeuter max.</returns>
    public static int tipsKraeuterMax
    {
      get
      {
        // Same caching scheme as tipsWaffenMax, probing the "tipskraeuter_" keys.
        if (tkraeutermax == -1)
        {
          tkraeutermax = findLastKeyId("tipskraeuter_");
        }
        return tkraeutermax;
      }
    }

    /// <summary>
    /// The amount of generic tips available in your current language
    /// </summary>
    /// <returns>The gemischt max.</returns>
    public static int tipsGemischtMax
    {
      get
      {
        // Same caching scheme, probing the "tipsgemischt_" keys.
        if (tgemischtmax == -1)
        {
          tgemischtmax = findLastKeyId("tipsgemischt_");
        }
        return tgemischtmax;
      }
    }

    #endregion
    #region Content Paths
    /// <summary>
    /// Application.dataPath, read once and then served from _cacheddatapath. An empty string marks
    /// the cache as not yet filled.
    /// </summary>
    static string cdp
    {
      get
      {
        // The assignment inside the conditional stores the path and returns it in the same step,
        // so later calls take the cached branch.
        return _cacheddatapath == "" ? (_cacheddatapath = Application.dataPath) : _cacheddatapath;
      }
    }

    static string _cacheddatapath = "";

    /// <summary>
    /// Name of the data subfolder under the data path. After the first call it is always the fixed
    /// value "Data".
    /// </summary>
    static string datadircase
    {
      get
      {
        return _cacheddircase == "" ? (_cacheddircase = "Data") : _cacheddircase;
      }
    }

    static string _cacheddircase = "";

    /// <summary>
    /// Builds the content root for a content type, always ending in a separator. For example, a
    /// data path "/game/x_Data" gives "/game/x_Data/Data/" for Core and "/game/x_Data/Data/dlc/"
    /// for DLC. Usermod goes through GetPersonalPath, so asking for it creates the folder.
    /// </summary>
    public static string GetDataPath(ContentType settingsType = ContentType.Core)
    {
      // This first assignment is the result for any ContentType value the switch does not list,
      // which therefore gets the Core path.
      string ret = cdp + folderDelimiter + datadircase + folderDelimiter;
      switch (settingsType)
      {
        case ContentType.Core:
          ret = cdp + folderDelimiter + datadircase + folderDelimiter;
          break;
        case ContentType.DLC:
          ret = cdp + folderDelimiter + datadircase + folderDelimiter + "dlc" + folderDelimiter;
          // On OSXPlayer the DLC folder two levels above the data path is used, but only if it
          // exists; otherwise the normal DLC path stays.
          if (Application.platform == RuntimePlatform.OSXPlayer)
          {
            // This path is built with literal '/' separators rather than folderDelimiter.
            if (Directory.Exists(cdp + @"/../../schick_Data/Data/dlc/"))
              ret = cdp + @"/../../schick_Data/Data/dlc/";
          }
          break;
        case ContentType.Usermod:
          // Unlike the other cases, this path lies under the user's personal folder and is created
          // if it is missing.
          ret = GetPersonalPath("usermods");
          break;


      }

      return ret;
    }


    #region NonModdablePaths

    /// <summary>
    /// Each of these properties calls GetPersonalPath on every read, so reading one creates its
    /// folder if it does not exist yet.
    /// </summary>
    public static string SavegamePath
    {
      get
      {
        return GetPersonalPath("save");
      }
    }

    public static string CharacterPath
    {
      get
      {
        return GetPersonalPath("character");
      }
    }

    public static string ScreenshotPath
    {
      get
      {
        return GetPersonalPath("screenshot");
      }
    }

    public static string CharImageCustomPath
    {
      get
      {
        return GetPersonalPath("charimage");
      }
    }

    public static string ConsoleLogPath
    {
      get
      {
        return GetPersonalPath("consolelog");
      }
    }

    /// <summary>
    /// The empty subfolder makes GetPersonalPath return, and create, the application folder itself.
    /// </summary>
    public static string PersonalPathBase
    {
      get
      {
        return GetPersonalPath("");
      }
    }

    /// <summary>
    /// Returns the user's personal folder (as reported by Environment) plus a fixed application
    /// folder and an optional subfolder, always ending in a separator. For example, "save" gives
    /// ".../&lt;personal&gt;/BladeofDestiny/save/". The directory is created when missing;
    /// CreateDirectory also creates any missing parent folders.
    /// </summary>
    private static string GetPersonalPath(string subfolder)
    {
      string p = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + folderDelimiter + "BladeofDestiny" + folderDelimiter;
      // Null or empty subfolder yields the application folder itself, with no extra separator
      // added.
      if (!string.IsNullOrEmpty(subfolder))
      {
        p = p + subfolder + folderDelimiter;
      }

      // The folder is created before the separators are normalized. This works because the runtime
      // accepts mixed separators in the path.
      if (Directory.Exists(p) == false)
      {
        Directory.CreateDirectory(p);
      }
      if (folderDelimiter == "/")
      {
        p = p.Replace('\\', '/');
      }
      else if (folderDelimiter == "\\")
      {
        p = p.Replace('/', '\\');
      }
      return p;
    }
    #endregion
    /// <summary>
    /// Read-only image folder under the data path. Unlike the personal paths, it is neither created
    /// nor normalized.
    /// </summary>
    public static string CharImagePath
    {
      get
      {
        return cdp + folderDelimiter + datadircase + folderDelimiter + "charimg" + folderDelimiter;
      }
    }

    /// <summary>
    /// Folder "saves" directly under the data path, not under "Data". It is created on first access
    /// if missing.
    /// </summary>
    public static string SteamCloudPath
    {
      get
      {
        string path = GlobalSettings.cdp + GlobalSettings.folderDelimiter + "saves" + GlobalSettings.folderDelimiter;
        if (Directory.Exists(path) == false)
        {
          Directory.CreateDirectory(path);
        }
        return path;


      }
    }
    #endregion

    #region Settings
    /// <summary>
    /// Inn settings: a mood multiplier, meal prices per quality, room price multipliers per
    /// quality, and the list of room types. getRoomCost, roomCosts and roomChoices all index the
    /// same rooms list, so a room's position in it is its id.
    /// </summary>
    public class HostelSettings : AbstractLoadableFromNode
    {
      public float moodmult { get; private set; }

      public Dictionary<int, int> mealCost { get; private set; }
      public Dictionary<int, float> roomQualityMult { get; private set; }
      /// <summary>
      /// Before LoadFromNode has run the dictionary is null, and the count reports 1 instead of
      /// throwing.
      /// </summary>
      public int qualityCount { get { return roomQualityMult != null ? roomQualityMult.Count : 1; } }

      public List<Room> rooms;

      /// <summary>
      /// Each call replaces all three collections, so a reload does not merge with earlier data.
      /// moodmult has no constructor default and falls back to 0 here.
      /// </summary>
      public override void LoadFromNode(XmlNode x)
      {
        moodmult = XmlTools.tryGetChildFloat(x, "moodmult", 0, true);
        mealCost = new Dictionary<int, int>();
        roomQualityMult = new Dictionary<int, float>();
        rooms = new List<Room>();
        foreach (XmlNode mc in x.SelectNodes("mealcost/cost"))
        {
          int q = XmlTools.tryGetAttributeInt(mc.Attributes["quality"], 0, true);
          int m = XmlTools.tryGetInnertextInt(mc, 0, true);
          // A quality of 0 (missing or unreadable attribute) is dropped. For a repeated quality
          // the first entry wins and later ones are ignored silently.
          if (q != 0 && mealCost.ContainsKey(q) == false)
          {
            mealCost.Add(q, m);
          }
        }
        // Room multipliers are read from "cost" elements too, just under a different parent. The
        // same rules apply: quality 0 is dropped and the first entry wins.
        foreach (XmlNode rm in x.SelectNodes("roomqualitymult/cost"))
        {
          int q = XmlTools.tryGetAttributeInt(rm.Attributes["quality"], 0, true);
          float m = XmlTools.tryGetInnertextFloat(rm, 0, true);
          if (q != 0 && roomQualityMult.ContainsKey(q) == false)
          {
            roomQualityMult.Add(q, m);
          }
        }
        // Rooms are appended in document order; that order defines the room ids used by
        // getRoomCost.
        foreach (XmlNode rm in x.SelectNodes("rooms/room"))
        {
          rooms.Add(new Room(rm));
        }
      }

      /// <summary>
      /// Dictionary indexer: a quality with no meal cost throws KeyNotFoundException.
      /// </summary>
      public int getMealCost(int quality)
      {
        return mealCost[quality];
      }

      /// <summary>
      /// Localized room captions in rooms order, so index i of this array matches room id i in
      /// getRoomCost and roomCosts.
      /// </summary>
      public string[] roomChoices()
      {
        var list = new List<string>();
        foreach (var r in rooms)
        {
          list.Add(CraftyLocalization.Loca(r.cap));
        }
        return list.ToArray();
      }

      /// <summary>
      /// Formatted price text per room, computed as in getRoomCost: price × quality multiplier ×
      /// addmultiplier, then rounded. An unknown quality throws KeyNotFoundException.
      /// </summary>
      public string[] roomCosts(int quality, float addmultiplier = 1f)
      {
        float mod = roomQualityMult[quality] * addmultiplier;
        var list = new List<string>();
        var cl = CraftyLocalization.instance;
        foreach (var r in rooms)
        {
          // The rounded price is first formatted by GetPrice and then inserted into the
          // "text_roomcost" localized template.
          list.Add(cl.Get("text_roomcost", cl.GetPrice(Mathf.RoundToInt(r.price * mod), true, " ")));
        }
        return list.ToArray();
      }




      /// <summary>
      /// Example: price 10, quality multiplier 1.5, addmultiplier 1 gives 15. Mathf.RoundToInt
      /// rounds .5 to the even integer, so 12.5 becomes 12. An id outside rooms throws
      /// ArgumentOutOfRangeException.
      /// </summary>
      public int getRoomCost(int id, int quality, float addmultiplier = 1f)
      {
        float mod = roomQualityMult[quality] * addmultiplier;
        return Mathf.RoundToInt(rooms[id].price * mod);
      }

      public class Room
      {
        public string cap { get; private set; }

        public int price { get; private set; }
        public int regen { get; private set; }
        public int talent { get; private set; }
        public int magic { get; private set; }
        public string campscene { get; private set; }

        /// <summary>
        /// Reads one room node. Missing tags fall back to caption "room", price 3 and modifiers 0.
        /// </summary>
        public Room(XmlNode x)
        {
          cap = XmlTools.tryGetChild(x, "cap", "room");
          price = XmlTools.tryGetChildInt(x, "pricepp", 3, true);
          regen = XmlTools.tryGetChildInt(x, "regenmod", 0, true);
          talent = XmlTools.tryGetChildInt(x, "talentmod", 0, true);
          magic = XmlTools.tryGetChildInt(x, "magicmod", 0, true);
          int sceneid = XmlTools.tryGetChildInt(x, "scene", 1, true);
          // Only scene ids 1–3 map to "rest_room1".."rest_room3"; any other value, including 0 or
          // negatives, uses "rest_room1".
          if (sceneid >= 1 && sceneid <= 3)
          {
            campscene = "rest_room" + sceneid;
          }
          else
          {
            campscene = "rest_room1";
          }
        }

      }
      public HostelSettings()
      {
      }
    }



    /// <summary>
    /// Barter and market pricing values for traders. The constructor sets the defaults, and
    /// LoadFromNode overrides only the tags present in the XML.
    /// </summary>
    public class TraderSettings : AbstractLoadableFromNode
    {
      public int noBarterMin { get; private set; }
      public int noBarterMod { get; private set; }
      public int riseBarterMod { get; private set; }
      public int critfailBarterMod { get; private set; }
      public int maxBarterRetry { get; private set; }
      public int maxBarterRetryMod { get; private set; }
      public int maxBarterMod { get; private set; }
      public int succBarterMod { get; private set; }
      public int bonusBuyMod { get; private set; }
      public float bonusBuyTimeInterval { get; private set; }
      public float marketPriceMin { get; private set; }
      public float marketPriceMax { get; private set; }
      public int banMoodThreshold { get; private set; }
      public float banDuration { get; private set; }

      public float salePriceStock { get; private set; }
      public float salePriceNative { get; private set; }
      public float salePriceForeignMin { get; private set; }
      public float salePriceForeignMax { get; private set; }

      /// <summary>
      /// These defaults are what LoadFromNode keeps for any missing tag, because each read passes
      /// the current value as its fallback.
      /// </summary>
      public TraderSettings()
      {
        noBarterMin = 0;
        noBarterMod = -1;
        riseBarterMod = 1;
        critfailBarterMod = 2;
        maxBarterMod = 1;
        maxBarterRetry = 3;
        maxBarterRetryMod = 1;
        succBarterMod = 1;
        bonusBuyMod = -1;
        banMoodThreshold = 8;
        banDuration = 6;
        bonusBuyTimeInterval = 1;
        marketPriceMin = 5;
        marketPriceMax = 3;
        salePriceStock = 1;
        salePriceNative = 1;
        salePriceForeignMin = 1;
        salePriceForeignMax = 1;
      }

      /// <summary>
      /// Passing each property's current value as the fallback means absent tags keep their
      /// previous values, so loading a partial node only changes what it names.
      /// </summary>
      public override void LoadFromNode(XmlNode x)
      {
        noBarterMin = XmlTools.tryGetChildInt(x, "nobartermin", noBarterMin, true);
        noBarterMod = XmlTools.tryGetChildInt(x, "nobartermod", noBarterMod, true);
        riseBarterMod = XmlTools.tryGetChildInt(x, "risebartermod", riseBarterMod, true);
        critfailBarterMod = XmlTools.tryGetChildInt(x, "critfailbartermod", critfailBarterMod, true);
        maxBarterMod = XmlTools.tryGetChildInt(x, "maxbartermod", maxBarterMod, true);
        maxBarterRetry = XmlTools.tryGetChildInt(x, "maxbarterretry", maxBarterRetry, true);
        maxBarterRetryMod = XmlTools.tryGetChildInt(x, "maxbarterretrymod", maxBarterRetryMod, true);
        succBarterMod = XmlTools.tryGetChildInt(x, "succbartermod", succBarterMod, true);
        bonusBuyMod = XmlTools.tryGetChildInt(x, "bonusbuymod", bonusBuyMod, true);
        banMoodThreshold = XmlTools.tryGetChildInt(x, "banmoodthreshold", banMoodThreshold, true);
        banDuration = XmlTools.tryGetChildFloat(x, "banduration", banDuration, true);
        bonusBuyTimeInterval = XmlTools.tryGetChildFloat(x, "bonusbuytimeinterval", bonusBuyTimeInterval, true);
        marketPriceMin = XmlTools.tryGetChildFloat(x, "marketpricemin", marketPriceMin, true);
        marketPriceMax = XmlTools.tryGetChildFloat(x, "marketpricemax", marketPriceMax, true);
        // The sale price block is optional. When it is absent, or when its foreignitem child is
        // absent, the corresponding values stay unchanged.
        var sp = x.SelectSingleNode("salepricepercent");
        if (sp != null)
        {
          salePriceStock = XmlTools.tryGetChildFloat(sp, "stockitem", salePriceStock, true);
          salePriceNative = XmlTools.tryGetChildFloat(sp, "nativeitem", salePriceNative, true);
          var sx = sp.SelectSingleNode("foreignitem");
          if (sx != null)
          {
            salePriceForeignMin = XmlTools.tryGetChildFloat(sx, "min", salePriceForeignMin, true);
            salePriceForeignMax = XmlTools.tryGetChildFloat(sx, "max", salePriceForeignMax, true);
          }
        }
      }
    }



    /// <summary>
    /// Smith pricing, repair time, barter retry limit and opening hours. The opening hours are also
    /// exposed as day fractions through openFromFrac and openToFrac.
    /// </summary>
    public class BlacksmithSettings : AbstractLoadableFromNode
    {
      public float moodmult { get; private set; }
      public int baseprice { get; private set; }
      public float pricemod { get; private set; }
      public float brokenmult { get; private set; }
      public int standardtime { get; private set; }
      public int maxprice { get; private set; }
      public int maxBarterRetry { get; private set; }

      public int openFromHour { get; private set; }
      public int openToHour { get; private set; }

      /// <summary>
      /// Converts opening hours to a fraction of a day. With PRIVIVANTime.oneHour as one day's
      /// share, hour 8 becomes 8/24 ≈ 0.333.
      /// </summary>
      public float openFromFrac { get { return openFromHour * PRIVIVANTime.oneHour; } }
      public float openToFrac { get { return openToHour * PRIVIVANTime.oneHour; } }

      public BlacksmithSettings()
      {
        moodmult = 0.75f;
        pricemod = 0.1f;
        baseprice = 50;
        brokenmult = 7;
        maxprice = 7000;
        standardtime = 6;
        maxBarterRetry = 3;
        openFromHour = 8;
        openToHour = 20;
      }

      /// <summary>
      /// Each tag falls back to the current value, so missing tags keep the constructor defaults or
      /// values from an earlier load.
      /// </summary>
      public override void LoadFromNode(XmlNode x)
      {
        moodmult = XmlTools.tryGetChildFloat(x, "moodmult", moodmult, true);
        pricemod = XmlTools.tryGetChildFloat(x, "pricemod", pricemod, true);
        baseprice = XmlTools.tryGetChildInt(x, "baseprice", baseprice, true);
        brokenmult = XmlTools.tryGetChildFloat(x, "brokenmult", brokenmult, true);
        maxprice = XmlTools.tryGetChildInt(x, "maxprice", maxprice, true);
        standardtime = XmlTools.tryGetChildInt(x, "standardtime", standardtime, true);
        maxBarterRetry = XmlTools.tryGetChildInt(x, "maxbarterretry", maxBarterRetry, true);
        openFromHour = XmlTools.tryGetChildInt(x, "openfromhour", openFromHour, true);
        openToHour = XmlTools.tryGetChildInt(x, "opentohour", openToHour, true);
      }
    }



    /// <summary>
    /// Clock range and time-scale factors for normal play, waiting, and land and sea travel.
    /// </summary>
    public class TimeSettings : AbstractLoadableFromNode
    {
      public float starttime { get; private set; }
      public float endtime { get; private set; }
      public float normalTimeFactor { get; private set; }
      public float passTimeFactor { get; private set; }
      public float landTravelTimeFactor { get; private set; }
      public float seaTravelTimeFactor { get; private set; }

      public TimeSettings()
      {
        starttime = 103.33f;
        endtime = 1026.0f;
        normalTimeFactor = 60;
        passTimeFactor = 600;
        landTravelTimeFactor = 600;
        seaTravelTimeFactor = 600;
      }

      /// <summary>
      /// This overload of tryGetChildFloat takes no fourth argument; otherwise it follows the same
      /// keep-current-value pattern as the other loaders.
      /// </summary>
      public override void LoadFromNode(XmlNode x)
      {
        starttime = XmlTools.tryGetChildFloat(x, "starttime", starttime);
        endtime = XmlTools.tryGetChildFloat(x, "endtime", endtime);
        normalTimeFactor = XmlTools.tryGetChildFloat(x, "normaltimefactor", normalTimeFactor);
        passTimeFactor = XmlTools.tryGetChildFloat(x, "passtimefactor", passTimeFactor);
        landTravelTimeFactor = XmlTools.tryGetChildFloat(x, "landtraveltimefactor", landTravelTimeFactor);
        seaTravelTimeFactor = XmlTools.tryGetChildFloat(x, "seatraveltimefactor", seaTravelTimeFactor);
      }
    }



    /// <summary>
    /// Healer base prices per treatment and the range of the price modifier.
    /// </summary>
    public class HealerSettings : AbstractLoadableFromNode
    {
      public int basepricele { get; private set; }
      public int basepricesick { get; private set; }
      public int basepricepoison { get; private set; }
      public float minmodifier { get; private set; }
      public float maxmodifier { get; private set; }

      public HealerSettings()
      {
        basepricele = 1;
        basepricesick = 2;
        basepricepoison = 2;
        minmodifier = .85f;
        maxmodifier = 2f;
      }



      /// <summary>
      /// Missing tags keep the current values.
      /// </summary>
      public override void LoadFromNode(XmlNode x)
      {
        basepricele = XmlTools.tryGetChildInt(x, "basepricele", basepricele, true);
        basepricesick = XmlTools.tryGetChildInt(x, "basepricesick", basepricesick, true);
        basepricepoison = XmlTools.tryGetChildInt(x, "basepricepoison", basepricepoison, true);
        minmodifier = XmlTools.tryGetChildFloat(x, "minmodifier", minmodifier, true);
        maxmodifier = XmlTools.tryGetChildFloat(x, "maxmodifier", maxmodifier, true);
      }
    }



    /// <summary>
    /// Tavern settings: price classes, round fill amounts, base values and difficulty modifiers for
    /// dance, cheat, music and steal, random thought timing, ban duration range, and script-driven
    /// activities.
    /// </summary>
    public class TavernSettings : AbstractLoadableFromNode
    {
      public int priceclasscount { get; private set; }

      public int roundfill1 { get; private set; }
      public int roundfill2 { get; private set; }
      public int roundfill3 { get; private set; }

      public int basedance { get; private set; }
      public int basecheat { get; private set; }
      public int basemusic { get; private set; }
      public int basesteal { get; private set; }

      public int dancediffmod { get; private set; }
      public int cheatdiffmod { get; private set; }
      public int musicdiffmod { get; private set; }
      public int stealdiffmod { get; private set; }

      public int randomThoughtStart { get; private set; }
      public int randomThoughtEnd { get; private set; }
      public float banDurationMin { get; private set; }
      public float banDurationMax { get; private set; }

      public List<TavernActivity> tavernActivity { get; private set; }

      public TavernSettings()
      {
        priceclasscount = 1;

        roundfill1 = 1;
        roundfill2 = 1;
        roundfill3 = 1;

        basedance = 2;
        basecheat = 4;
        basemusic = 2;
        basesteal = 4;

        dancediffmod = 1;
        cheatdiffmod = 3;
        musicdiffmod = 0;
        stealdiffmod = 3;

        randomThoughtEnd = 6;
        randomThoughtStart = 8;
        banDurationMin = 96;
        banDurationMax = 336;

        // The list is created only here, so each LoadFromNode call appends to it instead of
        // replacing it. Loading twice therefore duplicates the activities.
        tavernActivity = new List<TavernActivity>();
      }

      /// <summary>
      /// Scalar tags keep their current values when missing. Activities are appended to
      /// tavernActivity after the scalars are read.
      /// </summary>
      public override void LoadFromNode(XmlNode x)
      {
        priceclasscount = XmlTools.tryGetChildInt(x, "priceclasscount", priceclasscount, true);

        roundfill1 = XmlTools.tryGetChildInt(x, "roundfill1", roundfill1, true);
        roundfill2 = XmlTools.tryGetChildInt(x, "roundfill2", roundfill2, true);
        roundfill3 = XmlTools.tryGetChildInt(x, "roundfill3", roundfill3, true);

        basedance = XmlTools.tryGetChildInt(x, "basedance", basedance, true);
        basecheat = XmlTools.tryGetChildInt(x, "basecheat", basecheat, true);
        basemusic = XmlTools.tryGetChildInt(x, "basemusic", basemusic, true);
        basesteal = XmlTools.tryGetChildInt(x, "basesteal", basesteal, true);

        dancediffmod = XmlTools.tryGetChildInt(x, "dancediffmod", dancediffmod, true);
        cheatdiffmod = XmlTools.tryGetChildInt(x, "cheatdiffmod", cheatdiffmod, true);
        musicdiffmod = XmlTools.tryGetChildInt(x, "musicdiffmod", musicdiffmod, true);
        stealdiffmod = XmlTools.tryGetChildInt(x, "stealdiffmod", stealdiffmod, true);

        randomThoughtEnd = XmlTools.tryGetChildInt(x, "randomthoughtend", randomThoughtEnd, true);
        randomThoughtStart = XmlTools.tryGetChildInt(x, "randomthoughtstart", randomThoughtStart, true);

        banDurationMin = XmlTools.tryGetChildFloat(x, "bandurationmin", banDurationMin, true);
        banDurationMax = XmlTools.tryGetChildFloat(x, "bandurationmax", banDurationMax, true);

        // If one activity throws, the exception is logged and the remaining activities in this
        // node are skipped. Activities already added and the scalar values stay as they are.
        try
        {
          var entries = x.SelectNodes("tavernactivities/activity");
          Debug.Log("Reading " + entries.Count + " Tavern Activity Entries");
          foreach (XmlNode activity in entries)
          {
            tavernActivity.Add(new TavernActivity(activity));
          }
        }
        catch (Exception e)
        {
          Debug.LogException(e);
        }
      }

      /// <summary>
      /// One tavern activity. It carries a script, the name of the script function that decides
      /// availability, and its display texts.
      /// </summary>
      public class TavernActivity
      {
        public string id, availFunctionName, script, caption, whoQuestion, skill;

        public TavernActivity(XmlNode x)
        {
          id = XmlTools.tryGetChild(x, "id", "noid");
          // Without a script tag, a built-in script whose IsAvailable returns false is used.
          script = XmlTools.tryGetChild(x, "script", "function IsAvailable() { return false; }");
          // The "available" attribute on the script tag names the availability function. Without
          // the attribute or the tag, the name is "IsAvailable", which matches the default script.
          XmlNode scriptTag = x.SelectSingleNode("script");
          if (scriptTag != null)
          {
            availFunctionName = XmlTools.tryGetAttribute(scriptTag.Attributes["available"], "IsAvailable");
          }
          else
          {
            availFunctionName = "IsAvailable";
          }
          caption = XmlTools.tryGetChild(x, "caption", "");
          whoQuestion = XmlTools.tryGetChild(x, "whoQuestion", "");
          skill = XmlTools.tryGetChild(x, "skill", "");
        }
      }
    }



    /// <summary>
    /// Harbor settings: ship types, random ship names, and the ranges that random price and speed
    /// multipliers are drawn from.
    /// </summary>
    public class HarborSettings : AbstractLoadableFromNode
    {
      public float minmultprice { get; private set; }
      public float maxmultprice { get; private set; }

      public float minmultspeed { get; private set; }
      public float maxmultspeed { get; private set; }

      public List<ShipType> ships;
      string shipnameprefix;
      int shipnamecount;

      /// <summary>
      /// Rebuilds ships on every call. Missing range tags become 0, and ship name settings fall
      /// back to an empty prefix and count 0.
      /// </summary>
      public override void LoadFromNode(XmlNode x)
      {
        var shipnodes = x.SelectNodes("shiptype");
        ships = new List<ShipType>(shipnodes.Count);
        foreach (XmlNode shipnode in shipnodes)
        {
          ships.Add(new ShipType(shipnode));
        }
        shipnameprefix = XmlTools.tryGetChild(x, "shipnameprefix", "");
        shipnamecount = XmlTools.tryGetChildInt(x, "shipnamecount", 0);
        minmultprice = XmlTools.tryGetChildFloat(x, "minmultprice", 0);
        maxmultprice = XmlTools.tryGetChildFloat(x, "maxmultprice", 0);

        minmultspeed = XmlTools.tryGetChildFloat(x, "minmultspeed", 0);
        maxmultspeed = XmlTools.tryGetChildFloat(x, "maxmultspeed", 0);
      }


      /// <summary>
      /// One ship type with name, base speed and cost per mile. Missing tags give "" or 0.
      /// </summary>
      public class ShipType
      {
        public string name { get; private set; }
        public int basespeed { get; private set; }
        public float costpermile { get; private set; }

        public ShipType(XmlNode x)
        {
          name = XmlTools.tryGetChild(x, "name", "");
          basespeed = XmlTools.tryGetChildInt(x, "speed", 0);
          costpermile = XmlTools.tryGetChildFloat(x, "costpermile", 0);
        }
      }
      /// <summary>
      /// Prefix followed by an int from Random.Range(0, shipnamecount), whose upper bound is
      /// exclusive. Prefix "ship_" with count 5 yields "ship_0".."ship_4"; with count 0
      /// Random.Range returns 0.
      /// </summary>
      public string randomshipname
      {
        get
        {
          return shipnameprefix + UnityEngine.Random.Range(0, shipnamecount);
        }
      }
      /// <summary>
      /// The float overload of Random.Range includes both bounds. With both values left at 0 the
      /// multiplier is always 0.
      /// </summary>
      public float randompricemult
      {
        get
        {
          return UnityEngine.Random.Range(minmultprice, maxmultprice);
        }
      }


      public float randomspeedmult
      {
        get
        {
          return UnityEngine.Random.Range(minmultspeed, maxmultspeed);
        }
      }
    }



    /// <summary>
    /// Travel rules: travel and night windows as day fractions, speed modifiers, per-terrain land
    /// speeds, endurance costs, random encounter rolls, and weather speed multipliers.
    /// </summary>
    public class TravelSettings : AbstractLoadableFromNode
    {

      public float travelFrom { get; private set; }
      public float travelTo { get; private set; }

      public float nightFrom { get; private set; }
      public float nightTo { get; private set; }

      public float breakInterval { get; private set; }

      public float nightSpeed { get; private set; }

      public int auday { get; private set; }
      public int aunight { get; private set; }

      public float forcedmarchmod { get; private set; }
      public float forcedSpeed { get; private set; }

      public Dice randomLandRoll { get; private set; }
      public Dice randomSeaRoll { get; private set; }
      public int randomLandThres { get; private set; }
      public int randomSeaThres { get; private set; }
      public Dictionary<string, LandSpeed> landspeed;
      /// <summary>
      /// Maps a weather value (1–13) to a speed multiplier. It is filled only by LoadFromNode.
      /// </summary>
      Dictionary<int, float> weatherMult;

      /// <summary>
      /// Rebuilds landspeed and weatherMult on every call and re-reads every scalar value.
      /// </summary>
      public override void LoadFromNode(XmlNode x)
      {
        var speedlist = x.SelectNodes("landspeedper12hour/speed");
        landspeed = new Dictionary<string, LandSpeed>(speedlist.Count);
        foreach (var speednode in speedlist)
        {
          LandSpeed loc = new LandSpeed(speednode as XmlNode);
          // Dictionary.Add throws on a repeated key, so each speed entry needs a distinct type
          // attribute.
          landspeed.Add(loc.type, loc);
        }
        // Guarantees at least one speed type, so getLandSpeed always has something to fall back
        // to. The default is a "road" type with quality 1 at 5 per 12 hours.
        if (landspeed.Count == 0)
        {
          LandSpeed l = new LandSpeed("road");
          l.speed.Add(1, 5f);
          Debug.LogWarning("Failed reeding landspeeds, added default");
          landspeed.Add(l.type, l);
        }
        string tmpstring = "";
        foreach (var l in landspeed.Values)
        {
          tmpstring += l.ToString() + "\n";
        }
        // Hours are stored as fractions of a day: 21 becomes 0.875 and 5 becomes about 0.208.
        travelFrom = XmlTools.tryGetChildInt(x, "travelfrom", 0) / 24f;
        travelTo = XmlTools.tryGetChildInt(x, "travelto", 0) / 24f;
        nightFrom = XmlTools.tryGetChildInt(x, "nightfrom", 21) / 24f;
        nightTo = XmlTools.tryGetChildInt(x, "nightto", 5) / 24f;
        breakInterval = XmlTools.tryGetChildInt(x, "breakinterval", 4) / 24f;
        nightSpeed = XmlTools.tryGetChildFloat(x, "nightspeedmodifier", 0.5f);
        forcedSpeed = XmlTools.tryGetChildFloat(x, "forcedspeedmodifier", 2f);
        randomLandRoll = new Dice(XmlTools.tryGetChild(x, "randomlandroll", "1W6"));
        randomLandThres = XmlTools.tryGetChildInt(x, "randomlandthres", 5);
        randomSeaRoll = new Dice(XmlTools.tryGetChild(x, "randomsearoll", "1W6"));
        randomSeaThres = XmlTools.tryGetChildInt(x, "randomseathres", 6);
        // The defaults differ by case. Without an auusage node, night costs 2; if the node exists
        // but lacks a night tag, night costs 4.
        var itemusage = x.SelectSingleNode("auusage");
        if (itemusage == null)
        {
          auday = 1;
          aunight = 2;
          forcedmarchmod = 3;
        }
        else
        {
          auday = XmlTools.tryGetChildInt(itemusage, "day", 1);
          aunight = XmlTools.tryGetChildInt(itemusage, "night", 4);
          forcedmarchmod = XmlTools.tryGetChildFloat(itemusage, "forcedmarchmod", 3);
        }
        weatherMult = new Dictionary<int, float>();
        foreach (XmlNode xmult in x.SelectNodes("weathermult/uws"))
        {
          // A uws element without a val attribute counts as value 3. Values outside 1–13 are
          // skipped without a warning.
          int key = XmlTools.tryGetAttributeInt(xmult.Attributes["val"], 3);
          if (key >= 1 && key <= 13)
          {
            float val = XmlTools.tryGetInnertextFloat(xmult, 0.9f, false);
            // A value of 0 is rejected with a warning. A repeated key with a nonzero value is
            // ignored silently, so the first entry wins.
            if (weatherMult.ContainsKey(key) == false && val != 0)
            {
              weatherMult.Add(key, val);
            }
            else if (val == 0)
            {
              Debug.LogWarning("GlobalSettings.TravelSettings: Failed Reading uws Multiplier " + xmult.OuterXml + " for uwsVal " + key);
            }
          }
        }
      }
      /// <summary>
      /// Returns the configured multiplier, or 1 (no change) for weather values without an entry.
      /// </summary>
      public float getWeatherSpeed(int uwsVal)
      {
        if (weatherMult.ContainsKey(uwsVal))
        {
          return weatherMult[uwsVal];
        }
        return 1f;
      }
      /// <summary>
      /// Returns the per-hour speed for a terrain type and quality, falling back step by step. An
      /// unknown type becomes "road", and if "road" is also missing, the first key the dictionary
      /// enumerates is used. An unknown quality becomes 1, and if 1 is also missing, the type's
      /// first enumerated quality is used.
      /// </summary>
      internal float getLandSpeed(string speedtype, int quality)
      {
        if (landspeed.ContainsKey(speedtype) == false)
        {
          speedtype = "road";
          if (landspeed.ContainsKey(speedtype) == false)
          {
            var candidates = new List<string>();
            candidates.AddRange(landspeed.Keys);
            // Safe only because LoadFromNode ensures landspeed is never empty. Which key comes
            // first depends on the dictionary's enumeration order.
            speedtype = candidates[0];
          }
        }
        var type = landspeed[speedtype];

        // Every LandSpeed built from a node has at least one quality, so this fallback always
        // finds a value.
        if (type.speed.ContainsKey(quality) == false)
        {
          quality = 1;
          if (type.speed.ContainsKey(quality) == false)
          {
            var candidates = new List<int>();
            candidates.AddRange(type.speed.Keys);
            quality = candidates[0];
          }
        }
        return type.speed[quality];
      }

      /// <summary>
      /// Rolls the land or sea dice and reports an encounter when the result reaches the threshold.
      /// Reaching it exactly also counts.
      /// </summary>
      public bool hasRandomEncounter(bool isLand)
      {
        if (isLand)
          return randomLandRoll.roll() >= randomLandThres;
        else
          return randomSeaRoll.roll() >= randomSeaThres;
      }

      /// <summary>
      /// Speeds for one terrain type, keyed by quality. Values are stored per hour, converted from
      /// the per-12-hour figures in the XML.
      /// </summary>
      public class LandSpeed
      {
        public Dictionary<int, float> speed { get; private set; }
        public float factor { get; private set; }
        public string type { get; private set; }
        public LandSpeed(XmlNode x)
        {
          speed = new Dictionary<int, float>();
          if (x == null) { return; }
          var speednodes = x.SelectNodes("qual");
          // A speed node without qual children is read as a single value for quality 1.
          if (speednodes.Count == 0)
          {
            // Division by 12 turns the per-12-hour figure into a per-hour speed: "6" becomes 0.5.
            speed.Add(1, XmlTools.tryGetInnertextFloat(x, 5f) / 12);
          }
          // For a repeated q attribute the first value wins. A missing q counts as quality 1.
          foreach (XmlNode n in speednodes)
          {
            int q = XmlTools.tryGetAttributeInt(n.Attributes["q"], 1);
            if (speed.ContainsKey(q) == false)
            {
              speed.Add(q, XmlTools.tryGetInnertextFloat(n, 5f) / 12);
            }
          }
          // When the speedfactor attribute is missing, the factor is 0 here but 1 in the string
          // constructor.
          factor = XmlTools.tryGetAttributeFloat(x.Attributes["speedfactor"], 0);
          type = XmlTools.tryGetAttribute(x.Attributes["type"], "");
        }
        /// <summary>
        /// Builds an empty type with factor 1. Callers add speeds themselves, as the default "road"
        /// in TravelSettings.LoadFromNode does.
        /// </summary>
        public LandSpeed(string tp)
        {
          speed = new Dictionary<int, float>();
          type = tp;
          factor = 1f;
        }
        public override string ToString()
        {
          string ret = "LandSpeed(" + type + "):";
          foreach (int k in speed.Keys)
          {
            ret += string.Format(" {0}: {1}", k, speed[k]);
          }
          return ret;
        }

      }
      public TravelSettings()
      {
      }
    }

    /// <summary>
    /// Gifts granted per god choice. Each gift has a modifier type taken from its element name, a
    /// target id and a value.
    /// </summary>
    public class GodGift : AbstractLoadableFromNode
    {
      public Dictionary<GodChoice, List<Gift>> gifts;
      public class Gift
      {
        public ModifierType type { get; private set; }
        public string id { get; private set; }
        public int val { get; private set; }

        /// <summary>
        /// The element name selects the ModifierType, the id attribute the target (with a fixed
        /// default), and the inner text the value.
        /// </summary>
        public Gift(XmlNode x)
        {
          id = XmlTools.tryGetAttribute(x.Attributes["id"], "schwimmen");
          try
          {
            // Enum.Parse is case-sensitive and throws for names that are not in the enum. Those
            // element names fall back to ModifierType.skill.
            type = (ModifierType)System.Enum.Parse(typeof(ModifierType), x.Name);
          }
          catch (System.Exception)
          {
            type = ModifierType.skill;
          }
          val = XmlTools.tryGetInnertextInt(x, 0, true);
        }
      }
      public GodGift()
      {
        gifts = new Dictionary<GodChoice, List<Gift>>();
      }

      /// <summary>
      /// A god id that is missing or unparseable becomes Praios. A repeated god element replaces
      /// that god's earlier gift list rather than extending it.
      /// </summary>
      public override void LoadFromNode(XmlNode x)
      {
        foreach (XmlNode gc in x.SelectNodes("god"))
        {
          GodChoice gch;
          try
          {
            gch = (GodChoice)System.Enum.Parse(typeof(GodChoice), XmlTools.tryGetAttribute(gc.Attributes["id"], "Praios"));
          }
          catch (Exception)
          {
            gch = GodChoice.Praios;
          }
          gifts[gch] = new List<Gift>();
          // "*" selects every child element, so each child becomes a gift whatever its tag name
          // is.
          foreach (XmlNode gf in gc.SelectNodes("*"))
          {
            gifts[gch].Add(new Gift(gf));
          }
        }
      }
    }
    /// <summary>
    /// Character rules: hunger and thirst rates and caps, attribute, skill and spell limits, AP
    /// multipliers by level difference, level-up rulesets, generation ranges, equipment slot names
    /// and item use actions.
    /// </summary>
    public class CharacterSettings : AbstractLoadableFromNode
    {
      public float hunger { get; private set; }
      public float thirst { get; private set; }
      public int maxHunger { get; private set; }
      public int maxThirst { get; private set; }
      public int maxAttr { get; private set; }
      public int minAttr { get; private set; }
      public int maxSkill { get; private set; }
      public int maxSpell { get; private set; }
      public int hideSkillsBelow { get; private set; }
      public int hideSpellsBelow { get; private set; }
      public string[] useactions { get; private set; }



      /// <summary>
      /// Stays null unless the loaded node contains apmult/opplevel entries. Once loaded it is
      /// sorted by diff from high to low.
      /// </summary>
      public List<APMultiplier> apmult;
      public Levelup levelup;
      public Generation gen;
      /// <summary>
      /// Maps slot names to equipment types. Several slots can share a type, as leftarm and
      /// rightarm both do.
      /// </summary>
      public Dictionary<string, Item.EquipType> puppet;

      public class APMultiplier
      {
        public int diff;
        public float mult;

        public APMultiplier(XmlNode x)
        {
          diff = XmlTools.tryGetAttributeInt(x.Attributes["diff"], 0, true);
          mult = XmlTools.tryGetInnertextFloat(x, 1f, true);
        }

        public override string ToString()
        {
          return string.Format("[APMult: {0} {1}]", diff, mult);
        }
      }

      public class LevelupRuleset
      {
        public int tries { get; private set; }
        public int incs { get; private set; }
        public Dictionary<int, Dice> roll;
        public List<int> group;

        /// <summary>
        /// Reads tries, incs, dice rolls keyed by threshold, and group values from one level-up
        /// node, which may be null. When no roll is read successfully, two default thresholds (-19
        /// and 10) are added.
        /// </summary>
        public LevelupRuleset(XmlNode i)
        {
          tries = XmlTools.tryGetChildInt(i, "tries", 3, true);
          incs = XmlTools.tryGetChildInt(i, "incs", 2, true);
          roll = new Dictionary<int, Dice>(2);
          group = new List<int>();
          // A null node skips every element-based read, so only the defaults below apply.
          if (i != null)
          {
            foreach (XmlNode r in i.SelectNodes("roll"))
            {
              try
              {
                // A roll without a threshold attribute gets -19. Repeated thresholds keep their
                // first dice, and a roll that throws while being parsed is skipped.
                int threshold = XmlTools.tryGetAttributeInt(r.Attributes["threshold"], -19, true);
                if (roll.ContainsKey(threshold) == false)
                {
                  roll.Add(threshold, new Dice(r.InnerText));
                }
              }
              catch (Exception)
              {
                // ignore;
              }
            }
            foreach (XmlNode g in i.SelectNodes("group"))
            {
              int val = XmlTools.tryGetInnertextInt(g, 0, true);
              // Group entries with value 0 (empty or unreadable) are dropped.
              if (val != 0)
              {
                group.Add(val);
              }
            }
          }
          if (roll.Count == 0)
          {
            roll.Add(-19, new Dice("2W6+1"));
            roll.Add(10, new Dice("3W6+1"));
          }
        }
        /// <summary>
        /// Returns the dice of the last threshold that is ≤ val, in dictionary enumeration order;
        /// with thresholds added in ascending order that is the highest threshold not above val.
        /// With the defaults, val 12 picks the dice for 10, val 5 picks the one for -19, and val
        /// -20 matches nothing.
        /// </summary>
        public Dice getRoll(int val)
        {

          // Used when no threshold is ≤ val.
          Dice res = new Dice("2W6+1");
          foreach (int l in roll.Keys)
          {
            if (l <= val)
            {
              res = roll[l];
            }
          }
          return res;
        }
      }
      public class Levelup
      {
        public LevelupRuleset negattrib;
        public LevelupRuleset posattrib;
        public LevelupRuleset skillharder;
        public LevelupRuleset skilleasier;
        public LevelupRuleset skill;
        public LevelupRuleset spell;
        public LevelupRuleset spellschool;
        public string[] positiveAttributes = new string[] { "MU", "KL", "CH", "FF", "GE", "IN", "KK" };
        public string[] negativeAttributes = new string[] { "AG", "HA", "RA", "GG", "TA", "NG", "JZ" };

        /// <summary>
        /// Each ruleset reads its own child node. A missing child passes null, and that ruleset
        /// then uses only the LevelupRuleset defaults.
        /// </summary>
        public Levelup(XmlNode x)
        {
          negattrib = new LevelupRuleset(x.SelectSingleNode("negattrib"));
          posattrib = new LevelupRuleset(x.SelectSingleNode("posattrib"));
          skillharder = new LevelupRuleset(x.SelectSingleNode("skillharder"));
          skilleasier = new LevelupRuleset(x.SelectSingleNode("skilleasier"));
          skill = new LevelupRuleset(x.SelectSingleNode("skill"));
          spell = new LevelupRuleset(x.SelectSingleNode("spell"));
          spellschool = new LevelupRuleset(x.SelectSingleNode("spellschool"));
        }
      }
      /// <summary>
      /// Ranges for generating positive and negative attributes. Defaults are 8–13 for positive and
      /// 2–7 for negative.
      /// </summary>
      public class Generation
      {
        public int maxpos;
        public int minpos;
        public int maxneg;
        public int minneg;
        public Generation(XmlNode x)
        {
          maxpos = XmlTools.tryGetChildInt(x, "maxpos", 13, true);
          minpos = XmlTools.tryGetChildInt(x, "minpos", 8, true);
          maxneg = XmlTools.tryGetChildInt(x, "maxneg", 7, true);
          minneg = XmlTools.tryGetChildInt(x, "minneg", 2, true);
        }

      }
      /// <summary>
      /// Defaults kept by LoadFromNode for any missing tag, including the full slot map and the
      /// built-in use actions.
      /// </summary>
      public CharacterSettings()
      {
        hunger = 0;
        thirst = 0;
        maxHunger = 100;
        maxThirst = 100;
        maxAttr = 18;
        minAttr = 2;
        maxSkill = 18;
        maxSpell = 18;
        hideSkillsBelow = -10;
        hideSpellsBelow = -10;
        puppet = new Dictionary<string, Item.EquipType>(15);
        puppet.Add("belly", Item.EquipType.belly);
        puppet.Add("chest", Item.EquipType.chest);
        puppet.Add("coat", Item.EquipType.coat);
        puppet.Add("head", Item.EquipType.head);
        puppet.Add("leftarm", Item.EquipType.arm);
        puppet.Add("leftring", Item.EquipType.ring);
        puppet.Add("leg", Item.EquipType.leg);
        puppet.Add("neck", Item.EquipType.neck);
        puppet.Add("rightarm", Item.EquipType.arm);
        puppet.Add("rightring", Item.EquipType.ring);
        puppet.Add("shield", Item.EquipType.shield);
        puppet.Add("shoe", Item.EquipType.shoe);
        puppet.Add("underleg", Item.EquipType.underleg);
        puppet.Add("upperarm", Item.EquipType.upperarm);
        puppet.Add("weapon", Item.EquipType.weapon);
        // Base use actions. LoadFromNode appends new ones from the XML but never removes these.
        useactions = new string[] { "use", "read", "poison", "refill", "sharpen" };
      }

      /// <summary>
      /// Missing scalar tags keep their current values. apmult, levelup and gen are replaced only
      /// when their nodes exist, so otherwise earlier objects (or null) remain.
      /// </summary>
      public override void LoadFromNode(XmlNode x)
      {
        hunger = XmlTools.tryGetChildFloat(x, "hungerperhour", hunger, true);
        thirst = XmlTools.tryGetChildFloat(x, "thirstperhour", thirst, true);
        maxHunger = XmlTools.tryGetChildInt(x, "maxhunger", maxHunger, true);
        maxThirst = XmlTools.tryGetChildInt(x, "maxthirst", maxThirst, true);
        hideSkillsBelow = XmlTools.tryGetChildInt(x, "hideskillsbelow", hideSkillsBelow, true);
        hideSpellsBelow = XmlTools.tryGetChildInt(x, "hidespellsbelow", hideSpellsBelow, true);
        var mults = x.SelectNodes("apmult/opplevel");
        if (mults.Count > 0)
        {
          apmult = new List<APMultiplier>(5);
          foreach (XmlNode n in mults)
          {
            apmult.Add(new APMultiplier(n));
          }
          // Sorting by diff from high to low is what getAPMultiplier's scan relies on.
          apmult.Sort((APMultiplier a, APMultiplier b) => { return b.diff.CompareTo(a.diff); });
        }
        if (x.SelectSingleNode("levelup") != null)
        {
          levelup = new Levelup(x.SelectSingleNode("levelup"));
        }
        // Tag names differ from property names here, and maxSkill and maxSpell are matched with
        // camel-case tags.
        maxAttr = XmlTools.tryGetChildInt(x, "maxposattr", maxAttr, true);
        minAttr = XmlTools.tryGetChildInt(x, "minnegattr", minAttr, true);
        maxSkill = XmlTools.tryGetChildInt(x, "maxSkill", maxSkill, true);
        maxSpell = XmlTools.tryGetChildInt(x, "maxSpell", maxSpell, true);
        if (x.SelectSingleNode("generation") != null)
        {
          gen = new Generation(x.SelectSingleNode("generation"));
        }
        // The merge starts from the current actions and adds only non-empty texts not already
        // present. For example, base "use","read" plus XML "read","dye" gives "use","read","dye".
        XmlNodeList ua = x.SelectNodes("useactions/action");
        if (ua.Count > 0)
        {
          var sua = new List<string>(ua.Count + useactions.Length);
          sua.AddRange(useactions);
          for (int i = 0; i < ua.Count; i++)
          {
            string tmp = ua[i].InnerText;
            if (string.IsNullOrEmpty(tmp) == false && sua.Contains(tmp) == false)
            {
              sua.Add(tmp);
            }
          }
          useactions = sua.ToArray();
        }
      }

      /// <summary>
      /// Returns the multiplier of the first entry (sorted by diff, high to low) whose diff is ≤
      /// difference; below every diff it returns the last entry's multiplier. With diffs 5, 0, -5
      /// and multipliers 2, 1, 0.5: difference 7 gives 2, 3 gives 1, and -10 gives 0.5.
      /// </summary>
      public float getAPMultiplier(int difference)
      {
        try
        {

          if (apmult.Count == 0)
          {
            return 1f;
          }
          // Values above the highest diff take the top entry directly, without scanning.
          if (difference > apmult[0].diff)
          {
            return apmult[0].mult;
          }
          int i = 0;
          APMultiplier last = apmult[0];
          // Advances while the current diff is still above difference and stops at the last entry,
          // so the index never goes past the end of the list.
          while (last.diff > difference && i < apmult.Count - 1)
          {
            last = apmult[++i];
          }
          return last.mult;
        }
        catch (Exception e)
        {
          Debug.LogError("Exception occured in getAPMultiplier(" + difference + "): " + e.Message + "\nAPmult field: " + apmult.JoinToString(", "));
          // After logging any exception, including one raised when apmult was never loaded, a
          // small fixed multiplier is returned instead of the error propagating.
          return 0.05f;
        }
      }
    }

    /// <summary>
    /// Camp rules: herbs findable per route type with weights, ration item, hunt and freeze
    /// modifiers, attack chance, after-rest event dice, and healing tools per effect id.
    /// </summary>
    public class CampSettings : AbstractLoadableFromNode
    {
      public int rationItemid { get; private set; }
      public int huntNorangedModifier { get; private set; }

      public int attackProb { get; private set; }

      public Dice afterRestEventProb { get; private set; }

      public int freezemod1 { get; private set; }
      public int freezemod2 { get; private set; }
      public int freezemodguard { get; private set; }

      public Dictionary<LandRouteType, HerbList> findableHerbs;
      public Dictionary<string, HealingEffect> healing;

      /// <summary>
      /// Rebuilds findableHerbs and healing on every call. Missing scalar tags fall back to fixed
      /// defaults rather than earlier values.
      /// </summary>
      public override void LoadFromNode(XmlNode x)
      {
        XmlNodeList herbs = x.SelectNodes("herbsearch/find");
        findableHerbs = new Dictionary<LandRouteType, HerbList>(6);
        if (herbs != null)
        {
          foreach (XmlNode f in herbs)
          {
            HerbList hl = new HerbList(f);
            // For a repeated route type the first herb list is kept and a warning is logged.
            if (findableHerbs.ContainsKey(hl.type) == false)
            {
              findableHerbs.Add(hl.type, hl);
            }
            else
            {
              Debug.LogWarning("CampSettings herbsearch/find: Duplicate find type " + hl.type + ", first takes precedence");
            }
          }
        }
        else
        {
          Debug.LogWarning("CampSettings herbsearch/find: NO Entries found, camp FindHerbs won't work properly!");
          // This branch builds a herb list from the root node itself, so its type comes from the
          // root's type attribute (default "road").
          HerbList hl = new HerbList(x);
          findableHerbs.Add(hl.type, hl);
        }
        rationItemid = XmlTools.tryGetChildInt(x, "rationitemid", 45, true);
        huntNorangedModifier = XmlTools.tryGetChildInt(x, "huntnorangedmodifier", -4, true);
        attackProb = XmlTools.tryGetChildInt(x, "attackprob", 33, true);

        freezemod1 = XmlTools.tryGetChildInt(x, "freezemod1", 0, true);
        freezemod2 = XmlTools.tryGetChildInt(x, "freezemod2", -15, true);
        freezemodguard = XmlTools.tryGetChildInt(x, "freezemodguard", -10, true);
        afterRestEventProb = new Dice(XmlTools.tryGetChild(x, "afterrestevent", "1W6"));

        // Healing effects with an empty id are dropped. A repeated id replaces the earlier effect,
        // so the last one wins (the opposite of herb lists).
        healing = new Dictionary<string, HealingEffect>();
        herbs = x.SelectNodes("healing/effect");
        foreach (XmlNode f in herbs)
        {
          HealingEffect hf = new HealingEffect(f);
          if (hf.id != "")
          {
            if (healing.ContainsKey(hf.id) == false)
            {
              healing.Add(hf.id, hf);
            }
            else
            {
              healing[hf.id] = hf;
            }
          }
        }
      }

      /// <summary>
      /// Debug helper: draws 10 weighted herb ids for one route type and logs how often each id
      /// came up. A route type without a herb list throws KeyNotFoundException.
      /// </summary>
      public void testrun(LandRouteType lrt)
      {
        var t = new Dictionary<int, int>();
        var hl = findableHerbs[lrt];
        for (int i = 0; i < 10; i++)
        {
          var res = hl.getWeightedItemid();
          if (t.ContainsKey(res) == false)
          {
            t.Add(res, 1);
          }
          else
          {
            t[res]++;
          }
        }
        var output = "Stats: " + string.Format("{0} items, {1} weightsum", hl.weightlist.Count, hl.weightsum) + "\n";
        foreach (KeyValuePair<int, int> kvp in t)
        {
          output += string.Format("{0}x {1}\n", kvp.Value, kvp.Key);
        }
        Debug.Log("Result for " + lrt + ":\n" + output);

      }

      /// <summary>
      /// Weighted herb table for one route type. weightsum must equal the sum of the entry weights,
      /// because getWeightedItemid draws from 1..weightsum.
      /// </summary>
      public class HerbList
      {
        public LandRouteType type { get; private set; }
        /// <summary>
        /// Publicly settable. If set to anything but the real weight total, the distribution
        /// shifts: too high a value favors the last entry, too low a value cuts off later entries.
        /// </summary>
        public int weightsum { get; set; }

        public List<HerbEntry> weightlist;

        public HerbList(XmlNode x)
        {
          weightlist = new List<HerbEntry>();
          XmlNodeList herblist = x.SelectNodes("herb");
          weightsum = 0;
          foreach (var node in herblist)
          {
            var entry = new HerbEntry(node as XmlNode);
            weightsum += entry.weight;

            weightlist.Add(entry);
          }
          // An empty or zero-weight list gets one entry with weight 1 and item 60, so
          // getWeightedItemid always has something to return.
          if (weightsum == 0)
          {
            weightsum = 1;
            var entry = new HerbEntry(1, 60);
            weightlist.Add(entry);
          }
          // Enum.Parse throws for an unknown type name, and that exception leaves
          // CampSettings.LoadFromNode.
          type = (LandRouteType)System.Enum.Parse(typeof(LandRouteType), XmlTools.tryGetAttribute(x.Attributes["type"], "road"));
        }

        /// <summary>
        /// Draws r from 1..weightsum (the upper bound of the int Random.Range is exclusive, hence
        /// +1) and walks the running weight total until it reaches r. Weights 3 and 1 give sum 4: r
        /// = 1..3 picks the first entry and r = 4 picks the second, so the first is chosen 3 times
        /// in 4.
        /// </summary>
        public int getWeightedItemid()
        {
          int rndrange = UnityEngine.Random.Range(0, weightsum) + 1;
          var last = weightlist[0];
          int i = last.weight;
          int c = 1;
          // The c bound stops the walk at the last entry even if the weights add up to less than
          // weightsum.
          while (c < weightlist.Count && i < rndrange)
          {
            last = weightlist[c++];
            i += last.weight;
          }
          return last.itemid;
        }

        /// <summary>
        /// Debug log of every entry. It constructs an Item for each id to show its name.
        /// </summary>
        public void dumpWeightedList()
        {
          string dump = "Herblist:\n";
          foreach (var re in weightlist)
          {
            dump += string.Format("Herb {0} (ID {1}), Weight {2}\n", new Item(re.itemid).name, re.itemid, re.weight);
          }
          dump += "Weight Sum: " + weightsum;
          Debug.Log(dump);
        }

        /// <summary>
        /// One weighted herb. A missing weight attribute gives 1, a missing id gives 60.
        /// </summary>
        public class HerbEntry
        {
          public int weight { get; private set; }
          public int itemid { get; private set; }

          public HerbEntry(XmlNode x)
          {
            weight = XmlTools.tryGetAttributeInt(x.Attributes["weight"], 1);
            itemid = XmlTools.tryGetAttributeInt(x.Attributes["id"], 60);
          }

          public HerbEntry(int w, int i)
          {
            weight = w;
            itemid = i;
          }
        }
      }

      /// <summary>
      /// Tools usable for one healing effect, read from the effect's tool children in document
      /// order.
      /// </summary>
      public class HealingEffect
      {
        public List<Tool> tools;
        public string id;

        public HealingEffect(XmlNode x)
        {
          id = XmlTools.tryGetAttribute(x.Attributes["id"], "");
          var toolnodes = x.SelectNodes("tool");
          tools = new List<Tool>(toolnodes.Count);
          foreach (XmlNode tn in toolnodes)
          {
            tools.Add(new Tool(tn));
          }
        }

        public class Tool
        {
          public int itemid, mod;
          public string effect;

          /// <summary>
          /// A null node leaves item id and mod at 0 and effect null.
          /// </summary>
          public Tool(XmlNode x)
          {
            if (x != null)
            {
              itemid = XmlTools.tryGetAttributeInt(x.Attributes["id"], 0, true);
              mod = XmlTools.tryGetAttributeInt(x.Attributes["mod"], 0, true);
              effect = XmlTools.tryGetAttribute(x.Attributes["effect"], "");
            }
          }

        }



      }

      public CampSettings()
      {
      }
    }
    /// <summary>
    /// Help entries with sort order. LoadFromNode replaces the list; ExpandFromNode merges further
    /// entries into it by text, so it must run after LoadFromNode has created the list.
    /// </summary>
    public class HelpSettings : AbstractLoadableFromNode, IExpandable
    {
      /// <summary>
      /// HelpEntry is a value type, so reading it from the list yields a copy. Changes must be
      /// written back by index.
      /// </summary>
      public struct HelpEntry
      {
        public string text;
        public int sortorder;
        public HelpEntry(string t, int so = 0)
        {
          text = t;
          sortorder = so;
        }
      }
      public List<HelpEntry> entry;

      /// <summary>
      /// Adds entries whose text is new. For a text already present it only updates the sort order,
      /// on every matching entry. A missing order attribute gives 0.
      /// </summary>
      public void ExpandFromNode(XmlNode x)
      {
        foreach (XmlNode e in x.SelectNodes("entries/entry"))
        {
          if (entry.Where(he => he.text == e.InnerText).Count() == 0)
          {
            int o = XmlTools.tryGetAttributeInt(e.Attributes["order"], 0, true);
            entry.Add(new HelpEntry(e.InnerText, o));
          }
          else
          {
            int o = XmlTools.tryGetAttributeInt(e.Attributes["order"], 0, true);
            for (int i = 0; i < entry.Count; i++)
            {
              HelpEntry he = entry[i];
              if (he.text == e.InnerText)
              {
                // he is a copy of the list element, so without the write-back on the next line the
                // new order would be lost.
                he.sortorder = o;
                entry[i] = he;
              }
            }
          }
        }
      }

      /// <summary>
      /// Starts a fresh list. Entries are not checked for repeats here, unlike in ExpandFromNode.
      /// </summary>
      public override void LoadFromNode(XmlNode x)
      {
        entry = new List<HelpEntry>();
        foreach (XmlNode e in x.SelectNodes("entries/entry"))
        {
          int o = XmlTools.tryGetAttributeInt(e.Attributes["order"], 0, true);
          entry.Add(new HelpEntry(e.InnerText, o));
        }
      }
    }
    /// <summary>
    /// Engine and system options: camera flags, frame limit, carry weight multiplier, map reveal
    /// distances, and movement limits that map load to movement points.
    /// </summary>
    public class SystemSettings : AbstractLoadableFromNode
    {
      public bool runMotionBlur;
      public bool fightActionCam;
      public bool fightMovetoCam;
      public int frameLimit;
      public int maxCarryWeightMultiplier;
      public Map mapsetTown, mapsetDungeon;
      public List<BPLimit> bpset;

      /// <summary>
      /// Default movement table. Each BPLimit gives movement points bp while the load stays under
      /// limit × KK (the value passed as kk).
      /// </summary>
      public SystemSettings()
      {
        frameLimit = -1;
        maxCarryWeightMultiplier = 140;
        bpset = new List<BPLimit>(5);
        bpset.Add(new BPLimit(8, 50, 1f));
        bpset.Add(new BPLimit(7, 75, 1f));
        bpset.Add(new BPLimit(5, 100, 1f));
        bpset.Add(new BPLimit(3, 110, 1f));
        bpset.Add(new BPLimit(2, 999, 1f));
      }

      public override void LoadFromNode(XmlNode x)
      {
        // Only the exact lower-case text "true" turns a flag on; "True" or "1" count as false.
        runMotionBlur = XmlTools.tryGetChild(x, "runmotionblur", "false", true) == "true";
        fightActionCam = XmlTools.tryGetChild(x, "fightactioncam", "false", true) == "true";
        fightMovetoCam = XmlTools.tryGetChild(x, "fightmovetocam", "true", true) == "true";

        frameLimit = XmlTools.tryGetChildInt(x, "frameLimit", frameLimit, true);
        maxCarryWeightMultiplier = XmlTools.tryGetChildInt(x, "maxcarryweightmultiplier", maxCarryWeightMultiplier, true);

        mapsetTown = new Map(x.SelectSingleNode("map/town"));
        mapsetDungeon = new Map(x.SelectSingleNode("map/dungeon"));

        XmlNodeList li = x.SelectNodes("movement/move");
        // The default table is replaced only when the XML has move entries; otherwise the defaults
        // stay.
        if (li.Count > 0)
        {
          bpset.Clear();
          foreach (XmlNode n in li)
          {
            bpset.Add(new BPLimit(n));
          }
        }
        // Sorted by bp from high to low so that GetBPLimit checks the most movement points first.
        bpset.Sort(delegate (BPLimit a, BPLimit b) { return b.bp.CompareTo(a.bp); });
      }

      /// <summary>
      /// Returns the first limit whose limit × kk exceeds invweight, scanning every entry but the
      /// last; otherwise it returns the last. With the defaults and kk 12: weight 700 fails 50×12 =
      /// 600, passes 75×12 = 900 and gives bp 7; weight 1400 fails every check up to 110×12 = 1320
      /// and gives bp 2.
      /// </summary>
      public BPLimit GetBPLimit(int kk, int invweight)
      {
        for (int i = 0; i < bpset.Count - 1; i++)
        {
          BPLimit m = bpset[i];
          if (m.limit * kk > invweight)
          {
            return m;
          }
        }
        // The last entry's own limit is never compared; it catches every load that no earlier
        // entry accepts. An empty table would throw here.
        return bpset[bpset.Count - 1];
      }

      /// <summary>
      /// Applies the frame limit to Unity. The default -1 is Unity's value for the platform's
      /// default frame rate.
      /// </summary>
      public void apply()
      {
        if (frameLimit > -1)
        {
          Debug.Log("Applying FrameLimit of " + frameLimit);
        }
        else
        {
          Debug.Log("Not applying any FrameLimit");
        }
        Application.targetFrameRate = frameLimit;
      }

      /// <summary>
      /// Reveal distances for one map type. Missing tags give 3 and 1.5.
      /// </summary>
      public class Map
      {
        public float revealDist, fullRevealDist;
        public Map(XmlNode x)
        {
          revealDist = XmlTools.tryGetChildFloat(x, "revealdist", 3f);
          fullRevealDist = XmlTools.tryGetChildFloat(x, "fullrevealdist", 1.5f);
        }
      }

      /// <summary>
      /// One movement limit: limit comes from an attribute, while bp and the endurance usage come
      /// from child tags.
      /// </summary>
      public class BPLimit
      {
        public int bp, limit;
        public float AUUsage;
        public BPLimit(XmlNode x)
        {
          limit = XmlTools.tryGetAttributeInt(x.Attributes["limit"], 50, false);
          bp = XmlTools.tryGetChildInt(x, "bp", 8, false);
          AUUsage = XmlTools.tryGetChildFloat(x, "auusage", 1f, true);
        }
        public BPLimit(int _bp, int _limit, float _auusage)
        {
          bp = _bp;
          limit = _limit;
          AUUsage = _auusage;
        }
      }
    }

    /// <summary>
    /// NPC spell lists per class id, and named spell settings. Both dictionaries survive between
    /// loads, so later nodes add to or replace earlier entries.
    /// </summary>
    public class MagicSettings : AbstractLoadableFromNode
    {
      public Dictionary<int, SerializableStringDictionary<MagicSkill>> mclass;
      public Dictionary<string, SpellSetting> spellsettings;
      /// <summary>
      /// Id of the first class ever added, used by getClass as its fallback. -1 means no class has
      /// been added yet.
      /// </summary>
      int first = -1;

      public class SpellSetting
      {
        public string id;
        public List<string> list;
        public List<int> numlist;
        public SpellSetting(XmlNode x)
        {
          id = XmlTools.tryGetAttribute(x.Attributes["id"], "none");
          XmlNodeList nl = x.SelectNodes("list/item");
          list = new List<string>(nl.Count);
          foreach (XmlNode n in nl)
          {
            list.Add(n.InnerText);
          }
          nl = x.SelectNodes("numlist/item");
          numlist = new List<int>(nl.Count);
          foreach (XmlNode n in nl)
          {
            numlist.Add(XmlTools.tryGetInnertextInt(n, 0, true));
          }
        }
      }

      /// <summary>
      /// Must run after SkillDefinition.magicskills is set. Otherwise it creates mclass, logs a
      /// warning and returns without reading anything.
      /// </summary>
      public override void LoadFromNode(XmlNode x)
      {
        if (mclass == null) { mclass = new Dictionary<int, SerializableStringDictionary<MagicSkill>>(); }
        if (SkillDefinition.magicskills == null)
        {
          Debug.LogWarning("Failed loading MagicSettings, Magicskills is not initialized yet!");
          return;
        }
        string s = "Loading NPC Magic\n";
        foreach (XmlNode mcl in x.SelectNodes("npcmagic/class"))
        {
          // A class without an id attribute becomes class 1.
          int cid = XmlTools.tryGetAttributeInt(mcl.Attributes["id"], 1, true);
          s += "Loading ClassID " + cid + "\n";
          var m = new SerializableStringDictionary<MagicSkill>();
          foreach (XmlNode ms in mcl.SelectNodes("spell"))
          {
            MagicSkill ms2 = new MagicSkill();
            string sname = XmlTools.tryGetAttribute(ms.Attributes["name"], "fulminictus");
            ms2.skillname = sname;
            s += "  Loading Spell " + ms2.skillname + " (" + sname + ")";
            // Within one class, a repeated spell name keeps its first value and later ones are
            // recorded as failed in the log text.
            if (ms2.skillname != "" && m.ContainsKey(ms2.skillname) == false)
            {
              ms2.val = XmlTools.tryGetInnertextInt(ms, 0, true);
              s += " at Value " + ms2.val + "\n";
              m.Add(ms2.skillname, ms2);
            }
            else
            {
              s += " failed\n";
            }
          }
          // A repeated class id replaces the whole spell list, but the first class id added stays
          // the fallback.
          if (mclass.ContainsKey(cid) == false)
          {
            mclass.Add(cid, m);
            if (first == -1)
            {
              s += "Defining " + cid + " as 'first' class\n";
              first = cid;
            }
          }
          else
          {
            s += "Overriding Class Definition " + cid + "\n";
            mclass[cid] = m;
          }
        }
        s += "Loading Spell settings\n";
        if (spellsettings == null)
        {
          spellsettings = new Dictionary<string, SpellSetting>();
        }
        foreach (XmlNode ss in x.SelectNodes("spellsetting/setting"))
        {
          SpellSetting s2 = new SpellSetting(ss);
          // Settings without an id attribute keep "none" and are skipped. A repeated id replaces
          // the earlier setting.
          if (s2.id != "none")
          {
            s += "Successfully loaded " + s2.id + "\n";
            if (spellsettings.ContainsKey(s2.id))
            {
              spellsettings[s2.id] = s2;
            }
            else
            {
              spellsettings.Add(s2.id, s2);
            }
          }
          else
          {
            s += "Failed loading " + ss.OuterXml + "\n";
          }
        }
        Debug.Log(s);
      }

      /// <summary>
      /// Returns the spell list for the class id, or the first loaded class with a warning if the
      /// id is unknown. With no classes at all it throws RPGException.
      /// </summary>
      public SerializableStringDictionary<MagicSkill> getClass(int id)
      {
        if (mclass.ContainsKey(id))
        {
          return mclass[id];
        }
        else if (first != -1)
        {
          Debug.LogWarning("GlobalSettings.magic.getClass didn't find NPC Magic class id " + id + ", defaulting to " + first);
          return mclass[first];
        }
        else
        {
          throw new RPGException("No Magic Classes defined at all!");
        }
      }
    }

    /// <summary>
    /// Alchemy recipes keyed by id. The dictionary survives between loads, so a later recipe with
    /// the same id replaces the earlier one.
    /// </summary>
    public class AlchemySettings : AbstractLoadableFromNode
    {
      public SerializableStringDictionary<Recipe> recipe;

      public override void LoadFromNode(XmlNode x)
      {
        if (recipe == null)
        {
          recipe = new SerializableStringDictionary<Recipe>();
        }
        XmlNodeList recs = x.SelectNodes("recipe");
        string s = "";
        foreach (var rec in recs)
        {
          Recipe r = new Recipe(rec as XmlNode);
          s += "Read Recipe " + r.id + "\n";
          if (recipe.ContainsKey(r.id) == false)
          {
            recipe.Add(r.id, r);
          }
          else
          {
            recipe[r.id] = r;
          }
        }
      }

      public class Recipe
      {
        public string id { get; private set; }
        public string name { get; private set; }
        public string text { get; private set; }

        public string locaname { get { return CraftyLocalization.Loca(name); } }

        public float duration { get; private set; }
        public int difficulty { get; private set; }
        public string recClass { get; private set; }
        public string postscript { get; private set; }

        public ItemSet ingredients;
        public ItemSet result;

        /// <summary>
        /// Reads one recipe. Missing name or text tags become localization keys built from the id:
        /// id "x" gives "text_recipe_x_hl" and "text_recipe_x".
        /// </summary>
        public Recipe(XmlNode x)
        {
          id = XmlTools.tryGetAttribute(x.Attributes["id"], "none");
          name = XmlTools.tryGetChild(x, "name", string.Format("text_recipe_{0}_hl", id));
          text = XmlTools.tryGetChild(x, "text", string.Format("text_recipe_{0}", id));
          ingredients = new ItemSet();
          ingredients.read(x.SelectSingleNode("ingredients"), 1);
          result = new ItemSet();
          result.read(x.SelectSingleNode("result"), 1);
          postscript = XmlTools.tryGetChild(x, "script", "");
          // Missing tags default to class "potion", difficulty -4 and duration 8.
          recClass = XmlTools.tryGetChild(x, "class", "potion", true);
          difficulty = XmlTools.tryGetChildInt(x, "difficulty", -4, true);
          duration = XmlTools.tryGetChildFloat(x, "duration", 8, true);
        }
      }
    }

    /// <summary>
    /// Town data keyed by town id, plus shared defaults used while towns are read. towninfo
    /// survives between loads, and a later town with the same id replaces the earlier one.
    /// </summary>
    public class TownSettings : AbstractLoadableFromNode
    {
      public Dictionary<string, Town> towninfo;
      public Defaults def;
      public override void LoadFromNode(XmlNode x)
      {
        // def is replaced only when this node has a default element. Otherwise the defaults from
        // an earlier load stay in use.
        XmlNode df = x.SelectSingleNode("default");
        if (df != null)
        {
          def = new Defaults(df);
        }
        XmlNodeList ts = x.SelectNodes("town");
        if (towninfo == null)
        {
          towninfo = new Dictionary<string, Town>(52);
        }
        string s = "Loading Towns, nodelist len " + ts.Count;
        foreach (XmlNode tn in ts)
        {
          // Town reads hastheft and both dice from def without a null check, so a default element
          // must have been loaded, in this or an earlier call, before any town is read.
          Town t = new Town(tn, def);
          // Towns without an id attribute keep "none" and are skipped, with a note in the log
          // text.
          if (t.id != "none")
          { if (towninfo.ContainsKey(t.id) == false)
            {
              s += "\nAdding new Town " + t.id + ", mintipid " + t.mintipid;
              towninfo.Add(t.id, t);
            }
            else
            {
              s += "\nReplacing known Town " + t.id + ", new mintipid " + t.mintipid;
              towninfo[t.id] = t;
            }
          }
          else
          {
            s += "\nNo ID for onetown " + tn.OuterXml;
          }
        }

        Debug.Log("TownSettings: Loaded " + towninfo.Count + " Towninfos");
      }

      /// <summary>
      /// One town's data. Tip ids are derived from nobodyhome, and each building type is mapped to
      /// the ids of its opening hour and opening day templates.
      /// </summary>
      public class Town
      {
        public string id { get; private set; }
        public bool hastips { get; private set; }
        public bool hastheft { get; private set; }
        public Dictionary<string, OpeningHourIds> openingHours { get; private set; }
        public int nobodyhome { get; private set; }
        /// <summary>
        /// With nobodyhome 10: getlost is 9 and, if the town has tips, mintipid is 11. Without tips
        /// mintipid is -1.
        /// </summary>
        public int getlost { get { return nobodyhome - 1; } }
        public int mintipid { get { return hastips ? nobodyhome + 1 : -1; } }
        public int maxtipid { get; private set; }
        public Dice randomEventProb { get; private set; }
        public Dice randomEventInterval { get; private set; }
        public Town(XmlNode x, Defaults d)
        {
          id = XmlTools.tryGetAttribute(x.Attributes["id"], "none");
          // Only the exact attribute text "true" enables tips.
          hastips = XmlTools.tryGetAttribute(x.Attributes["hastips"], "false") == "true";
          nobodyhome = XmlTools.tryGetChildInt(x, "nobodyhome", 0);
          maxtipid = XmlTools.tryGetChildInt(x, "maxtipid", 0);
          hastheft = XmlTools.tryGetChild(x, "hastheft", d.hastheft ? "true" : "false", true) == "true";
          // A missing tag falls back to the default dice converted back to text, so the default is
          // parsed again into a new Dice.
          randomEventInterval = new Dice(XmlTools.tryGetChild(x, "randomeventinterval", d.randomEventInterval.ToString(), true));
          randomEventProb = new Dice(XmlTools.tryGetChild(x, "randomeventprob", d.randomEventProb.ToString(), true));
          openingHours = new Dictionary<string, OpeningHourIds>();
          // The "default" entry is always present. A "default" openingHour element from XML
          // therefore counts as a repeat and is skipped with a warning.
          openingHours.Add("default", new OpeningHourIds());
          foreach (var oh in x.SelectNodes("openingHour"))
          {
            var ohi = new OpeningHourIds(oh as XmlNode);
            if (!openingHours.ContainsKey(ohi.buildingType))
            {
              openingHours.Add(ohi.buildingType, ohi);
            }
            else
            {
              Debug.LogWarning("Not adding duplicate openingHours definition for buildingType = " + ohi.buildingType + ", townId = " + id);
            }
          }

          // Market and trader entries are added only when the XML gave none, so XML entries for
          // these types win.
          if (!openingHours.ContainsKey("market"))
          {
            openingHours.Add("market", new OpeningHourIds { buildingType = "market", dayTemplate = "default_market", hourTemplate = "default_market" });
          }

          if (!openingHours.ContainsKey("trader"))
          {
            openingHours.Add("trader", new OpeningHourIds { buildingType = "trader", dayTemplate = "default_trader", hourTemplate = "default_trader" });
          }
        }

        /// <summary>
        /// Template ids for one building type. Without XML, all three ids are "default".
        /// </summary>
        public class OpeningHourIds
        {
          public const string buildingTypeDefault = "default";
          public const string buildingTypeMarket = "market";
          public const string buildingTypeTrader = "trader";
          public string buildingType { get; set; }
          public string hourTemplate { get; set; }
          public string dayTemplate { get; set; }

          public OpeningHourIds()
          {
            buildingType = OpeningHourIds.buildingTypeDefault;
            hourTemplate = OpeningHourIds.buildingTypeDefault;
            dayTemplate = OpeningHourIds.buildingTypeDefault;
          }

          /// <summary>
          /// Template ids are first seeded from the building type ("market" gives "default_market",
          /// "trader" gives "default_trader", anything else "default"). hourTemplate and
          /// dayTemplate tags then override them.
          /// </summary>
          public OpeningHourIds(XmlNode x)
          {
            buildingType = XmlTools.tryGetChild(x, "buildingType", OpeningHourIds.buildingTypeDefault, true);
            switch (buildingType)
            {
              case (buildingTypeMarket):
                hourTemplate = "default_market";
                dayTemplate = "default_market";
                break;
              case (buildingTypeTrader):
                hourTemplate = "default_trader";
                dayTemplate = "default_trader";
                break;
              default:
                hourTemplate = OpeningHourIds.buildingTypeDefault;
                dayTemplate = OpeningHourIds.buildingTypeDefault;
                break;
            }
            hourTemplate = XmlTools.tryGetChild(x, "hourTemplate", hourTemplate, true);
            dayTemplate = XmlTools.tryGetChild(x, "dayTemplate", dayTemplate, true);
          }
        }
      }

      /// <summary>
      /// Town-level fallbacks for theft and the random event dice. Missing tags give false and
      /// fixed dice expressions.
      /// </summary>
      public class Defaults
      {
        public bool hastheft { get; private set; }
        public Dice randomEventProb { get; private set; }
        public Dice randomEventInterval { get; private set; }

        public Defaults(XmlNode x)
        {
          hastheft = XmlTools.tryGetChild(x, "hastheft", "false", true) == "true";
          randomEventInterval = new Dice(XmlTools.tryGetChild(x, "randomeventinterval", "1W60+60", true));
          randomEventProb = new Dice(XmlTools.tryGetChild(x, "randomeventprob", "1W6", true));
        }
      }
    }

    /// <summary>
    /// Equipment wear: a dice expression and a threshold, read with fixed fallbacks.
    /// </summary>
    public class BattleSettings : AbstractLoadableFromNode
    {
      public Dice wearRoll { get; private set; }
      public int wearThreshold { get; private set; }
      public override void LoadFromNode(XmlNode x)
      {
        wearRoll = new Dice(XmlTools.tryGetChild(x, "wearroll", "1W10", true));
        wearThreshold = XmlTools.tryGetChildInt(x, "wearthreshold", 1, true);
      }
    }

    /// <summary>
    /// Companions keyed by name. The dictionary survives between loads, and a later entry with the
    /// same name replaces the earlier one.
    /// </summary>
    public class CompanionSettings : AbstractLoadableFromNode
    {
      public Dictionary<string, Comp> companions;

      public class Comp
      {
        public string name { get; private set; }
        public string town { get; private set; }
        public string tavernid { get; private set; }
        public string onenter { get; private set; }
        public string onleave { get; private set; }
        public float minStay { get; private set; }
        public float maxStay { get; private set; }
        public float afterLeaveDelay { get; private set; }
        public List<string> leaveTown;
        public Dice leaveProb { get; private set; }
        public bool active { get; private set; }
        /// <summary>
        /// Reads one companion. Missing tags give fixed town and tavern defaults, stay times of 30
        /// and 180, a leave delay of 30, and active true.
        /// </summary>
        public Comp(XmlNode x)
        {
          name = XmlTools.tryGetAttribute(x.Attributes["name"], "none");
          town = XmlTools.tryGetChild(x, "town", "thorwal", true);
          tavernid = XmlTools.tryGetChild(x, "tavernid", "3", true);
          onenter = XmlTools.tryGetChild(x, "onenter", "", true);
          onleave = XmlTools.tryGetChild(x, "onleave", "", true);
          minStay = XmlTools.tryGetChildFloat(x, "minstay", 30, false);
          maxStay = XmlTools.tryGetChildFloat(x, "maxstay", 180, false);
          afterLeaveDelay = XmlTools.tryGetChildFloat(x, "afterleavedelay", 30, false);

          leaveProb = new Dice(XmlTools.tryGetChild(x, "leaveprob", "1W3", true));
          leaveTown = new List<string>();
          foreach (XmlNode t in x.SelectNodes("leavetown/town"))
          {
            leaveTown.Add(t.InnerText);
          }
          // Only the exact text "true" keeps the companion active; a missing tag counts as true.
          active = XmlTools.tryGetChild(x, "active", "true", true) == "true";
        }
      }

      public override void LoadFromNode(XmlNode x)
      {
        if (companions == null)
        {
          companions = new Dictionary<string, Comp>(6);
        }
        var complist = x.SelectNodes("comp");
        int readcounter = 0;
        foreach (XmlNode c in complist)
        {
          Comp cp = new Comp(c);
          if (cp.name != "none")
          {
            // Replacements are counted as well, so the logged number is the count of entries read,
            // not of distinct companions.
            readcounter++;
            if (companions.ContainsKey(cp.name) == false)
            {
              companions.Add(cp.name, cp);
            }
            else
            {
              companions[cp.name] = cp;
            }
          }
        }
        Debug.Log("read " + readcounter + " companions");
      }

      /// <summary>
      /// Finds the first Companion by its town and tavern id.
      /// </summary>
      /// <returns>The companion by its name, or string.Empty if not found.</returns>
      /// <param name="townid">Townid.</param>
      /// <param name="tavernid">Tavernid.</param>
      public string getCompanion(string townid, string tavernid)
      {
        // Returns the name of the first match in dictionary enumeration order. Two companions in
        // the same town and tavern are not told apart.
        foreach (var c in companions.Values)
        {
          if (c.town == townid && c.tavernid == tavernid)
          {
            return c.name;
          }
        }
        return "";
      }
    }
    #endregion


    /// <summary>
    /// Opening hour ranges keyed by template id. The ids are the ones that
    /// OpeningHourIds.hourTemplate refers to.
    /// </summary>
    public class OpeningHours : AbstractLoadableFromNode
    {
      public const string defaultOpeningHour = "default";
      public const string defaultOpeningHourMarket = "default_market";
      public const string defaultOpeningHourTrader = "default_trader";

      public class OpeningHour
      {
        public string id { get; private set; }
        public float hourMin { get; private set; }
        public float hourMax { get; private set; }

        /// <summary>
        /// Missing hourMin or hourMax read as 0; a missing id becomes "".
        /// </summary>
        public OpeningHour(XmlNode x)
        {
          id = XmlTools.tryGetAttribute(x.Attributes["id"], "");
          hourMin = XmlTools.tryGetChildFloat(x, "hourMin", 0, true);
          hourMax = XmlTools.tryGetChildFloat(x, "hourMax", 0, true);
        }
      }

      public Dictionary<string, OpeningHour> openingHours { get; private set; }

      public OpeningHours()
      {
      }

      /// <summary>
      /// Rebuilds the dictionary on every call. Dictionary.Add throws on a repeated id, including
      /// two entries both missing their id, so ids must be unique within one node.
      /// </summary>
      public override void LoadFromNode(XmlNode x)
      {
        XmlNodeList ohs = x.SelectNodes("openingHour");
        openingHours = new Dictionary<string, OpeningHour>();
        foreach (XmlNode r in ohs)
        {
          OpeningHour oh = new OpeningHour(r);
          openingHours.Add(oh.id, oh);
        }
      }
    }

    /// <summary>
    /// Opening day templates keyed by id. Each lists the weekdays it is open, optionally limited to
    /// a time in the month.
    /// </summary>
    public class OpeningDays : AbstractLoadableFromNode
    {
      public const string defaultOpeningDays = "default";
      public const string defaultOpeningDaysMarket = "default_market";
      public const string defaultOpeningDaysTrader = "default_trader";

      public class Weekday
      {
        public int DayOfWeek { get; set; }
        public int TimeInMonth { get; set; }
      }

      public class OpeningDay
      {
        public string id { get; private set; }
        public string loca { get; private set; }
        public List<Weekday> weekdaysOpen { get; private set; }
        /// <summary>
        /// Reads each weekday's inner text as the day and its timeinmonth attribute, both 1-based
        /// in the XML.
        /// </summary>
        public OpeningDay(XmlNode x)
        {
          id = XmlTools.tryGetAttribute(x.Attributes["id"], "");
          loca = XmlTools.tryGetChild(x, "loca", "", true);
          weekdaysOpen = new List<Weekday>();
          foreach (XmlNode r in x.SelectNodes("weekday"))
          {
            int rval = XmlTools.tryGetInnertextInt(r, 0, true);
            int sval = XmlTools.tryGetAttributeInt(r.Attributes["timeinmonth"], 0, true);
            // Both values are stored 0-based: <weekday timeinmonth="2">3</weekday> gives DayOfWeek
            // 2 and TimeInMonth 1. A missing value becomes -1.
            rval -= 1;
            sval -= 1;
            weekdaysOpen.Add(new Weekday { DayOfWeek = rval, TimeInMonth = sval });
          }
        }
      }

      public Dictionary<string, OpeningDay> openingDays { get; private set; }

      /// <summary>
      /// The dictionary survives between loads. Assignment through the indexer lets a repeated id
      /// replace the earlier day, so the last one wins.
      /// </summary>
      public override void LoadFromNode(XmlNode x)
      {
        if (openingDays == null)
        {
          openingDays = new Dictionary<string, OpeningDay>();
        }

        XmlNodeList ods = x.SelectNodes("openingDay");
        int i = 0;
        foreach (XmlNode o in ods)
        {
          OpeningDay od = new OpeningDay(o);
          this.openingDays[od.id] = od;
          // The logged count includes replaced entries, so it can be larger than the number of
          // distinct ids.
          i++;
        }
        Debug.Log("Read " + i + " opening days.");
      }
    }
  }
}
