/*
 * Map location state that adds nothing beyond the shared fog-of-war and special state.
 */
namespace PRIVIVAN
{
	namespace Model
	{
		public class MapState : LocationDataState
		{
			
			public MapState() : base()
			{
			}
		}
	}
}
