/*
 * Describes one event that can occur on a travel route, read from an XML node, with a position
 * along the route, a type and subtype, named integer modifiers and, for random events, how the
 * random selection matches routes.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace PRIVIVAN.Model {

	public class RouteEvent {

		public int id { get; private set; }
		public string script { get; private set; }
		public string route { get; private set; }
		public string hint { get; private set; }
		public string type { get; private set; }
		public string subtype { get; private set; }
		public float posperc { get; set; }
		public string forcecampfight { get; private set; }
		public bool israndom { get; private set; }
		public string rName { get; private set; }
		public int rWeight { get; private set; }
		public bool rIsSpecific { get; private set; }
        public LandRouteType rType { get; private set; }
        public bool rSea { get; private set; }
		public bool rIsUnique { get; private set; }
		public Dictionary<string, int> modifiers;

		public RouteEvent(XmlNode x) {
			modifiers = new Dictionary<string, int>();
			// A null node or missing id throws. The other fields fall back to defaults: type
			// "rest", subtype "1", route "any" and position 50.
			if(x==null) {
				throw new Exception("XmlNode is null");
			}
			id = XmlTools.tryGetChildInt(x, "id", -1);
			if(id == -1) {
				throw new Exception("id-Member is missing");
			}
			script = XmlTools.tryGetChild(x, "script", "");
			type = XmlTools.tryGetChild(x, "type", "rest");
			subtype = XmlTools.tryGetChild(x, "subtype", "1");
			route = XmlTools.tryGetChild(x, "route", "any");
			hint = XmlTools.tryGetChild(x, "hint", "");
			posperc = XmlTools.tryGetChildInt(x, "position", 50);
			
			forcecampfight = XmlTools.tryGetChild(x, "forcedcampfight", "");
			
			// Element names become modifier keys and the first occurrence of a name wins.
			foreach(XmlNode m in x.SelectNodes("modifiers/*")) {
				if(!modifiers.ContainsKey(m.Name))
					modifiers.Add(m.Name, XmlTools.tryGetInnertextInt(m, 0, true));
			}
			
			// Runs after the XML modifiers and addMod does not overwrite, so a herb or hunt
			// modifier given in XML keeps its value over the default 4.
			switch (type) {
			case "herb": addMod("herb", 4); break;
			case "hunt": addMod("hunt", 4); break;
			}

			// Only the exact text "True" turns the event random.
			israndom = (XmlTools.tryGetChild(x, "isRandom", "False") == "True");
			if (israndom)
			{
				// "any" allows every land type and sea, "anySea" only sea. A LandRouteType name
				// selects that land type without sea, and any other text is a specific route name.
				if (route == "any") {
					rType = LandRouteType.any;
					rSea = true;
					rIsSpecific = false;
				} else if (route == "anySea") {
					rType = LandRouteType.none;
					rSea = true;
					rIsSpecific = false;
				} else {
					try {
						rType = (LandRouteType)Enum.Parse(typeof(LandRouteType), route);
						rIsSpecific = false;
						rSea = false;
					} catch (ArgumentException) {
                        rType = LandRouteType.none;
						rSea = false;
						rIsSpecific = true;
					}
				}
                rIsUnique = XmlTools.tryGetChild(x, "randomUnique", "False") == "True";
                rWeight = XmlTools.tryGetChildInt(x, "randomWeight", 1);
				rName = XmlTools.tryGetChild(x, "randomName", "noname");
			}
		}

		/// <summary>
		/// The modifiers dictionary is copied into a new one so changes to the copy leave the
		/// source alone. The random-selection properties are not copied and keep their defaults.
		/// </summary>
		public RouteEvent(RouteEvent cp) {
			id = cp.id;
			script = cp.script;
			route = cp.route;
			hint = cp.hint;
			type = cp.type;
			subtype = cp.subtype;
			posperc = cp.posperc;
			forcecampfight = cp.forcecampfight;
			israndom = cp.israndom;
			modifiers = new Dictionary<string, int>(cp.modifiers);
		}
		
		public RouteEvent(string tp) {
			modifiers = new Dictionary<string, int>();
			type = tp;
		}

		public void addMod(string name, int val) {
			if (!modifiers.ContainsKey(name))
				modifiers.Add(name, val);
		}
	}
} // ns PRIVIVAN.Model
