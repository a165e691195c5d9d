/*
 * Generates and books ship passages from one town for the party taken from MCPIF.cp.
 * getPassageData keeps each passage's offer (ship index, price, days and ship name) in the town
 * building state "harbor_passage_<passage>". It regenerates that offer only after it expires, so
 * all getters agree until then. bookPassage charges the price and copies the offer into
 * "harbor_booked_<passage>".
 */
using System;

namespace PRIVIVAN
{
	namespace Model
	{
		
		public class Harbor
		{
			private GlobalSettings.HarborSettings settings;
			private string currentTown;
			
			Party p;
			
			
			public Harbor(string ctown)
			{
				this.p = MCPIF.cp;
				this.currentTown = ctown;
				this.settings = GlobalSettings.harbor;
			}
			
			private BuildingState getPassageData(string passage)
			{
				string buildingId = "harbor_passage_" + passage;
				
				BuildingState bs = p.getBuildingState(currentTown, buildingId);
				if(bs.expires == null || bs.expires < p.ctime)
				{
					bs.expires = new PRIVIVANTime((p.ctime.dateFractionLong * PRIVIVANTime.oneDay) + (PRIVIVANTime.oneHourLong * 33));
					if (!TravelRoute.repo.ContainsKey(passage))
					{
						// An unknown route throws RPGException.
						throw new RPGException("Route " + passage + " unknown!");
					}
					TravelRoute route =  TravelRoute.repo[passage];
					// High-sea routes shift the random ship index down by 3, clamped at 0: with 5
					// ships, a roll of 2 gives index 0.
					bs.val1 = UnityEngine.Mathf.Max(0,UnityEngine.Random.Range(0,this.settings.ships.Count) - (route.type == RouteType.highsea ? 3 : 0));
					GlobalSettings.HarborSettings.ShipType ship = this.settings.ships[bs.val1];
					float preis = p.ap.character.Count * ship.costpermile * route.distance;
					// The price is party size × costpermile × distance, scaled by randompricemult
					// and rounded to a multiple of 10. For example, 4 × 2 × 50 × 1.1 = 440.
					bs.val2 = UnityEngine.Mathf.RoundToInt(preis * this.settings.randompricemult/10.0f) * 10;
					float dauer = (route.distance * 1.0f/ship.basespeed) * 1.0f; // 1 Tage auf der Seebasiskarte; Distanz in Seemeilen
					bs.val3 = dauer / this.settings.randomspeedmult;
					UnityEngine.Debug.Log("Journey distance: " + route.distance + ", base speed " + ship.basespeed + ", baseduration: " + dauer +  ", final duration (in Days)" + bs.val3);
					bs.valname = this.settings.randomshipname;
				}
				return bs;
			}
			public string getShipName(string passage)
			{
				return CraftyLocalization.Loca(getPassageData(passage).valname);
			}
			public string getShipType(string passage)
			{
				BuildingState c = getPassageData(passage);
				return CraftyLocalization.Loca("hafen_ship_" + c.val1);
			}
			public int getShipCost(string passage)
			{
				return getPassageData(passage).val2;
			}
			public int getShipTime(string passage)
			{
				// The stored duration in days is converted to whole hours.
				return UnityEngine.Mathf.RoundToInt(getPassageData(passage).val3 * 24.0f);
			}
			public void bookPassage(string passage)
			{
				BuildingState c = getPassageData(passage);
				p.ap.changeWealth(-c.val2);
				string buildingId = "harbor_booked_" + passage;
				
				BuildingState bs = p.getBuildingState(currentTown, buildingId);
				bs.copyFrom(c);
			}
			
		}
	}
}
