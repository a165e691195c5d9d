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
				intname = rd.GetAttribute("intname");
				langid = rd.GetAttribute("langid");
				// Convert.ToSingle returns 0 when the attribute is missing, but it throws on a
				// non-numeric value.
				duration = Convert.ToSingle(rd.GetAttribute("duration"), System.Globalization.CultureInfo.InvariantCulture);
				followup = rd.GetAttribute("followup");
			  isBattleEffect = (rd.GetAttribute("battle") == "true");
				rd.ReadStartElement("effect");
				mods = new SerializableStringDictionary<int>();
				// The first child is checked by name, so a non-mod first child is skipped and the
				// loop then jumps to the next mod sibling. Reading a mod's value leaves the reader on
				// the node after it, which may already be the next mod.
				do {
					if (rd.Name == "mod") {
						string key = rd.GetAttribute("key");
						if (!string.IsNullOrEmpty(key))
							mods[key] = rd.ReadElementContentAsInt();
						else
							rd.Skip();
					}
				}
				while (rd.MoveToContent() != XmlNodeType.EndElement && (rd.Name == "mod" || rd.ReadToNextSibling("mod")));
				rd.ReadEndElement();
			}
		}
	}
}
