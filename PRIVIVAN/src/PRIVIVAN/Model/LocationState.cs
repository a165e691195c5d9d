using UnityEngine;
using System.Xml.Serialization;

namespace PRIVIVAN.Model
{
    /// <summary>
    /// Stores State of the Applicaion depending on the location
    /// </summary>
    /// <remarks>This class is required to store the comple state
    /// incl. position etc where the player is located in the world to resume the game
    /// on the right position.</remarks>
    public class LocationState : ISaveLoad
    {
        public int dlevel { get; set; }
        private Vector3 _coords;
        public Vector3 coords { get { return this._coords; } set { this._coords = value; } }
        private string _dungeon;
        public string dungeon { get { return this._dungeon; } set { this._dungeon = value; } }
        private float _rotation;
        public float rotation { get { return this._rotation; } set { this._rotation = value; } }
        public LocationState()
        {
            // "-none-" marks that no dungeon has been set yet.
            this._coords = new Vector3(); this._rotation = 0; this._dungeon = "-none-";
        }

        /// <summary>
        /// Saving and loading do nothing here; the state is saved through its public properties.
        /// </summary>
        public void doSave()
        {
        }
        public void doLoad()
        {
        }
        public override string ToString()
        {
            // Coordinates and rotation are rounded only for display.
            return "Loc " + this.dungeon + ": " + Mathf.Round(this.coords.x) + "/" + Mathf.Round(this.coords.y) + "/" + Mathf.Round(this.coords.z) + " rot " + Mathf.Round(this.rotation);
        }
    }
}
