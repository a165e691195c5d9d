/*
 * Holds one durable effect template (such as a sickness, poison, blessing or spell) and builds it
 * either from an XML node or as a copy of another instance. The XML constructor reads attributes
 * and child elements with defaults, parses the enum fields, rescales non-battle durations and
 * collects "mod" entries into the mods dictionary. The copy constructor, and Clone which calls it,
 * copies every field and gives the copy its own mods dictionary filled from the source's entries.
 * As a result, changing a clone's mods never touches the original's.
 */
using System;
using UnityEngine;
using System.Xml;
namespace PRIVIVAN.Model {
  public class DurableEffectBase : ICloneable {
		public enum Type {sickness, poison, blessing, curse, goodspell, badspell, possession, other };
		public enum DisplayType { none, positive, negative, unconscious, dead, sick, poison };

#region Properties
		public string intname { get; private set; }
		public string langid { get; private set; }
		public string group { get; private set; }
		public Type type { get; private set; }
		public DisplayType disptype { get; private set; }
		public string script { get; private set; }
		public Dice damage { get; private set; }
		public Damagetype damagetype { get; private set; }
		public int healdiff { get; private set; }
		private bool _hidden;
		public bool hidden {
			get { return _hidden; }
			private set { _hidden = value; }
		}
		public bool isBattleEffect;
		public bool cantact { get; private set; }
		public bool cantmove { get; private set; }
		public bool cantregen { get; private set; }
    public bool needcarry { get; private set;}
		public bool unique { get; private set; }
		public float duration;
		public string followup;
		public bool commonsick { get; private set; }
		/// <summary>
		/// This flag has no field of its own: it is true whenever afterSleepMessage is not the
		/// empty string. The XML constructor defaults the message to "", so a missing
		/// aftersleepmessage element gives false.
		/// </summary>
		public bool followupAfterSleep {
			get { return afterSleepMessage != ""; }
		}
		public string afterSleepMessage { get; private set; }
		public SerializableStringDictionary<int> mods;
#endregion Properties

#region Initializers
		public DurableEffectBase() {
			mods = new SerializableStringDictionary<int>();
		}
		public DurableEffectBase(DurableEffectBase o) {
			intname = o.intname;
			langid = o.langid;
			duration = o.duration;
			followup = o.followup;
			isBattleEffect = o.isBattleEffect;
			script = o.script;
			damage = o.damage;
			damagetype = o.damagetype;
			afterSleepMessage = o.afterSleepMessage;
			healdiff = o.healdiff;
			cantact = o.cantact;
			cantmove = o.cantmove;
			cantregen = o.cantregen;
		  needcarry = o.needcarry;
			type = o.type;
			disptype = o.disptype;
			unique = o.unique;
			commonsick = o.commonsick;
			group = o.group;
			// Building a new dictionary and copying each key/value pair keeps the copy's mods
			// apart from the source's, so adding or changing a mod on one does not affect the
			// other.
			mods = new SerializableStringDictionary<int>();
		  _hidden = o._hidden;
			foreach (string key in o.mods.Keys) {
				mods.Add(key, o.mods[key]);
			}
		}

		public object Clone() {
			return new DurableEffectBase(this);
		}

		public DurableEffectBase(XmlNode n) {
#region Attributes
			intname = XmlTools.tryGetAttribute(n.Attributes["intname"], "");
			langid = XmlTools.tryGetAttribute(n.Attributes["langid"], "");
			duration = XmlTools.tryGetAttributeInt(n.Attributes["duration"], 0, true);
			followup = XmlTools.tryGetAttribute(n.Attributes["followup"], "");
			group = XmlTools.tryGetAttribute(n.Attributes["group"], "");
			isBattleEffect = (XmlTools.tryGetAttribute(n.Attributes["battle"], "") == "true");
		  unique = (XmlTools.tryGetAttribute(n.Attributes["unique"], "false") == "true");
			// Only positive non-battle durations are divided by 24: duration="48" without
			// battle="true" becomes 2, the same value with battle="true" stays 48, and 0 stays 0.
			if (duration > 0 && isBattleEffect == false) {duration /= 24f;}
#endregion Attributes
#region Elements
			script = XmlTools.tryGetChild(n, "script", "", true);
			damage = new Dice(XmlTools.tryGetChild(n, "damage", "0", true));
			string dmgSt = "";
			try {
				dmgSt = XmlTools.tryGetChild(n, "damagetype", "", true);
				// An empty damagetype leaves the enum at its default value. A name that Enum.Parse
				// cannot match is caught and logged as a warning, and the default is kept as well.
				if (dmgSt != "")
					damagetype = (Damagetype)Enum.Parse(typeof(Damagetype), dmgSt);
			} catch (System.Exception e) {
				Debug.LogWarning("Error Parsing Damagetype *" + dmgSt + "* for durableeffect " + intname + ": " + e.Message);
			}
			healdiff = XmlTools.tryGetChildInt(n, "healdifficulty", 1, true);
			// temp string, enum parsing
			string tempType = XmlTools.tryGetChild(n, "type", "other", true);
      cantact = (XmlTools.tryGetChild(n, "cantact", "false", true) == "true");
      cantmove = (XmlTools.tryGetChild(n, "cantmove", "false", true) == "true");
			cantregen = (XmlTools.tryGetChild(n, "cantregen", "false", true) == "true");
		  needcarry = (XmlTools.tryGetChild(n, "needcarry", "false", true) == "true");
			commonsick = (XmlTools.tryGetChild(n, "commonsickness", "false", true) == "true");
			afterSleepMessage = XmlTools.tryGetChild(n, "aftersleepmessage", "", true);
			// This parse has no catch around it, so a type name that is not one of the Type
			// members makes Enum.Parse throw out of the constructor; a missing element falls back
			// to "other".
			type = (Type)Enum.Parse(typeof(Type), tempType);

			string displayTypeStr = "";
			try {
				displayTypeStr = XmlTools.tryGetChild(n, "display", "none", true);
				// A display value that does not parse is logged as an error and replaced by
				// DisplayType.none, so construction goes on.
				this.disptype = (DisplayType)Enum.Parse(typeof(DisplayType), displayTypeStr);
			} catch (System.Exception) {
				Debug.LogError("DurableEffectBase: Failed Parsing Displaytype " + displayTypeStr);
				this.disptype = DisplayType.none;
			}
			mods = new SerializableStringDictionary<int>();
			this._hidden = XmlTools.tryGetAttribute(n.Attributes["hidden"], "false") == "true";
			// Only direct "mod" children are read, and mods with an empty or missing key are
			// skipped. The indexer assignment means that a repeated key keeps its last value: two
			// mods with key "str" and values 1 and 3 leave 3.
			XmlNodeList mNodes = n.SelectNodes("mod");
			foreach (XmlNode mn in mNodes) {
				string name = XmlTools.tryGetAttribute(mn.Attributes["key"], "");
				if (name != "")
					mods[name] = XmlTools.tryGetInnertextInt(mn, 0, true);
			}

#endregion Elements
		}
#endregion
	}
}
