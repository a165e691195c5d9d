using System;
using UnityEngine;
using System.Xml;

namespace PRIVIVAN.Model {
    /// <summary>
    /// Defines a Building in the town, which is a sphere with a certain specific service and a diameter.
    /// When the player walks into the sphere, a trigger event fires (which will usually trigger a
    /// message, like "do you want to enter the dragon's head bar?).
    /// </summary>
    public class Building
    {

        public string type;
        public string trigger;
        public Vector2 loc;
        public int door;
        public int logo;
        public int langid;


        public Building()
        {
            this.loc = new Vector2(0, 0);
        }
        public Building(XmlReader rd)
        {
            // Values are read only when the reader is placed on a building element; otherwise
            // every field keeps its default.
            if (rd.Name == "building")
            {
                this.type = rd.GetAttribute("type");
                this.trigger = rd.GetAttribute("trigger");
                // Convert turns a missing attribute into 0, but a malformed number throws.
                this.door = Convert.ToInt32(rd.GetAttribute("door"));
                this.loc = new Vector2();
                // Parsing uses the invariant culture, so the data's '.' is the decimal separator
                // whatever the system's locale.
                this.loc.x = (float)Convert.ToDouble(rd.GetAttribute("x"), System.Globalization.CultureInfo.InvariantCulture);
                this.loc.y = (float)Convert.ToDouble(rd.GetAttribute("y"), System.Globalization.CultureInfo.InvariantCulture);
                this.logo = Convert.ToInt32(rd.GetAttribute("logo"));
                this.langid = Convert.ToInt32(rd.GetAttribute("langid"));
            }
        }
    }
}
