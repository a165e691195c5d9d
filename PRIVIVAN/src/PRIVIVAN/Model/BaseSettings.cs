namespace PRIVIVAN.Model
{
	/// <summary>
	/// Fixed rules of the game system that no settings file changes.
	/// </summary>
	public static class BaseSettings
	{
		/// <summary>
		/// The level a total of adventure points reaches: level 2 at 100, then each level costs
		/// 100 more than the one before (300, 600, 1000, ...).
		/// </summary>
		public static int getLevel(int xp)
		{
			int level = 1;
			while (xp >= 50 * (level + 1) * level)
				level++;
			return level;
		}
	}
}
