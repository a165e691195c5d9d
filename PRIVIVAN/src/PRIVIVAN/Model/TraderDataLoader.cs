/*
 * Loads trader assortments from sortiments.xml files with a sortiments root. OnInitializeLoading
 * resets the two static TraderData dictionaries before any file is read. OnLoadIncremental then
 * reads the traders of the market_all town into TraderData.market, keyed by trader type, and reads
 * the traders of every named town into townTraderData, keyed by town name and then by trader id.
 * Each trader is passed to AddIncremental together with the content type and file path.
 */
using UnityEngine;
using System.Xml;
using System.Xml.Xsl;

namespace PRIVIVAN.Model {
    public class TraderDataLoader : AbstractSettingsLoader {
        protected override string DataFile {
            get { return "sortiments.xml";}
        }

        protected override string RootNode {
            get { return "sortiments";}
        }

        protected override void OnInitializeLoading() {
            TraderData.market = new SerializableStringDictionary<TraderData>();
            TraderData.townTraderData = new SerializableStringDictionary<TownTraderData>();
        }

        protected override void OnLoadIncremental(ContentType contentType, XmlNode root,
                    string fullFilePath) {
            // Market traders all get id 0 and the town "market_all"; their type attribute is the
            // dictionary key.
            XmlNode marketNode = root.SelectSingleNode("town[@id=\"market_all\"]");
            if (marketNode != null) {
                foreach (XmlNode trader in marketNode.SelectNodes("trader")) {
                    var newTrader = new TraderData(trader, "market_all", 0);

                    AddIncremental(TraderData.market, newTrader.type, newTrader, contentType, fullFilePath);
                }
            }

            var traderNodes = root.SelectNodes("town");
            foreach (XmlNode townnode in traderNodes)
            {
                string townName = XmlTools.tryGetAttribute(townnode.Attributes["name"], "");
                // A town without a name attribute is skipped, which is how the market_all node
                // stays out of the per-town data.
                if (string.IsNullOrEmpty(townName)) {
                    LogString.AppendLine("Skipping node from townNodes because name == null "
                        + "or empty. Most likely the market_all node.");
                    continue;
                }

                // A town's entry is created the first time it is seen, and the log line is written
                // only when the content is not core content.
                if (!TraderData.townTraderData.ContainsKey(townName)) {
                    if (contentType != ContentType.Core)
                        LogString
                            .AppendLine("Adding new town '" + townName + "' to trader data.");
                    TraderData.townTraderData.Add(townName, new TownTraderData());
                }

                TownTraderData ttraders = TraderData.townTraderData[townName];


                foreach (XmlNode tr in townnode.SelectNodes("trader"))
                {
                    // A missing trader id defaults to 0.
                    int traderID = XmlTools.tryGetAttributeInt(tr.Attributes["id"], 0, true);
                    TraderData data = new TraderData(tr, townName, traderID);

                    AddIncremental(ttraders.TraderData, traderID, data, contentType, fullFilePath);
                }
            }
        }
    }
}
