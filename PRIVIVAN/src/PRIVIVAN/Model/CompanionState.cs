/*
 * Holds one companion's runtime state. Assigning the name looks up the companion's configuration
 * in GlobalSettings.comp.companions and caches it, and conf exposes that configuration read-only.
 */
using System;
using UnityEngine;

namespace PRIVIVAN.Model {

	[System.Serializable]
	public class CompanionState
	{
		private string _name;
		public PRIVIVANTime nextEvent;
		public bool active;
		private GlobalSettings.CompanionSettings.Comp settings;
		public PlayerCharacter pc;

		public string name {
			get {
				return _name;
			}
			set {
				setName(value);
			}
		}

		public GlobalSettings.CompanionSettings.Comp conf {
			get {
				return settings;
			}
		}

		public CompanionState(string who)
		{
			name = who;
			pc = null;
		}

		private void setName(string who)
		{
			_name = who;
			// Unknown names deactivate the companion and leave any previously cached settings as
			// they were.
			if (!GlobalSettings.comp.companions.ContainsKey(_name)) 
			{
				Debug.LogError("unknown Companion "+_name);
				active = false;
				return;
			}
			settings = GlobalSettings.comp.companions[_name];
			// Only a fresh state, whose nextEvent is still null as in the named constructor,
			// copies active from the configuration. Renames and the parameterless constructor keep
			// their existing active flag.
			if (nextEvent == null) 
			{
				nextEvent = new PRIVIVANTime();
				active = settings.active;
			}
		}

		public CompanionState()
		{
			_name = "";
			nextEvent = new PRIVIVANTime();
			settings = null;
			active = false;
			pc = null;
		}
	}
}
