/*
 * Keeps one persistent localization component that holds the active language's texts in a
 * key-to-entry dictionary and builds lookups, prices, weights, sizes and attribute names from it.
 * Setting currentLanguage or calling Load passes the language to a CraftyLocalizationLoader, which
 * clears and refills the dictionary and culture of mInst, so mInst must be registered before
 * loading. Get returns the key itself when no entry exists, and callers such as the name generator
 * rely on that to detect missing texts. The static wrappers reach the component through instance,
 * which finds or creates it on demand.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Globalization;

using PRIVIVAN;

/// <summary>
/// Localization system remake, change language with Localization.Language
/// </summary>
public class CraftyLocalization : MonoBehaviour
{
    /// <summary>
    /// Called when a text has been fetched
    /// Argument is the text key
    /// </summary>
    public delegate void HandleVoiceoverDelegate(string textcode);
    /// <summary>
    /// Raised by Get with the requested key, before formatting, and only when the key has an entry.
    /// </summary>
    public event HandleVoiceoverDelegate HandleVoiceover;

    /// <summary>
    /// Called language is toggled
    /// </summary>
    public delegate void LoadedDelegate();

    // - - - Static variables - - - - - - - - - - - - - - - - - - - - - - - - 

    public static string globalChosenLanguage = "";

    /// <summary>
    /// Called when language is loaded
    /// </summary>
    public static LoadedDelegate onLoaded = null;



    /// <summary>
    /// Static class instance
    /// </summary>
    public static CraftyLocalization mInst;

    /// <summary>
    /// Starting language
    /// </summary>
    public string startingLanguage;

    /// <summary>
    /// Set this to an array of languages  to loc
    /// </summary>
    public string[] languages;

    /// <summary>
    /// Load normalizes this: empty becomes "Data/", and on the Linux player a leading lowercase
    /// "data" is rewritten to "Data".
    /// </summary>
    public string dataDir;

    CraftyLocalizationLoader LocaLoader
    {
        get;
        set;
    }

    //cultureinfo for currency formatting

    private CultureInfo _ci;
    public static CultureInfo cultureinfo
    {
        get
        {
            return mInst._ci;
        }
    }
    /// <summary>
    /// Both accessors use mInst's field, not this object's, so every instance shares the
    /// singleton's culture and throws while mInst is null. The loader sets it per language, and the
    /// number formatting in GetPrice, GetWeight and GetSize uses it.
    /// </summary>
    public CultureInfo ci
    {
        get
        {
            return mInst._ci;
        }
        set
        {
            mInst._ci = value;
        }
    } 

    /// <summary>
    /// ToString returns the loaded text, which is what Get formats and KeyOf compares. Because
    /// entries are objects held by reference, SetVOState changes vostate in place in the
    /// dictionary.
    /// </summary>
    public class LocaEntry
    {
        private string locaval = "";
        private EVOState _vostate = EVOState.unknown;
		private string voKey = "";

		public string VOKey {
			get {
				return voKey;
			}
		}
		
        public LocaEntry(string val, EVOState vos, string voKey)
        {
            _vostate = vos;
			locaval = val;
			this.voKey = voKey;
        }
        public override string ToString()
        {
            return locaval;
        }
        public EVOState vostate
        {
            get
            {
                return _vostate;
            }
            set
            {
                _vostate = value;
            }
        }
    }


   

    /// <summary>
    /// this is where all txt is loaded into
    /// </summary>
    Dictionary<string, LocaEntry> mDictionary = new Dictionary<string, LocaEntry>();

    /// <summary>
    /// this is where all txt is loaded into
    /// </summary>
    public Dictionary<string, LocaEntry> MDictionary
    {
        get { return mDictionary; }
        private set { mDictionary = value; }
    }




    /// <summary>
    /// Current language
    /// </summary>
    string mLanguage;

    /// <summary>
    /// Static class instance
    /// </summary>
    public static CraftyLocalization instance
    {
        // Reuses a component already in the scene; only if none exists does it create a
        // "_Localization" object that survives scene loads.
        get
        {
            if (mInst == null)
            {
                mInst = (CraftyLocalization)GameObject.FindObjectOfType(typeof(CraftyLocalization));
                if (mInst == null)
                {
                    GameObject go = new GameObject("_Localization");
                    DontDestroyOnLoad(go);
                    mInst = go.AddComponent<CraftyLocalization>();
                }
            }
            return mInst;
        }
    }

    /// <summary>
    /// Set / get the current language
    /// </summary>
    public string currentLanguage
    {
        // Resolves lazily in this order: the saved PlayerPrefs "Language", then startingLanguage,
        // then languages[0]. Each step assigns through the setter, and only a successful Load sets
        // mLanguage. A candidate missing from languages therefore leaves it empty and the next one
        // is tried.
        get
        {
            if (string.IsNullOrEmpty(mLanguage))
            {
                currentLanguage = PlayerPrefs.GetString("Language");
                if (string.IsNullOrEmpty(mLanguage))
                {
                    currentLanguage = startingLanguage;
                    if (string.IsNullOrEmpty(mLanguage) && languages != null && languages.Length > 0)
                    {
                        currentLanguage = languages[0];
                    }
                }

            }
            return mLanguage;
        }
        set
        {
            // Equal values are ignored. Otherwise the value is recorded globally, and a non-empty
            // one also replaces startingLanguage. Only a value listed in languages loads. Anything
            // else, including null or empty, empties the dictionary and deletes the saved
            // language, while mLanguage keeps its old value.
            if (mLanguage != value)
            {
                globalChosenLanguage = value;
                if (!string.IsNullOrEmpty(value))
                    startingLanguage = value;

                if (!string.IsNullOrEmpty(value) && languages != null)
                {
                    for (int i = 0, imax = languages.Length; i < imax; ++i)
                    {
                        string lang = languages[i];
                        if (lang == value)
                        {
                            Load(lang);

                            return;
                        }
                    }
                }

                mDictionary.Clear();
                PlayerPrefs.DeleteKey("Language");

            }
        }
    }

    /// <summary>
    /// Singleton guard: the first registered component persists across scenes, and later copies
    /// destroy their own GameObject. A language chosen earlier through globalChosenLanguage wins
    /// over startingLanguage. onLoaded is raised after either assignment, whether or not that
    /// assignment loaded texts.
    /// </summary>
    void Start()
    {
        if (mInst == null || mInst == this)
        {
            mInst = this;
            DontDestroyOnLoad(gameObject);
            if (!string.IsNullOrEmpty(globalChosenLanguage))
            {
                Debug.Log("Loca: current Language from globalchosenlanguage " + globalChosenLanguage);
                currentLanguage = globalChosenLanguage;
                if (onLoaded != null)
                    onLoaded();
            }
            else if (!string.IsNullOrEmpty(startingLanguage))
            {
                Debug.Log("Loca: current Language from startingLanguage " + startingLanguage);
                currentLanguage = startingLanguage;
                if (onLoaded != null)
                    onLoaded();
            }
            else
            {
                Debug.Log("Loca: No Language set");
            }


        }
        else
            Destroy(gameObject);
    }

    void OnEnable()
    {
        // Runs before this component's Start, so Start's mInst == this check passes for it.
        if (mInst == null) mInst = this;
    }

    void OnDestroy()
    {
        // Clears the slot only for its owner, so destroying a duplicate leaves the live instance
        // registered.
        if (mInst == this) mInst = null;
    }

    /// <summary>
    /// mLanguage and the saved PlayerPrefs value change only after the loader has refilled the
    /// dictionary. SendMessage then calls UIRootLocalize on components of this GameObject.
    /// </summary>
    public void Load(string lang)
    {


        if (string.IsNullOrEmpty(dataDir))
            dataDir = "Data/";

        // The comparison is ordinal, so only a lowercase prefix matches: "data/loca/" becomes
        // "Data/loca/".
        if (dataDir.StartsWith("data", StringComparison.Ordinal) && Application.platform == RuntimePlatform.LinuxPlayer)
            dataDir = "Data" + dataDir.Substring(4);

        if (LocaLoader == null)
            LocaLoader = new CraftyLocalizationLoader();

        LocaLoader.LanguageToLoad = lang;
        LocaLoader.Load();
        mLanguage = lang;
        PlayerPrefs.SetString("Language", mLanguage);

        SendMessage("UIRootLocalize", this);

    }
    /// <summary>
    /// Returns text
    /// </summary>
    public string Get(string key, params object[] list)
    {
        // Null, empty and unknown keys all come back unchanged, so a result equal to the key
        // signals a missing text.
        if (string.IsNullOrEmpty(key)) return key;

        LocaEntry entry;

        if (!mDictionary.TryGetValue(key, out entry))
        {
            return key;
        }

        // Expands the [hl] shorthand into [FFFFFF]…[-] color markup before formatting, so inserted
        // arguments are not rewritten.
        string tx = entry.ToString().Replace("[hl]", "[FFFFFF]").Replace("[/hl]", "[-]");

        if (HandleVoiceover != null)
            HandleVoiceover(key);

        if (list.Length == 0)
            return tx;
        // An entry "{0} of {1}" with arguments 3 and 5 gives "3 of 5". A malformed brace or an
        // index past the arguments throws FormatException. That exception is logged with every
        // argument, and the unformatted text is returned.
        try
        {
            return string.Format(tx, list);
        }
        catch (System.FormatException)
        {
            string s = string.Format("CraftyLocalization: Error formatting String {0} ('{1}') with format list:", key, tx);
            for (int j = 0; j < list.Length; j++)
            {
                s += "\n" + j + ": " + list[j];
            }
            Debug.LogWarning(s);
            return tx;
        }
    }

    /// <summary>
    /// Reverse lookup by linear scan. Returns the first key, in dictionary order, whose text equals
    /// val ordinally ignoring case and that starts with prefix (any key when prefix is empty).
    /// Returns "" when nothing matches.
    /// </summary>
    public string KeyOf(string val, string prefix = "")
    {

        foreach (string k in mDictionary.Keys)
        {
            if (String.Compare(mDictionary[k].ToString(), val, StringComparison.OrdinalIgnoreCase) == 0)
            {
                if ((prefix == "") || k.StartsWith(prefix, StringComparison.Ordinal))
                    return k;
            }
        }
        return "";
    }


	/// <summary>
	/// returns true if a given key exists in table
	/// </summary>
	/// <param name="key">Key.</param>
	public bool KeyExists(string key)
	{
		if (!string.IsNullOrEmpty (key))
			return mDictionary.ContainsKey (key);
		return false;

	}

    /// <summary>
    /// returns a formated version of a price
    /// </summary>
    public string GetPrice(int price, bool shortformat=false, string separator=" ")
    {
        // Splits the amount into hundreds, tens and ones, each followed by its currency text. For
        // example, 235 gives "2 A", "3 B", "5 C" joined by separator, where A, B and C are the
        // texts of text_cur_100, text_cur_10 and text_cur_1. The number format itself comes from
        // the loaded texts.
        string format = Get("text_numberformat");

        string postfix = shortformat ? "_short" : "";
        string f;
        string result = "";

        int t;

        // t may exceed 9, e.g. 1234 gives 12 hundreds. The key suffix is "_short" in short format,
        // "_sin" in long format when the count is exactly 1, and none otherwise.
        if (price >= 100)
        {
            t = price / 100;
            f = postfix;
            if ((!shortformat) && (t == 1))
                f = "_sin";
            result += String.Format("{0} {1}", t.ToString(format, ci), Get("text_cur_100" + f));
            price -= t * 100;
            // A separator is added only if a smaller unit follows, so 100 yields just "1" and the
            // text_cur_100_sin text.
            if (price > 0)
                result += separator;
        }
        if (price >= 10)
        {
            t = price / 10;
            f = postfix;
            if ((!shortformat) && (t == 1))
                f = "_sin";

            result += String.Format("{0} {1}",t.ToString(format, ci), Get("text_cur_10" + f));
            price -= t * 10;
            if (price > 0)
                result += separator;
        }

        // Also runs when nothing was written yet, so a price of 0 gives "0" plus the text_cur_1
        // unit rather than an empty string.
        if ((price > 0) || (result==""))
        {
            t = price;
            f = postfix;
            if ((!shortformat) && (t == 1))
                f = "_sin";
            result += String.Format("{0} {1}",t.ToString(format, ci), Get("text_cur_1" + f));
        }

        return result;
    }


    public string GetWeight(int weight, bool shortformat = false)
    {
        string format = Get("text_numberformat");
        string postfix = shortformat ? "_short" : "";

        if ((!shortformat) && (weight == 1))
            postfix = "_sin";

        return String.Format("{0} {1}", weight.ToString(format, ci), Get("text_weight" + postfix));
    }


    /// <summary>
    /// shortformat has no effect here.
    /// </summary>
    public string GetSize(int size, bool shortformat = false)
    {
        string format = Get("text_numberformat");

        return String.Format("{0} {1}", size.ToString(format, ci), Get("text_sizeunit"));
    }


    public string GetAttrib(string text, bool useShort=false)
    {
        string t = "";
        // Fourteen fixed two-letter codes map to numbered keys. Any other code becomes "chartext_"
        // plus its lowercase form, so "XY" with useShort looks up "chartext_xy_short".
        switch (text)
        {
            case "MU":
                t = "text_412";
                break;
            case "KL":
                t = "text_413";
                break;
            case "CH":
                t = "text_414";
                break;
            case "FF":
                t = "text_415";
                break;
            case "GE":
                t = "text_416";
                break;
            case "IN":
                t = "text_417";
                break;
            case "KK":
                t = "text_418";
                break;
            case "AG":
                t = "text_419";
                break;
            case "HA":
                t = "text_420";
                break;
            case "RA":
                t = "text_421";
                break;
            case "GG":
                t = "text_422";
                break;
            case "TA":
                t = "text_423";
                break;
            case "NG":
                t = "text_424";
                break;
            case "JZ":
                t = "text_425";
                break;
            default:
                t = "chartext_"+text.ToLower();
                break;
        }
        if (useShort)
            t = t + "_short";
        return instance.Get(t);
    }


	public void SetVOState(string key, EVOState vos)
	{
        if (mDictionary.ContainsKey(key))
        {
            mDictionary[key].vostate = vos;
        }
		
	}

	/// <summary>
	/// Null, empty and unknown keys all report EVOState.unknown. Freshly loaded entries start at
	/// EVOState.check.
	/// </summary>
	public EVOState GetVOState(string key)
	{

        if (!string.IsNullOrEmpty(key))
        {
            if (mDictionary.ContainsKey(key))
            {
                return mDictionary[key].vostate;
            }
        }
       return EVOState.unknown;
		
	}



    // - - Static functions - -

    public static string LocaAttrib(string text, bool useShort = false)
    {
        // Every static helper goes through instance, so a call made before any component exists
        // creates one whose dictionary stays empty until a language loads.
        return instance.GetAttrib(text,useShort);
    }


    public static string Loca(string text, params object[] list)
    {
        return instance.Get(text, list);
    }
    public static string LocaPrice(int price, bool shortformat = false, string separator = " ")
    {
        return instance.GetPrice(price, shortformat, separator);
    }
    public static string LocaWeight(int weight, bool shortformat = false)
    {
        return instance.GetWeight(weight, shortformat);
    }

    public static string LocaSize(int size)
    {
        return instance.GetSize(size);
    }


    public static void LocaSetVOState(string key, EVOState vos)
    {
        instance.SetVOState(key, vos);
    }

    public static EVOState LocaGetVOState(string key)
    {
        return instance.GetVOState(key);
    }

}
