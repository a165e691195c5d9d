/*
 * Saves a game in the middle of a land journey, replaces it with a new game and loads the save
 * back. The first test checks that money, items, wear, effects, quests, tips, place and journey
 * progress all return, and that time and travel then go on from where they stood. The second test
 * feeds LoadGame a missing file, broken XML and an unknown effect name. Each must throw and leave
 * the running game in place.
 */
using System.IO;
using System.Xml;
using PRIVIVAN.Model;
using UnityEngine;
using Xunit;

public class SaveLoadTests
{
	[Fact]
	public void SavedGameGoesOnWhereItStood()
	{
		var cp = Game.NewGame();
		cp.ap.changeWealth(120);
		cp.ap.character[0].addToInventory(new Item(13));
		cp.ap.character[2].inventory["inventory05"] = new Item(1) { BF = 4 };
		cp.ap.character[2].addDurableEffect("betrunken");
		cp.setQuestState("q_letter", 2);
		cp.addTip(1, "tipsgemischt");
		var j = new Journey(true, TravelRoute.repo["thorwal_prem"], "Thorwal");
		cp.journey = j;
		j.continueJourney(true);
		// Three frames move the party partway along the route before the save.
		Engine.Frame(3);
		float pos = j.percOnRoute;
		long time = cp.ctime.timestamplong;
		MCP.SaveGame("slot1");

		var other = Game.NewGame();
		Assert.Null(other.journey);
		MCP.LoadGame("slot1");
		var back = MCP.cp;
		// Loading builds a new party, installs it as both MCP.cp and MCPIF.cp, and restores the
		// saved time.
		Assert.NotSame(other, back);
		Assert.Same(back, MCPIF.cp);
		Assert.Equal(time, MCPIF.currentTimeL);
		Assert.Equal(120, back.TotalWealth);
		Assert.Equal(4, back.ap.character[2].inventory["inventory05"].BF);
		Assert.NotEqual("", back.ap.character[0].findInventoryItemWithId(13));
		Assert.True(back.ap.character[2].hasDurableEffect("betrunken"));
		Assert.Equal(2, back.getQuestState("q_letter").step);
		Assert.True(back.tipKnown("tipsgemischt_1"));
		Assert.Equal("Thorwal", back.ap.loc.dungeon);
		Assert.Equal(pos, back.journey.percOnRoute);
		Assert.True(back.journey.moving);
		Assert.False(back.isLoading);

		// The frame length is seven hours divided by the land travel time factor. After it, the
		// drunk effect is gone and the first member holds an item with id 14.
		Engine.Frame(3600f * 7 / GlobalSettings.time.landTravelTimeFactor);
		Assert.False(back.ap.character[2].hasDurableEffect("betrunken"));
		string torch = back.ap.character[0].findInventoryItemWithId(14);
		Assert.NotEqual("", torch);
		for (int i = 0; i < 20000 && back.journey.breakReason != "arrival"; i++)
		{
			Engine.Frame(1);
			if (!back.journey.moving && back.journey.breakReason != "arrival")
			{
				foreach (var pc in back.ap.character) pc.attribs["cAU"].val = pc.attr("AU");
				back.journey.continueJourney(true);
			}
		}
		Assert.Equal("arrival", back.journey.breakReason);
		back.journey = null;
	}

	[Fact]
	public void MissingUnreadableOrRefusedSaveLeavesTheGame()
	{
		var cp = Game.NewGame();
		Assert.Throws<FileNotFoundException>(() => MCP.LoadGame("nothing_saved"));
		File.WriteAllText(GlobalSettings.SavegamePath + "broken.xml", "<Party><partypart>");
		Assert.Throws<XmlException>(() => MCP.LoadGame("broken"));
		Assert.Same(cp, MCP.cp);
		MCP.SaveGame("unknown");
		string file = GlobalSettings.SavegamePath + "unknown.xml";
		// The effect name in the save is swapped for one the game lacks, so loading fails with
		// RPGException rather than an XML error.
		File.WriteAllText(file, File.ReadAllText(file).Replace("<intname>betrunken</intname>", "<intname>no_such_effect</intname>"));
		Assert.Throws<RPGException>(() => MCP.LoadGame("unknown"));
		Assert.Same(cp, MCP.cp);
		Assert.False(cp.isLoading);
	}
}
