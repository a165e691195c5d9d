/*
 * Moves a travelling party along a TravelRoute, tracked as a fraction percOnRoute from 0 at
 * fromTown to 1 at toTown, with travelDir +1 or -1 giving the direction. A caller starts or
 * resumes travel with continueJourney and then calls updateJourney repeatedly. Each call advances
 * the position by the game time elapsed since the last call, uses up AU on land, fires
 * position-bound and random events, suggests or forces camps, and detects arrival. Every stop goes
 * through doBreak, which clears moving and sets breakReason; currentevent then holds the event to
 * handle before continueJourney is called again. Shared game state is read and written through
 * MCPIF.cp: the weather area, building states, known places, durable effects and the party's AU.
 */
using UnityEngine;
using System;
using PRIVIVAN;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml;
namespace PRIVIVAN.Model
{
	public class Journey {
		
		/// <summary>
		/// Position from 0 (fromTown) to 1 (toTown); events and road quality are looked up with it
		/// scaled to percent.
		/// </summary>
		public float percOnRoute = 0;
		/// <summary>
		/// Like the other *L fields, this is a long game timestamp; updateJourney measures the
		/// elapsed travel time from it.
		/// </summary>
		public long lastUpdateL;
        private bool _move;
		public bool moving { get { return this._move; } set { this._move = value; } }
		/// <summary>
		/// +1 travels from fromTown to toTown and -1 travels back; the value multiplies each
		/// distance step and selects which end counts as arrival.
		/// </summary>
		public int travelDir;
		public long lastBreakL;
		public long lastCheckL;
		public bool forcedmarch;
        public string startloc;
        /// <summary>
        /// Route distance per game hour on ship routes; land routes compute their speed on every
        /// call instead.
        /// </summary>
        public float shipPassageSpeed;
        [XmlIgnoreAttribute]
        public TravelRoute route;
		public long nextAUupdateL;
		public long nextRandomCheckL = 0;
		public long nextRandomTimeL = 0;
        [XmlIgnoreAttribute]
        protected RouteEvent nextRandomEvent = null; 
        [XmlIgnoreAttribute]
        public RouteEvent currentevent { get; set; } 
        /// <summary>
        /// Ids of hostel and event entries already fired on this leg, so crossing the same spot
        /// again does not repeat them; turnAround clears it.
        /// </summary>
        protected List<int> hadevents = null;
        protected bool doCheckAfterrestEvent;
        /// <summary>
        /// Persisted in place of the ignored route field; setting it looks the route up in
        /// TravelRoute.repo by name.
        /// </summary>
        public string routeName { get { return this.route.name; } set { this.route = TravelRoute.repo[value]; } }
        /// <summary>
        /// Persists currentevent as its id, with -1 meaning none; setting a negative or unknown id
        /// leaves currentevent unchanged.
        /// </summary>
        public int CurrentEventID
        {
            get
            {
                if (this.currentevent == null)
                {
                    return -1;
                }
                return this.currentevent.id;
            }
            set
            {
                if (value>-1 && TravelRoute.fullEventList.ContainsKey(value))
                    this.currentevent =  TravelRoute.fullEventList[value];
            }
        }

        public string breakReason { get; set; }
        [XmlIgnoreAttribute]
        public string breakDetail { get; private set; }

        private GlobalSettings.TravelSettings settings;

        /// <summary>
        /// Rewrites the six time fields from a saved journey node, converting the old float day
        /// values to long timestamps. A missing or zero lastUpdate leaves every field as it is.
        /// </summary>
        public void ReadLegacyJourneyXML(XmlNode jroot)
        {
            float tempLastUpdate = XmlTools.tryGetChildFloat(jroot, "lastUpdate", 0f, true);
            if(tempLastUpdate == 0f)
                return;
            
            // The format is decided once from lastUpdate and applied to all six keys: values under
            // 1,000,000 are read as days with a fractional time of day.
            bool isOldTimeFormat = tempLastUpdate < 1000000f;

            foreach (string key in new string[] {"lastUpdate", "lastBreak", "lastCheck", "nextAUupdate", "nextRandomCheck", "nextRandomTime" })
            {

                long newvalue;
                if (isOldTimeFormat)
                {
                    var test = XmlTools.tryGetChildFloat(jroot, key, 0f, true);
                    long days = Mathf.FloorToInt(test);
                    // Whole days and the fraction are converted separately; for example, 12.5
                    // becomes 12 × oneDay plus half of oneDay, rounded to a whole number.
                    newvalue = (days * PRIVIVANTime.oneDay) + Mathf.RoundToInt( (test - days)* PRIVIVANTime.oneDay);
                }
                else
                {
                    newvalue = XmlTools.tryGetChildLong(jroot, key, 0L, true);
                }

                switch (key)
                {
                    case "lastUpdate":
                        this.lastUpdateL = newvalue;
                        break;
                    case "lastBreak":
                        this.lastBreakL = newvalue;
                        break;
                    case "lastCheck":
                        this.lastCheckL = newvalue;
                        break;
                    case "nextAUupdate":
                        this.nextAUupdateL = newvalue;
                        break;
                    case "nextRandomCheck":
                        this.nextRandomCheckL = newvalue;
                        break;
                    case "nextRandomTime":
                        this.nextRandomTimeL = newvalue;
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Applies the legacy conversion to the party's current and saved journey, each only when
        /// both the XML node and the journey object exist.
        /// </summary>
        public static void FixAllJourneyXML(Model.Party p, XmlNode root)
        {
            var journeyNode = root.SelectSingleNode("journey");
            if (journeyNode != null && p.journey != null)
                p.journey.ReadLegacyJourneyXML(journeyNode);
            journeyNode = root.SelectSingleNode("savedJourney");
            if (journeyNode != null && p.savedJourney != null)
                p.savedJourney.ReadLegacyJourneyXML(journeyNode);
        }

        /// <summary>
        /// Last land speed, kept so that a change in speed is logged only once.
        /// </summary>
        private float oldts = 0f;

        /// <summary>
        /// With travelDir 1 the party came from fromTown, otherwise from toTown; to mirrors this.
        /// </summary>
        public string from { get {
                if(this.travelDir == 1)
                    return this.route.fromTown;
                return this.route.toTown;
                } }
        public string to { get {
                if(this.travelDir == -1)
                    return this.route.fromTown;
                return this.route.toTown;
                } }
		public Journey() {
            settings = GlobalSettings.travel;
			this.lastBreakL = 0;
			this.lastCheckL = 0;
			this.nextRandomCheckL = 0;
			this.nextRandomTimeL = 0;
			this.nextRandomEvent = null;
			this.hadevents = new List<int>();
			this.oldts = 0;
            this.doCheckAfterrestEvent = false;
		}

		/// <summary>
		/// Places the journey at the chosen end, stopped, and schedules its timers relative to the
		/// current game time.
		/// </summary>
		private void initJourney(bool directionPlus, TravelRoute travelroute, string startlocation, float forceShipSpeed = 0f) {
            this.startloc = startlocation;
            this.route = travelroute;
			this.hadevents = new List<int>();
            this.doCheckAfterrestEvent = false;
            if (directionPlus) {
				this.travelDir = 1;
				this.percOnRoute = 0;
			} else {
				this.travelDir = -1;
				this.percOnRoute = 1;
			}
			this.moving = false;
			this.forcedmarch = false;
			this.route = travelroute;
			this.lastBreakL = MCPIF.currentTimeL;
			this.lastCheckL = MCPIF.currentTimeL + PRIVIVANTime.oneHourLong;
			// This is integer division, so one AU falls due every oneHourLong / AUusage; an
			// AUusage of 2 gives one every half hour, and AUusage must not be 0.
			this.nextAUupdateL = MCPIF.currentTimeL + (PRIVIVANTime.oneHourLong / this.AUusage);
			Debug.Log("Setting next Random Check to 'just now'");
			// Making the random check due now lets the first moving update roll for an encounter
			// at once.
			this.nextRandomCheckL = MCPIF.currentTimeL + 0;
			this.nextRandomTimeL = MCPIF.currentTimeL + PRIVIVANTime.oneDay;
            // A ship passage takes its speed from the booking state harbor_booked_<route> at the
            // start town, whose val3 is divided as a duration in days. For example, distance 120
            // over 2 days gives 120 / 2 / 24 = 2.5 per hour.
            if(route.type != RouteType.land)
            {
                if (forceShipSpeed == 0)
                {
                    var hbst = MCPIF.cp.getBuildingState(this.startloc, "harbor_booked_" + this.route.name);
                    Debug.Log("Retrieving passage with ID " + startloc + ".harbor_booked_" + route.name + ", Journey duration is " + hbst.val3);
                    this.shipPassageSpeed = route.distance / hbst.val3 / 24;
                }
                else
                {
                    Debug.Log("Forcing ship Passage speed to " + forceShipSpeed);
                    this.shipPassageSpeed = forceShipSpeed;
                }
                // The seajourney effect stays until updateJourney detects arrival and removes it.
                MCPIF.cp.addDurableEffect("seajourney", true);
            }


			this.oldts = 0;
		}

		public Journey(bool directionPlus, TravelRoute travelroute, string startlocation) {
            settings = GlobalSettings.travel;
			this.initJourney(directionPlus, travelroute, startlocation);
		}
        /// <param name="directionPlus">True if the party travels from "fromTown" to "toTown"</param>
        /// <param name="position">Starting position, clamped to 0-1</param>
        public Journey(bool directionPlus, TravelRoute travelroute, string startlocation, float position, float forceShipSpeed = 0f) {
            settings = GlobalSettings.travel;
            this.initJourney(directionPlus, travelroute, startlocation, forceShipSpeed);
            // Clamping runs after initJourney, so it overrides the start position of 0 or 1 that
            // initJourney chose.
            this.percOnRoute = Mathf.Clamp01(position);
		}

		/// <summary>
		/// On land, the speed is the base speed for the road quality at the current position,
		/// multiplied by the night, forced-march and weather factors; at sea it is the fixed
		/// passage speed.
		/// </summary>
		public float travelSpeed {
			get {
				if (this.route.type == RouteType.land) {
					float ts;
				    TravelRoute.LandRouteQuality lr = route.getRoadQ(this.percOnRoute * 100f);
					ts = settings.getLandSpeed(lr.speedtype, lr.quality);
                    string speedcalc = "Base Speed for " + lr.speedtype + " / " + lr.quality + " = " + ts;
					PRIVIVANTime now = MCPIF.ctime;
					// Using OR lets the night window wrap past midnight: it runs from nightFrom to
					// the end of the day and from the start of the day to nightTo.
					if (now.timeFraction >= settings.nightFrom || now.timeFraction <= settings.nightTo) {
						ts *= settings.nightSpeed;
                        speedcalc += "\nx Nightspeed for journey after " + settings.nightFrom + " or before " + settings.nightTo + " = " + ts;
					}
					if (this.forcedmarch) {
						ts *= settings.forcedSpeed;
                        speedcalc += "\nx Forced March Multiplier " + settings.forcedSpeed + " = " + ts;
					}
					float weathermod = settings.getWeatherSpeed(MCPIF.cp.weather.uwsValue);
					ts *= weathermod;
                    speedcalc += "\nx Weathermod " + weathermod + " for " + MCPIF.cp.weather.uwsValue + " = " + ts;
					if (this.oldts != ts)
						MCPIF.Log("new Journey speed now " + ts);
					this.oldts = ts;
                    // A speed of zero makes every distance step zero, so the full calculation is
                    // logged.
                    if (ts == 0) Debug.Log(speedcalc);
                    return ts;
				} else {
					return this.shipPassageSpeed;
				}
			}
		}

		/// <summary>
		/// AU used per hour: auday, times aunight at night, times forcedmarchmod under forced
		/// march, rounded up. For example, auday 1, aunight 2 and forcedmarchmod 1.5 give 2 at
		/// night and 3 at night under forced march.
		/// </summary>
		public int AUusage {
			get {
					int trAUd = settings.auday;
					PRIVIVANTime now = MCPIF.ctime;
					if (now.timeFraction >= settings.nightFrom || now.timeFraction <= settings.nightTo) {
						trAUd *= settings.aunight;
					}
					if (this.forcedmarch) {
						trAUd = Mathf.CeilToInt(trAUd * settings.forcedmarchmod);
					}
					return trAUd;
			}
		}

		/// <summary>
		/// Setting lastUpdateL to now keeps the pause from counting as travel. With resetAUup, the
		/// AU timer and the break timer also restart from now.
		/// </summary>
		public void continueJourney(bool resetAUup = false) {
			Debug.Log("Journey: continueJourney called, resetAU " + resetAUup);
			if (resetAUup) {
				this.nextAUupdateL = MCPIF.currentTimeL + ((PRIVIVANTime.oneHourLong) / this.AUusage);
				this.lastBreakL = MCPIF.currentTimeL;
		    	}
            this.breakReason = "";
            this.breakDetail = "";
			this.currentevent = null;
			this.moving = true;
			this.lastUpdateL = MCPIF.currentTimeL;
		}
		public void stopMoving() {
			this.moving = false;
		}
        public void userBreak(bool generateCamp = true)
        {
            this.doBreak("userbreak", generateCamp);
        }
		/// <summary>
		/// Only a stop with camp builds a camp event and restarts the break timer; every stop
		/// clears moving.
		/// </summary>
		public void doBreak(string reason, bool camp = false) {
			Debug.Log("Journey: DoBreak called, " + reason + ", camp: " + camp);
            this.breakReason = reason;
			if (camp) {
				this.generateRandomCamp();
				lastBreakL = MCPIF.currentTimeL;
			}
			this.moving = false;
		}

		/// <summary>
		/// Hunt, rest and herb spots are found only by a skill check, and only the first character
		/// rolls. With a known hint it is an orientation check, failing that an orientation check
		/// with modifier 2 if the place was visited, and failing that a wilderness check.
		/// </summary>
		private bool checkRestEvent(RouteEvent ev) {
			if (ev.type == "hunt" || ev.type == "rest" || ev.type == "herb") {
				bool tipp = false;
				if (MCPIF.cp.tipKnown(ev.hint)) {
					Dice.SkillRoll orientation = MCPIF.cp.ap.character[0].checkSkill("orientierung", 0);
					tipp = orientation.isSuccess;
				}
				bool knewplace = false;
				if (!tipp && MCPIF.cp.knownPlaces.Contains(ev.id)) {
					Dice.SkillRoll orientation = MCPIF.cp.ap.character[0].checkSkill("orientierung", 2);
					tipp = orientation.isSuccess;
					knewplace = true;
				}
				if (!tipp) {
					tipp = MCPIF.cp.ap.character[0].checkSkill("wildnisleben", 0).isSuccess;

				}
				if (tipp) {
					// A found place is remembered for later trips, except on random routes or when
					// the known-place roll found it.
					if (!knewplace && ev.route != "random")	
						MCPIF.cp.knownPlaces.Add(ev.id);
					this.doBreak("event");
					currentevent = ev;
					
				}
				return tipp;
			}
			return false;
		}

		/// <summary>
		/// Picks one afterrest event uniformly at random; if the route has none, nothing happens
		/// and false is returned.
		/// </summary>
		private bool chooseAfterrestEvent() {
			var afters = this.route.getRandomEventsByType("afterrest");
			if (afters.Count > 0) {
				this.doBreak("event");
				this.currentevent = afters[UnityEngine.Random.Range(0, afters.Count)];
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns true when the journey has stopped, either through a break in this call or
		/// because it was already not moving. The checks run in a fixed order, and the first one
		/// that breaks ends the call.
		/// </summary>
		public bool updateJourney() {
			var delta = (MCPIF.currentTimeL - this.lastUpdateL);
			this.lastUpdateL = MCPIF.currentTimeL;
			if (this.moving && delta > 0) {

				var oldpos = percOnRoute;
				// delta / 3600 turns elapsed seconds into hours. For example, speed 4, 1800
				// seconds and route distance 40 move the party 4 × 0.5 / 40 = 0.05 of the route.
				var distanz = (travelDir * delta/3600.0f * this.travelSpeed);
				percOnRoute += (distanz / route.distance);
				
				if (route.type == RouteType.land) {
                    TravelRoute.LandRouteQuality lr = route.getRoadQ(percOnRoute * 100);
					if (lr.type == LandRouteType.mountain) {
						MCPIF.cp.area = WeatherForecast.Area.mountain;
					} else if (lr.type == LandRouteType.seawater) {
						MCPIF.cp.area = WeatherForecast.Area.coast;
					} else {
						MCPIF.cp.area = WeatherForecast.Area.general;

					}
				} else {
					MCPIF.cp.area = WeatherForecast.Area.coast;
				}
				
				// AU are charged before events, so an exhausted party camps at once even if it
				// crossed an event spot.
				if (this.updateNextAU()){
					return true;
				}
				

				// Only events between the old and new position, in percent, are checked, and each
				// one is tested as a rest spot before being tested as a standard event.
				List<RouteEvent> evs = this.route.getEventsByPos(oldpos * 100, percOnRoute * 100);
				foreach (RouteEvent e in evs) {
					if (checkRestEvent(e)) return true;
					if (checkStandardEvent(e)) return true;
				}

                // wasRest sets this flag, so each rest is followed by at most one afterrest roll.
                if (doCheckAfterrestEvent)
                {
                    doCheckAfterrestEvent = false;
                    if(GlobalSettings.camp.afterRestEventProb.roll()==1)
                        if (chooseAfterrestEvent()) return true;

                }
			} else {
				// While the party is stopped, the AU deadline moves with the clock, so paused time
				// costs no AU.
				this.nextAUupdateL += delta;
			}
            // Arrival is checked even when not moving; percOnRoute is not clamped, so it may have
            // overshot past 0 or 1.
            if ((this.percOnRoute >= 1 && this.travelDir == 1) || (this.percOnRoute <= 0 && this.travelDir == -1))
            {
                /// Reached destination, exit
                doBreak("arrival");
                breakDetail = this.travelDir == 1? route.toTown: route.fromTown;
                MCPIF.cp.removeDurableEffect("seajourney", true);
                return true;
            }


			// On land only, a camp is suggested once the last break is older than breakInterval
			// days and either the time lies outside the travel hours or the party's lowest AU is
			// under 10.
			if (this.moving && (route.type == RouteType.land)) {
                PRIVIVANTime now = MCPIF.ctime;
				long nowL = now.timestamplong;
                long flagLimit = (long)(settings.breakInterval * PRIVIVANTime.oneDay);
                float timefraction = now.timeFraction;
                int lowestAU = MCPIF.cp.ap.lowestAU();
				if (this.lastBreakL < nowL - flagLimit && (timefraction >= settings.travelTo || timefraction <= settings.travelFrom || lowestAU < 10)) {
					doBreak("camp_suggest", true);
					return true;
				}
			}
			if (this.moving && this.nextRandomCheckL <= MCPIF.currentTimeL) {
                var logstring = new System.Text.StringBuilder();
                    logstring.AppendFormat("JOURNEY: Doing Random Check, nextcheck was {0}, ctime {1}, next Check at",this.nextRandomCheckL / 86400.0f, MCPIF.currentTime);
					// The next check is set one day after dateFractionLong × oneDay, which gives
					// roughly one check per game day.
					this.nextRandomCheckL = (MCPIF.ctime.dateFractionLong * PRIVIVANTime.oneDay) + (1 * PRIVIVANTime.oneDay);
                logstring.AppendFormat("next Check at {0}\n", this.nextRandomCheckL / 86400.0f);
					// Without an encounter, the encounter time is pushed a day past the next
					// check, so an old event cannot fire.
					if (!GlobalSettings.travel.hasRandomEncounter(route.type == RouteType.land)) {
						this.nextRandomTimeL = this.nextRandomCheckL + PRIVIVANTime.oneDay;
                    logstring.AppendFormat("No Random Encounter, Setting nexttime to {0}", this.nextRandomTimeL / 86400.0f);
					} else {
						List<RouteEvent> randoms = this.route.getRandomEvents(this.percOnRoute * 100f);
                    logstring.AppendLine("Available Random encounter number: " + randoms.Count);
                    foreach (var re in randoms) logstring.Append(re.rName).Append(", ");
                    logstring.AppendLine();
						if (randoms != null && randoms.Count > 0) {
							this.nextRandomEvent = this.getWeightedRandom(randoms);
                        // The totenschiff encounter is due now within the first hour of a day, and
                        // otherwise half an hour into the next day. Other encounters get a random
                        // time between now and the next check, with the upper bound excluded.
                        if (nextRandomEvent.rName == "totenschiff")
                        {    
                            if (MCPIF.ctime.timeFractionLong < PRIVIVANTime.oneHourLong)
                                nextRandomTimeL = MCPIF.currentTimeL;
                            else
							this.nextRandomTimeL = (MCPIF.ctime.dateFractionLong  * PRIVIVANTime.oneDay) + PRIVIVANTime.oneDay + (PRIVIVANTime.oneHourLong / 2);

                        }
                        else
							this.nextRandomTimeL = MCPIF.currentTimeL + UnityEngine.Random.Range(0, (int)(this.nextRandomCheckL - MCPIF.currentTimeL));
                            logstring.AppendLine("Random encounter '" + this.nextRandomEvent.rName + "' at: " + this.nextRandomTimeL / 86400.0f);
						} else {
							this.nextRandomTimeL = this.nextRandomCheckL + PRIVIVANTime.oneDay;
                        logstring.AppendLine("No Randomevents available");
						}
					}
                Debug.Log(logstring.ToString());
			}
			// A scheduled encounter fires only while moving, and only if it is a hostel or event
			// type not already had; it is dropped in either case.
			if (this.moving && this.nextRandomTimeL <= MCPIF.currentTimeL && this.nextRandomEvent != null) {
				Debug.LogWarning("JOURNEY: executing Random Encounter " + this.nextRandomEvent.rName + "/" + this.nextRandomEvent.rType);
				if (this.checkStandardEvent (this.nextRandomEvent)) {
					this.nextRandomEvent = null;
					return true;
				}
				this.nextRandomEvent = null;
			}
			return !moving;
		}

        /// <summary>
        /// Makes the given event due now, so it fires on the next moving update; unknown ids are
        /// ignored.
        /// </summary>
        public void forceNextRandomEvent(int eventid)
        {
			if (TravelRoute.fullEventList.ContainsKey(eventid)) {
                nextRandomEvent = TravelRoute.fullEventList[eventid];
                nextRandomTimeL = MCPIF.currentTimeL;
			}
        }

		/// <summary>
		/// Chooses uniformly at random; no weights are read.
		/// </summary>
		private RouteEvent getWeightedRandom(List<RouteEvent> randoms) {
			return randoms[UnityEngine.Random.Range(0, randoms.Count)];
		}

		/// <summary>
		/// Loops to catch up on every missed AU interval, recomputing AUusage each time; ship
		/// routes use no AU.
		/// </summary>
		private bool updateNextAU() {
			if (route.type == RouteType.land) {
				while (this.nextAUupdateL < MCPIF.currentTimeL) {
					this.nextAUupdateL += (PRIVIVANTime.oneHourLong / AUusage);
					// When the party cannot pay an AU, a camp is forced.
					if (!MCPIF.cp.ap.removeAU(1)) {
						this.doBreak("camp_force", true);
						return true;
					}
				}
			}
			return false;
		}
		/// <summary>
		/// currentevent gets a copy of the route event, and the original's id is recorded so the
		/// event fires only once per leg.
		/// </summary>
		private bool checkStandardEvent(RouteEvent ev) {
			if (ev.type == "hostel" || ev.type == "event") {
				if (this.hadevents.Contains(ev.id)) {
					return false;
				} else {
					this.hadevents.Add(ev.id);
					this.doBreak("event");
					this.currentevent = new RouteEvent(ev);
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Looks up the event by name on the given route and makes it current without stopping the
		/// party. If the name is not found, currentevent ends up null; an unknown route leaves it
		/// unchanged.
		/// </summary>
		public void forceCurrentEvent(string route, string name) {
			if (TravelRoute.events.ContainsKey(route)) {
				this.currentevent = null;
				foreach (RouteEvent ev in TravelRoute.events[route]) {
					if (ev.rName == name) {
						Debug.Log("ForceEvent: Event " + route + ":" + name + " found, setting as current");
						this.currentevent = ev;
						break;
					}
				}
				if (this.currentevent == null) {
					Debug.Log("ForceEvent: Event " + route + ":" + name + " NOT found, currentevent is null");
					return;
				}
			} else {
				Debug.LogWarning("ForceEvent: route " + route + " unknown, ignoring");
				return;
			}
		}
		/// <summary>
		/// On a successful wilderness check with modifier -4, the restskill points are split at
		/// random: rest takes 0 to all, hunt and water take from what remains, and herb gets the
		/// rest. For example, 5 points may go rest 2, hunt 1, water 0, herb 2. On failure, each mod
		/// gets its own roll minus 4.
		/// </summary>
		private void generateRandomCamp() {
			this.currentevent = new RouteEvent("randomrest");
		    
			Dice.SkillRoll wl = MCPIF.cp.ap.character[0].checkSkill("wildnisleben", -4);
			if (wl.isSuccess) {
				int maxpoints = wl.restskill;
				maxpoints -= this.addCEMod("rest", maxpoints);
				if (maxpoints > 0) {
					maxpoints -= this.addCEMod("hunt", maxpoints);
				}
				if (maxpoints > 0) {
					maxpoints -= this.addCEMod("water", maxpoints);
				}
	
				if (maxpoints > 0) {
					this.currentevent.addMod("herb", maxpoints);
				}

            } else {

				this.currentevent.addMod("rest", (Dice.roll(6, 0, 1) -4));
				this.currentevent.addMod("hunt", (Dice.roll(6, 0, 1) - 4));
				this.currentevent.addMod("water", (Dice.roll(6, 0, 1) - 4));
				this.currentevent.addMod("herb", (Dice.roll(6, 0, 1) - 4));
			}
		}
		private int addCEMod(string name, int max) {
			// The int overload of Random.Range excludes its upper bound, so max + 1 lets count
			// reach max; a count of zero adds no mod.
			int count = UnityEngine.Random.Range(0, max + 1);
			if (count > 0)
				this.currentevent.addMod(name, count);
			return count;
		}
		/// <summary>
		/// Only land journeys can turn around; clearing hadevents lets events on the way back fire
		/// again.
		/// </summary>
		public void turnAround() {
			if (route.type == RouteType.land) {
				this.travelDir *= -1;
				this.hadevents.Clear();
			}
		}
        /// <summary>
        /// Called after a rest: it restarts the break timer and arms one afterrest roll for the
        /// next moving update.
        /// </summary>
        public void wasRest()
        {
            this.lastBreakL = MCPIF.currentTimeL;
            this.doCheckAfterrestEvent = true;
        }

        public LandRouteType getCurrentLandroutetype() {
		if (route.type == RouteType.land) {
                return route.getRoadQ(this.percOnRoute * 100).type;
			}
            return LandRouteType.none;
        }

        /// <summary>
        /// Returns a text key for the current terrain; land types without a key of their own count
        /// as road.
        /// </summary>
        public string getMovementType()
        {
            if (route.type == RouteType.land)
            {
                LandRouteType lrt = route.getRoadQ(this.percOnRoute * 100).type;
                
                switch(lrt)
                {
                    case LandRouteType.mountain:
                        return "maptext_rt_mountain";
                    case LandRouteType.forest:
                        return "maptext_rt_forest";
                    case LandRouteType.swamp:
                        return "maptext_rt_swamp";
                    default:
                        return "maptext_rt_road";
                }

			}
			return "maptext_rt_sea";
		}

		public override string ToString()
		{
			// The position is shown as a percentage floored to two decimals; for example, 0.123456
			// gives 12.34%.
			return "[Journey: " + this.getMovementType() + ", Pos " + (Mathf.Floor(this.percOnRoute * 10000) / 100) + "%, Dir " + this.travelDir + ", moving " + this.moving + ", route " + this.routeName + "]";
		}
    }
}
