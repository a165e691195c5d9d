using UnityEngine;
using System.Xml.Serialization;

namespace PRIVIVAN.Model
{
    /// <summary>
    /// Stores the state of a Building
    /// </summary>
    public class BuildingState
    {
        //timestamp since when the building gehts used by the player (0 = never)
        public PRIVIVANTime time;
        //timestamp when the effects of building enter expire
	    public PRIVIVANTime expires;
        //used for additional infromations
        [XmlAttributeAttribute("val1")]
        public int val1;
        [XmlAttributeAttribute("val2")]
        public int val2;
        [XmlAttributeAttribute("val3")]
        public float val3;
        /// <summary>
        /// Kept outside the XML attributes, unlike the three numeric values.
        /// </summary>
        public float BanTimeEnd { get; set;}
        public ItemSet items;
        public string valname;
        public BuildingState()
        {
            // A val1 of -1 marks the value as unset.
            this.val1 = -1;
            this.time = new PRIVIVANTime();
            this.BanTimeEnd = 0;
        }
        public void copyFrom(BuildingState bs)
        {
            // Time, expiry and item set are shared with the source, not duplicated.
            this.time = bs.time;
    		this.expires = bs.expires;
            this.val1 = bs.val1;
            this.val2 = bs.val2;
            this.val3 = bs.val3;
            this.items = bs.items;
            this.valname = bs.valname;
            this.BanTimeEnd = bs.BanTimeEnd;
        }
    }
}
