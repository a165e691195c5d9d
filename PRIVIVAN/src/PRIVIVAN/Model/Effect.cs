/*
 * Abstract base for effects, holding a start, a duration and a mods map; subclasses supply the
 * name property and the TryGetEffect lookup, and the string constructor sets the name through that
 * abstract setter.
 */
namespace PRIVIVAN.Model {
  public abstract class Effect {
		#region Properties
		public float effectStart;
		public float effectDuration;
		public SerializableStringDictionary<int> mods;
		#region Abstract
		public abstract string intname {
			get;
			set;
		}
		public abstract SerializableStringDictionary<int> effects {
			get;
		}
		#endregion
		#endregion

		#region Methods
		public abstract bool TryGetEffect(string name, out int value);
		#endregion

		#region Initializers
		public Effect() {}
		public Effect(string name) {
			intname = name;
		}
		#endregion
	}
}
