/*
 * Serializable town location state that adds a string-keyed map of building states to the shared
 * location data.
 */
using System;
namespace PRIVIVAN
{
	namespace Model
	{
		[Serializable]
		public class TownState : LocationDataState
		{
			public SerializableStringDictionary<BuildingState> bldstate;
			public TownState() : base()
			{
                bldstate = new SerializableStringDictionary<BuildingState>();
			}
		}
	}
}
