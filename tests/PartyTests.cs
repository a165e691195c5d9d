/*
 * Exercises the party as a whole. It covers the size limit and the single companion place, and
 * splitting members into a second part and back. It checks money, XP and damage spread over the
 * members, and time passing, which ends durable effects and moves the weather on day by day.
 * Journeys by land and sea are driven frame by frame through Engine.Frame until they report
 * arrival. A journey is attached to the party's journey field while it runs and detached
 * afterwards. Each loop caps its frames, so a stuck journey fails its assert instead of hanging
 * the run.
 */
using System.Collections.Generic;
using System.Linq;
using PRIVIVAN.Model;
using UnityEngine;
using Xunit;

public class PartyTests
{
	public PartyTests() { Game.Start(); }

	/// <summary>
	/// Builds a full party from the dummy data and calls inventoryChanged on every member, the same
	/// step the companion gets before it joins.
	/// </summary>
	static Party NewParty()
	{
		var p = new Party();
		p.diff = new DifficultySetting();
		p.filldummydata();
		foreach (var pc in p.ap.character)
			pc.inventoryChanged();
		return p;
	}

	[Fact]
	public void PartyMembersPartsMoneyAndItems()
	{
		var p = NewParty();
		// The dummy party is already full, so a further regular member is refused with this
		// message key; a companion still fits, but only one.
		Assert.Equal("chartext_maxpartysize", Assert.Throws<RPGException>(() => p.addCharacter(new PlayerCharacter("Seven", "Seven"))).Message);
		var comp = new PlayerCharacter("Comp", "Comp") { isCompanion = true };
		comp.inventoryChanged();
		p.addCharacter(comp);
		Assert.Equal("chartext_gotcompanion", Assert.Throws<RPGException>(() => p.addCharacter(new PlayerCharacter("Comp2", "Comp2") { isCompanion = true })).Message);
		// Seven members when the companion counts, six when companions are left out.
		Assert.Equal(7, p.getPartyCount());
		Assert.Equal(6, p.getPartyCount(false));

		var two = p.ap.character.Skip(4).Take(2).ToList();
		// The two members move into a new part placed where the main party stands, Thorwal, and
		// the returned guid finds that part again.
		string guid = p.createPartyPart(two);
		Assert.Equal(2, p.partypart.Count);
		Assert.Same(p.partypart[1], p.byGUID(guid));
		Assert.Equal(5, p.ap.character.Count);
		Assert.Equal("Thorwal", p.partypart[1].loc.dungeon);
		foreach (var pc in two)
		{
			p.partypart[1].removeCharacter(pc);
			p.addCharacter(pc);
		}
		Assert.Equal(7, p.ap.character.Count);
		// Once the members are moved back, removing one from the part again throws because the
		// part no longer holds them.
		Assert.Throws<RPGException>(() => p.partypart[1].removeCharacter(two[0]));

		p.ap.changeWealth(100);
		Assert.Equal(100, p.TotalWealth);
		// The 100 is spread over seven members: 14 each makes 98, and the remaining 2 go to the
		// first member, giving 16.
		Assert.Equal(14 + 2, p.ap.character[0].attr("Geld"));
		// Asking for more than the total throws and leaves the wealth unchanged.
		Assert.Throws<RPGException>(() => p.ap.changeWealth(-101));
		Assert.Equal(100, p.TotalWealth);
		p.ap.changeWealth(-30);
		Assert.Equal(70, p.TotalWealth);
		p.ap.changeWealth(-70);
		Assert.Equal(0, p.TotalWealth);

		p.ap.addToInventory(new Item(6));
		Assert.Equal(1, p.ap.getItemCount(6));
		p.awardXP("test", 10);
		Assert.Equal(160, p.ap.character[0].attr("XP"));
		Assert.Equal(10, p.ap.character[2].attr("XP"));

		int le = p.ap.character[2].attr("cLE");
		// The dice "2" deals a fixed 2 points, and healing with "1" gives one of them back.
		p.dealDamage("fall", new Dice("2"), Damagetype.mental, true);
		Assert.Equal(le - 2, p.ap.character[2].attr("cLE"));
		p.healDamage(new Dice("1"));
		Assert.Equal(le - 1, p.ap.character[2].attr("cLE"));
	}

	[Fact]
	public void TimeExpiresEveryMembersEffectsAndChangesTheWeatherDaily()
	{
		var cp = Game.NewGame();
		// Hunger is switched off so the hunger attribute stays fixed over the seven hours; the
		// last line turns it back on for later tests.
		cp.diff.Hunger = false;
		cp.removeDurableEffect("betrunken");
		cp.ap.character[2].addDurableEffect("betrunken");
		cp.ap.character[3].addDurableEffect("betrunken");
		int hunger = cp.ap.character[3].attr("hunger");
		// Seven hours ends the drunk effect on both members, and the change is reported with a
		// charupdate message.
		var msgs = cp.advanceCurrentTime(7 * 3600);
		Assert.False(cp.ap.character[2].hasDurableEffect("betrunken"));
		Assert.False(cp.ap.character[3].hasDurableEffect("betrunken"));
		Assert.Contains(msgs, m => m.what == "charupdate");
		Assert.Equal(hunger, cp.ap.character[3].attr("hunger"));

		var yesterday = Enumerable.Range(0, 24).Select(h => cp.weather.getTemp(h * PRIVIVANTime.oneHour)).ToArray();
		int day = cp.ctime.day;
		// Moves to just past the next midnight: the rest of the current day plus 60, or only 1
		// when the time sits exactly on midnight. With a quarter of the day left, for example, it
		// advances that quarter plus 60.
		cp.advanceCurrentTime((int)(cp.ctime.timestamplong % PRIVIVANTime.oneDay == 0 ? 1 : PRIVIVANTime.oneDay - cp.ctime.timestamplong % PRIVIVANTime.oneDay + 60));
		Assert.NotEqual(day, cp.ctime.day);
		// Yesterday's hourly temperatures become the first half of the 48-hour forecast.
		Assert.Equal(yesterday, cp.get48hTemp().Take(24));
		cp.diff.Hunger = true;
	}

	[Fact]
	public void JourneyOverLandToArrival()
	{
		var cp = Game.NewGame();
		var route = TravelRoute.repo["thorwal_prem"];
		var j = new Journey(true, route, "Thorwal");
		cp.journey = j;
		j.continueJourney(true);
		var reasons = new List<string>();
		// Each stop records its reason. Camp stops refill every member's cAU to AU and are counted
		// as rest, and every stop except arrival resumes the journey.
		for (int frame = 0; frame < 20000 && reasons.LastOrDefault() != "arrival"; frame++)
		{
			Engine.Frame(1f);
			if (!j.moving)
			{
				reasons.Add(j.breakReason);
				if (j.breakReason == "camp_suggest" || j.breakReason == "camp_force")
				{
					foreach (var pc in cp.ap.character) pc.attribs["cAU"].val = pc.attr("AU");
					j.wasRest();
				}
				if (j.breakReason != "arrival")
					j.continueJourney(true);
			}
		}
		cp.journey = null;
		Assert.Equal("arrival", reasons.Last());
		Assert.Equal("Prem", j.breakDetail);
		Assert.Contains("event", reasons);
		// The route holds exactly one random event between 1 and 99 percent, which the run above
		// met.
		Assert.Equal(1, TravelRoute.events["thorwal_prem"].Count(e => e.israndom && e.posperc >= 1 && e.posperc <= 99));
		Assert.True(j.percOnRoute >= 1);

		// A guide with orientation 20 and wilderness skill -19, no known places and tip 2 sets up
		// the next run. Starting at 69 percent with seed 5, the run stops at an event that adds
		// place 2 to the known places.
		var guide = cp.ap.character[0];
		guide.skills["orientierung"].val = 20;
		guide.skills["wildnisleben"].val = -19;
		cp.knownPlaces.Clear();
		cp.addTip(2, "tipsgemischt");
		foreach (var pc in cp.ap.character) pc.attribs["cAU"].val = pc.attr("AU");
		var again = new Journey(true, route, "Thorwal") { percOnRoute = 0.69f };
		cp.journey = again;
		again.continueJourney(true);
		UnityEngine.Random.seed = 5;
		for (int frame = 0; frame < 100 && again.moving; frame++)
			Engine.Frame(1f);
		cp.journey = null;
		Assert.Equal("event", again.breakReason);
		Assert.Contains(2, cp.knownPlaces);

		j.turnAround();
		Assert.Equal(-1, j.travelDir);
		j.forcedmarch = true;
		// Forced march keeps AUusage a multiple of 3.
		Assert.Equal(3 * (j.AUusage / 3), j.AUusage);
	}

	[Fact]
	public void HarborOfferBookingAndSeaJourney()
	{
		var cp = Game.NewGame();
		var harbor = new Harbor("Thorwal");
		// The ship name is one of three, the ship type is fixed, and the cost stays the same
		// across calls for a route.
		Assert.Contains(harbor.getShipName("thorwal_prem_sea"), new[] { "Seeadler", "Sturmvogel", "Efferds Gunst" });
		Assert.Equal("Knorr", harbor.getShipType("thorwal_prem_sea"));
		int cost = harbor.getShipCost("thorwal_prem_sea");
		Assert.Equal(cost, harbor.getShipCost("thorwal_prem_sea"));
		int hours = harbor.getShipTime("thorwal_prem_sea");
		Assert.InRange(hours, 21, 27);
		// Booking with no money throws; with the cost plus 5, the cost is taken and 5 remains.
		Assert.Throws<RPGException>(() => harbor.bookPassage("thorwal_prem_sea"));
		cp.ap.changeWealth(cost + 5);
		harbor.bookPassage("thorwal_prem_sea");
		Assert.Equal(5, cp.ap.totalWealth);
		Assert.Throws<RPGException>(() => harbor.getShipCost("no_route"));

		var j = new Journey(true, TravelRoute.repo["thorwal_prem_sea"], "Thorwal");
		// Booking the passage puts the seajourney effect on the first member, and arrival takes it
		// off again.
		Assert.True(cp.ap.character[0].hasDurableEffect("seajourney"));
		cp.journey = j;
		j.continueJourney(true);
		long start = cp.ctime.timestamplong;
		for (int frame = 0; frame < 5000 && j.breakReason != "arrival"; frame++)
		{
			Engine.Frame(1f);
			if (!j.moving && j.breakReason != "arrival")
				j.continueJourney();
		}
		cp.journey = null;
		Assert.Equal("arrival", j.breakReason);
		// The voyage lasts the quoted number of hours, give or take one hour.
		Assert.InRange((cp.ctime.timestamplong - start) / 3600f, hours - 1, hours + 1);
		Assert.False(cp.ap.character[0].hasDurableEffect("seajourney"));
	}
}
