/*
 * Holds eight difficulty toggles and converts them to and from a bitmask. Each flag owns one bit,
 * from CommonSickness at 1 up to Thirst at 128. New instances start fully enabled through FillPro,
 * which gives a mask of 255. FillBeginner clears every flag, which gives a mask of 0.
 */
using System;

namespace PRIVIVAN.Model
{
	[System.Serializable]
	public class DifficultySetting {
		public bool CommonSickness;
		public bool UncommonSickness;
		public bool Fumble;
		public bool WeaponDestruction;
		public bool RestBattle;
		public bool NecroChecks;
		public bool Hunger;
		public bool Thirst;

		public DifficultySetting ()
		{
			FillPro();
		}

		public void FillPro()
		{
			// Pro setting:
			CommonSickness = true;
			UncommonSickness = true;
			Fumble = true;
			WeaponDestruction = true;
			RestBattle = true;
			NecroChecks = true;
			Hunger = true;
			Thirst = true;
		}

		public void FillBeginner()
		{
			// Beginner setting:
			CommonSickness = false;
			UncommonSickness = false;
			Fumble = false;
			WeaponDestruction = false;
			RestBattle = false;
			NecroChecks = false;
			Hunger = false;
			Thirst = false;
		}

		/// <summary>
		/// Bits above 128 are ignored. For example, 5 sets CommonSickness and Fumble and clears the
		/// other six flags.
		/// </summary>
		public void FillSetting(int val)
		{
			CommonSickness = ((val & 1) > 0);
			UncommonSickness = ((val & 2) > 0);
			Fumble = ((val & 4) > 0);
			WeaponDestruction = ((val & 8) > 0);
			RestBattle = ((val & 16) > 0);
			NecroChecks = ((val & 32) > 0);
			Hunger = ((val & 64) > 0);
			Thirst = ((val & 128) > 0);
		}

		/// <summary>
		/// Inverse of FillSetting, so FillSetting(GetSetting()) reproduces the same flags.
		/// </summary>
		public int GetSetting()
		{
			int res = 0;
			if (CommonSickness) res += 1;
			if (UncommonSickness) res += 2;
			if (Fumble) res += 4;
			if (WeaponDestruction) res += 8;
			if (RestBattle) res += 16;
			if (NecroChecks) res += 32;
			if (Hunger) res += 64;
			if (Thirst) res += 128;
			return res;
		}

		/// <summary>
		/// Prints one T or F per flag in bit order, so a default instance shows TTTTTTTT.
		/// </summary>
		public override string ToString()
		{
			return string.Format("[DiffSetts: {0}{1}{2}{3}{4}{5}{6}{7}]",CommonSickness ? "T" : "F",UncommonSickness ? "T" : "F",Fumble ? "T" : "F",WeaponDestruction ? "T" : "F",RestBattle ? "T" : "F",NecroChecks ? "T" : "F",Hunger ? "T" : "F",Thirst ? "T" : "F");
		}
	}
}
