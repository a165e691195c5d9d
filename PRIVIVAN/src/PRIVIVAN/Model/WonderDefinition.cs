/*
 * Defines divine wonders read from XML, plus a static repository for character, item and general
 * images. byGodAndState picks candidate wonders from the static repo by god and state and narrows
 * them with checkPossible against the party part. execute then pays the cost out of the god's
 * state and dispatches by type to a private handler, which changes characters and returns a
 * localization key or text. GlobalImgRepo fills in stages: load, possibly on a new thread via
 * loadThreaded, reads raw image bytes and indexes general image paths. init then turns those bytes
 * into Texture2D objects, and the Get methods serve lookups, loading general images lazily; load
 * needs CharacterClass.repo filled first, and init needs load finished.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using UnityEngine;
using System.IO;
using System.Threading;

namespace PRIVIVAN.Model {
	// ======
	// Wonders
	// ======
	public class WonderDefinition {
		/// <summary>
		/// Defaults to 1 when the attribute is absent; unique wonders are recorded per character
		/// under this id through addUniqueWonder and checked with hadUniqueWonder.
		/// </summary>
		public int id {get; private set;}
		public string god {get; private set;}
		public string type {get; private set;}
		public string detail {get; private set;}
		/// <summary>
		/// Stays -1 without a duration child; addEffect then leaves the new effect's start and
		/// duration untouched.
		/// </summary>
		public float duration {get; private set;}
		/// <summary>
		/// Amount added by the modify handlers to an attribute, skill or magic skill; modifyLE
		/// passes it as the third argument of Dice.roll instead.
		/// </summary>
		public int modifier {get; private set;}
		public string loctext {get; private set;}
		/// <summary>
		/// 0 marks a basic wonder that byGodAndState keeps for any state; a higher value drops the
		/// wonder whenever it exceeds the state passed in.
		/// </summary>
		public int threshold {get; private set;}
		public int cost {get; private set;}
		/// <summary>
		/// A missing attribute or the exact text "true" gives true; any other text, "True"
		/// included, gives false.
		/// </summary>
		public bool affectall {get; private set;}
		public bool unique {get; private set;}
		
		/// <summary>
		/// Keyed by god name, with "all" for wonders that carry no god attribute; it must be
		/// assigned before byGodAndState, which dereferences it.
		/// </summary>
		public static Dictionary<string,List<WonderDefinition>> repo;
		
		public WonderDefinition(System.Xml.XmlNode x) {
			god = XmlTools.tryGetAttribute(x.Attributes["god"], "all"); // if not set, it applies to all...
			id = XmlTools.tryGetAttributeInt(x.Attributes["id"], 1, true); // referenced from savegames, Ids SHOULD NOT CHANGE!
			
			type = XmlTools.tryGetChild(x, "type", "none", true);
			detail = XmlTools.tryGetChild(x, "detail", "", true);
			
			duration = XmlTools.tryGetChildFloat(x, "duration", -1, true);
			modifier = XmlTools.tryGetChildInt(x, "modifier", 0, true);
			loctext = XmlTools.tryGetAttribute(x.Attributes["langid"], "wonder_0");
			threshold = XmlTools.tryGetChildInt(x, "threshold", 0, true);
			cost = XmlTools.tryGetChildInt(x, "cost", -1, true);
			
			affectall = XmlTools.tryGetAttribute(x.Attributes["affectall"], "true") == "true";
			unique = XmlTools.tryGetAttribute(x.Attributes["unique"], "false") == "true";
		}
		
		/// <summary>
		/// Builds the candidate list in stages: the "all" wonders first, then the god's own ones
		/// only when wonderChance is 1 or at least a fresh Random.value, then a state filter, a
		/// dead-character shortcut, removal of surplus basic wonders and finally checkPossible.
		/// </summary>
		public static List<WonderDefinition> byGodAndState(string god, int state, PartyPart pp, float wonderChance = 0.05f) {
			List<WonderDefinition> result = new List<WonderDefinition>();
			// first add all "all" wonders
			if (repo.ContainsKey("all"))
					result.AddRange (repo ["all"]);
			
			// .. then the god-specific ones, but only if wonderChance is met..
			if (wonderChance == 1f || wonderChance>=UnityEngine.Random.value) {
				// These two names are looked up under the keys Efferd and Firun instead.
				if (god =="Swafnir")
					god ="Efferd";
				if (god =="Ifirn")
					god ="Firun";
				if (repo.ContainsKey(god))
					result.AddRange(repo[god]);
			}
			
			// filter from chosen set
			int i=0;
			int numbasic=0; // Number of basic (none) wonders..
			// Counts threshold-0 wonders while removing those above state; the index advances only
			// when nothing was removed, so RemoveAt never skips the following entry. Example:
			// thresholds [0, 3, 1] with state 2 leave [0, 1] and numbasic 1.
			while (i<result.Count) {
				if (result[i].threshold == 0) {
					numbasic++;
					i++;
					continue;
				}
				if (result[i].threshold > state) {
					result.RemoveAt(i);
					continue;
				}
				i++;
			}
			
			//wenn ohnmacht, nur resurrect
			bool deadguys = false;
			foreach (var vc in pp.character) {
				if (vc.isDead) {
					deadguys = true;
					break;
				}
			}
			// With anyone dead, only resurrect wonders are offered if the list holds any;
			// otherwise selection goes on as usual.
			if (deadguys) {
				var resurrectWonders = new List<WonderDefinition>();
				foreach (var wd in result) {
					if (wd.type == "resurrect") {
						resurrectWonders.Add(wd);
					}
				}
				if (resurrectWonders.Count > 0) {
					return resurrectWonders;
				}
			}
			
			// if there are other more interesting wonders, remove the "none" ones, if more then 1
			if (numbasic>1 && result.Count>numbasic) {
				i=0;
				while (i<result.Count) {
					WonderDefinition wd = result[i];
					if (wd.threshold == 0 && wd.type == "none") {
						result.RemoveAt(i);
						continue;
					}
					i++;
				}
			}
			
			// Now we need to check whether a wonder can actually do something on this group...
			i=0;
			// Last filter against the party; the returned list can be empty when nothing passes.
			while (i<result.Count) {
				if (!result[i].checkPossible(pp))
					result.RemoveAt(i);
				else
					i++;
			}
			
			return result;
		}
		
		// please avoid adding more wonders here...
		public bool checkPossible(PartyPart pp) {
			if (type == "none") // NO checks for basic wonders
				return true;
			
			// A unique wonder needs at least one character who has not had it yet; this check runs
			// before the type-specific ones below.
			if (unique) {
				bool eligible = false;
				foreach (var cc in pp.character) {
					if (!cc.hadUniqueWonder(id)) {
						eligible = true;
						break;
					}
				}
				if (!eligible)
					return false;
			}
			
			if (type == "resurrect") {
				foreach (var cc in pp.character) {
					if (cc.isDead) {
						return true;
					}
				}
				return false;
			}
			
			if (type =="magicweapon") {
				// Like createMagicWeapon, this check excludes ranged and thrown weapon skills.
				foreach (PlayerCharacter pc in pp.character) {
					if (unique && pc.hadUniqueWonder(id)) {
						continue;
					}
					
					foreach (Item i in pc.inventory.Values) {
						if (i != null && i.slot == Item.EquipType.weapon && !i.isMagical && !i.isBroken
						    && i.baseitem is WeaponDefinition w && w.skill != "schusswaffen" && w.skill != "wurfwaffen") {
							return true;
						}
					}
				}
				return false;
			}
			
			if (type == "addanalys") {
				foreach (PlayerCharacter pc in pp.character) {
					if (pc.canDoMagic && !(unique && pc.hadUniqueWonder(id))) {
						return true;
					}
				}
				return false;
			}
			
			if (type =="heal") {
				foreach (PlayerCharacter pc in pp.character) {
					// Possible when any character's cLE is below LE; the unique flag is not
					// consulted for this type.
					if (pc.attr("cLE") < pc.attr("LE")) {
						return true;
					}
				}
				return false;
			}
			
			if (type == "healsickness") {
				foreach (PlayerCharacter pc in pp.character) {
					if (unique && pc.hadUniqueWonder(id)) {
						continue;
					}
					foreach (DurableEffect de in pc.durableEffect) {
						if (de.type == DurableEffectBase.Type.sickness) {
							return true;
						}
					}
				}
				return false;
			}
			
			if (type == "repairweapon") {
				foreach (var pc in pp.character) {
					foreach (var i in pc.inventory.Values) {
						if (i != null && i.slot == Item.EquipType.weapon && i.isBroken) {
							return true;
						}
					}
				}
				return false;
			}
			
			if (type == "addeffect") {
				foreach (PlayerCharacter pc in pp.character) {
					// Possible when at least one character lacks a durable effect whose intname
					// equals detail.
					bool missing = true;
					foreach (DurableEffect de in pc.durableEffect) {
						if (de.intname == detail) {
							missing = false;
							break;
						}
					}
					if (missing) {
						return true;
					}
				}
				return false;
			}
			
			if (type == "removecurse") {
				foreach (PlayerCharacter pc in pp.character) {
					foreach (DurableEffect de in pc.durableEffect) {
						if (de.type == DurableEffectBase.Type.curse) {
							return true;
						}
					}
				}
				return false;
			}
			
			// Types with no case here, such as feed, modifyattribute, modifyskill, modifyle or
			// modifyskillrahja, pass once the unique test above is met.
			return true;
		}
		
		/// <summary>
		/// Cost is paid before dispatch, so favour is spent even when the chosen branch reports
		/// failure or the type matches no case. A branch that answers with a key gets its text here.
		/// </summary>
		public string execute(Party theparty, GeneralState godstate) {
			// Clamped at 0, so a cost above the current value spends all of it: val 3 with cost 5
			// leaves 0.
			godstate.val = Mathf.Max(0,godstate.val - cost);
			// Basic wonders have no handler and only show their own text.
			if (type == "none")
				return CraftyLocalization.Loca(loctext);
			
			string result="";
			// Every handler works on theparty.ap only.
			PartyPart pp = theparty.ap;
			switch(type) {
			case "feed":
				result = Feed(pp);
				break;

			case "resurrect":
				result = Resurrect(pp, godstate);
				break;
				
			case "modifyattribute":
				result = modifyAttribute(pp);
				break;
			
			case "removecurse":
				result = removeCurse(pp);
				break;
				
			case "modifyskill":
				result = modifySkill(pp);
				break;
				
			case "addeffect":
				result = addEffect(pp, theparty.currentTime);
				break;
				
			case "magicweapon":
				result = createMagicWeapon(pp);
				break;
				
			case "modifyle":
				result = modifyLE(pp);
				break;
				
			case "addanalys":
				result = addAnalys(pp);
				break;
				
			case "heal":
				result = Heal(pp);
				break;
				
			case "healsickness":
				result = healSickness(pp);
				break;
				
			case "repairweapon":
				result = repairWeapon(pp);
				break;
				
			case "modifyskillrahja":
				result = modifySkillRahja(pp);
				break;
				
			default:
				break;
			}
			return CraftyLocalization.Loca(result);
		}
		
		/// <summary>
		/// Calls modifyHunger and modifyThirst with -100 for every character, with no unique or
		/// affectall check.
		/// </summary>
		string Feed(PartyPart p) {
			foreach(var pc in p.character) {
				pc.modifyHunger(-100);
				pc.modifyThirst(-100);
			}
			return loctext;
		}
		
		/// <summary>
		/// Revives only the first dead character in list order: cLE is set to 5, and the dying and
		/// dead effects are removed. The text receives the localized "text_" plus sval of the god
		/// state and the character's short name.
		/// </summary>
		string Resurrect(PartyPart p,GeneralState godstate) {
			foreach (var pc in p.character) {
				if (pc.isDead) {
					pc.attribs["cLE"].val = 5;
					pc.removeDurableEffect("dying");
					pc.removeDurableEffect("dead");
					return CraftyLocalization.Loca(
						loctext, new object[] {
							CraftyLocalization.Loca("text_"+godstate.sval),
							pc.shortname
						}
					);
				}
			}
			// Returned as a key; execute gives it its text.
			return "failed_resurrect_nobody_dead";
		}
		
		/// <summary>
		/// Single mode picks the eligible character with the lowest value of attribute detail.
		/// Starting at 99 means only values below 99 qualify, and because the test is strict, ties
		/// go to the first in list order. Example: values 12, 9, 9 pick the second character.
		/// </summary>
		string modifyAttribute(PartyPart p) {
			if (!affectall) {
				// 1. Find weakest character not affected by wonder
				int lowest = 99;
				PlayerCharacter chosenone = null;
				for(int i=0;i<p.character.Count;i++) {
					if (p.character[i].attr(detail) < lowest) {
						if (!unique || !p.character[i].hadUniqueWonder(id)) {
							chosenone = p.character[i];
							lowest = p.character[i].attr(detail);
						}
					}
				}
				// modify attribute
				chosenone.attribs[detail].val += modifier;
				
				if (unique)
					chosenone.addUniqueWonder(id);
				
				return CraftyLocalization.Loca(
					loctext, chosenone.shortname
				);
			} else {
				// All affected
				foreach(var pc in p.character) {
					if (!unique || !pc.hadUniqueWonder(id)) {
						pc.attribs[detail].val += modifier;
						if (unique)
							pc.addUniqueWonder(id);
					}
				}
				return loctext;
			}
		}
		
		/// <summary>
		/// Single mode takes the first curse of the first cursed character in list order and
		/// removes that object from the character's effect list.
		/// </summary>
		string removeCurse(PartyPart p) {
			if (!affectall) {
				// scan for curse
				PlayerCharacter chosenone = null;
				DurableEffect curseEffect = null;
				foreach(var pc in p.character) {
					foreach(var de in pc.durableEffect) {
						if (de.type == DurableEffectBase.Type.curse) {
							chosenone = pc;
							curseEffect = de;
							break;
						}
					}
					if (chosenone != null)
						break;
				}
				chosenone.effect.Remove(curseEffect);
				return CraftyLocalization.Loca(
					loctext, chosenone.shortname
				);
			} else {
				// All mode walks the effect list, skips entries that are not DurableEffect and
				// removes every curse; the index advances only when nothing was removed.
				foreach (var pc in p.character) {
					int i=0;
					while (i<pc.effect.Count) {
						if (!(pc.effect[i] is DurableEffect)) {
							i++;
							continue;
						}
						if ((pc.effect[i] as DurableEffect).type == DurableEffectBase.Type.curse)
							pc.effect.RemoveAt(i);
						else
							i++;
					}
				}
				return loctext;
			}
		}
		
		/// <summary>
		/// One template effect named detail is built first; with a duration other than -1 it starts
		/// at currenttime and lasts duration.
		/// </summary>
		string addEffect(PartyPart p, float currenttime) {
			DurableEffect de = new DurableEffect(detail, null);
			if (this.duration != -1) {
				de.effectStart = currenttime;
				de.effectDuration = duration;
			}
			if (!affectall) {
				// scan for character w/o effect
				PlayerCharacter chosenone;
				bool foundone = false;
				// Up to 50 random draws look for a character without the effect; draws may repeat,
				// so 50 draws do not guarantee a hit. If none is found, the failure key with
				// detail appended is returned.
				int triesLeft = 50;
				do { 
					triesLeft--;
					chosenone = p.character[UnityEngine.Random.Range(0, p.character.Count)];
					if (!chosenone.hasDurableEffect(detail))
						foundone = true;
				} while (!foundone && triesLeft>0);
				
				if (!foundone) {
					return "failed_effect_everybody_has_"+detail;
				}
				de.pc = chosenone; // Set pc AFTER that thing above..
				chosenone.effect.Add(de);
				return CraftyLocalization.Loca(loctext, chosenone.shortname);
			} else {
				foreach(var pc in p.character) {
					// Each character gets a new DurableEffect built from the template; the
					// template itself is never added in this mode, and affectall ignores unique.
					pc.effect.Add(new DurableEffect(de));
				}
				return loctext;
			}
		}
		
		/// <summary>
		/// Collects every intact, non-magical weapon outside the two excluded skills from
		/// characters still eligible, remembering the owner index, then marks one random pick
		/// magical. This collection does not test the item slot as checkPossible does.
		/// </summary>
		string createMagicWeapon(PartyPart p) {
			List<ItemSet.ItemEntry> items = new List<ItemSet.ItemEntry>();
			for (int i=0;i<p.character.Count;i++) {
				PlayerCharacter pc = p.character[i];
				if (unique && pc.hadUniqueWonder(id))
					continue;
				
				foreach (var it in pc.inventory.Values) {
					if (it == null)
						continue;
					
					var w = it.baseitem as WeaponDefinition;
					if (it != null && w != null && !it.isBroken && !it.isMagical &&
					    w.skill != "schusswaffen" // Nicht Schusswaffen
					    & w.skill != "wurfwaffen" // und auch nicht Wurfwaffen verzaubern
					  ) {
						ItemSet.ItemEntry ie = new ItemSet.ItemEntry();
						ie.originpc = i;
						ie.item = it;
						items.Add(ie);
					}
				}
			}
			// Unity's integer Random.Range excludes the upper bound, so every index from 0 to
			// Count-1 can be drawn.
			ItemSet.ItemEntry choice = items[UnityEngine.Random.Range(0,items.Count)];
			choice.item.isMagical = true;
			
			if (unique)
				p.character[choice.originpc].addUniqueWonder(id);
			
			return CraftyLocalization.Loca(loctext, choice.item.name, p.character[choice.originpc].shortname);
		}
		
		/// <summary>
		/// Raises LE, not cLE, by Dice.roll(6, 0, modifier). Single mode redraws at random until it
		/// finds a character without the unique wonder, while all mode rolls separately for each
		/// eligible character.
		/// </summary>
		string modifyLE(PartyPart p) {
			if (!affectall) {
				PlayerCharacter chosenone;
				chosenone = p.character[UnityEngine.Random.Range(0, p.character.Count)];
				
				while (unique && chosenone.hadUniqueWonder(id))
					chosenone = p.character[UnityEngine.Random.Range(0, p.character.Count)];
				
				if (unique)
					chosenone.addUniqueWonder(id);
				
				int val = Dice.roll(6, 0, modifier);
				chosenone.attribs["LE"].val += val;
				return CraftyLocalization.Loca(loctext, chosenone.shortname, val);
			} else {
				foreach(var pc in p.character) {
					if (!unique || !pc.hadUniqueWonder(id)) {
						pc.attribs["LE"].val += Dice.roll(6, 0, modifier);
						if (unique)
							pc.addUniqueWonder(id);
					}
				}
				return loctext;
			}
		}
		
		/// <summary>
		/// Only characters with canDoMagic are candidates; a "magician" class gains modifier in
		/// analues, and any other caster gains it in odemarcanum.
		/// </summary>
		string addAnalys(PartyPart p) {
			if (!affectall) {
				// make a list of ma/de
				List<PlayerCharacter> mades = new List<PlayerCharacter>();
				foreach (var pc in p.character) {
					if (pc.canDoMagic) {
						mades.Add(pc);
					}
				}
				PlayerCharacter chosenone;
				// Rerolls draw from the spellcasters too; checkPossible has found one who may
				// still receive the wonder.
				chosenone = mades[UnityEngine.Random.Range(0,mades.Count)];
				
				while (unique && chosenone.hadUniqueWonder(id))
					chosenone = mades[UnityEngine.Random.Range(0, mades.Count)];
				
				if (unique)
					chosenone.addUniqueWonder(id);
				
				if (chosenone.klasse.cclass == "magician")
					chosenone.magicskills["analues"].val += modifier;
				else
					chosenone.magicskills["odemarcanum"].val += modifier;
				
				return CraftyLocalization.Loca(loctext, chosenone.shortname);
			} else {
				foreach(var pc in p.character) {
					if (!pc.canDoMagic)
						continue;
					
					if (!unique || !pc.hadUniqueWonder(id)) {
						if (pc.klasse.cclass == "magician")
							pc.magicskills["analues"].val += modifier;
						else
							pc.magicskills["odemarcanum"].val += modifier;
						
						if (unique)
							pc.addUniqueWonder(id);
					}
				}
				return loctext;
			}
		}
		
		/// <summary>
		/// Heals every eligible character by the full LE value through healDamage and strips
		/// sickness and poison effects; affectall is not consulted.
		/// </summary>
		string Heal(PartyPart p) {
			// heal the whole group...
			foreach (var pc in p.character) {
				if (unique && pc.hadUniqueWonder(id))
					continue;
				
				pc.healDamage(pc.attribs["LE"].val, false, false);
				pc.removeDurableEffectByType(DurableEffectBase.Type.sickness);
				pc.removeDurableEffectByType(DurableEffectBase.Type.poison);
				if (unique)
					pc.addUniqueWonder(id);
			}
			return loctext;
		}
		
		/// <summary>
		/// Single mode takes the first eligible character in list order who has a sickness effect
		/// and removes both sickness and poison from them.
		/// </summary>
		string healSickness(PartyPart p) {
			if (!affectall) {
				// scan for sickness
				PlayerCharacter chosenone = null;
				foreach(var pc in p.character) {
					foreach(var de in pc.durableEffect) {
						if (de.type == DurableEffectBase.Type.sickness) {
							if (!unique || !pc.hadUniqueWonder(id)) {
								chosenone = pc;
								break;
							}
						}
					}
					if (chosenone != null)
						break;
				}
				chosenone.removeDurableEffectByType(DurableEffectBase.Type.sickness);
				chosenone.removeDurableEffectByType(DurableEffectBase.Type.poison);
				if (unique)
					chosenone.addUniqueWonder(id);
				
				return CraftyLocalization.Loca(
					loctext, chosenone.shortname
				);
			} else {
				// All mode clears sickness and poison from each eligible character and records the
				// unique wonder even on characters that had neither.
				foreach(var pc in p.character) {
					if (!unique || !pc.hadUniqueWonder(id)) {
						pc.removeDurableEffectByType(DurableEffectBase.Type.sickness);
						pc.removeDurableEffectByType(DurableEffectBase.Type.poison);
						if (unique)
							pc.addUniqueWonder(id);
					}
				}
				return loctext;
			}
		}
		
		/// <summary>
		/// Candidates are broken items whose base is a WeaponDefinition, in any slot; the repair
		/// only clears isBroken.
		/// </summary>
		string repairWeapon(PartyPart p) {
			if (!affectall) {
				// make a list of weapons that can be repaired (we bring it back to original, not just improved h)
				List<ItemSet.ItemEntry> items = new List<ItemSet.ItemEntry>();
				for(int j=0;j<p.character.Count;j++) {
					PlayerCharacter pc = p.character[j];
					if (unique && pc.hadUniqueWonder(id))
						continue;
					
					foreach(var it in pc.inventory.Values) {
						if (it != null && it.baseitem is WeaponDefinition && it.isBroken) {
							ItemSet.ItemEntry ie = new ItemSet.ItemEntry();
							ie.originpc = j;
							ie.item = it;
							items.Add(ie);
						}
					}
				}
				// randomly select one, if any
				ItemSet.ItemEntry choice = items[UnityEngine.Random.Range(0,items.Count)];
				if (unique)
					p.character[choice.originpc].addUniqueWonder(id);
				choice.item.isBroken = false;
				return CraftyLocalization.Loca(loctext, choice.item.name, p.character[choice.originpc].shortname);
			} else {
				// repair every broken weapon
				foreach (var pc in p.character) {
					if (unique && pc.hadUniqueWonder(id))
						continue;
					
					foreach(var it in pc.inventory.Values) {
						if (it != null && it.baseitem is WeaponDefinition && it.isBroken) {
							it.isBroken = false;
						}
					}
					if (unique)
						pc.addUniqueWonder(id);
				}
				return loctext;
			}
		}
		
		/// <summary>
		/// Searches skills, then weaponskills, then magicskills for detail and raises the first
		/// match only. An unknown name is only logged, yet the unique wonder is still recorded.
		/// </summary>
		void executeModifySkill(PlayerCharacter chosenone) {
			if (chosenone.skills.ContainsKey(detail)) {
				chosenone.skills[detail].val += modifier;
			} else if (chosenone.weaponskills.ContainsKey(detail)) {
				chosenone.weaponskills[detail].val += modifier;
			} else if (chosenone.magicskills.ContainsKey(detail)) {
				chosenone.magicskills[detail].val += modifier;
			} else {
				MCPIF.LogDiceroll("Unknown Talent/Spell '"+detail+"'");
			}
			
			if (unique)
				chosenone.addUniqueWonder(id);
		}
		
		// Ergebnis: (modifier) Punkte in eine bestimmte Fertigkeit erhalten
		string modifySkill(PartyPart p) {
			if (!affectall) {
				// execute only for one
				bool remaining = false;
				for (int i=0;i<p.character.Count;i++) {
					// This test ignores the unique flag, so it also bails out for a wonder that is
					// not unique when every character has the id recorded.
					if (!p.character[i].hadUniqueWonder(id)) {
						remaining = true;
						break;
					}
				}
				if (!remaining) {
					MCPIF.LogError("Everybody in the party already had this wonder, bailing out");
					// The bail-out still returns text, naming the first character.
					return CraftyLocalization.Loca(loctext, p.character[0].shortname);
				}
				
				PlayerCharacter chosenone = p.character[UnityEngine.Random.Range(0,p.character.Count)];
				while (this.unique && chosenone.hadUniqueWonder(id))
					chosenone = p.character[UnityEngine.Random.Range(0, p.character.Count)];
				
				executeModifySkill(chosenone);
				return CraftyLocalization.Loca(loctext, chosenone.shortname);
				
			} else {
				// execute multiple times
				foreach(var pc in p.character) {
					if (!unique || !pc.hadUniqueWonder(id))
						executeModifySkill(pc);
				}
				return loctext;
			}
		}
		
		/// <summary>
		/// Raises both tanzen and betoeren by modifier, indexing those skill keys directly;
		/// character selection works as in modifySkill.
		/// </summary>
		string modifySkillRahja(PartyPart p) {
			// Only help the chosen one
			if (!affectall) {
				//execute only for one
				PlayerCharacter chosenone = p.character[UnityEngine.Random.Range(0,p.character.Count)];
				while (this.unique && chosenone.hadUniqueWonder(id))
					chosenone = p.character[UnityEngine.Random.Range(0, p.character.Count)];
				
				chosenone.skills["tanzen"].val += modifier;
				chosenone.skills["betoeren"].val += modifier;
				
				if (unique)
					chosenone.addUniqueWonder(id);
				return CraftyLocalization.Loca(loctext, chosenone.shortname);
			} else {
				// execute multiple times
				foreach(var pc in p.character) {
					if (!unique || !pc.hadUniqueWonder(id)) {
						pc.skills["tanzen"].val += modifier;
						pc.skills["betoeren"].val += modifier;
						if (unique)
							pc.addUniqueWonder(id);
					}
				}
				return loctext;
			}
		}
	}
	
	// ======
	// ImageRepository
	// ======
	public class GlobalImgRepo {
		public class ImageTex {
			public UnityEngine.Texture2D tex;
			public string name;
			
			public ImageTex(UnityEngine.Texture2D t, string n) {
				tex = t;
				name = n;
			}
		}
		/// <summary>
		/// General image entry: load fills only the path, and Get(name) reads the file on first
		/// request, setting ready on success or fail on error so that file is not read again.
		/// </summary>
		public class LazyTex {
			public Texture2D tex;
			public string path;
			public bool ready;
			public bool fail; // Load failed, never repeat it on each start...
			public LazyTex(string n) {
				tex = null;
				path = n;
				ready = false;
				fail = false;
			}
		}
		/// <summary>
		/// Filled by init from the byte tables. Character images are keyed by file name, with
		/// custom ones prefixed "user_", while item images are keyed by file name without
		/// extension.
		/// </summary>
		public static Dictionary<string, Texture2D> charimgm,charimgw, monsterimg, itemimg;
		public static Dictionary<string, LazyTex> generalimg;
		/// <summary>
		/// Raw file bytes gathered by load, possibly on a worker thread, so that init can build
		/// textures from them later.
		/// </summary>
		private static Dictionary<string, byte[]> loaderm, loaderw, loaderitm;
		
		/// <summary>
		/// initialized stops init from running twice; ready turns true only at the end of load and
		/// gates Contains and ContainsItem.
		/// </summary>
		private static bool initialized=false;
		private static bool ready = false;
		public static bool isReady {
			get { return ready; }
		}
		public static StringBuilder log;

		/// <summary>
		/// Both flags are reset first, so isReady stays false until this load finishes and init
		/// rebuilds the textures again.
		/// </summary>
		public static void loadThreaded() {
			initialized = false;
			ready = false;
			new System.Threading.Thread(load).Start();
		}
		
		// Searches recursively from a path down, files ending with .png or .jpg/jpeg
		private static string[] SubdirImageSearch(string sDir)
		{
			// Backslashes become slashes, so names derived from these paths use '/'. An error
			// inside one directory logs a warning and keeps the files collected before it.
			List<string> files = new List<string>();
			
			if (System.IO.Directory.Exists(sDir))
			{
				try {
					foreach (string f in System.IO.Directory.GetFiles(sDir))
					{
						string lf = f.ToLower();
						if (lf.EndsWith (".png") || lf.EndsWith (".jpg") || lf.EndsWith (".jpeg"))
							files.Add (f.Replace('\\','/'));
					}
					
					foreach (string d in System.IO.Directory.GetDirectories(sDir))
					{
						files.AddRange (SubdirImageSearch(d));
					}
				} catch (Exception e) {
					Debug.LogWarning ("Failed loading Image Directory " + sDir + ": "+e.Message);
				}
			}
			return files.ToArray();
		}
		
		public static void load() {
			ready = false;
			if (CharacterClass.repo == null)
				throw new System.NotSupportedException("Need CharacterClass repo BEFORE loading images");
			loaderm = new Dictionary<string, byte[]>(20); // Specify Esttimated Capacity so we dont need resizing it once or twice
			loaderw = new Dictionary<string, byte[]>(20);
			log = new StringBuilder();
			int loaded = 0;
			
			// Collect all images that are already defined and need to be loaded
			foreach (var cc in CharacterClass.repo.Values) {
				// Class image names are read from CharImagePath; a name already loaded for the
				// same gender is skipped, so one shared by several classes is read once.
				foreach (Gender g in cc.charimgs.Keys) {
					var t = (g == Gender.m) ? loaderm : loaderw;
					foreach (string png in cc.charimgs[g]) {
						if (t.ContainsKey(png))
							continue;
						string path = GlobalSettings.CharImagePath + png;
						try {
							byte[] bytes = System.IO.File.ReadAllBytes(path);
							t.Add(png, bytes);
							loaded++;
						} catch (Exception e) {
							log.AppendLine ("ERROR: loading file "+path+": "+e.Message);
						}
					}
				}
			}
			// Also collect images in the CharImageCustomPath and from content packages and load them as user_ images...
			List<string> cipaths = new List<string>();
			// Custom and content package images are all keyed "user_" plus file name, so a later
			// file with the same name replaces an earlier one through the indexer.
			cipaths.AddRange (System.IO.Directory.GetFiles(GlobalSettings.CharImageCustomPath, "*.png"));
			cipaths.AddRange (System.IO.Directory.GetFiles(GlobalSettings.CharImageCustomPath, "*.jpg"));
			cipaths.AddRange (System.IO.Directory.GetFiles(GlobalSettings.CharImageCustomPath, "*.jpeg"));
			cipaths.AddRange (ContentInfoLoader.Instance.GetCharimageList());
			foreach (string path in cipaths) {
				var fn = "user_"+System.IO.Path.GetFileName(path);
				bool undefined = false;
				// A name holding neither "_m" nor "_w" is registered for both genders. The test
				// applies to the file name after the "user_" prefix, so any "_m" or "_w" in it counts.
				if (fn.IndexOf("_m", 5, StringComparison.Ordinal) < 0 && fn.IndexOf("_w", 5, StringComparison.Ordinal) < 0)
					undefined = true;
				
				// Example: "user_knight_m.png" goes to loaderm, "user_elf_w.png" to loaderw and
				// "user_face.png" to both; a name holding both "_m" and "_w" goes to loaderm.
				var t = undefined ? loaderw : (fn.IndexOf("_m", 5, StringComparison.Ordinal) >= 0 ? loaderm : loaderw);
				try {
					byte[] bytes = System.IO.File.ReadAllBytes(path);
					loaded++;
					t[fn] = bytes;
					if (undefined)
						loaderm[fn] = bytes;
					log.AppendFormat("loading characterimage file {0} from {1}\n",fn,path);
				} catch(Exception e) {
					log.AppendFormat("ERROR: loading user file {0}: {1}\n",path,e.Message);
				}
			}
			log.AppendFormat ("Loaded {0} CharImages successfully\n", loaded);
			
			// Item images are keyed by file name without extension; an existing key is overwritten
			// by a later file.
			string[] itemimages = ContentInfoLoader.Instance.GetItemimageList();
			loaderitm = new Dictionary<string, byte[]>();
			if (itemimages.Length > 0) {
				loaded = 0;
				foreach(string path in itemimages) {
					var fn = System.IO.Path.GetFileNameWithoutExtension(path);
					try {
						byte[] bytes = System.IO.File.ReadAllBytes(path);
						loaded++;
						loaderitm[fn] = bytes;
					} catch(Exception e) {
						log.AppendLine("ERROR: loading user itemimagefile "+path+": "+e.Message);
					}
				}
				log.AppendLine("Loaded "+loaded+" ItemImages successfully");
			} else {
				log.AppendLine("No Itemimages to load");
			}
			
			// Look for possible GeneralIMG directories
			generalimg = new Dictionary<string,LazyTex>();
			log.AppendLine("======");
			string[] gimgPath = ContentInfoLoader.Instance.GetGeneralImageFolderList();
			log.AppendFormat("Got {0} generalimg directories\n", gimgPath.Length);
			foreach (string imgpath in gimgPath) {
				string[] files = SubdirImageSearch(imgpath);
				log.AppendFormat("Got {0} images from base directory {1}\n", files.Length, imgpath);
				foreach(string file in files) {
					// The key is the path below the base directory without extension: base
					// "base/img" and file "base/img/charimgm/a.png" give "charimgm/a", the form
					// Get(name, gender) falls back to.
					var name = file.Substring(imgpath.Length+1);
					name = name.Substring(0, name.LastIndexOf('.'));
					generalimg[name] = new LazyTex(file);
					log.AppendFormat("  Adding image with name {0} and filepath {1}\n", name, file);
				}
			}
			
			ready = true;
		}
				
		/// <summary>
		/// Builds textures from the byte tables, so load must have completed; a second call returns
		/// at once. Each image that fails is logged and skipped, and LoadImage replaces the initial
		/// size with that of the image.
		/// </summary>
		public static void init() {
			if (initialized)
				return;
			initialized = true;
			
			charimgm = new Dictionary<string,Texture2D>(loaderm.Count);
			charimgw = new Dictionary<string,Texture2D>(loaderw.Count);
			itemimg = new Dictionary<string,Texture2D>(loaderitm.Count);
			
			foreach (var kv in loaderm) {
				try {
					var t = new Texture2D(256,256); // try avoid allocation wit-in OnGUI, thats why we do this stuff at startup..
					t.LoadImage(kv.Value);
					charimgm.Add(kv.Key, t);
					log.AppendLine("Male Character Image "+kv.Key+" now available");
				} catch (Exception e) {
					log.AppendLine("ERROR loading "+kv.Key+": "+e.Message);
				}
			}
			foreach (var kv in loaderw) {
				try {
					var t = new Texture2D(256,256);
					t.LoadImage(kv.Value);
					charimgw.Add(kv.Key, t);
					log.AppendLine("Female Character Image "+kv.Key+" now available");
				} catch (Exception e) {
					log.AppendLine("ERROR loading "+kv.Key+": "+e.Message);
				}
			}
			foreach (var kv in loaderitm) {
				try {
					var t = new Texture2D(64,64);
					t.LoadImage(kv.Value);
					itemimg.Add (kv.Key, t);
					log.AppendLine("ItemImage "+kv.Key+" now available");
				} catch (Exception e) {
					log.AppendLine("ERROR loading Item "+kv.Key+": "+e.Message);
				}
			}
			// Do not try loading generalimg any more ....
		}
		
		// Suche: CharImages, die von Charactkasse erlaubt sind und deren Gender passt
		public static List<string> getClassTextures(CharacterClass cc, Gender g) {
			// Returns names in the gender's texture table that the class allows or that start with
			// "user_", then allowed names found in generalimg under the gender folder prefix. A
			// name present in both places appears twice.
			Dictionary<string,Texture2D> d = (g == Gender.m) ? charimgm : charimgw;
			string dpref = (g == Gender.m ? "charimgm/" : "charimgw/");
			List<string> allowed = cc.charimgs[g];
			List<string> res = new List<string>();
			foreach(string file in d.Keys) {
				if (allowed.Contains(file) || file.Substring(0,5) == "user_")
					res.Add(file);
			}
			foreach(string file in allowed) {
				string key = dpref + file;
				if (generalimg.ContainsKey(key))
					res.Add(file);
			}
			return res;
		}
		
		// returns true if image "name" is available and suitable for gender g
		public static bool Contains(string name, Gender g) {
			// Returns false until load has finished, and logs a warning when the name is missing
			// from the gender's table.
			if (!isReady)
				return false;
			bool res = false;
			if (g == Gender.w) {
				res = charimgw.ContainsKey(name);
			} else {
				res = charimgm.ContainsKey(name);
			}
			
			if (!res)
				UnityEngine.Debug.LogWarning ("IMGREPO: did NOT find Character Image "+name+" for gender "+g.ToString()+" in global Image Repository");
			return res;
		}
		
		public static bool ContainsItem(string name) {
			if (!isReady)
				return false;
			return itemimg.ContainsKey(name);
		}
		
		public static Texture2D Get(string name, Gender g) {
			// On a miss, the name is retried in generalimg under "charimgw/" or "charimgm/", and
			// that lookup ends in Resources.Load if it is not found there either.
			if (!Contains(name,g)) {
				//Fallback for migration to generalimg....
				if (g == Gender.w)
					return Get("charimgw/"+name, false);
				else
					return Get("charimgm/"+name, false);
			}
			if (g == Gender.w) {
				return charimgw[name];
			} else {
				return charimgm[name];
			}
		}
		
		public static Texture2D GetItem(string name) {
			if (!ContainsItem(name))
				return new Texture2D(64,64); // prevent errors and outer breakdown
			return itemimg[name];
		}
		
		/// <summary>
		/// The first request for a general image reads its file, and later requests return the
		/// cached texture. An entry that failed once, and any name unknown to generalimg, go to
		/// Resources.Load instead, whose cast gives null when nothing matches.
		/// </summary>
		public static Texture2D Get(string name, bool debuglog=false) {
			if (generalimg != null && generalimg.ContainsKey(name) && !generalimg[name].fail) {
				if (debuglog)
					Debug.Log ("IMGREPO: GeneralIMG contains "+name+", trying to load");
				var l = generalimg[name];
				if (l.ready) {
					if (debuglog)
						Debug.Log ("IMGREPO: Image already loaded, returning");
					return l.tex;
				}
				try {
					if (debuglog)
						Debug.Log ("IMGREPO: Image not loaded yet, loading "+l.path);
					// Starts as a 2x2 texture that LoadImage resizes to the image; if reading
					// fails, fail is set and the method falls through to Resources.Load.
					l.tex = new Texture2D(2,2);
					byte[] png = System.IO.File.ReadAllBytes(l.path);
					l.tex.LoadImage(png);
					l.ready = true;
					return l.tex;
				} catch (Exception e) {
					if (debuglog)
						Debug.Log("IMGREPO: Loading "+l.path+ " failed with Exception "+e.Message);
					l.fail = true;
				}
			} else {
				if (debuglog)
					Debug.Log ("IMGREPO: GeneralIMG DOES NOT contain "+name+", falling back to Resources.Load");
			}
			return Resources.Load(name, typeof(Texture2D)) as Texture2D;
		}
	}
}
