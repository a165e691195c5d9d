/*
 * Loads travel routes from XML into the shared TravelRoute.repo dictionary, recreating it first
 * and then adding each parsed route under its name.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using PRIVIVAN.Model;

namespace PRIVIVAN.Model {


	public class TravelRouteLoader : AbstractSettingsLoader
	{
		protected override string DataFile
		{
			get { return "travelroutes.xml"; }
		}

		protected override string RootNode
		{
			get { return "routes"; }
		}

		protected override void OnInitializeLoading()
		{
			// A new dictionary on each load drops routes from an earlier load, and 100 is only the
			// starting capacity.
			TravelRoute.repo = new Dictionary<string, TravelRoute>(100);
		}

		protected override void OnLoadIncremental(ContentType contentType, XmlNode root, string fullFilePath)
		{
			foreach (XmlNode n in root.SelectNodes("route")) {
				TravelRoute tr = new TravelRoute(n);
				AddIncremental(TravelRoute.repo, tr.name, tr, contentType, fullFilePath);
			}
		}

		protected override void OnFinalizeLoading()
		{
			Debug.Log("Loaded "+TravelRoute.repo.Count+" Travel Routes");
		}
	}


} // ns PRIVIVAN.Model
