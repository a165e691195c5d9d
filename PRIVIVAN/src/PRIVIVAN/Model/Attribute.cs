using System;
using System.Xml.Serialization;
using UnityEngine;

namespace PRIVIVAN.Model
{
	/// <summary>
	/// this is a detailed attribute describing not just the base but 
	/// the current value and the fraction
	/// 
	/// attribute values can have a building fraction, for example prayer damage,
	/// which does not affect the actually amount of damage, but if enough damage accumulated
	/// in the fraction, the value itself will increase by at least one!
	/// 
	/// for value attributes, the fraction does not decide on an increase, but just accumulates
	/// damage for this very visual "indicator"
	/// </summary>
	[System.Serializable]
	public class Attribute : ISaveLoad
	{
		int _val;
		float _frac;

        [XmlAttribute("val")]
		public int val { 
			get { return this._val; }
			set { this._val = value; }
		}
		
        [XmlAttribute("fraction")]
		public float fraction {
			get { return this._frac; }
			
			/// <summary>
			/// setting the fraction also manages the change in the real value
			/// f.ex. when the damage stored in the fraction reach one or higher
			/// the real value will be increased by the appropriate amount and 
			/// the fraction accordingly decreased. 
			/// 
			/// for value types, no extra damage is merged back into the full value
			/// and it accumulates until disposed by sanitycheck (at least) at that time
			/// </summary>
			set { 
				this._frac = value;
				// Whole units move from the fraction into val, truncating toward zero. For example
				// 2.7 adds 2 and leaves 0.7, and -1.5 adds -1 and leaves -0.5. The fraction keeps
				// the sign of the input.
				if(Mathf.Abs(_frac) >= 1.0f) {
					int add = Mathf.FloorToInt(_frac);
					if(_frac < 0.0f)
						add = Mathf.CeilToInt(_frac);
					this._val += add;
					_frac -= add;
				}
			}
		}
		
		public Attribute()
		{
			this._val = 0;
			this._frac = 0.0f;
		}
		
		public Attribute(int xval)
		{
			this._val = xval;
			this._frac = 0.0f;
		}

        [XmlIgnore]
		public float floatval {
			get { return this._val + this._frac; }
			// Floors, so a negative value keeps a non-negative fraction. For example -1.25 gives
			// val -2 and fraction 0.75.
			set { this._val = Mathf.FloorToInt(value); this._frac = value -this._val; }
		}

		public void doSave()
		{
			
		}
		
		public void doLoad()
		{
			
		}
		
	}
}
