/*
 * A weapon skill that splits its value into attack and parry bonuses.
 */
using UnityEngine;

namespace PRIVIVAN.Model
{
	[System.Serializable]
	public class WeaponSkill : Skill
	{
		protected int _toat;
		[System.Xml.Serialization.XmlAttribute("atbonus")]
		public int atbonus {
			// Non-negative values use the stored attack share, and parry gets the rest, so value 7
			// with attack 4 gives parry 3. Negative values give attack the larger half, so -3
			// gives attack -2 and parry -1.
			get {
				if (_val >= 0) return _toat;
				else
				{
					if (_val % 2 == 0)
						return _val / 2;
					else
						return (_val / 2) - 1;
				}
			}
			set {
				_toat = value;
			}
		}

		public int pabonus {
			get {
				if (_val >= 0)
					return _val - _toat;
				else
					return _val / 2;
			}
		}

		public WeaponSkill():base()
		{
			_toat = 0;
		}

		public WeaponSkill(SkillType type):base(type)
		{
			_toat = 0;
		}
	}
}
