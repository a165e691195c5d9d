/*
 * Gives two Dictionary subclasses their own XML form through IXmlSerializable, one keyed by Point
 * and one by string. WriteXml emits one wrapper element per entry, with the key as attributes and
 * the value inside, serialized by an XmlSerializer for TValue; ReadXml walks those wrappers back
 * and adds each pair. For the string version on the Xbox 360 platform, values are rebuilt instead
 * by DeserializeManually. It builds a few known model types from attributes and leaves ParseItem
 * to read Item child elements, while any other value type goes back to the XmlSerializer.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Collections.Generic;
using PRIVIVAN.Model;

[XmlRoot("pdic")]
public class SerializablePointDictionary<TValue> : Dictionary<Point, TValue>, IXmlSerializable {
 
    #region IXmlSerializable Members
    public System.Xml.Schema.XmlSchema GetSchema() {
        return null;
    }

	/// <summary>
	/// Expects the reader on the dictionary's own element; an empty element is consumed and leaves
	/// the dictionary unchanged, since it has no end tag to read.
	/// </summary>
	public void ReadXml(System.Xml.XmlReader reader) {
        XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

        bool wasEmpty = reader.IsEmptyElement;
        reader.Read();

        if (wasEmpty) {
            return;
        }

        while (reader.NodeType != XmlNodeType.EndElement) {

            Point key = new Point(0,0);
            // A missing x or y attribute yields null, which Convert.ToInt32 turns into 0; a
            // repeated coordinate pair makes Add throw.
            key.X = Convert.ToInt32(reader.GetAttribute("x"));
            key.Y = Convert.ToInt32(reader.GetAttribute("y"));
            reader.ReadStartElement("tile");
            TValue value = (TValue)valueSerializer.Deserialize(reader);
            reader.ReadEndElement();

            this.Add(key, value);
        }
        reader.ReadEndElement();


    }

    /// <summary>
    /// Writes only the entries, since the enclosing element belongs to the caller; key (3, 5)
    /// becomes &lt;tile x="3" y="5"&gt; around the serialized value.
    /// </summary>
    public void WriteXml(System.Xml.XmlWriter writer) {
        XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

        foreach (Point key in this.Keys) {
            writer.WriteStartElement("tile");
            writer.WriteAttributeString("x", key.X.ToString());
            writer.WriteAttributeString("y", key.Y.ToString());
            TValue value = this[key];
            valueSerializer.Serialize(writer, value);
            writer.WriteEndElement();
        }
    }

    #endregion
}

[XmlRoot("dictionary")]
public class SerializableStringDictionary<TValue>
    : Dictionary<string, TValue>, IXmlSerializable {
    #region IXmlSerializable Members
    public System.Xml.Schema.XmlSchema GetSchema() {
        return null;
    }

    public void ReadXml(System.Xml.XmlReader reader) {

        XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

        bool wasEmpty = reader.IsEmptyElement;
        reader.Read();

        if (wasEmpty) {
            return;
        }

        // Skips whitespace, so the EndElement check and the key see the next real node.
        reader.MoveToContent();
        while (reader.NodeType != System.Xml.XmlNodeType.EndElement) {
            string key = reader.GetAttribute("key");
            reader.ReadStartElement("item");

            TValue value;
            // Both branches move the reader past the value element, so ReadEndElement then closes
            // the item.
            if(UnityEngine.Application.platform == UnityEngine.RuntimePlatform.XBOX360) {

                    value = DeserializeManually(reader,valueSerializer,key);

                }else {
            value = (TValue)valueSerializer.Deserialize(reader);
                }
            reader.ReadEndElement();

            this.Add(key, value);
            reader.MoveToContent();
        }
        reader.ReadEndElement();
    }

    public void WriteXml(System.Xml.XmlWriter writer) {
        XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

        foreach (string key in this.Keys) {
            writer.WriteStartElement("item");
            writer.WriteAttributeString("key", key);
            TValue value = this[key];
            valueSerializer.Serialize(writer, value);
            writer.WriteEndElement();
        }
    }
    #endregion

    /// <summary>
    /// Switches on the name of the value element. Skill and Attribute values are read from that
    /// element's attributes; readcarry then makes one Read step past it, and ParseItem stops on
    /// &lt;/Item&gt; for the same Read to pass. The default case lets the XmlSerializer consume the
    /// element itself, so no extra Read is done.
    /// </summary>
    private TValue DeserializeManually(XmlReader reader,XmlSerializer valueSerializer,string key) {
       
        TValue output;
        bool readcarry = true;
            switch(reader.Name) {
                    case "MagicSkill":
                        output = (TValue)(object)new MagicSkill() { val = Convert.ToInt32(reader["value"]), skillname = reader["name"] };
                        break;

                    case "Attribute":
                        output = (TValue)(object)new PRIVIVAN.Model.Attribute() { val = Convert.ToInt32(reader["val"]), fraction = Convert.ToSingle(reader["fraction"]) };
                        break;

                    case "StandardSkill":
                        output = (TValue)(object)new StandardSkill() { skillname = reader["name"], val = Convert.ToInt32(reader["value"]) };
                        break;

                    case "WeaponSkill":
                        output = (TValue)(object)new WeaponSkill() { skillname = reader["name"], val = Convert.ToInt32(reader["value"]), atbonus = Convert.ToInt32(reader["atbonus"]) };
                        break;

                    case "Item":
                        output = (TValue)(object)ParseItem(reader,key);
                        break;


                    default:
                        output = (TValue)valueSerializer.Deserialize(reader);
                        readcarry = false;
                        break;

                }
            if(readcarry)
                reader.Read();
            return output;
        }


    /// <summary>
    /// An empty &lt;Item/&gt; returns null, which is stored as the value. Otherwise each non-empty
    /// child element is read by moving to its text node and converting by element name, while
    /// unknown names and empty children are passed over. The loop ends on &lt;/Item&gt; and leaves
    /// the reader there.
    /// </summary>
    private Item ParseItem(XmlReader reader,string key) {
        if(reader.IsEmptyElement)
            return null;
        Item output = new Item();
        reader.Read();
        while((reader.NodeType!=XmlNodeType.EndElement || reader.Name!="Item")){

                    string currentname = reader.Name;
        if(reader.IsStartElement()&& !reader.IsEmptyElement) {
            // For <level>3</level>, this Read lands on the text "3" and the Read at the loop's end
            // lands on </level>, which fails the start test; one more Read then moves on.
            reader.Read();
            string value = reader.Value;
            
            switch(currentname) {

                case "recognized":
                    // Convert.ToBoolean accepts only "True" or "False", ignoring case, and throws
                    // FormatException otherwise.
                    output.recognized = Convert.ToBoolean(value);
                    break;
                case "level":
                    output.level = Convert.ToInt32(value);
                    break;
                case "varusestype":
                    output.varusestype = value;
                    break;
                case "itemid":
                    output.itemid = Convert.ToInt32(value);
                    break;
                case "BF":
                    output.BF = Convert.ToInt32(value);
                    break;
                case "itemrep":
                    output.itemrep = Convert.ToInt32(value);
                    break;
                case "isMagical":
                    output.isMagical = Convert.ToBoolean(value);
                    break;
                case "isBroken":
                    output.isBroken = Convert.ToBoolean(value);
                    break;
                case "uses":
                    output.uses = Convert.ToInt32(value);
                    break;
                case "count":
                    output.count = Convert.ToInt32(value);
                    break;
                default:
                    break;

            }

        }
            reader.Read();
        }

        return output;
    }
}
