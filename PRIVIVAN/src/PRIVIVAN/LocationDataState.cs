/*
 * Base state for any visited location: a string-keyed special-state map plus fog-of-war data and
 * its size, all starting empty.
 */
namespace PRIVIVAN
{
	namespace Model
	{
		public abstract class LocationDataState
		{
			public SerializableStringDictionary<string> specialstate;
			public string fowData; // generateFOW stuff
			public Point fowSize;
			
			public LocationDataState()
			{
				specialstate = new SerializableStringDictionary<string>();
				fowData = "";
				fowSize = new Point(0,0);
			}
		}
	}
}
