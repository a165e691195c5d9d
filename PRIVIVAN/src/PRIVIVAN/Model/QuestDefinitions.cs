/*
 * Loads quest definitions from XML into a shared static dictionary and collects their house and
 * tip triggers into static lists that are queried when a town, building or tavern is checked. The
 * loader first recreates the dictionary and both trigger lists, then adds each parsed quest by id.
 * initGlobalTriggers must run after loading to fill the trigger lists, and cleanupTriggers uses
 * saved quest states to drop triggers that can no longer fire. getHouseTriggers matches triggers
 * by town, building type and house id with "any" as wildcard, checks the quest's current step,
 * rolls for chance and sorts generic triggers before specific ones.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml;

namespace PRIVIVAN.Model {
	public class QuestDefinitionLoader : AbstractSettingsLoader
	{
		protected override string DataFile
		{
			get { return "quests.xml"; }
		}

		protected override string RootNode
		{
			get {
                return "quests";
			}
		}

		/// <summary>
		/// Recreates the static collections, so initGlobalTriggers and the lookups need this to
		/// have run.
		/// </summary>
		protected override void OnInitializeLoading()
		{
			QuestDefinition.quest = new Dictionary<string, QuestDefinition>();
			QuestDefinition.trigger = new List<QuestDefinition.HouseTrigger>();
			QuestDefinition.alltiptriggers = new List<QuestDefinition.TipTrigger>();
		}

		protected override void OnLoadIncremental(ContentType contentType, XmlNode root, string fullFilePath)
		{
			foreach (XmlNode n in root.SelectNodes("quest")) {
				QuestDefinition t = new QuestDefinition(n);
				AddIncremental(QuestDefinition.quest, t.id, t, contentType, fullFilePath);
			}
		}

		protected override void OnFinalizeLoading()
		{
			Debug.Log("Read "+QuestDefinition.quest.Count+" Quests");
		}
	}




	public class QuestDefinition {

		public static Dictionary<string, QuestDefinition> quest;
		public string id;
		public string category;
		public string caption;
		public bool canAskTavern;
		public bool canMeetTavern;
		public bool isFemale;
		public bool preventCleanupTriggers;
		public List<HouseTrigger> housetrigger;
        public List<TipTrigger> tiptrigger;
		public List<QuestStep> steps;
		public int cstep;

		public static List<HouseTrigger> trigger;
		public static List<TipTrigger> alltiptriggers;

		/// <summary>
		/// Rebuilds both lists from every loaded quest and needs the collections set up by the
		/// loader.
		/// </summary>
		public static void initGlobalTriggers()
		{
			trigger.Clear();
			alltiptriggers.Clear();
			foreach (QuestDefinition q in quest.Values) {
				foreach (HouseTrigger h in q.housetrigger)
					trigger.Add(h);
				foreach (TipTrigger tip in q.tiptrigger)
					alltiptriggers.Add(tip);
			}
        }

        /// <summary>
        /// A house trigger is dropped once its quest is past the trigger's step, unless the quest
        /// keeps its triggers. A tip trigger is dropped as soon as its quest has any saved state.
        /// The index only advances when nothing was removed, so the element shifted into place is
        /// still checked.
        /// </summary>
        public static void cleanupTriggers(SerializableStringDictionary<QuestState> queststate)
        {
            int i = 0;
            while (i < trigger.Count)
            {
				if (queststate.ContainsKey(trigger[i].triggers) && queststate[trigger[i].triggers].step > trigger[i].atstep && !quest[trigger[i].triggers].preventCleanupTriggers)
                {
                    trigger.RemoveAt(i);
                } else
                {
                    i++;
                }
            }
            i = 0;
            while (i < alltiptriggers.Count)
            {
                if (queststate.ContainsKey(alltiptriggers[i].triggers))
                {
                    alltiptriggers.RemoveAt(i);
                } else
                {
                    i++;
                }
            }
        }

        /// <summary>
        /// Town, type and house id each match exactly or through "any". The default house id ""
        /// only matches triggers with "any" or an empty id. A trigger also needs its quest at
        /// exactly the trigger's step.
        /// </summary>
        public static HouseTrigger[] getHouseTriggers(string house, string name, string houseid ="", bool immediate = false) {
			
			List<HouseTrigger> ret = new List<HouseTrigger>();
			string s = "Checking Housetriggers for "+house+"/"+name+"/"+houseid+"\n";
			
			foreach(HouseTrigger h in trigger) {
				if(h.town=="any" || h.town==name) {
					if(h.type=="any" || h.type==house) {
						if(h.houseid=="any" || h.houseid==houseid) {
							s+="getHouseTrigger: Checking trigger "+h.triggers+" "+h.atstep+" "+h.atchance+" "+h.script;
							QuestState q = MCPIF.cp.getQuestState(h.triggers);
							if(h.atstep == q.step) {
								s+= "\ncorrect step, checking chance";
								// A chance above 100 marks an immediate-only trigger, returned
								// only when immediate is requested, and normal checks skip it.
								if(immediate && h.atchance>100) {
									s+="\nAtChance > 100 and Immediate only, found one";
									ret.Add(h);
								} else if(!immediate && h.atchance<=100) {
									// Range(0,100) gives 0 to 99, so a chance of 30 hits on 0 to
									// 29, 30 percent. A chance of 100 needs no roll.
									int d = h.atchance<100 ? UnityEngine.Random.Range(0,100) : 0;
									if(h.atchance==100 || d<h.atchance) {
										s+="\nChance met or atchance == 100, found one";
										ret.Add(h);
									} else {
										s+="\nChanceroll missed with "+d;
									}
								} else if(immediate) {
									s+="\nOnly looking for immediate events";
								} else if(h.atchance>100) {
									s+="\nNot including atchance > 100 in nonimmediate Checks";
								}
							} else {
								s+= "\nnot at the right step";
							}
							s+="\n";
						} else {
							s+= "No match for Quest "+h.triggers+" with props "+h.town+"/"+h.type+"/"+h.houseid+"\n";
						}
					} else {
						s+= "No match for Quest "+h.triggers+" with props "+h.town+"/"+h.type+"/"+h.houseid+"\n";
					}
				} else {
					s+= "No match for Quest "+h.triggers+" with props "+h.town+"/"+h.type+"/"+h.houseid+"\n";
				}
			}
			UnityEngine.Debug.Log(s);
			// Entries whose house id, then type, then town is "any" sort ahead of ones with a
			// specific value.
			ret.Sort( 
				(ht1, ht2) => 
					(ht1.houseid=="any" && ht1.houseid!=ht2.houseid ? -1 :
						(ht2.houseid=="any" && ht1.houseid!=ht2.houseid ? 1 :
							(ht1.type=="any" && ht1.type!=ht2.type ? -1 :
		 						(ht2.type=="any" && ht1.type!=ht2.type ? 1 :
									(ht1.town=="any" && ht1.town!=ht2.town ? -1 :
   										(ht2.town=="any" && ht1.town!=ht2.town ? 1 : 0)))))));
				
			return ret.ToArray();
		}

		/// <summary>
		/// Checks each building type in turn as a non-immediate check without house id and
		/// concatenates the results.
		/// </summary>
		public static HouseTrigger[] getHouseTriggers(string[] house, string name) {
			List<HouseTrigger> ret = new List<HouseTrigger>();
			foreach(string h in house) {
				ret.AddRange(getHouseTriggers(h, name));
			}
			return ret.ToArray();
		}

		/// <summary>
		/// Only an exact town match counts, so the default "any" is not a wildcard here.
		/// </summary>
		public static TipTrigger[] getTipTriggers(string name) {
			List<TipTrigger> ret = new List<TipTrigger>();
			foreach(TipTrigger h in alltiptriggers) {
				if(h.town==name) {
					ret.Add(h);
				} else {
					UnityEngine.Debug.Log("NOT adding tiptrigger "+h.town+"_"+h.id+" to search for "+name);
				}
			}
			return ret.ToArray();
		}

		/// <summary>
		/// Flags are true only when the child element holds the integer 1. Every trigger gets the
		/// quest id so it can be traced back to its quest.
		/// </summary>
		public QuestDefinition(XmlNode x) {
			cstep = 0;
			id = XmlTools.tryGetChild(x, "id", "");
			category = XmlTools.tryGetChild(x, "category", "");
			caption = XmlTools.tryGetChild(x, "caption", "");
			canAskTavern = XmlTools.tryGetChildInt(x, "canAskTavern")==1;
			canMeetTavern = XmlTools.tryGetChildInt(x, "canMeetTavern")==1;
			isFemale = XmlTools.tryGetChildInt(x, "isFemale")==1;
			preventCleanupTriggers = XmlTools.tryGetChildInt(x, "preventCleanupTriggers")==1;
			housetrigger = new List<HouseTrigger>();
			tiptrigger = new List<TipTrigger>();
			steps = new List<QuestStep>();
			
			foreach(XmlNode htrig in x.SelectNodes("housetrigger")) {
				HouseTrigger h = new HouseTrigger(htrig);
				h.triggers = id;
				housetrigger.Add(h);
			}
			
			foreach(XmlNode tiptrig in x.SelectNodes("tiptrigger")) {
				TipTrigger t = new TipTrigger(tiptrig);
				t.triggers = id;
				tiptrigger.Add(t);
			}
			
			foreach(XmlNode step in x.SelectNodes("steps/step")) {
				QuestStep qs = new QuestStep(step);
				steps.Add(qs);
			}
		}

        public bool started
        {
            get { return cstep > 0; }
        }

        public bool completed
        {
            // cstep counts from 1, so cstep 2 refers to steps[1]. Done once past the last step or
            // at a step marked endstate.
            get { return started && (cstep > steps.Count || steps[cstep - 1].endstate); }
        }

		public QuestStep currentstep
        {
            // Only valid once started, as cstep 0 would index -1.
            get { return steps[cstep - 1]; }
        }

		public struct HouseTrigger 
		{
			public string type;
			public string town;
			public string houseid;
			public string script;
			public int atstep;
			public int atchance;
			public string triggers;

			/// <summary>
			/// Missing attributes default to "any", step 0 and chance 100. The script is the node's
			/// inner text.
			/// </summary>
			public HouseTrigger(XmlNode x) 
			{
				type = XmlTools.tryGetAttribute(x.Attributes["type"], "any");
				town = XmlTools.tryGetAttribute(x.Attributes["town"], "any");
				houseid = XmlTools.tryGetAttribute(x.Attributes["houseid"], "any");
				atstep = XmlTools.tryGetAttributeInt(x.Attributes["step"], 0);
				atchance = XmlTools.tryGetAttributeInt(x.Attributes["chance"], 100);
				script = x.InnerText;
				triggers = "";
			}
		}

		public struct TipTrigger 
		{
			public string town;
			public int id;
			public string textid;
			public string triggers;

			public TipTrigger(XmlNode x) 
			{
				town = XmlTools.tryGetAttribute(x.Attributes["town"], "any");
				textid = x.InnerText;
				// id holds the inner text as a number, or -1 if it is not an integer, and textid
				// keeps the raw text.
				if(!int.TryParse(textid, out id))
					id = -1;
				triggers = "";
			}
		}

		public struct QuestStep 
		{
			public string town;
			public string bld;
			public string script;
			public bool endstate;


			public QuestStep (XmlNode x)  
			{
				town = XmlTools.tryGetAttribute(x.Attributes["town"], "");
				bld = XmlTools.tryGetAttribute(x.Attributes["bld"], "");
				script = x.InnerText;
				// Only the exact text "1" marks an end step.
				endstate = XmlTools.tryGetAttribute(x.Attributes["endstate"], "0")=="1";
			}
		}
	}
} // ns PRIVIVAN.Model
