/*
 * Holds one monster's static stats as parsed from a "monster" XML element. These are fixed numbers
 * (level, RS, AT, PA, BP), dice-based attributes rolled per instance, attack counts and damage
 * dice, an optional damage effect, and effects applied on spawn. The static repo maps monster id
 * to definition. The loader fills it, and NonPlayerCharacter reads it, copying fixedAttribs and
 * rolling rolledAttribs when a monster is initialized.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

namespace PRIVIVAN.Model 
{
	public class NPCDefinition 
	{
		/// <summary>
		/// This stays null until the loader creates it; the loader refuses to create it a second
		/// time.
		/// </summary>
		public static Dictionary<int, NPCDefinition> repo;

		public int baseap;
		public bool immuneMundane;
		public int mclass;
		public int size;
		public int type;
		public string monsterchar;
		public string monsterpic;
		public int monsterid;
		public int escapeat;
		public int numatk;
		public int numshot;		// Bogenschuss
		public int numthrow;		// Wurf
		public Dice datk1;		
		public Dice datk2;	
		public Dice dshot;	//Bogenschussschaden
		public Dice dthrow;	//Wurfschaden
		public string damageEffect;
		public int damageEffectThres;
		public Dice damageEffectChance;
		public Dictionary<string, Dice> rolledAttribs;
		public Dictionary<string, int> fixedAttribs;
		public string[] effectOnSpawn;


		public NPCType npcclass
		{
			get
			{
				return (NPCType)type;
			}
		}

		/// <summary>
		/// The parameterless constructor leaves the dictionaries, dice and effectOnSpawn null.
		/// </summary>
		public NPCDefinition () { }
		// Settings for engine
		public NPCDefinition (XmlNode rd)
		{

			rolledAttribs = new Dictionary<string, Dice>();
			fixedAttribs  = new Dictionary<string, int>();

			monsterid = XmlTools.tryGetAttributeInt(rd.Attributes["id"]);
			monsterchar = XmlTools.tryGetAttribute (rd.Attributes ["char"], "orc");
			monsterpic = XmlTools.tryGetAttribute (rd.Attributes ["pic"], "orc");

			// The base and battle nodes are dereferenced without a null check, so a monster
			// element needs both. Battlebase is optional: without it the code only warns, and RS,
			// AT, PA and BP are absent from fixedAttribs.
			XmlNode b = rd.SelectSingleNode("base");

			fixedAttribs ["Level"] = XmlTools.tryGetAttributeInt (b.Attributes ["level"], 1);
			baseap = XmlTools.tryGetAttributeInt(b.Attributes["baseap"],3);
			// The monster is immune only when the attribute equals exactly 1.
			immuneMundane = (XmlTools.tryGetAttributeInt(b.Attributes["immunetomundane"])==1);
			mclass = XmlTools.tryGetAttributeInt(b.Attributes["magicclassid"], -1);
			size = XmlTools.tryGetAttributeInt(b.Attributes["size"], 1);
			type = XmlTools.tryGetAttributeInt(b.Attributes["type"]);

			XmlNode bBase = rd.SelectSingleNode ("battlebase");
			if (bBase != null) {
				fixedAttribs ["RS"] = XmlTools.tryGetAttributeInt (bBase.Attributes ["RS"]);
				fixedAttribs ["AT"] = XmlTools.tryGetAttributeInt (bBase.Attributes ["AT"]);
				fixedAttribs ["PA"] = XmlTools.tryGetAttributeInt (bBase.Attributes ["PA"]);
				fixedAttribs ["BP"] = XmlTools.tryGetAttributeInt (bBase.Attributes ["BP"]);
			} else {
				Debug.LogWarning ("failed selecting battlebase for monster " + monsterid);
			}

			// Each child element of attributes becomes a Dice keyed by its element name. One that
			// throws FormatException is skipped with a warning instead of aborting the whole
			// monster.
			foreach (XmlNode r in rd.SelectNodes("attributes/*"))
			{
				try {
					rolledAttribs [r.Name] = new Dice (r);
				} catch (System.FormatException) {
					Debug.LogWarning ("Failed reading rolled Attribute " + r.Name + " of Monster " + monsterid);
				}
			}


			XmlNode bat = rd.SelectSingleNode("battle");
			escapeat = XmlTools.tryGetAttributeInt(bat.Attributes["escape"]);
			numatk =  XmlTools.tryGetAttributeInt(bat.Attributes["numatk"],1);
			numshot =  XmlTools.tryGetAttributeInt(bat.Attributes["numshot"]);
			numthrow =  XmlTools.tryGetAttributeInt(bat.Attributes["numthrow"]);
			damageEffect = XmlTools.tryGetChild (bat, "dmgeffect", "", true);
			// Chance and threshold are read only when a damage effect is named, with defaults 1W6
			// and 5. Otherwise damageEffectChance stays null and damageEffectThres stays 0.
			if (damageEffect != "") {
				damageEffectChance = new Dice (XmlTools.tryGetChild (bat, "dmgeffectchance", "1W6", true));
				damageEffectThres = XmlTools.tryGetChildInt (bat, "dmgeffectthres", 5, true);
			}

			List<string> eff = new List<string> ();
			foreach (XmlNode effNod in rd.SelectNodes("spawneffect/effect")) {
				string s = effNod.InnerText;
				// Empty effect elements are dropped, so effectOnSpawn holds only non-empty names.
				if (!string.IsNullOrEmpty (s)) {
					eff.Add (s);
				}
			}
			effectOnSpawn = eff.ToArray ();

			datk1 = new Dice(bat.SelectSingleNode("dmgatk1")); 
			datk2 = new Dice(bat.SelectSingleNode("dmgatk2")); 
			dshot = new Dice(bat.SelectSingleNode("dmgshot"));
			dthrow = new Dice(bat.SelectSingleNode("dmgthrow")); 
		}			
	}
}//namespace
