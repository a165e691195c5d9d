using System.Collections.Generic;

namespace PRIVIVAN.Model
{
    /**
     * Speichert die Händlerdaten einer Stadt, nach Händler-ID
     */
    public class TownTraderData {
        /// <summary>
        /// Keyed by the trader's id attribute within the town.
        /// </summary>
        public Dictionary<int, TraderData> TraderData { get; set; }

        public TownTraderData() {
            TraderData = new Dictionary<int, TraderData>();
        }
    }
}
