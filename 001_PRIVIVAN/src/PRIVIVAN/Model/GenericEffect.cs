using System;
using System.Xml;
namespace PRIVIVAN.Model {
	public class GenericEffect {
		public string intname;
		public string langid;
		public bool isBattleEffect;
		public float duration;
		public string followup;
		public SerializableStringDictionary<int> mods;
		
		public GenericEffect() {
			mods = new SerializableStringDictionary<int>();
		}
		
		/// <summary>
		/// The reader must be positioned on an effect element, otherwise nothing is read and mods
		/// stays null.
		/// </summary>
		public GenericEffect(XmlReader rd) {
			if (rd.Name == "effect") {
				intname = (string)rd.GetAttribute("intname");
				langid = (string)rd.GetAttribute("langid");
				// Convert.ToInt32 returns 0 when the attribute is missing, but it throws on a
				// non-numeric value.
				duration = Convert.ToInt32(rd.GetAttribute("duration"));
				followup = (string)rd.GetAttribute("followup");
			  isBattleEffect = (rd.GetAttribute("battle") == "true");
				rd.ReadStartElement("effect");
				mods = new SerializableStringDictionary<int>();
				// The first child is checked by name, so a non-mod first child is skipped and the
				// loop then jumps to the next mod sibling.
				do {
					if (rd.Name == "mod") {
						string key = (string)rd.GetAttribute("key");
						if (key != "")
							mods[key] = rd.ReadElementContentAsInt();
					}
				}
				while (rd.ReadToNextSibling("mod"));
				rd.ReadEndElement();
			}
		}
	}
}
