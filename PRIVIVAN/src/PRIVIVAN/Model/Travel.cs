/*
 * Reads travel route events and wonder definitions from XML settings into static dictionaries, and
 * models travel routes and dice-rolled weather. The events loader resets TravelRoute.events and
 * TravelRoute.fullEventList, then files each event both by route key and by id, where a later
 * entry with the same id replaces the earlier one. TravelRoute reads its road segments from XML,
 * sorts them by start percentage, and serves events by position along the route or by category
 * keys such as "any", "sea", "land" and road type names. WeatherForecast rolls clouds, wind, rain
 * and temperature, with cloud and wind adjusting shared temperature deltas that calcWeather resets
 * first, then derives a weather code used for text keys. The wonder loader groups definitions by
 * their god attribute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using UnityEngine;
using System.Xml.Serialization;

namespace PRIVIVAN.Model
{

	public class TravelRouteEventsLoader : AbstractSettingsLoader
	{
		protected override string DataFile {
			get {
				return "routeevents.xml";
			}
		}
		
		protected override string RootNode {
			get {
				return "routeevents";
			}
		}

		protected override void OnInitializeLoading ()
		{
			// Replacing both dictionaries drops everything from any earlier load; the numbers are
			// only starting capacities.
			TravelRoute.events = new Dictionary<string, List<RouteEvent>> (10);
			TravelRoute.fullEventList = new Dictionary<int, RouteEvent> (60);
		}

		//collect the items from the settings file here!
		protected override void OnLoadIncremental (ContentType contentType, XmlNode root, string fullFilePath)
		{
			// A node whose RouteEvent constructor throws is logged and skipped, so one bad entry
			// does not stop the remaining events of the file.
			foreach (XmlNode node in root.SelectNodes("event")) {
				RouteEvent entry = null;
				try
				{
					entry = new RouteEvent(node);
				}
				catch (Exception ex)
				{
					UnityEngine.Debug.LogWarning("RouteEvent Entry " + node.ToString() + " read failed: " + ex.ToString());
					continue;
				}
				// A route key gets its list on its first event.
				if (!TravelRoute.events.ContainsKey(entry.route))
				{
					TravelRoute.events.Add(entry.route, new List<RouteEvent>(1));
				}


				// An entry whose id is already in this route's list is removed before adding, so a
				// later file overrides an earlier one.
				List<RouteEvent> list = TravelRoute.events[entry.route];
				//check if entry is already in list, remove it if so
				if (list.Exists(item=>item.id==entry.id))
				{
					list.RemoveAll(item=>item.id==entry.id);
				}
				TravelRoute.events[entry.route].Add(entry);
				// fullEventList is keyed by id alone, so the last loaded entry for an id wins.
				if (TravelRoute.fullEventList.ContainsKey(entry.id))
				{
					TravelRoute.fullEventList[entry.id] = entry;
				} else {
					TravelRoute.fullEventList.Add(entry.id, entry);
				}
			}
		}
		
		protected override void OnFinalizeLoading ()
		{
			Debug.Log ("Loaded "+TravelRoute.fullEventList.Count+" Travel Route events");
		}
	}


	public class TravelRoute
	{

		public static Dictionary<string, TravelRoute> repo;
		/// <summary>
		/// Keys are route names or category keys ("any", "sea", "land", or a road type name), as
		/// read by getEventsByPos and getRandomEvents.
		/// </summary>
		public static Dictionary<string, List<RouteEvent>> events;
		public static Dictionary<int, RouteEvent> fullEventList;

		public string name { get; private set; }

		public string fromTown { get; private set; }

		public string toTown { get; private set; }

		public int distance { get; private set; }

		public List<LandRouteQuality> roadtype;

		public RouteType type { get; private set; }

		public string langtext { get; private set; }

		/// <summary>
		/// Filled on the first getEventsByPos call with the very list stored in events, so random
		/// positions assigned there stay on the shared RouteEvent objects.
		/// </summary>
		private List<RouteEvent> ev = null;

		/// <summary>
		/// Built once on the first getRandomEvents call and then returned unchanged.
		/// </summary>
		private List<RouteEvent> ranev = null;


		public TravelRoute(XmlNode x)
		{
			name = XmlTools.tryGetAttribute (x.Attributes ["name"], "");
			fromTown = XmlTools.tryGetAttribute (x.Attributes ["from"], "");
			toTown = XmlTools.tryGetAttribute (x.Attributes ["to"], "");
			distance = XmlTools.tryGetAttributeInt (x.Attributes ["distance"], 0, dolog: true);
			// langtext falls back to the route name.
			langtext = XmlTools.tryGetAttribute (x.Attributes ["langtext"], name);
			// Enum.Parse throws when the type text is not a RouteType member; a missing attribute
			// means land.
			type = (RouteType)Enum.Parse (typeof(RouteType), XmlTools.tryGetAttribute (x.Attributes ["type"], "land"));
			roadtype = new List<LandRouteQuality>();
			// Only land routes read road segments; other routes keep an empty list, so getRoadQ
			// returns the default segment.
			if (type == RouteType.land) {
				XmlNodeList rr = x.SelectNodes ("roadtype");
				if (rr.Count > 0) {
					foreach (XmlNode r in rr) {
						roadtype.Add (new LandRouteQuality (r));
					}
					// Sorting by start lets getRoadQ scan forward and stop at the first later
					// segment.
					roadtype = roadtype.OrderBy (o => o.posstart).ToList ();
				}
			}
		}

		/// <summary>
		/// Returns the last segment whose start lies strictly below perc. With starts 0, 40, 70 and
		/// perc 50, l moves to 2 and segment 1 (start 40) is returned; perc 40 returns segment 0
		/// because the test is strict. With no segments a default road of quality 3 is returned.
		/// </summary>
		public LandRouteQuality getRoadQ(float perc)
		{
			if (roadtype.Count > 1) {
				int l = 1;
				while (l < roadtype.Count && roadtype [l].posstart < perc)
					l++;
				return roadtype[l - 1];
			}
			if (roadtype.Count == 1)
				return roadtype[0];
			return new LandRouteQuality();
		}


		public List<RouteEvent> getEventsByPos(float fromperc, float toperc)
		{
			var r = new List<RouteEvent> ();

			// On the first call random events get a position between 1 and 99 percent once; later
			// calls reuse it.
			if (ev == null && events.ContainsKey (name)) {
				ev = events [name];
				foreach (var e in ev) {
					// Random positions fall in 1 to 99 percent of the route.
					if (e.israndom)
						e.posperc = UnityEngine.Random.Range (1f, 99f);
				}
			}
			// A route without events returns an empty list.
			if (ev == null || ev.Count == 0)
				return r;

			// The range may be given in either direction, e.g. 60 to 20 is searched as 20 to 60.
			if (fromperc > toperc) {
				var tperc = fromperc;
				fromperc = toperc;
				toperc = tperc;
			}
				
			// Both ends are inclusive, so an event exactly on a boundary shows up in both adjacent
			// ranges.
			foreach (var e in ev) {
				if (e.posperc >= fromperc && e.posperc <= toperc) {
					r.Add (e);
				}
			}
			return r;
		}

		/// <summary>
		/// The list collects "any", then "sea" for non-land routes, or "land" plus the key of the
		/// road type at cpos for land routes. Because of the cache, cpos only counts on the first
		/// call.
		/// </summary>
		public List<RouteEvent> getRandomEvents(float cpos)
		{
			if (ranev != null)
				return ranev;

			ranev = new List<RouteEvent> ();
			if (events.ContainsKey ("any"))
				ranev.AddRange (events ["any"]);
			if (type != RouteType.land && events.ContainsKey ("sea")) {
				ranev.AddRange (events ["sea"]);
			}
			if (type == RouteType.land) {
				if (events.ContainsKey ("land"))
					ranev.AddRange (events ["land"]);
				string landtype = getRoadQ (cpos).type.ToString ();
				if (events.ContainsKey (landtype))
					ranev.AddRange (events [landtype]);			
			}
			return ranev;
		}
			
		public List<RouteEvent> getRandomEventsByType(string type)
		{
			// A new list is returned, so callers can change it without touching events.
			List<RouteEvent> ret = new List<RouteEvent> ();
			if (events.ContainsKey (type))
				ret.AddRange (events [type]);
			return ret;
		}

		public class LandRouteQuality
		{

			public float posstart { get; private set;}

			public int quality { get; private set; }

			public LandRouteType type { get; private set; }

			/// <summary>
			/// road and seawater share the "road" speed type; other types use their own name.
			/// </summary>
			public string speedtype { 
				get {
					switch (type) {
					case LandRouteType.road:
					case LandRouteType.seawater:
						return "road";
					default:
						return type.ToString ();
					}
				}
			}

			/// <summary>
			/// Default segment used when a route has no road data: start 0, quality 3, road.
			/// </summary>
			public LandRouteQuality()
			{
				posstart = 0f;
				quality = 3;
				type = LandRouteType.road;
			}

			public LandRouteQuality(XmlNode x)
			{
				// With a null node every property keeps its zero default.
				if (x == null)
					return;
				posstart = XmlTools.tryGetAttributeFloat(x.Attributes["start"], 0f);
				quality = XmlTools.tryGetAttributeInt(x.Attributes["quality"], 1);
				// Empty inner text means road; unknown text makes Enum.Parse throw.
				type = (LandRouteType)System.Enum.Parse(typeof(LandRouteType), x.InnerText != "" ? x.InnerText : "road");
				// Starts strictly between 0 and 1 are read as fractions, e.g. 0.4 becomes 40; 1
				// stays 1 percent.
				if (posstart > 0f && posstart < 1f)
					posstart = posstart * 100f;
			}
		}

	}




	[Serializable()]
	public class WeatherForecast
	{
		public enum Area { coast, mountain, general};

		public enum Cloud { none, some, many, closed };

		public enum Wind { none, light, soft, fresh, stiff, strong, storm };

		public enum Rain { none, light, normal, heavy };


		public int tempNight;
		public int tempDay;
		public Wind wind;
		public Cloud cloud;
		public Rain rain;

		/// <summary>
		/// Accumulated by the cloud step and then the wind step, and reset to 0 at the start of
		/// calcWeather.
		/// </summary>
		private int tempDayDelta;
		private int tempNightDelta;

		/// <summary>
		/// Kept for getWeatherDesc, which turns rain into snow in season 4.
		/// </summary>
		private int lastSeason;

		public WeatherForecast()
		{

		}

		[XmlIgnore()]
		public int uwsValue { get; private set; }


		private void setCloudy(int roll)
		{
			// A d20 roll of 1–6 gives no clouds, 7–11 some, 12–16 many, 17 and up closed.
			if (roll < 7)
				cloud = Cloud.none;
			else if (roll < 12)
				cloud = Cloud.some;
			else if (roll < 17)
				cloud = Cloud.many;
			else
				cloud = Cloud.closed;

			setCloudyTemp ();
		}

		/// <summary>
		/// Invoked when no new cloud gen but still need temps from previous
		/// </summary>
		private void setCloudyTemp()
		{
			// These assignments overwrite the deltas, so this must run before the wind step adds
			// to them. Clear sky gives warmer days and colder nights; heavy cover the reverse.
			if (cloud == Cloud.none) {
				tempDayDelta = 10;
				tempNightDelta = - 10;
			} else if (cloud == Cloud.some) {
				tempDayDelta = 5;
				tempNightDelta = - 5;
			} else {
				tempDayDelta = - 5;
				tempNightDelta = 5;
			}
		}


		private void setWindy(int roll, bool isFall)
		{
			// The roll can reach 22 with the area bonus. Season 3 uses this table, which reaches
			// stiff wind sooner: roll 10 gives stiff here but soft in the other table.
			if (isFall) {
				if (roll < 4)
					wind = Wind.none;
				else if (roll < 6)            
					wind = Wind.light;
				else if (roll < 8)            
					wind = Wind.soft;
				else if (roll < 10)            
					wind = Wind.fresh;
				else if (roll < 15)            
					wind = Wind.stiff;
				else if (roll < 18)            
					wind = Wind.strong;
				else           
					wind = Wind.storm;

			} else {
				if (roll < 5)
					wind = Wind.none;
				else if (roll < 8)            
					wind = Wind.light;
				else if (roll < 11)
					wind = Wind.soft;
				else if (roll < 14)
					wind = Wind.fresh;
				else if (roll < 17)
					wind = Wind.stiff;
				else if (roll < 20)
					wind = Wind.strong;
				else
					wind = Wind.storm;
			}

			setWindyTemp ();

		}

		/// <summary>
		/// Invoked when no new wind gen but still need temps from previous
		/// </summary>
		private void setWindyTemp()
		{
			// Wind adds to the cloud deltas, e.g. clear sky (+10/−10) with storm ends at +4/−16.
			switch (wind) {
			case Wind.none:
				tempDayDelta += 4;
				tempNightDelta += 4;
				break;
			case Wind.light:
				tempDayDelta += 2;
				tempNightDelta += 2;
				break;
			case Wind.soft:
			case Wind.fresh:
				break;
			case Wind.stiff:
				tempDayDelta -= 2;
				tempNightDelta -= 2;
				break;
			case Wind.strong:
				tempDayDelta -= 4;
				tempNightDelta -= 4;
				break;
			case Wind.storm:
				tempDayDelta -= 6;
				tempNightDelta -= 6;
				break;
			}
		}

		private void setRain(int atall, int howmuch)
		{
			rain = Rain.none;

			// atall decides whether it rains at all: never without clouds, only on 1 with some,
			// 1–4 with many, 1–10 with closed.
			if (cloud == Cloud.none)
				return;

			if (cloud == Cloud.some && atall > 1)
				return;

			if (cloud == Cloud.many && atall > 4)
				return;

			if (cloud == Cloud.closed && atall > 10)
				return;

			int limup;
			int limdown;
			// howmuch is then compared to limits that shrink with stronger wind; the default
			// covers no wind. With soft wind, 5 gives light, 12 normal, 18 heavy.
			switch (wind) {
			case Wind.light:
				limup = 9;
				limdown = 19;
				break;
			case Wind.soft:
				limup = 7;
				limdown = 18;
				break;
			case Wind.fresh:
				limup = 5;
				limdown = 17;
				break;
			case Wind.stiff:
				limup = 3;
				limdown = 16;
				break;
			case Wind.strong:
				limup = 2;
				limdown = 14;
				break;
			case Wind.storm:
				limup = 1;
				limdown = 11;
				break;
			default:
				limup = 12;
				limdown = 20;
				break;
			}

			if (howmuch <= limup)
				rain = Rain.light;
			else if (howmuch >= limdown)
				rain = Rain.heavy;
			else
				rain = Rain.normal;

		}

		private void setTemp(int season, int daydelta, int nightdelta)
		{
			// Base day temperature is 20 in season 2, −5 in season 4, otherwise 5. calcWeather
			// passes daydelta −2..3 and nightdelta 6..15. Example: season 2, daydelta 1,
			// tempDayDelta 10 gives 31; nightdelta 12 and tempNightDelta −10 give a night of 9.
			switch (season) {
			case 2:
				tempDay = 20 + daydelta + tempDayDelta;
				break;
			case 4:
				tempDay = -5 + daydelta + tempDayDelta;
				break;
			default:
				tempDay = 5 + daydelta + tempDayDelta;
				break;
			}

			tempNight = tempDay - nightdelta + tempNightDelta;
		}

		public void calcUWSvalue(int season)
		{
			// Enum ordinals drive the code: wind none 0 to storm 6, cloud none 0 to closed 3, rain
			// none 0 to heavy 3.
			int w = (int)wind;
			int c = (int)cloud;
			int r = (int)rain;
			uwsValue = -1;

			// Dry weather below strong wind. Calm, nearly clear sky gives 10 in season 2, 13 in
			// season 3; some clouds with fresh wind give 5.
			if (rain == Rain.none && w < 5) {
				//clear, stormy wind not possible then
				if (w < 2 && c < 2) {
					//friendly; perfect for navigation
					if (season == 2)
						uwsValue = 10;
					else if (season == 3)
						uwsValue = 13;
					else if (c == 1)
						uwsValue = 4;
					else
						uwsValue = 7;
				} else if (c == 0 && w < 2) {
					uwsValue = 7;
				} else if (c == 0) {
					uwsValue = 8;
				} else if (c == 1 && w < 2) {
					uwsValue = 4;
				} else if (c == 1 && w < 4) {
					uwsValue = 5;
				} else if (c == 1) {
					uwsValue = 6;
				} else if (c == 2) {
					uwsValue = 11;
				} else {
					uwsValue = 9;
				}
			} else if (rain == Rain.light && season != 2 && w < 4) {
				uwsValue = 1;
			} else if (rain == Rain.heavy && w < 3) {
				uwsValue = 12;
			} else if (r < 3 && w < 4) {
				uwsValue = 2;
			} else {
				uwsValue = 3;
			}

			if (uwsValue == -1) {
				UnityEngine.Debug.LogWarning (string.Format ("Missed a Weather condition: Wind {0} Cloud {1} Rain {2}", wind, cloud, rain));
				uwsValue = 7;
			}
		}

		/// <summary>
		/// The flags choose which parts are rolled again. A kept cloud or wind value still has its
		/// temperature delta recomputed when doTemp is set, because the deltas are reset below.
		/// Rain is rolled against the current cloud and wind, new or kept; without doTemp the old
		/// temperatures stay.
		/// </summary>
		public void calcWeather(int season, Area area, bool doClouds = true, bool doWind = true, bool doTemp = true, bool doRain = true)
		{		
			Dice d20 = new Dice ("1W20");
			Dice d10 = new Dice ("1W10");
			Dice d6 = new Dice ("1W6");

			lastSeason = season;
			tempDayDelta = 0;
			tempNightDelta = 0;

			if (doClouds) {
				setCloudy (d20.roll ());
			} else if (doTemp) {
				setCloudyTemp ();
			}

			if (doWind) {
				int windk = d20.roll ();
				// Coast adds 1 and mountain 2 to the wind roll.
				if (area == Area.coast) {
					windk += 1;
				} else if (area == Area.mountain) {
					windk += 2;
				}
				setWindy (windk, season == 3);
			} else if (doTemp){
				setWindyTemp ();
			}

			if (doRain) {
				setRain (d20.roll (), d20.roll ());
			}

			if (doTemp) {
				setTemp (season, d6.roll () - 3, d10.roll () + 5);
			}

			calcUWSvalue (season);
		
			// If building the message with the current time throws, the log uses "loading"
			// instead.
			try {
				UnityEngine.Debug.Log (string.Format ("Weatherforecast for {0} season {1} area {2}: {3}", MCPIF.currentTime, season, area, ToString ()));
			} catch {
				UnityEngine.Debug.Log (string.Format ("Weatherforecast for {0} season {1} area {2}: {3}", "loading", season, area, ToString ()));
			}
		}

		/// <summary>
		/// One d20 roll chooses which parts change. Seasons 2 and 4 change only on 10 or more,
		/// other seasons on 5 or more; lower rolls keep the weather and only recompute the code.
		/// </summary>
		public void updateWeather(int season, Area area)
		{
			bool clouds = false;
			bool wind = false;
			bool rain = false;
			bool temp = false;


			Dice d20 = new Dice ("1W20");
			int roll = d20.roll ();

			//now some interpolations/predictions based on seasons
			//we just recyle the old value for the previous 4 dice rolls, so we may get 2-3 changes in row
			if (season == 2 || season == 4) {
				switch (roll) {
				case 10:
					wind = true;
					break;
				case 11:
					temp = true;
					break;
				case 12:
					//self rain
					rain = true;
					break;
				case 13:
					clouds = true;
					rain = true;
					break;
				case 14:
					wind = true;
					temp = true;
					break;
				case 15:
					wind = true;
					rain = true;
					break;
				case 16:
					rain = true;
					temp = true;
					break;
				case 17:
					wind = true;
					rain = true;
					temp = true;
					break;
				case 18:
					clouds = true;
					rain = true;
					temp = true;
					break;
				case 19:
					wind = true;
					rain = true;
					clouds = true;
					break;
				case 20:
					clouds = true;
					temp = true;
					rain = true;
					wind = true;
					break;
				}
			} else {
				switch (roll) {
				case 5:
					wind = true;
					break;
				case 6:
					temp = true;
					break;
				case 7:
					rain = true;
					break;
				case 8:
				case 9:
					clouds = true;
					rain = true;
					break;
				case 10:
				case 11:
					wind = true;
					temp = true;
					break;
				case 12:
				case 13:
					wind = true;
					rain = true;
					break;
				case 14:
				case 15:
					rain = true;
					temp = true;
					break;
				case 16:
					wind = true;
					rain = true;
					temp = true;
					break;
				case 17:
					clouds = true;
					rain = true;
					temp = true;
					break;
				case 18:
					wind = true;
					rain = true;
					clouds = true;
					break;
				case 19:
				case 20:
					clouds = true;
					temp = true;
					rain = true;
					wind = true;
					break;
				}
			}

			calcWeather (season, area, clouds, wind, temp, rain);

		}

		/// <summary>
		/// timefraction is measured in PRIVIVANTime.oneHour units: the night value runs from hour
		/// 22 to 2, the day value from 10 to 14, with linear blending between. At hour 6 the factor
		/// is (6−2)/8 = 0.5, halfway, rounded to the nearest whole degree.
		/// </summary>
		public int getTemp(float timefraction)
		{
			if (timefraction <= PRIVIVANTime.oneHour * 2f || timefraction >= PRIVIVANTime.oneHour * 22f)
				return tempNight;
			if (timefraction >= PRIVIVANTime.oneHour * 10f && timefraction <= PRIVIVANTime.oneHour * 14f)
				return tempDay;
			float lt;
			if (timefraction < PRIVIVANTime.oneHour * 10f) {
				lt = Mathf.Lerp (tempNight, tempDay, (timefraction - 2f * PRIVIVANTime.oneHour) / (8f * PRIVIVANTime.oneHour));
			} else {
				lt = Mathf.Lerp (tempDay, tempNight, (timefraction - 14f * PRIVIVANTime.oneHour) / (8f * PRIVIVANTime.oneHour));
			}
			return Mathf.RoundToInt (lt);
		}

		public float getTempF(float timefraction)
		{
			// Treats the stored temperatures as Celsius and converts them to Fahrenheit.
			return 1.8f * getTemp (timefraction) + 32f;
		}

		//http://de.wikipedia.org/wiki/Unified_Weather_Station
		public string getWeatherDesc ()
		{
			// Returns text keys. Codes 4–8 are sunny; in season 4 rain codes turn to snow when the
			// day temperature is 0 or lower; codes such as 9–11 and 13 end as cloudy.
			if(this.uwsValue>=4 && this.uwsValue<=8)
			{
				return "maptext_weather_sunny";
			}

			if (this.wind == Wind.strong || this.wind == Wind.storm) {
				return "maptext_weather_storm";
			}

			switch (this.uwsValue) {
			case 1:
				return "maptext_weather_fog";
			case 2:
				if (lastSeason == 4 && this.tempDay <= 0) {
					return "maptext_weather_snow";
				} else {return "maptext_weather_rain";}
			case 3:
			case 12:
				if (lastSeason == 4 && this.tempDay <= 0) {
					return "maptext_weather_snow";
				} else {return "maptext_weather_heavyrain";}
			default:
				return "maptext_weather_cloudy";
			}
		}

		public string getTempDesc(int temp)
		{
			// Negative temperatures fall into three bands, e.g. −15 gives "maptext_temp_minus10".
			// Others round down to tens capped at 40, so 27 gives 20 and 55 gives 40.
			if (temp < 0) {
				if (temp <= -20) {
					return "maptext_temp_minus20";
				} else if (temp <= -10) {
					return "maptext_temp_minus10";
				} else {
					return "maptext_temp_below0";
				}
			} else {
				//between 0-50
				int n = Mathf.Min(4,temp/10) * 10;
				return string.Format("maptext_temp_{0}",n);
			}

		}

		#region helper

		public override string ToString ()
		{
			return string.Format ("WeatherForecast[ Clouds {0} Wind {1} Rain {2}, Temp {3} - {4} = uwsValue {5} ]", cloud, wind, rain, tempNight, tempDay, uwsValue);
		}

		#endregion
	}





	public class WonderDefinitionLoader : AbstractSettingsLoader
	{

		protected override string DataFile {
			get {
				return "wonder.xml";
			}
		}
		
		protected override string RootNode {
			get {
				return "wonders";
			}
		}

		protected override void OnInitializeLoading ()
		{
			// Each load starts with an empty repository.
			WonderDefinition.repo = new Dictionary<string, List<WonderDefinition>> ();
		}

		//collect the items from the settings file here!
		protected override void OnLoadIncremental (ContentType contentType, XmlNode root, string fullFilePath)
		{
			foreach (XmlNode node in root.SelectNodes("wonder"))
			{
				// Wonders without a god attribute are filed under "all".
				var god = XmlTools.tryGetAttribute(node.Attributes["god"],"all");

				//find the repo list for this specific god, and create wdef.
				if (!WonderDefinition.repo.ContainsKey(god))
				{
					WonderDefinition.repo.Add(god, new List<WonderDefinition>());
				}
				var list = WonderDefinition.repo[god];
				var toadd = new WonderDefinition(node); 
				//check if entry is already in list, remove it if so
				if (list.Exists(item=>item.id==toadd.id))
				{
					LogString.AppendLine("Updating entry with id '" + toadd.id + "' from "+contentType);
					list.RemoveAll(item=>item.id==toadd.id);
				}
				list.Add(toadd);
			}
		}

		protected override void OnFinalizeLoading ()
		{
			// Count is the number of god groups, not of wonders.
			UnityEngine.Debug.Log ("Read "+WonderDefinition.repo.Count+" Wonders.");
		}
		
	}
}
