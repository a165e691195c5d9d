/*
 * Checks world features built on data loaded by Game.Start: weather by season and area, town files
 * and building state, dungeon layouts, quest progress and tips, god favour and wonders,
 * companions, the treasure map, the calendar and the image repository. Random.seed is set wherever
 * a result must repeat. Shared repositories and the current culture that a test changes are put
 * back in finally blocks.
 */
using System.IO;
using System.Linq;
using PRIVIVAN.Model;
using UnityEngine;
using Xunit;

public class WorldTests
{
	/// <summary>
	/// xUnit creates an instance per fact, so every test starts after Game.Start.
	/// </summary>
	public WorldTests() { Game.Start(); }

	/// <summary>
	/// Builds a path under the game's Data folder for town files that are loaded directly.
	/// </summary>
	static string DataFile(string name) => Path.Combine(Application.dataPath, "Data", name);

	[Fact]
	public void WeatherBySeasonAndDay()
	{
		var a = new WeatherForecast();
		var b = new WeatherForecast();
		// Resetting to the same seed before each call must give identical forecasts, so a forecast
		// depends only on season, area and the random stream.
		Random.seed = 5;
		a.calcWeather(PRIVIVANTime.WINTER, WeatherForecast.Area.mountain);
		Random.seed = 5;
		b.calcWeather(PRIVIVANTime.WINTER, WeatherForecast.Area.mountain);
		Assert.Equal(a.ToString(), b.ToString());
		// Hour 12 must return the day temperature and hour 0 the night one; Fahrenheit is 1.8 × C
		// + 32.
		Assert.Equal(a.tempDay, a.getTemp(PRIVIVANTime.oneHour * 12));
		Assert.Equal(a.tempNight, a.getTemp(0));
		Assert.Equal(1.8f * a.tempDay + 32f, a.getTempF(PRIVIVANTime.oneHour * 12));
		Assert.StartsWith("maptext_weather_", a.getWeatherDesc());
		var summer = new WeatherForecast();
		Random.seed = 5;
		summer.calcWeather(PRIVIVANTime.SUMMER, WeatherForecast.Area.general);
		// Under the same seed, a summer day in the general area must be warmer than a winter day
		// in the mountains.
		Assert.True(summer.tempDay > a.tempDay);
		bool changed = false;
		// updateWeather may keep the weather for some seeds, so seeds 0 to 19 are tried until one
		// changes it.
		for (int s = 0; s < 20 && !changed; s++)
		{
			Random.seed = s;
			string before = a.ToString();
			a.updateWeather(PRIVIVANTime.WINTER, WeatherForecast.Area.mountain);
			changed = before != a.ToString();
		}
		Assert.True(changed);
	}

	[Fact]
	public void TownBuildingsStatesAndEvents()
	{
		// Thorwal's file yields three buildings and the props, both keyed by map position, plus
		// the script text.
		var town = new Towndefinition();
		town.load(DataFile("town_Thorwal.xml"));
		Assert.Equal("Thorwal", town.intname);
		Assert.Equal(3, town.bld.Count);
		Assert.Equal("tavern_3", town.bld[new Vector2(10, 12)].trigger);
		Assert.Equal("barrel", town.prop[new Vector2(11, 13)]);
		Assert.Equal("var townentered = 1;", town.script);
		// A minimal town with empty buildings and script sections and one prop at a fractional x
		// checks that empty sections load and decimals parse.
		string plain = Path.Combine(Path.GetTempPath(), "town_plain.xml");
		File.WriteAllText(plain, "<town intname=\"Kord\">\n  <buildings></buildings>\n  <script></script>\n" +
			"  <props>\n    <prop x=\"2.5\" y=\"3\" type=\"well\"/>\n  </props>\n</town>");
		var kord = new Towndefinition();
		// The culture is switched to the game's localisation culture while 2.5 and 1.5 are parsed;
		// the old culture and the temp file are restored in finally.
		var culture = System.Globalization.CultureInfo.CurrentCulture;
		System.Globalization.CultureInfo.CurrentCulture = CraftyLocalization.cultureinfo;
		try
		{
			kord.load(plain);
			var rd = System.Xml.XmlReader.Create(new StringReader("<building type=\"well\" x=\"1.5\" y=\"2\"/>"));
			rd.MoveToContent();
			Assert.Equal(new Vector2(1.5f, 2), new Building(rd).loc);
		}
		finally
		{
			System.Globalization.CultureInfo.CurrentCulture = culture;
			File.Delete(plain);
		}
		Assert.Empty(kord.bld);
		Assert.Equal("well", kord.prop[new Vector2(2.5f, 3)]);

		var cp = Game.NewGame();
		// getBuildingState is expected to create a state on first request; this one expires one
		// hour after the current time.
		var state = cp.getBuildingState("Thorwal", "tavern_3");
		state.val1 = 4;
		state.expires = new PRIVIVANTime(cp.ctime.timestamplong + PRIVIVANTime.oneHourLong);
		Assert.True(cp.hasBuildingState("Thorwal", "tavern_3"));
		Assert.Equal(4, cp.getBuildingState("Thorwal", "tavern_3").val1);
		// Two hours later the state has expired and reads back with val1 of -1.
		Game.PassHours(2);
		Assert.Equal(-1, cp.getBuildingState("Thorwal", "tavern_3").val1);
		// Setting a state and then removing it leaves none behind.
		cp.setBuildingState("Thorwal", "temple_1", new BuildingState { val1 = 7 });
		cp.removeBuildingState("Thorwal", "temple_1");
		Assert.False(cp.hasBuildingState("Thorwal", "temple_1"));

		// The tavern's single event drops out once marked known, while the temple's script event
		// is still offered after markknown.
		var evs = BuildingEvent.getEvents("Thorwal", "tavern_3");
		Assert.Equal("dlg_tavern_first", evs.Single().data);
		evs[0].markknown(cp, "Thorwal");
		Assert.Empty(BuildingEvent.getEvents("Thorwal", "tavern_3"));
		var temple = BuildingEvent.getEvents("Thorwal", "temple_1").Single();
		Assert.Equal(BuildingEvent.Type.script, temple.type);
		temple.markknown(cp, "Thorwal");
		Assert.Single(BuildingEvent.getEvents("Thorwal", "temple_1"));

		// A town's opening hours name templates, which are looked up in the shared hour and day
		// tables.
		var hours = GlobalSettings.town.towninfo["Thorwal"].openingHours;
		Assert.Equal(9f, GlobalSettings.openingHours.openingHours[hours["trader"].hourTemplate].hourMin);
		Assert.Equal(2, GlobalSettings.openingDays.openingDays[hours["market"].dayTemplate].weekdaysOpen.Count);
	}

	[Fact]
	public void DungeonFloorsDoorsChestsAndTraps()
	{
		var d = Dungeondefinition.repo["d_crypt"];
		Assert.Equal(2, d.level.Count);
		var floor = d.level[0];
		Assert.Equal(2, floor.fight["crypt_guards"].monster.Count);
		Assert.Equal(1, floor.fight["crypt_guards"].monster[1].startin);
		Assert.Equal(LockableState.locked, floor.door[1].state);
		Assert.Equal(4, floor.door[1].runindiff);
		Assert.Equal(LockableState.open, floor.door[2].state);
		var fire = floor.chest[1];
		Assert.Equal(Damagetype.fire, fire.trapDamageType);
		Assert.Equal("2W6", fire.trapDamage.ToString());
		var needle = floor.chest[2];
		Assert.Equal(Damagetype.physical, needle.trapDamageType);
		Assert.Equal("gift_schwach", needle.addeffect);
		Assert.Null(floor.chest[3].trapDamage);
		// Neither trigger is one-shot, and stairs_down links to stairs_up.
		Assert.True(floor.findTrigger("altar") != null && !floor.findTrigger("altar").oneshot);
		Assert.False(floor.findTrigger("stairs_down").oneshot);
		Assert.Equal("stairs_up", floor.findTrigger("stairs_down").linkto);
		Assert.Equal("Thorwal", d.exitloc.dungeon);
		Assert.Equal(2, d.itemset["chest_1"].entry.Count);

		// getDD returns the repository instance, and null for an unknown id instead of throwing.
		Assert.Same(d, Dungeondefinition.getDD("d_crypt"));
		Assert.Null(Dungeondefinition.getDD("nowhere"));
	}

	[Fact]
	public void QuestsTriggersAndTips()
	{
		// Clearing queststate and rebuilding the global triggers gives every run the same start,
		// whatever NewGame set.
		var cp = Game.NewGame();
		cp.queststate.Clear();
		QuestDefinition.initGlobalTriggers();
		Assert.Empty(cp.getActiveQuestsByTown("Prem"));
		// Before q_letter starts, Thorwal's tavern has one trigger and one tip trigger with id 12,
		// and Prem's house 7 has none.
		Assert.Single(QuestDefinition.getHouseTriggers("tavern", "Thorwal"));
		Assert.Empty(QuestDefinition.getHouseTriggers("house", "Prem", "7"));
		Assert.Equal(12, QuestDefinition.getTipTriggers("Thorwal").Single().id);

		// Quest steps drive the towns of interest. Step 1 points at Thorwal, hides the tip and
		// tavern triggers and shows the house 7 trigger when the extra true argument is passed.
		// Step 2 moves the interest to Prem, and step 3 completes the quest. An unknown quest
		// reads as step 0.
		cp.setQuestState("q_letter", 1);
		Assert.Equal(1, cp.getQuestState("q_letter").step);
		Assert.Equal(0, cp.getQuestState("unknown").step);
		Assert.Equal("q_letter", cp.getActiveQuestsByTown("Thorwal").Single().id);
		Assert.Equal(new[] { "Thorwal" }, cp.getTownsOfInterest());
		Assert.Empty(QuestDefinition.getTipTriggers("Thorwal"));
		Assert.Single(QuestDefinition.getHouseTriggers("house", "Prem", "7", true));
		Assert.Empty(QuestDefinition.getHouseTriggers("tavern", "Thorwal"));
		cp.setQuestState("q_letter", 2);
		Assert.Equal(new[] { "Prem" }, cp.getTownsOfInterest());
		cp.setQuestState("q_letter", 3);
		Assert.Empty(cp.getTownsOfInterest());
		Assert.True(cp.getQuest("q_letter").completed);
		// Starting q_wolves at step 1 brings Prem back as a town of interest.
		cp.setQuestState("q_wolves", 1);
		Assert.False(cp.getQuest("q_wolves").completed);
		Assert.Equal(new[] { "Prem" }, cp.getTownsOfInterest());

		Assert.False(cp.tipKnown("tipsgemischt_1"));
		// addTip joins group and number into keys such as tipsgemischt_1; unknown keys are simply
		// false.
		cp.addTip(1, "tipsgemischt");
		Assert.True(cp.tipKnown("tipsgemischt_1"));
		Assert.False(cp.tipKnown("tipsgemischt_2"));
		Assert.False(cp.tipKnown("garbage"));
		// A general tip is one of its group's texts, and an unknown group returns an empty string.
		string tip = cp.getGeneralTip("tipswaffen");
		Assert.Contains(tip, new[] { "Ein Schwert ist eine gute Wahl.", "Äxte brauchen Kraft." });
		Assert.Equal("", cp.getGeneralTip("nothing"));
	}

	[Fact]
	public void GodFavourAndWonders()
	{
		var cp = Game.NewGame();
		// Raising Efferd by 30 is expected to show in Swafnir's favour too. modifyAllGodState then
		// adds 5 to every god, giving 35 and 5.
		cp.modifyGodState(GodChoice.Efferd, 30);
		Assert.Equal(30, cp.getGodState(GodChoice.Swafnir).val);
		cp.modifyAllGodState(5);
		Assert.Equal(35, cp.getGodState(GodChoice.Efferd).val);
		Assert.Equal(5, cp.getGodState(GodChoice.Praios).val);

		// At favour 5, Praios offers only the none wonder.
		var basic = WonderDefinition.byGodAndState("Praios", 5, cp.ap, 1f);
		Assert.Equal("none", basic.Single().type);
		var hero = cp.ap.character[0];
		// Hurting the first hero makes Firun's heal wonder available, and a last argument of 0
		// instead of 1 drops the addeffect wonder from the offer.
		hero.dealDamage("hurt", 10, Damagetype.mental, true);
		var firun = WonderDefinition.byGodAndState("Firun", 20, cp.ap, 1f);
		Assert.Contains(firun, w => w.type == "heal");
		Assert.Contains(firun, w => w.type == "addeffect");
		Assert.DoesNotContain(WonderDefinition.byGodAndState("Firun", 20, cp.ap, 0f), w => w.type == "addeffect");

		var blessing = firun.Single(w => w.type == "addeffect");
		// Ifirn is raised before Firun's favour is read. The blessing is expected to cost 8 favour
		// and give segen to every living character.
		cp.modifyGodState(GodChoice.Ifirn, 15);
		var gs = cp.getGodState(GodChoice.Firun);
		int favour = gs.val;
		Assert.Equal("Ein Segen liegt auf der Gruppe.", blessing.execute(cp, gs));
		Assert.Equal(favour - 8, gs.val);
		Assert.True(cp.ap.character.All(c => c.isDead || c.hasDurableEffect("segen")));

		// A broken weapon makes Ingerimm's repair wonder available; afterwards the weapon is whole
		// and the favour read here is 0.
		hero.inventory["weapon"] = new Item(1) { isBroken = true };
		hero.inventoryChanged();
		var repair = WonderDefinition.byGodAndState("Ingerimm", 15, cp.ap, 1f).Single(w => w.type == "repairweapon");
		gs = cp.getGodState(GodChoice.Ingerimm);
		repair.execute(cp, gs);
		Assert.False(hero.inventory["weapon"].isBroken);
		Assert.Equal(0, gs.val);

		// A temporary Phex list with one untyped wonder is added to the shared repo, and two none
		// results are expected from it. It is removed in finally so later tests see the loaded
		// data.
		WonderDefinition.repo["Phex"] = new System.Collections.Generic.List<WonderDefinition> { Wonder("<wonder id=\"8\"/>") };
		try
		{
			Assert.Equal(2, WonderDefinition.byGodAndState("Phex", 0, cp.ap, 1f).Count(w => w.type == "none"));
		}
		finally
		{
			WonderDefinition.repo.Remove("Phex");
		}

		// After every carried weapon is marked magical and the hero is given item 3, Rondra's
		// magicweapon wonder is expected to be impossible.
		foreach (var pc in cp.ap.character)
			foreach (var it in pc.inventory.Values.Where(i => i != null && i.baseitem is WeaponDefinition))
				it.isMagical = true;
		hero.inventory["weapon"] = new Item(3);
		Assert.False(WonderDefinition.repo["Rondra"].Single(w => w.type == "magicweapon").checkPossible(cp.ap));

		// A unique wonder the hero has already received is not possible, even though the hero
		// carries an infection it could cure.
		var cure = Wonder("<wonder id=\"91\" unique=\"true\" affectall=\"false\"><type>healsickness</type></wonder>");
		hero.addDurableEffect("wundfieber_infection");
		hero.addUniqueWonder(91);
		Assert.False(cure.checkPossible(cp.ap));

		// Two fresh magicians replace characters 1 and 2. Only A has received wonder 90, and the
		// wonder is expected to stay possible.
		var a = cp.ap.character[1] = Heroes.New("magician", "A");
		var b = cp.ap.character[2] = Heroes.New("magician", "B");
		int analues = b.magicskills["analues"].val;
		a.addUniqueWonder(90);
		var analysis = Wonder("<wonder id=\"90\" unique=\"true\" affectall=\"false\"><type>addanalys</type><modifier>2</modifier></wonder>");
		Assert.True(analysis.checkPossible(cp.ap));
		int seed = 0;
		// Searches for the first seed whose stream gives 0 from Range(0, 2) and then at least 3
		// from Range(0, 6), then sets that seed again so execute draws the same values. B's
		// analues then rises by the modifier 2, and the wonder is no longer possible.
		for (Random.seed = seed; Random.Range(0, 2) != 0 || Random.Range(0, 6) < 3; Random.seed = ++seed) { }
		Random.seed = seed;
		analysis.execute(cp, gs);
		Assert.Equal(analues + 2, b.magicskills["analues"].val);
		Assert.False(analysis.checkPossible(cp.ap));
	}

	/// <summary>
	/// Builds a wonder from a literal without touching the repo.
	/// </summary>
	static WonderDefinition Wonder(string xml)
	{
		var doc = new System.Xml.XmlDocument();
		doc.LoadXml(xml);
		return new WonderDefinition(doc.DocumentElement);
	}

	[Fact]
	public void CompanionJoinsAndLeaves()
	{
		var cp = Game.NewGame();
		// addCompanion returns the hero, adds it to the party and records its id in cCompanion.
		var ragna = cp.addCompanion("ragna");
		Assert.True(ragna.isCompanion);
		Assert.Equal("Ragna", ragna.shortname);
		Assert.Equal("ragna", cp.cCompanion);
		Assert.Contains(ragna, cp.ap.character);
		Assert.False(cp.checkCompanionLeave());
		// 26.4 hours and then 237.6 hours add up to 264 hours, 11 days, after which
		// checkCompanionLeave is expected to report true.
		Game.PassHours(11 * 24 / 10f);
		Game.PassHours(11 * 24 / 10f * 9);
		Assert.True(cp.checkCompanionLeave());
		// removeCompanion returns the same object and clears cCompanion; an unknown id throws
		// RPGException.
		Assert.Same(ragna, cp.removeCompanion("ragna"));
		Assert.DoesNotContain(ragna, cp.ap.character);
		Assert.Equal("", cp.cCompanion);
		Assert.Throws<RPGException>(() => cp.getCompanionState("nobody"));
	}

	[Fact]
	public void TreasureMapPieces()
	{
		// setFalsePiece marks the map as started. Twelve random draws are expected to end with
		// every part held and gotPieces at 9.
		var map = new SchickmapState();
		Assert.False(map.started);
		map.setFalsePiece();
		Assert.True(map.started);
		for (int i = 0; i < 12; i++)
			map.addRandomPiece();
		Assert.Equal(9, map.gotPieces);
		Assert.True(map.hasMappart.All(p => p));
	}

	[Fact]
	public void CalendarTexts()
	{
		// Times are fractional days: 30.5 is noon on the first day of month 2, Rondra, in the
		// summer of 1008 BF.
		var t = new PRIVIVANTime(30f + 0.5f);
		Assert.Equal(2, t.month);
		Assert.Equal(1, t.day);
		Assert.Equal("Rondra", t.monthName);
		Assert.Equal(PRIVIVANTime.SUMMER, t.season);
		Assert.Equal(1008, t.year);
		Assert.Equal(12, t.hour);
		Assert.Equal("1. Rondra (Sommer) 1008 BF, " + CraftyLocalization.Loca("text_day_" + t.weekday), t.date);
		Assert.Equal("12:00 (1. Stunde)", t.time);
		// Day 362 falls in month 13, the Namenlose Tage, and day 200 falls in winter.
		var nameless = new PRIVIVANTime(362f);
		Assert.Equal(13, nameless.month);
		Assert.StartsWith("Namenlose Tage 1008 BF", nameless.date);
		Assert.Equal(PRIVIVANTime.WINTER, new PRIVIVANTime(200f).season);
		// Day 1 against two hours earlier gives a difference of 2 hours, compared to two decimal
		// places.
		Assert.Equal(2f, new PRIVIVANTime(1f).GetHoursDifference(new PRIVIVANTime(1f - 2 * PRIVIVANTime.oneHour)), 2);
	}

	[Fact]
	public void ImageRepository()
	{
		// Start is called again after the constructor's call, and the image repository must then
		// be ready.
		Game.Start();
		Assert.True(GlobalImgRepo.isReady);
		Assert.Equal(1, new Item(1).image.width);
		Assert.True(GlobalImgRepo.Contains("viking_m1.png", Gender.m));
		Assert.Equal(1, GlobalImgRepo.Get("viking_w1.png", Gender.w).width);
		// An unknown item name still yields a 64 pixel wide texture, while an unknown resource
		// path returns null.
		Assert.Equal(64, GlobalImgRepo.GetItem("nothing").width);
		Assert.NotNull(GlobalImgRepo.Get("images/charpic_01"));
		Assert.Null(GlobalImgRepo.Get("images/nothing"));
		Assert.Contains("viking_m1.png", GlobalImgRepo.getClassTextures(CharacterClass.repo["viking"], Gender.m));
	}
}
