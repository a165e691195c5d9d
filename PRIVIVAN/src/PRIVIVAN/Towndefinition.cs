/*
 * Loads a town layout from an XML file: the town's internal name and terrain, buildings keyed by
 * location, prop types keyed by position, and an optional script. load streams the file with
 * XmlTextReader and finds the town element. It then walks that element's children in one forward
 * pass, checking for buildings, script and props in that order on each step. External resource
 * resolution is switched off on the reader.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.IO;

namespace PRIVIVAN
{
	namespace Model
	{
		
		public class Towndefinition
		{
			public String intname;
			public String terrain;

			public Dictionary<UnityEngine.Vector2,Building> bld;
			public Dictionary<UnityEngine.Vector2,String> prop;
			public String script;
			
			public Towndefinition()
			{
				this.bld = new Dictionary<UnityEngine.Vector2,Building>();
				this.prop = new Dictionary<UnityEngine.Vector2,String>();
			}
			
			/// <summary>
			/// The file is opened read-only with shared read access; a missing file throws.
			/// </summary>
			public void load(String datafile)
			{
				using (FileStream fs = new FileStream(datafile, FileMode.Open, FileAccess.Read, FileShare.Read))
				{
				XmlTextReader reader = new XmlTextReader(fs);
				reader.XmlResolver = null;
				while(reader.Read()) 
				{
					if(reader.Name =="town")
					{
						this.intname = reader.GetAttribute("intname");
						this.terrain = reader.GetAttribute("terrain");
						
						reader.ReadStartElement("town");
						do{
							// An end tag at this point closes the child loop.
							if (reader.NodeType == XmlNodeType.EndElement)
								break;
						
							if(reader.Name == "buildings")
							{
								reader.ReadStartElement("buildings");
								// Whitespace and comments before the first building, or up to the end tag
								// of an empty buildings element, are skipped.
								while (reader.NodeType != XmlNodeType.Element && reader.NodeType != XmlNodeType.EndElement) 
								{
									UnityEngine.Debug.Log("Buildings Skipping " + reader.Name + " (Type " + reader.NodeType + ")");
									reader.Read();
								}
								if (reader.Name == "building") 
								{
									do{
										if(reader.NodeType == XmlNodeType.Element)
										{
											// Building reads its element from the reader, and a
											// second building with the same loc makes
											// Dictionary.Add throw.
											Building buildu = new Building(reader);
											this.bld.Add(buildu.loc,buildu);
										}
										else if (reader.NodeType == XmlNodeType.EndElement)
											break;
										
									}while(reader.ReadToNextSibling("building"));
								}
								reader.ReadEndElement();
							}
							if(reader.Name == "script")
							{
								// The script text must be text or CDATA; the reader is advanced up
								// to that node first, or to the end tag of an empty script.
								while (reader.NodeType != XmlNodeType.CDATA && reader.NodeType != XmlNodeType.Text && reader.NodeType != XmlNodeType.EndElement) 
								{
									UnityEngine.Debug.Log("Skript Skipping " + reader.Name + " (Type "+ reader.NodeType +")");
									reader.Read();
								}
								UnityEngine.Debug.Log("Skript at " + reader.Name + " (Type "+ reader.NodeType +")" );
								// ReadContentAsString joins text and CDATA up to the next markup,
								// so the script ends up as one string.
								this.script = reader.ReadContentAsString();
							}
							
							if(reader.Name == "props")
							{
								reader.ReadStartElement("props");
						
								do{
									if(reader.Name == "prop")
									{
										UnityEngine.Vector2 t = new UnityEngine.Vector2();
										// Coordinates are parsed with the invariant culture, so
										// "2.5" reads as 2.5 under any system locale.
										t.x = (float)System.Convert.ToDouble(reader.GetAttribute("x"), System.Globalization.CultureInfo.InvariantCulture);
										t.y = (float)System.Convert.ToDouble(reader.GetAttribute("y"), System.Globalization.CultureInfo.InvariantCulture);
										// Two props at the same x and y make Add throw.
										this.prop.Add(t,reader.GetAttribute("type"));
									}
									else if (reader.NodeType == XmlNodeType.EndElement)
										break;																								
								}while(reader.ReadToNextSibling("prop"));	
								reader.ReadEndElement();						
							}
						}while(reader.Read());
						reader.ReadEndElement();
					}
				}
				}
			}
		}
	}
}
