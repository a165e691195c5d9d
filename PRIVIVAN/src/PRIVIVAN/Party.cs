/*
 * Holds a party's whole saved game state: its split-off groups (PartyPart), quest, town, building,
 * general and companion states, known map data, time, weather and difficulty. Most character
 * actions simply loop over every PartyPart, while the current time (ctime) drives building expiry,
 * effect expiry, hunger, weather and companion departure. The expected sequence is doSave before
 * serialising and doLoad after deserialising. Between doLoad and loadingComplete, isLoading blocks
 * position changes. Quest lookups write the saved step into the shared QuestDefinition objects, so
 * their cstep always reflects the most recent query.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using System.Xml;

namespace PRIVIVAN
{
	namespace Model
	{
		/// <summary>
		/// XmlSerializer writes public fields and read/write properties, so ctime carries the time
		/// into the save while currentTime is excluded.
		/// </summary>
		[System.Serializable]
		public class Party : ISaveLoad
		{
			/// <summary>
			/// doSave copies this into savedVersion, so a loaded save shows which format version
			/// wrote it.
			/// </summary>
			public static int CURRENTVERSION = 137;
			
			/// <summary>
			/// Separate groups the party can split into; activeParty indexes this list.
			/// </summary>
			public List<PartyPart> partypart;
			
			public int activeParty;
			public SerializableStringDictionary<DungeonState> dungeonstate;
			
			public SerializableStringDictionary<TownState> townstate;

			public MapState mapstate;

			public SerializableStringDictionary<QuestState> queststate;

			public SerializableStringDictionary<QBTipArea> tips;

			public SerializableStringDictionary<GeneralState> genstate;
			
			public SerializableStringDictionary<CompanionState> compstate;

			public List<int> knownPlaces; //known maps on simple map
			public List<string> knownEvents;
			public List<string> knownRecipes;//known alchemy recipes, localizer tokens



			/// <summary>
			/// Sized to 9 entries by the constructor.
			/// </summary>
			public bool[] mappieces; //known complete map pieces
			/// <summary>
			/// Starts as three -1 entries.
			/// </summary>
			public int[] guardlist;
			public BattleState bs;

			
			private PRIVIVANTime newtime;
			/// <summary>
			/// A float view of ctime.timestamp. It reads 0 when no time object exists yet; in that
			/// case a set creates a new PRIVIVANTime from the value rather than updating one.
			/// </summary>
			[XmlIgnore]
			public float currentTime
			{
				get 
				{
					if(this.newtime==null)
						return 0;
					return this.ctime.timestamp;
				}
				set 
				{
					if(this.newtime==null)
					{
						newtime=new PRIVIVANTime(value);
						return;
					}
					this.ctime.timestamp=value;

				}
			}
			public PRIVIVANTime ctime
			{
				get
				{
					return this.newtime;
				}set
				{
					this.newtime=value;
				}
			}
			public Journey journey;
			public Journey savedJourney;
			public WeatherForecast weather;
			public DifficultySetting diff;

			/// <summary>
			/// Hourly temperatures of the previous day. advanceCurrentTime refills it at each day
			/// change, and get48hTemp reads it.
			/// </summary>
			int[] last24hTemp;
			
			public event QuestStateChangedHandler queststatechanged;
			public delegate void QuestStateChangedHandler(string questid);
			public bool dungeonhint;
			
			public bool ignoreTimeout;
			
			public PRIVIVANTime lastTimedTrigger;

			[XmlIgnore]
			public int damagedisplay;
			public string cCompanion;

			public SchickmapState schickmap;
			[XmlIgnore]
			public WeatherForecast.Area area;

			public string ISactive;
			public string ISid;
			public int savedVersion;

			/// <summary>
			/// Set by doLoad and cleared by loadingComplete; while it is true, setLocation does
			/// nothing.
			/// </summary>
			[XmlIgnore]
			public bool isLoading;

			/// <summary>
			/// Builds one PartyPart holding six test characters with ids 1 to 6, added in pairs,
			/// with a few attributes and an effect set on the first. It then places the part at
			/// (58,1,13), rotation 0, and replaces any existing parts.
			/// </summary>
			public void filldummydata()
			{
				activeParty=0;
				partypart=new List<PartyPart>();
				PartyPart pp=new PartyPart();
				PlayerCharacter t1=new PlayerCharacter("Arbosch", "Arbosch von Thule");
				PlayerCharacter t2=new PlayerCharacter("Hjaldis", "Hjaldis Elfenschwarum");
				
				t1.attribs["AE"].val=27;
				t1.attribs["cAE"].val=20;
				t1.attribs["Level"].val=2;
				t1.attribs["XP"].val=150;
				t2.attribs["XP"].val=55;
				t1.addDurableEffect("betrunken",true);
				
				t1.charpic="images/charpic_01";
				t2.charpic="images/charpic_02";
				t1.id=1;
				t2.id=2;
				pp.addCharacter(t1);
				pp.addCharacter(t2);
				
				t1=new PlayerCharacter("Rhenaya", "Rhenaya Schwertschwinger");
				t2=new PlayerCharacter("Talimee", "Talimee Minnesang");

				t1.charpic="images/charpic_03";
				t2.charpic="images/charpic_04";
				t1.id=3;
				t2.id=4;
				pp.addCharacter(t1);
				pp.addCharacter(t2);
				
				t1=new PlayerCharacter("Tamion", "Tamion der Graue");
				t2=new PlayerCharacter("Yarano", "Yarano Dunkelbaum");
				t1.charpic="images/charpic_05";
				t2.charpic="images/charpic_06";
				t1.id=5;
				t2.id=6;
				pp.addCharacter(t1);
				pp.addCharacter(t2);
				Vector3 dummypos;
				dummypos.x=58;
				dummypos.y=1;
				dummypos.z=13;
				
				pp.setLocation(dummypos, 0, "Thorwal");
				
				partypart.Add(pp);
			}
			
			
			/// <summary>
			/// Moves only the active part and passes an empty dungeon string; an activeParty index
			/// outside the list is swallowed.
			/// </summary>
			public void setLocation(Vector3 pos, float rot)
			{
				if(isLoading)
					return;//we don't want to change pos during loading...
				try
				{

					partypart[activeParty].setLocation(pos,rot,"");
				}
				catch(ArgumentOutOfRangeException)
				{
					//dont set location for an inactive party...
				}
			}
		
			/// <summary>
			/// Valid only while the party is not split; it always writes part 0.
			/// </summary>
			public void setDungeon(string newdng)
			{
				if(partypart.Count>1)
					throw new NotSupportedException("Dungeon changes only as a single party");
				partypart[0].loc.dungeon=newdng;
			
			}
			
			public PartyPart ap //short acces
			{
			get {return partypart[activeParty];}
			}
			public PartyPart active()
			{
				return partypart[activeParty];
			}
			
			/// <summary>
			/// A single list reused by every advanceCurrentTime call: cleared at the start and
			/// returned at the end.
			/// </summary>
			List<WhoWhat> messages=new List<WhoWhat>();
			
			/// <summary>
			/// Every collection is created here so a fresh or partly deserialised party never holds
			/// null containers. The previous-day temperatures start at a flat 10 per hour until the
			/// first day change overwrites them.
			/// </summary>
			public Party()
			{
				ISactive="";
				ISid="";
				savedVersion=0;
				cCompanion="";
				dungeonhint=false;
				this.savedJourney=null;
				dungeonstate=new SerializableStringDictionary<DungeonState>();
				townstate=new SerializableStringDictionary<TownState>();
				genstate=new SerializableStringDictionary<GeneralState>();
				compstate=new SerializableStringDictionary<CompanionState>();
				mapstate=new MapState();
				queststate=new SerializableStringDictionary<QuestState>();
				tips=new SerializableStringDictionary<QBTipArea>();
				isLoading=false;
				partypart=new List<PartyPart>();
				ignoreTimeout=false;
				last24hTemp=new int[24];
				for(int i=0;i<24;i++) last24hTemp[i]=10;
				activeParty=0;
				guardlist=new int[]{-1,-1,-1};
				mappieces=new bool[9];
				knownPlaces=new List<int>();
				knownEvents=new List<string>();
				knownRecipes=new List<string>();
				schickmap=new SchickmapState();
				ctime=new PRIVIVANTime();
				oldtime=new PRIVIVANTime();
				lastTimedTrigger=new PRIVIVANTime();
			}
			
			/// <summary>
			/// Drops expired building states first so they are not written out, stamps the format
			/// version, then lets each part prepare itself.
			/// </summary>
			public void doSave()
			{
				expireBuildingStates();
				savedVersion=CURRENTVERSION;
				for(int i=0;i<partypart.Count;i++)
					partypart[i].doSave();
			}


			private void expireBuildingStates()
			{
				List<string> expired=new List<string>();
				// Expired keys are gathered first and removed after the inner loop, because a
				// dictionary cannot be changed while it is being enumerated.
				foreach (KeyValuePair<string, TownState> pair in this.townstate) {
					TownState ts=pair.Value;
					expired.Clear();
					foreach(string bname in ts.bldstate.Keys)
					{
						BuildingState bs=ts.bldstate[bname];
						// A building with no expiry time never expires; otherwise it is removed
						// once its expiry is earlier than the current time.
						if(bs.expires!=null && (bs.expires<this.ctime))//build expired, remove
							expired.Add(bname);		
					}
					if(expired.Count>0)
						foreach(string bname in expired)
							ts.bldstate.Remove(bname);
				} 
				
			}
			
			/// <summary>
			/// Position changes stay blocked from here until loadingComplete is called. Triggers
			/// are rebuilt and pruned against the loaded quest states.
			/// </summary>
			public void doLoad()
			{
				isLoading=true;
				for(int i=0;i<partypart.Count;i++)
					partypart[i].doLoad();
				QuestDefinition.initGlobalTriggers();
				QuestDefinition.cleanupTriggers(this.queststate);
				area=WeatherForecast.Area.general;
				// An older save without weather gets a freshly calculated general forecast; an
				// existing one only has its season value recomputed.
				if(this.weather==null)
				{
					this.weather=new WeatherForecast();
					this.weather.calcWeather(ctime.season, WeatherForecast.Area.general,true,true,true,true);
				}
				else
				{
					this.weather.calcUWSvalue(ctime.season);
					Debug.Log(string.Format("Loaded Weatherforecast for {0} season {1}: {2}",this.ctime, this.ctime.season, this.weather.ToString()));
				}
				if(this.diff==null)
					this.diff=new DifficultySetting();
				// Aligns the last timed trigger with the loaded time, so time already passed
				// before the save is not replayed as elapsed.
				this.lastTimedTrigger.timestamplong=this.ctime.timestamplong;
				MCPIF.diff=this.diff; //just in care
			}
			
			public void loadingComplete()
			{
				isLoading=false;
			}
			public void awardXP(string reason, int amount)
			{
				foreach(PartyPart pp in partypart)
					pp.awardXP(reason,amount,false,true);
			}
			public void dealDamage(string reason, Dice amount, Damagetype tp=Damagetype.physical, bool mandatory=false)
			{
				foreach(PartyPart pp in partypart)
					pp.dealDamage(reason, amount,tp,mandatory);
			}
			
			public void healDamage(Dice amount)
			{
				foreach(PartyPart pp in partypart)
					pp.healDamage(amount);
			}
			/// <summary>
			/// Returns the sum of what each part's DamageWeapon reports.
			/// </summary>
			public int DamageWeapon(string reason, int amount=1, bool meleeonly=true, bool mandatory=true)
			{
				int tp=0;
				foreach(PartyPart pp in partypart)
					tp+=pp.DamageWeapon(reason, amount,meleeonly, mandatory);
				return tp;
			}
			public void addDurableEffect(string intname, bool ignoreerrors=false)
			{
				foreach(PartyPart pp in partypart)
					pp.addDurableEffect(intname,ignoreerrors);
			}
			public void dealDamage(string reason, int fixedamount,Damagetype tp=Damagetype.physical, bool mandatory=false)
			{
				foreach(PartyPart pp in partypart)
				pp.dealDamage(reason, fixedamount,tp,mandatory);
			}
																											 
			/// <summary>
			/// The new part starts at the active part's coordinates, rotation and dungeon with the
			/// same trigger state. The listed characters are moved out of the active part, and the
			/// new part is appended to the end of the list. activeParty is not changed, and the new
			/// part's guid is returned for later byGUID lookups.
			/// </summary>
			public string createPartyPart(List<PlayerCharacter> members) //use only with pointer to *ap or before. After this, the references become invalid!!
			{
				PartyPart pp=new PartyPart();
				pp.setLocation(ap.loc.coords, ap.loc.rotation, ap.loc.dungeon);
				pp.lastTrigger=ap.lastTrigger; //copy party multiplier...
				foreach(PlayerCharacter pc in members)
				{
					ap.character.Remove(pc);
					pp.character.Add(pc);
				}
				this.partypart.Add(pp);
				return pp.guid;
			}

			/// <summary>
			/// Clears the camp duty and magic use counter of every character in every part.
			/// </summary>
			public void resetBusy()
			{
				foreach(PartyPart pp in partypart)
					foreach(PlayerCharacter pc in pp.character)
					{
						pc.campDuty="";
						pc.magicUses=0;
					}
			}
			/// <summary>
			/// An unknown id yields a new step-default state that is not stored, so changes to it
			/// are lost; use setQuestState to persist.
			/// </summary>
			public QuestState getQuestState(string qid)
			{
				if(queststate.ContainsKey(qid))
					return queststate[qid];
				return new QuestState();
			}
			/// <summary>
			/// The returned definition is the shared instance, with cstep overwritten by the saved
			/// step (the default state's step if none is saved).
			/// </summary>
			public QuestDefinition getQuest(string qid)
			{
				if(!QuestDefinition.quest.ContainsKey(qid))
				{
					throw new KeyNotFoundException("Quest width id "+qid+" unknown in Quest Definition!");
				}
				else
				{
					QuestDefinition qd=QuestDefinition.quest[qid];
					qd.cstep=getQuestState(qid).step;
					return qd;
				}
			}
			/// <summary>
			/// Quests at step 0 count as inactive, and ids without a definition are skipped. With
			/// needBuilding, a step whose building is empty is also excluded.
			/// </summary>
			public QuestDefinition[] getActiveQuestsByTown(string town, bool needBuilding=true)
			{
				List<QuestDefinition> retval=new List<QuestDefinition>();
				foreach (string qid in this.queststate.Keys) {
					if(!QuestDefinition.quest.ContainsKey(qid))
						continue;
					QuestDefinition qd=QuestDefinition.quest[qid];
					QuestState qst=this.queststate[qid];
					if(qst.step==0) //not active
						continue;
					qd.cstep=qst.step;
					QuestDefinition.QuestStep cs=qd.currentstep;
					if(cs.town!=town)
						continue;
					if(needBuilding && cs.bld=="")
						continue;
					retval.Add(qd);
				}
				return retval.ToArray();
			}
			/// <summary>
			/// Updates or adds the state, then prunes trigger timers unless the quest's definition
			/// sets preventCleanupTriggers. Listeners are notified only after that.
			/// </summary>
			public void setQuestState(string qid, int s)
			{
				UnityEngine.Debug.Log("Setting Quest State "+qid+" to "+s);
				if(this.queststate.ContainsKey(qid))
					this.queststate[qid].step=s;
				else
					this.queststate.Add(qid,new QuestState(s));
				if(!(QuestDefinition.quest.ContainsKey(qid) && QuestDefinition.quest[qid].preventCleanupTriggers))
					QuestDefinition.cleanupTriggers(this.queststate);//Cleanup trigger timers which shouldn't be active anymore
				if(queststatechanged!=null) //notify on queststatechanged
					queststatechanged(qid);

			}

			/// <summary>
			/// Creates the area bucket on first use.
			/// </summary>
			public void addTip(int tipid, string area)
			{
				if(!tips.ContainsKey(area))
					tips.Add(area,new QBTipArea());
				tips[area].addTip(tipid,area);
			}

			/// <summary>
			/// Unlike getBuildingState, this does not run expiry first, so a state past its expiry
			/// can still report true.
			/// </summary>
			public bool hasBuildingState(string town, string id)
			{
				if(!townstate.ContainsKey(town))
					return false;
				UnityEngine.Debug.Log("HasBuildingState of town "+town+" is "+townstate[town].bldstate);
				return townstate[town].bldstate.ContainsKey(id);
			}

			public TownState getTownState(string town)
			{
				if(!townstate.ContainsKey(town))
					townstate.Add(town,new TownState());
				return townstate[town];
			}

			/// <summary>
			/// Removes expired states across all towns first, then creates the town and building
			/// entries on demand; the caller receives the stored object, so changes persist.
			/// </summary>
			public BuildingState getBuildingState(string town, string id)
			{
				expireBuildingStates();
				TownState ts=getTownState(town);
				if(!ts.bldstate.ContainsKey(id))
					ts.bldstate.Add(id,new BuildingState());
				return ts.bldstate[id];
			}

			public void setBuildingState(string town, string id, BuildingState bs)
			{
				TownState ts=getTownState(town);
				if(ts.bldstate.ContainsKey(id))
					ts.bldstate[id]=bs;
				else
					ts.bldstate.Add(id,bs);
			}

			public bool hasGeneralState(string id)
			{
				return genstate.ContainsKey(id);
			}

			public GeneralState getGeneralState(string id)
			{
				if(!genstate.ContainsKey(id))
					genstate.Add(id,new GeneralState());
				return genstate[id];
			}

			/// <summary>
			/// Ifirn shares the Firun entry and Swafnir shares the Efferd entry, so both map to one
			/// key, e.g. Swafnir gives "godstate_Efferd".
			/// </summary>
			public string getGodstateName(GodChoice gc)
			{
				if(gc==GodChoice.Ifirn)
					gc=GodChoice.Firun;
				if(gc==GodChoice.Swafnir)
					gc=GodChoice.Efferd; //merge values
				return "godstate_"+gc.ToString();
			}

			/// <summary>
			/// Skips the two merged choices, so their shared entries are not changed twice in one
			/// call.
			/// </summary>
			public void modifyAllGodState(int delta)
			{
				foreach(GodChoice edc in System.Enum.GetValues(typeof(GodChoice)))
				{
					if(edc==GodChoice.Ifirn || edc==GodChoice.Swafnir)
						continue;
					modifyGodState(edc, delta);
				}
			}

			public GeneralState getGodState(GodChoice gc)
			{
				// sval is set from the passed choice, not the merged one, so a shared entry
				// records whichever choice touched it last.
				GeneralState gs=getGeneralState(getGodstateName(gc));
				gs.sval=((int) gc).ToString();
				return gs;
			}
			public void modifyGodState(GodChoice gc, int delta)
			{
				GeneralState gs=getGodState(gc);
				// The format shows signs explicitly, e.g. val 3 with delta -5 logs "+3 -5 = -2".
				MCPIF.LogDiceroll(string.Format("Godgrace {0} {1:+0;-0;0} {2:+0;-0;0} = {3:+0;-0;0}",gc,gs.val,delta, gs.val+delta),ConsoleLogType.godgrace);
				gs.val+=delta;
			}
			public void modifyThirst(int mod)
			{
				foreach(PartyPart pp in partypart)
					pp.modifyThirst(mod);
			}
			public void removeBuildingState(string town, string id)
			{
				if(!townstate.ContainsKey(town))
					return;
				TownState ts=townstate[town];
				if(!ts.bldstate.ContainsKey(id))
					return;
				ts.bldstate.Remove(id);
			}
			public void removeDurableEffect(string intname,bool removeAll=true)
			{
				foreach(PartyPart pp in partypart)
					pp.removeDurableEffect(intname,removeAll);
			}

			/// <summary>
			/// Throws rather than returning null when no part has the guid.
			/// </summary>
			public PartyPart byGUID(string guid)
			{
				foreach(PartyPart pp in partypart)
					if(pp.guid==guid)
						return pp;
				throw new KeyNotFoundException("guid "+guid+" not found in partypart list");
			}

			public bool tipKnown(string tipcode)
			{
				// Anything without exactly one underscore yields a part count other than 2 and
				// returns false.
				string[] parts=tipcode.Split(new string[]{"_"},StringSplitOptions.None);
				if(parts.Length==2)
				{
					int tipid=0;
					if(!int.TryParse(parts[1],out tipid)) { Debug.LogWarning("error parsing for tipcode "+tipcode+", failed to parse "+parts[1]); return false;}
					if(!tips.ContainsKey(parts[0]))
						return false;
					// A well-formed code is "area_number", e.g. "tipswaffen_3".
					return tips[parts[0]].containsTip(tipid);
					
				}
				return false;
			}
			
			/// <summary>
			/// Only three prefixes are recognised; any other returns an empty string and records
			/// nothing.
			/// </summary>
			public string getGeneralTip(string tipsprefix)//pick a random tip and return it
			{
				int min=0;
				int max=-1;
				switch(tipsprefix)
				{
				case "tipswaffen": max=GlobalSettings.tipsWaffenMax; break;
				case "tipsgemischt": max=GlobalSettings.tipsGemischtMax; break;
				case "tipskraeuter": max=GlobalSettings.tipsKraeuterMax; break;
				}
				if(max!=-1)
				{
					// The integer Random.Range excludes its upper bound, so max+1 makes max
					// reachable, e.g. max 5 gives 0 to 5. The drawn tip is also marked as known.
					int tipid=UnityEngine.Random.Range(min,max+1);
					addTip(tipid,tipsprefix);
					return CraftyLocalization.Loca(tipsprefix+"_"+tipid.ToString());
				}
				return "";
				
			}

			/// <summary>
			/// Snapshot of the time before the last advance, used to detect a day change.
			/// </summary>
			PRIVIVANTime oldtime;
			int advtimei;
			
			/// <summary>
			/// Expires effects and items in every part and applies hunger and thirst only when the
			/// difficulty enables either. On a day change it rebuilds the weather. The returned
			/// list is the shared messages field, so callers must read it before the next call
			/// clears it.
			/// </summary>
			public List<WhoWhat> advanceCurrentTime(int delta)
			{
				this.oldtime.timestamplong=newtime.timestamplong; //to get the date fraction later on
				List<WhoWhat> retval=null;
				//Party expiration(s)
				this.newtime.AddSeconds(delta);
				this.messages.Clear();
				bool needupdate=false;
				bool needItemUpdate=false;
				foreach(PartyPart pp in partypart)
				{
					//effects
					needupdate=(pp.runEffectExpiration() || needupdate);//this happens anyways after each fight
					needItemUpdate=(pp.runItemExpiration() || needItemUpdate);//ditto
					//hunger
					if(this.diff.Hunger || this.diff.Thirst)
					{
						// retval is overwritten per part; each non-null result is copied into
						// messages immediately, so nothing is lost.
						retval=pp.runHungerAndThirst(delta);
						if(retval!=null)
							this.messages.AddRange(retval);
					}
				}
				// Temperatures are sampled from the old forecast before updateWeather replaces it,
				// which is why last24hTemp holds the previous day.
				if(this.oldtime.dateFraction!=this.newtime.dateFraction) //recalc weather
				{
					last24hTemp=new int[24];
					for(advtimei=0;advtimei<24;advtimei++)
						last24hTemp[advtimei]=this.weather.getTemp(advtimei*PRIVIVANTime.oneHour);
					weather.updateWeather(this.newtime.season,this.area);
					// Rain heavier than light adds the effect only while travelling or when the
					// first part's location code does not start with "d".
					if(this.journey !=null || this.partypart[0].loc.dungeon.Substring(0,1)!="d")
						if(this.weather.rain!=WeatherForecast.Rain.light && this.weather.rain!=WeatherForecast.Rain.none)
							this.addDurableEffect("dumpfsch_infection");
				}
				// Party-wide notices carry a null character.
				if(needupdate)
					this.messages.Add(new WhoWhat(null, "charupdate"));
				if(needItemUpdate)
					this.messages.Add(new WhoWhat(null, "itemupdate"));
				return this.messages;
				
			}
			/// <summary>
			/// Entries 0 to 23 are the previous day's hourly temperatures, and entries 24 to 47
			/// come from the current forecast, e.g. entry 30 is the temperature at six hours.
			/// </summary>
			public int[] get48hTemp()
			{
				int[] retval=new int[48];
				for(int i=0;i<24;i++) //last24 had better be updated when the new day starts
				{
					retval[i]=last24hTemp[i];
					retval[i+24]=weather.getTemp(i*PRIVIVANTime.oneHour);
				}
				return retval;
			}
			
			/// <summary>
			/// Counts across all parts; with includeComp false, companions are left out.
			/// </summary>
			public int getPartyCount(bool includeComp=true)
			{
				int retval=0;
				foreach(PartyPart pp in partypart)
					foreach(PlayerCharacter pc in pp.character)
						if(!pc.isCompanion || includeComp)
							retval++;
				return retval;
			}
			/// <summary>
			/// Room exists only while no part holds any companion, so at most one can join.
			/// </summary>
			public bool spaceForCompanion()
			{
				int i=0;
				foreach(PartyPart pp in partypart)
					foreach(PlayerCharacter pc in pp.character)
						if(pc.isCompanion)
							i++;
				return i==0;
			}
			
			/// <summary>
			/// Non-companions are capped at six across all parts, and a second companion is
			/// refused. The character joins the active part.
			/// </summary>
			public void addCharacter(PlayerCharacter pc)
			{
				if(pc.isCompanion && !this.spaceForCompanion())
					throw new RPGException("chartext_gotcompanion");
				if(!pc.isCompanion && this.getPartyCount(false)>=6)
					throw new RPGException("chartext_maxpartysize");
				this.ap.addCharacter(pc);
			}
			
			/// <summary>
			/// Creates a state on demand only for companions defined in the global settings;
			/// unknown names throw.
			/// </summary>
			public CompanionState getCompanionState(string cname)
			{
				if(compstate.ContainsKey(cname))
					return compstate[cname];
				if(GlobalSettings.comp.companions.ContainsKey(cname))
				{
					compstate.Add(cname,new CompanionState(cname));
					return compstate[cname];
				}
				throw new RPGException("Unknown Companion "+cname);
			}
			/// <summary>
			/// Tries the content lookup first and ignores its exceptions. It falls back to a file
			/// in the core data path and throws if neither exists.
			/// </summary>
			private string LocateCompanionDatafile(string cname)
			{
				string companionName=cname+".privivan1char";
				string filename="";
				try
				{
					filename=ContentInfoLoader.Instance.FindSingleFile(companionName);
					if(!string.IsNullOrEmpty(filename)) 
						return filename;
				}
				catch(System.Exception)
				{
					
				}
				filename=GlobalSettings.GetDataPath(ContentType.Core)+companionName;
				if(System.IO.File.Exists(filename))
					return filename;
				throw new RPGException("Companion Definition File for "+cname+" not found");
			}
			/// <summary>
			/// A companion that left before is restored from its stored character; otherwise a
			/// fresh one is read from its definition file. Either way nextEvent is set to the join
			/// time, which checkCompanionLeave uses as the start of minStay and maxStay.
			/// </summary>
			public PlayerCharacter addCompanion(string cname) //load companion and return reference to it (or null if this failed...)
			{
				CompanionState cs=getCompanionState(cname);
				PlayerCharacter pc=null;
				if(cs.pc!=null)
				{
					//add this pc from save
					cs.pc.doLoad();
					this.addCharacter(cs.pc);
					pc=cs.pc;
				}
				else
				{
					//load from xml
					using (FileStream fileStream = new FileStream(LocateCompanionDatafile(cname), FileMode.Open, FileAccess.Read,FileShare.Read))
					{
						XmlSerializer serializer = new XmlSerializer(typeof(PlayerCharacter)); 
						XmlReaderSettings readerSettings=new XmlReaderSettings();
						// DTDs are ignored and no resolver is set, so external references in the
						// file are not fetched.
						readerSettings.DtdProcessing=DtdProcessing.Ignore;
						readerSettings.XmlResolver=null;
						PlayerCharacter pc2;
						using (XmlReader reader=XmlReader.Create(fileStream,readerSettings))
							pc2=(PlayerCharacter)serializer.Deserialize(reader);
						pc2.doLoad();
						fileStream.Close();
						this.addCharacter(pc2);
						pc=pc2;
					}
				}
				cs.nextEvent.timestamp=this.ctime.timestamp;
				//reset amount
				cCompanion=cname;
				return pc;

			}

			/// <summary>
			/// A character is searched for only when the name matches the current companion or is
			/// "any"; in that case cname becomes the current companion's name. A living companion
			/// is stored with its effects cleared and marked active again. The next event is set to
			/// now plus the companion's afterLeaveDelay.
			/// </summary>
			public PlayerCharacter removeCompanion(string cname)//remove companion from party and return reference to character.Null on error
			{
				PlayerCharacter pc=null;
				if((cname==cCompanion) || (cname=="any"))
				{
					PartyPart removeFrom=null;
					foreach(PartyPart pp in this.partypart)
						foreach(PlayerCharacter pc2 in pp.character)
							if(pc2.isCompanion)
							{
								removeFrom=pp;
								pc=pc2;
								break;
							}
					if(removeFrom!=null)
					{
						removeFrom.removeCharacter(pc);
						cname=this.cCompanion;
					}
				}
					
				CompanionState cs=getCompanionState(cname);
				GlobalSettings.CompanionSettings.Comp compdef=GlobalSettings.comp.companions[cname];
				if(pc!=null)
				{
					cs.pc=pc;
					cs.active=!pc.isDead;
					if(cs.active)
						pc.ClearEffects(); //reset all battle-time effects to avoid cheating by exploit
				}
				else
					cs.active=true;
				cs.nextEvent.timestamp=this.ctime.timestamp+compdef.afterLeaveDelay;
				if(cname==this.cCompanion)
					cCompanion="";
				return pc; 
			}
			
			/// <summary>
			/// Checks run in a fixed order: within minStay, stay; past maxStay, leave; in a listed
			/// leave town, leave; otherwise leave only on a roll of 1. A limit of 0 disables that
			/// check. For example, a join time of 1000, minStay 500 and a current time of 1200
			/// gives 1500 &gt; 1200, so the companion stays.
			/// </summary>
			public bool checkCompanionLeave()//this will destroy the character on leave, so dont run circular
			{
				if(this.cCompanion=="") //no companion here... 
					return false;
				PlayerCharacter pc=null;
				foreach(PartyPart pp in this.partypart)
					foreach(PlayerCharacter pc2 in pp.character)
						if(pc2.isCompanion)
						{
							pc=pc2;
							break;
						}
				if(pc==null)
					return false; //Should not be possible, but never mind
				if(pc.isDead)
					return false; //this is already covered
				CompanionState cs=getCompanionState(cCompanion);
				
				double lastEvent=cs.nextEvent.timestamp;
				if(cs.conf.minStay!=0 && (lastEvent+cs.conf.minStay)>ctime.timestamp)
				{
					MCPIF.LogDiceroll(string.Format("{0} is before minStay {1} ({2} + {1} > {3}), staying",this.cCompanion,cs.conf.minStay, lastEvent, ctime.timestamp),ConsoleLogType.general);
					return false;
				}
				if(cs.conf.maxStay!=0 && (lastEvent+cs.conf.maxStay)<ctime.timestamp)
				{
					MCPIF.LogDiceroll(string.Format("{0} is past maxStay {1} ({2} + {1} < {3}), leaving",this.cCompanion,cs.conf.maxStay, lastEvent, ctime.timestamp),ConsoleLogType.general);
					return true;
				}
				if(cs.conf.leaveTown.Count>0){
					if(cs.conf.leaveTown.Contains(this.ap.loc.dungeon))
					{
						MCPIF.LogDiceroll(string.Format("{0} is in leavetown {1} and past minstay {2}, leaving",this.cCompanion,this.ap.loc.dungeon, cs.conf.minStay),ConsoleLogType.general);
						return true;
					}
				}
				int res=cs.conf.leaveProb.roll();
				if(res==1)
				{
					MCPIF.LogDiceroll(string.Format("{0} rolled 1 on leaveProb {1}, leaving",this.cCompanion,cs.conf.leaveProb),ConsoleLogType.general);
					return true;
				}
				MCPIF.LogDiceroll(string.Format("{0} rolled {1} on leaveProb {2}, staying",this.cCompanion,res,cs.conf.leaveProb),ConsoleLogType.general);
				return false;
			}
			/// <summary>
			/// True only when every part reports itself dead; with no parts at all it is also true.
			/// </summary>
			public bool partyIsDead()
			{
				foreach(PartyPart pp in partypart)
					if(!pp.PartyIsDead()) return false;
				return true;
			}
			public int TotalWealth {get{
				int retval=0;
				foreach(PartyPart pp in partypart)
					retval+=pp.totalWealth;
				return retval;
			}
			}

			/// <summary>
			/// A battle is in progress whenever a battle state is attached.
			/// </summary>
			public bool inBattle
			{get {return this.bs!=null;}}
			public int DidIgnoreItems { get {
					int r = 0;
					foreach(PartyPart partypart in this.partypart)
					{
						foreach(PlayerCharacter pc in partypart.character) {
							r+=pc.DidIgnoreItems;
						}
					}
					return r;
				} }

			/// <summary>
			/// Returns the index of the part holding the character, or -1.
			/// </summary>
			public int getPartypartForCharacter(PlayerCharacter pc)
			{
				for(int i=0;i<partypart.Count;i++)
				{
					if(partypart[i].character.Contains(pc))
					   return i;
				}
				return -1;
			}
			/// <summary>
			/// Skips quests without a definition, quests not started, completed quests, and steps
			/// whose town is empty or "any". Each town is listed once, in quest order.
			/// </summary>
			public List<string> getTownsOfInterest()//return list with all towns which are asked for in quests, without steps unknown because user got new quests
			{
				List<string> towns=new List<string>();
				foreach (string qid in this.queststate.Keys) {
					
					if(!QuestDefinition.quest.ContainsKey(qid))
						continue;
					QuestDefinition qd=QuestDefinition.quest[qid];
					QuestState qst=this.queststate[qid];
					if(qst.started==false)
						continue;
					
					qd.cstep=qst.step;
					QuestDefinition.QuestStep cs=qd.currentstep;
					if(qd.completed || cs.town=="" || cs.town=="any" || towns.Contains(cs.town))
						continue;
					towns.Add(cs.town);
				}
				return towns;
			}
			public void SanitizeParty()
			{
				for(int i=0;i<partypart.Count;i++)
					this.partypart[i].SanitizeParty();
			}
		}

		/// <summary>
		/// One entry of the message list built by advanceCurrentTime, pairing a character (or null
		/// for the whole party) with a message string.
		/// </summary>
		public class WhoWhat
		{
			public PlayerCharacter who;
			public string what;

			public WhoWhat(PlayerCharacter pc, string message)
			{
				who=pc;
				what=message;
			}
		}
	}
}
