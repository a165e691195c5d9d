using System;
using System.Collections.Generic;
using System.Xml;

namespace PRIVIVAN.Model 
{
	public class BuildingEventLoader : AbstractSettingsLoader
	{
		protected override string DataFile 
		{
			get { return "buildingevents.xml"; }
		}
		
		protected override string RootNode 
		{
			get { return "buildingevents"; }
		}
		
		protected override void OnInitializeLoading ()
		{
			// The repository is rebuilt from scratch on each load, and the capacity is only a
			// hint.
			BuildingEvent.repo = new Dictionary<string, List<BuildingEvent>>(52);
		}
		
		protected override void OnLoadIncremental (ContentType contentType, XmlNode root, string fullFilePath)
		{
			// multiple events per town allowed
			foreach(XmlNode node in root.SelectNodes("town")) {
				// Town nodes without an id are skipped.
				string tid = XmlTools.tryGetAttribute(node.Attributes["id"], "");
				if(tid != "") {
					List<BuildingEvent> eventsForTown = new List<BuildingEvent>();
					foreach(XmlNode child in node.SelectNodes("event")) {
						eventsForTown.Add(new BuildingEvent(child, tid));
					}
					if(!BuildingEvent.repo.ContainsKey(tid))
						BuildingEvent.repo.Add(tid, eventsForTown);
					else
						BuildingEvent.repo[tid].InsertRange(0, eventsForTown );
				}
			}
		}
	}

	/// <summary>
	/// these are the events that are triggered when entering
	/// specific buildings within towns. they are resolved only once
	/// per building for each town the player visits
	/// </summary>
	public class BuildingEvent
	{
		public enum Type { dialog=0, script };
		
		/// <summary>
		/// repository containing all building events for a specific town
		/// </summary>
		public static Dictionary< string, List<BuildingEvent> > repo;
		
		/// <summary>
		/// the building identifier that this eventis for
		/// </summary>
		public string buildingid;
		/// <summary>
		/// the dialog resource file or script resource file
		/// </summary>
		public string data;
		public bool unique = true;
		/// <summary>
		/// redundant, but helpful identifier
		/// </summary>
		public string townid;
		/// <summary>
		/// flags wheter to show a dialog or run a script
		/// </summary>
		public Type type;
		
		/// <summary>
		/// fetch events of a town for a building id that have not been marked
		/// as known in the current party. 
		/// </summary>
		/// <returns>The events.</returns>
		/// <param name="intname">Intname.</param>
		/// <param name="buildingid">Buildingid.</param>
		public static List<BuildingEvent> getEvents(string intname, string buildingid)
		{
			List<BuildingEvent> eventsAtBuilding = new List<BuildingEvent>();
			if(repo.ContainsKey(intname)) {
				foreach(BuildingEvent be in repo[intname]) {
					if(be.buildingid == buildingid) {
						string s = intname+be.buildingid;
                        // For random buildings the key also includes data, so each random event is
                        // tracked separately.
                        if (buildingid.Contains("random"))
                        {
                            s += be.data;
                        }
						if(!be.unique || !MCPIF.cp.knownEvents.Contains(s))
							eventsAtBuilding.Add(be);
					}
				}
			}
			// Unique events come before repeatable ones. List.Sort is not stable, so the order
			// within each group is not guaranteed.
			eventsAtBuilding.Sort( delegate(BuildingEvent a, BuildingEvent b) {
				if(a.unique && !b.unique)
					return -1;
				if(!a.unique && b.unique)
					return 1;
				return 0;
			} );
			return eventsAtBuilding;
		}
		
		/// <summary>
		/// Constructor reading in XMLNode representing a building event for a town
		/// </summary>
		/// <param name="x">The xml node.</param>
		/// <param name="t">the town intname.</param>
		public BuildingEvent(XmlNode x, string t)
		{
			this.townid = t;
			this.buildingid = XmlTools.tryGetChild(x, "buildingid", "");
			this.unique = XmlTools.tryGetChild(x,"unique","1") == "1";
			// An event with no dialog child becomes a script event. The sentinel "---" marks an
			// absent dialog.
			this.data = XmlTools.tryGetChild(x, "dialog", "---");
			if(this.data == "---") {
				this.type = Type.script;
				this.data = XmlTools.tryGetChild(x, "script", "/**/");
			}
			else
				this.type = Type.dialog;
		}

		/// <summary>
		/// Marks the event as known in a party - so that it will not trigger again.
		/// </summary>
		/// <param name="cp">the party to mark the event as known to.</param>
		/// <param name="intname">the town identifier to use for marking.</param>
		public void markknown(Party cp, string intname)
		{
			if(!this.unique)
				return;
			string s = intname+this.buildingid;
			// take the passed in intname only if it is "ALL" (for global events, aka missions)
			// otherwise we expect a town id in intname
			if(this.townid == "ALL")
				s = townid+this.buildingid;
            if (this.buildingid.Contains("random"))
                s += this.data;
			if(!cp.knownEvents.Contains(s))
				cp.knownEvents.Add(s);
		}
	}
}
