/*
 * Static helpers that read values from XmlDocument nodes: an attribute, a child found by XPath, or
 * a node's own inner text. When the node is missing or the text does not parse, they fall back to
 * a default the caller supplies. Parse failures can log a Unity warning naming the node. Floats
 * are parsed with the invariant culture and NumberStyles.Float, while ints and longs use the
 * default TryParse. The numeric attribute readers go through tryGetAttribute first.
 */
using System.Globalization;
using System.Xml;
using UnityEngine;

	public static class XmlTools
    {
            /// <summary>
            /// Returns the default only for a null attribute; an attribute whose value is empty
            /// returns that empty value.
            /// </summary>
            public static string tryGetAttribute(XmlAttribute x,string def = "") {
                if(x!=null)
                    return x.Value;

                return def;

            }


            public static int tryGetAttributeInt(XmlAttribute x,int defaultvalue = 0, bool dolog = true) {           
                string returnvalue = tryGetAttribute(x,"");

                // An absent or empty attribute returns the default without a warning; only
                // non-empty text that fails to parse is logged.
                if(returnvalue == "")
                    return defaultvalue;

                int retvalue = defaultvalue;

                if(!int.TryParse(returnvalue,out retvalue)) {
                    // TryParse sets retvalue to 0 on failure, so the default has to be put back.
                    retvalue = defaultvalue;
                    if(dolog)
                        Debug.LogWarning("Error reading " + x.Name + ": Not a valid number " + returnvalue);

                }
                return retvalue;

            }




            public static float tryGetAttributeFloat(XmlAttribute x, float defaultvalue = 0f, bool dolog = true) {
                string returnvalue = tryGetAttribute(x,"");
                var style = NumberStyles.Float;
                var provider = CultureInfo.InvariantCulture;

                if(returnvalue == "")
                    return defaultvalue;

                float retvalue = defaultvalue;
                // NumberStyles.Float with the invariant culture accepts "1.5" and "1e3" (giving
                // 1000) on every system locale, but rejects "1,5" and thousands separators.
                if(!float.TryParse(returnvalue,style,provider,out retvalue)) {
                    retvalue = defaultvalue;
                    if(dolog)
                        Debug.LogWarning("Error reading " + x.Name + ": Not a valid float number " + returnvalue);

                }
                return retvalue;

            }




            /// <summary>
            /// SelectSingleNode takes the first match of the XPath relative to x. Unlike the
            /// attribute readers, empty child text reaches TryParse, fails, and is logged.
            /// </summary>
            public static int tryGetChildInt(XmlNode x, string name, int defaultvalue = 0, bool dolog = true) {
                if(x==null)
                    return defaultvalue;
                XmlNode child = x.SelectSingleNode(name);
                if(child == null)
                    return defaultvalue;
              
                string returnvalue = child.InnerText;
                int retvalue = defaultvalue;

                if(!int.TryParse(returnvalue,out retvalue)) {
                    retvalue = defaultvalue;
                    if(dolog)
                        Debug.LogWarning("Error reading " + x.Name + "/" + name + ": Not a valid number " + returnvalue);
                }
                return retvalue;

            }


            /// <summary>
            /// Works like tryGetChildInt with the 64-bit range; text beyond that range fails to
            /// parse and gives the default.
            /// </summary>
            public static long tryGetChildLong(XmlNode x, string name, long defaultvalue = 0, bool dolog = true) {
                if(x==null)
                    return defaultvalue;
                XmlNode child = x.SelectSingleNode(name);
                if(child == null)
                    return defaultvalue;

                string returnvalue = child.InnerText;
                long retvalue = defaultvalue;

                if(!long.TryParse(returnvalue,out retvalue)) {
                    retvalue = defaultvalue;
                    if(dolog)
                        Debug.LogWarning("Error reading " + x.Name + "/" + name + ": Not a valid number " + returnvalue);
                }
                return retvalue;

            }

public static float tryGetChildFloat(XmlNode x, string name, float defaultvalue = 0f, bool dolog = true) {
                if(x==null)
                    return defaultvalue;

                var style = NumberStyles.Float;
                var provider = CultureInfo.InvariantCulture;
                XmlNode child = x.SelectSingleNode(name);
                if(child == null)
                    return defaultvalue;
                float retvalue = defaultvalue;
                if(!float.TryParse(child.InnerText,style,provider,out retvalue)) {
                    retvalue = defaultvalue;
                    if(dolog)
                        Debug.LogWarning("Error reading " + x.Name + "/" + name + ": Not a valid number " + child.InnerText);
                }
                return retvalue;

            }


 /// <summary>
 /// Parses the node's whole InnerText, which joins the text of all descendants, so text inside
 /// child elements is included in what gets parsed.
 /// </summary>
 public static int tryGetInnertextInt(XmlNode x, int defaultvalue = 0, bool dolog = true) {
                if(x==null)
                    return defaultvalue;

                int retvalue = defaultvalue;
                if(!int.TryParse(x.InnerText,out retvalue)) {
                    retvalue = defaultvalue;
                    if(dolog)
                        Debug.LogWarning("Error reading " + x.Name + " innertext: Not a valid int " + x.InnerText);
                }
                return retvalue;

            }

public static float tryGetInnertextFloat(XmlNode x, float defaultvalue = 0f, bool dolog = true) {
                if(x==null)
                    return defaultvalue;

                var style = NumberStyles.Float;
                var provider = CultureInfo.InvariantCulture;

                float retvalue = defaultvalue;
                if(!float.TryParse(x.InnerText,style,provider,out retvalue)) {
                    retvalue = defaultvalue;
                    if(dolog)
                        Debug.LogWarning("Error reading " + x.Name + " innertext: Not a valid float " + x.InnerText);
                }
                return retvalue;

            }



            /// <summary>
            /// Returns the child's InnerText as it stands, so an empty child gives an empty string
            /// rather than the default; nothing is parsed, so nothing is logged.
            /// </summary>
            public static string tryGetChild(XmlNode x, string name,string defaultvalue = "", bool dolog = true) {
                if(x==null)
                    return defaultvalue;
                XmlNode child = x.SelectSingleNode(name);
                if(child == null)
                    return defaultvalue;                
                return child.InnerText;
            }



    }
