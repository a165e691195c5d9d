/*
 * Exercises game startup and the shared static data it fills: repositories read from data files, a
 * content pack that overrides core XML, localisation, rule settings, XML reader fallbacks,
 * difficulty flags, name generation and debug dumps. All tests read and change static state. For
 * that reason the content-pack test and the language test put back what they change in finally
 * blocks, before any other test reads it.
 */
using System.Collections.Generic;
using System.IO;
using PRIVIVAN.Model;
using UnityEngine;
using Xunit;

public class StartTests
{
	/// <summary>
	/// xUnit builds a new instance for each fact, so Game.Start runs before every test here and the
	/// repositories are filled before any assertion reads them.
	/// </summary>
	public StartTests() { Game.Start(); }

	[Fact]
	public void StartLoadsEveryLoaderAndRunsTheClock()
	{
		Assert.Equal(16, ItemDefinition.repo.Count);
		Assert.True(CharacterClass.repo.ContainsKey("viking") && CharacterClass.repo.ContainsKey("zwerg"));
		Assert.NotEmpty(DurableEffect.repo);
		Assert.NotEmpty(NPCDefinition.repo);
		Assert.NotEmpty(GlobalFight.repo);
		Assert.NotEmpty(TravelRoute.repo);
		Assert.NotEmpty(WonderDefinition.repo);
		Assert.NotEmpty(BuildingEvent.repo);
		Assert.NotEmpty(QuestDefinition.quest);
		Assert.NotEmpty(Dungeondefinition.repo);
		Assert.NotEmpty(TraderData.market);
		// The test expects NewGame to set MCP.cp and MCPIF.cp to one shared object, which starts
		// in Thorwal with six characters.
		Game.NewGame();
		Assert.Same(MCP.cp, MCPIF.cp);
		Assert.Equal("Thorwal", MCP.cp.ap.loc.dungeon);
		Assert.Equal(6, MCP.cp.ap.character.Count);

		// One second passed to Engine.Frame is expected to advance currentTimeL by exactly 60, and
		// that short span must not give any character the thirst effect.
		long before = MCPIF.currentTimeL;
		Engine.Frame(1f);
		Assert.Equal(before + 60, MCPIF.currentTimeL);
		Assert.All(MCP.cp.ap.character, pc => Assert.False(pc.hasDurableEffect("eff_thirst")));
	}

	[Fact]
	public void ContentPackageOverridesAndMergesCoreData()
	{
		// The pack folder sits under the real data directory so the loaders find it, and it is
		// deleted in finally whatever the assertions do.
		string dlc = Path.Combine(Application.dataPath, "Data", "dlc", "testpack");
		Directory.CreateDirectory(dlc);
		try
		{
			// contentinfo.xml names settings.xml as the combined settings file and declares an
			// asset bundle; it is loaded first so the three loaders after it merge the pack's
			// settings.
			File.WriteAllText(Path.Combine(dlc, "contentinfo.xml"),
				"<contentinfo><combinedsettings>settings.xml</combinedsettings><loadorder>1</loadorder>" +
				"<assetbundle><filename>pics.bundle</filename><asset><path>images/testpack_pic.asset</path><type>Asset</type></asset></assetbundle></contentinfo>");
			// settings.xml overrides one effect, the sell multiplier of one trader and the magic
			// data of the dwarf class, all under one all root.
			File.WriteAllText(Path.Combine(dlc, "settings.xml"),
				"<all><effects><effect intname=\"segen\" duration=\"48\"><type>blessing</type><mod key=\"MU\">3</mod></effect></effects>" +
				"<sortiments><town id=\"market_all\"><trader type=\"waffen\" sellmult=\"0.9\"/></town></sortiments>" +
				"<classdefinition><class><id>zwerg</id><hasschool>true</hasschool><schools><school id=\"1\">Runen</school></schools>" +
				"<magic><startspell><spell id=\"balsam\" withschool=\"1\">2</spell></startspell></magic></class></classdefinition></all>");
			ContentInfoLoader.Instance.Load();
			new DurableEffectLoader().Load();
			new TraderDataLoader().Load();
			new CharacterClassLoader().Load();

			// The pack's MU value of 3 replaces the core value, and its duration attribute of 48
			// is expected to be stored as 2.
			Assert.Equal(3, DurableEffect.repo["segen"].mods["MU"]);
			Assert.Equal(2f, DurableEffect.repo["segen"].duration);
			// Only sellmult is overridden, so the core item list of the waffen trader must survive
			// the merge.
			Assert.Equal(0.9f, TraderData.market["waffen"].sellmultiplier);
			Assert.NotEmpty(TraderData.market["waffen"].items.entry);
			var dwarf = CharacterClass.repo["zwerg"];
			// Setting hasschool in the pack is expected to let the class cast; school id 1 ties
			// the start spell balsam, at value 2, to the Runen school.
			Assert.True(dwarf.candomagic);
			Assert.Equal("Runen", dwarf.schools[1]);
			Assert.Equal(2, dwarf.startspell["balsam"]);
			Assert.Equal(1, dwarf.startspellschool["balsam"]);

			// Saving and loading a hero whose portrait names the pack's asset must not throw while
			// the pack is present.
			var pc = Heroes.New("viking");
			pc.charpic = "testpack_pic.png";
			pc.doSave();
			pc.doLoad();
		}
		finally
		{
			// Deleting the folder and running the three loaders again restores core data, so segen
			// has MU 1 again, as the check after the block confirms.
			Directory.Delete(dlc, true);
			new DurableEffectLoader().Load();
			new TraderDataLoader().Load();
			new CharacterClassLoader().Load();
		}
		Assert.Equal(1, DurableEffect.repo["segen"].mods["MU"]);
	}

	[Fact]
	public void LocalisationFormatsAndSwitchesLanguage()
	{
		var loca = CraftyLocalization.instance;
		Assert.Equal("Die Gruppe ist voll.", CraftyLocalization.Loca("chartext_maxpartysize"));
		// Colour markup inside a text is returned unchanged.
		Assert.Equal("Ein [FFFFFF]wichtiger[-] Text", loca.Get("hl_test"));
		Assert.Equal("Ragnar reist bereits mit.", loca.Get("chartext_gotcompanion", "Ragnar"));
		// A key with no text comes back as the key itself.
		Assert.Equal("no_such_key", loca.Get("no_such_key"));
		Assert.True(loca.KeyExists("text_cur_1"));
		Assert.False(loca.KeyExists(""));
		// Prices are given in the smallest unit: 251 splits into 2 Dukaten at 100 each, 5
		// Silberstücke at 10 each and 1 Heller. Zero still prints 0 Heller, and 100 uses the
		// singular Dukat.
		Assert.Equal("2 Dukaten 5 Silberstücke 1 Heller", loca.GetPrice(251));
		Assert.Equal("1 Dukat", loca.GetPrice(100));
		Assert.Equal("0 Heller", loca.GetPrice(0));
		Assert.Equal("1 Unze", loca.GetWeight(1));
		// With the short flag, 1200 is printed with a dot as thousands separator and the
		// abbreviation Uz.
		Assert.Equal("1.200 Uz", loca.GetWeight(1200, true));
		Assert.Equal("180 Halbfinger", loca.GetSize(180));
		try
		{
			// The language switch is undone in finally so the other tests keep reading German
			// text.
			loca.currentLanguage = "en";
			Assert.Equal("The party is full.", CraftyLocalization.Loca("chartext_maxpartysize"));
			Assert.Equal("2 ducats 5 silver pieces 1 haler", loca.GetPrice(251));
			Assert.Contains(", son of ", RandomName.generateCharName(true, new List<string> { "dwarf" }));
		}
		finally
		{
			loca.currentLanguage = "de";
		}

		// With the saved Language preference deleted, the new component falls back to
		// startingLanguage, and the static Loca still answers in German while a second instance
		// exists.
		PlayerPrefs.DeleteKey("Language");
		var other = new GameObject("_Localization2").AddComponent<CraftyLocalization>();
		other.languages = new[] { "en", "de" };
		other.startingLanguage = "de";
		Assert.Equal("de", other.currentLanguage);
		Assert.Equal("Die Gruppe ist voll.", CraftyLocalization.Loca("chartext_maxpartysize"));
		Object.Destroy(other.gameObject);
	}

	[Fact]
	public void RuleSettingsAnswerTheirQueries()
	{
		// Worked values from the rule data: 2 meals cost 10, and for a first argument of 10 the BP
		// limit drops from 7 to 2 as the second argument grows from 600 to 5000.
		Assert.Equal(10, GlobalSettings.hostel.getMealCost(2));
		Assert.Equal(15, GlobalSettings.hostel.getRoomCost(1, 2));
		Assert.Equal(7, GlobalSettings.sys.GetBPLimit(10, 600).bp);
		Assert.Equal(2, GlobalSettings.sys.GetBPLimit(10, 5000).bp);
		// The level-up roll depends on its input, 12 giving 3W6+1 and 9 giving 2W6+1; the AP
		// multiplier is 1.5 for 5, 1 for 1 and 0.5 for -5.
		Assert.Equal("3W6+1", GlobalSettings.charset.levelup.posattrib.getRoll(12).ToString());
		Assert.Equal("2W6+1", GlobalSettings.charset.levelup.posattrib.getRoll(9).ToString());
		Assert.Equal(1.5f, GlobalSettings.charset.getAPMultiplier(5));
		Assert.Equal(1f, GlobalSettings.charset.getAPMultiplier(1));
		Assert.Equal(0.5f, GlobalSettings.charset.getAPMultiplier(-5));
		// Only bounds are checked for the ship cost, so its exact value may vary from call to
		// call.
		int cost = new Harbor("Thorwal").getShipCost("thorwal_prem_sea");
		Assert.InRange(cost, 130, 170);
		Assert.Contains(GlobalSettings.camp.findableHerbs[LandRouteType.road].getWeightedItemid(), new[] { 6, 8 });
		Assert.Equal(6f, GlobalSettings.openingHours.openingHours["default_market"].hourMin);
		Assert.Equal(2, GlobalSettings.tipsGemischtMax);
		Assert.True(GlobalSettings.town.towninfo["Thorwal"].hastheft);
		Assert.False(GlobalSettings.town.towninfo["Prem"].hastheft);
		// A town element without hastheft takes the value from the defaults it is built with, here
		// true.
		var theft = new GlobalSettings.TownSettings.Defaults(Xml("<default><hastheft>true</hastheft></default>"));
		Assert.True(new GlobalSettings.TownSettings.Town(Xml("<town id=\"Kord\"/>"), theft).hastheft);
	}

	/// <summary>
	/// Parses a literal and returns its root element, so tests can build settings objects straight
	/// from XML.
	/// </summary>
	static System.Xml.XmlNode Xml(string text)
	{
		var doc = new System.Xml.XmlDocument();
		doc.LoadXml(text);
		return doc.DocumentElement;
	}

	[Fact]
	public void DataReadersFallBackToTheDefaultAndKeepEveryMod()
	{
		// Every value here is unparsable or empty ("x", "1,5x", the empty l child, "y"), so each
		// reader must return the default it is given.
		var n = Xml("<n a=\"x\" f=\"1,5x\"><i>x</i><l></l><f>y</f></n>");
		Assert.Equal(7, XmlTools.tryGetAttributeInt(n.Attributes["a"], 7));
		Assert.Equal(2.5f, XmlTools.tryGetAttributeFloat(n.Attributes["f"], 2.5f));
		Assert.Equal(-99, XmlTools.tryGetChildInt(n, "i", -99));
		Assert.Equal(5L, XmlTools.tryGetChildLong(n, "l", 5));
		Assert.Equal(1.5f, XmlTools.tryGetChildFloat(n, "f", 1.5f));
		Assert.Equal(3, XmlTools.tryGetInnertextInt(n.SelectSingleNode("i"), 3));
		Assert.Equal(0.5f, XmlTools.tryGetInnertextFloat(n.SelectSingleNode("f"), 0.5f));

		// Three mod children with different keys must all end up in mods; the sorted set makes the
		// check ignore their order.
		var rd = System.Xml.XmlReader.Create(new StringReader(
			"<effect intname=\"mut\"><type>blessing</type><mod key=\"MU\">2</mod><mod key=\"KK\">1</mod><mod key=\"GE\">3</mod></effect>"));
		rd.MoveToContent();
		var eff = new GenericEffect(rd);
		Assert.Equal(new[] { "GE", "KK", "MU" }, new SortedSet<string>(eff.mods.Keys));
	}

	[Fact]
	public void DifficultySettingRoundTrip()
	{
		// A fresh setting reports 255 and FillBeginner reports 0. Then 64 + 4 + 1 = 69 turns on
		// Hunger, Fumble and CommonSickness but not Thirst or UncommonSickness, and GetSetting
		// gives 69 back.
		var d = new DifficultySetting();
		Assert.Equal(255, d.GetSetting());
		d.FillBeginner();
		Assert.Equal(0, d.GetSetting());
		d.FillSetting(64 + 4 + 1);
		Assert.True(d.Hunger && d.Fumble && d.CommonSickness);
		Assert.False(d.Thirst || d.UncommonSickness);
		Assert.Equal(69, d.GetSetting());
	}

	[Fact]
	public void RandomNamesComeFromTheNameTexts()
	{
		// The same seed argument yields the same name, and this male name ends in sson.
		string a = RandomName.generateName(true, 42);
		Assert.Equal(a, RandomName.generateName(true, 42));
		Assert.EndsWith("sson", a);
		// Fixing the Unity seed makes the 2 × 3 × 100 = 600 generated names repeatable, and none
		// of them may still contain the prefix name_.
		UnityEngine.Random.seed = 7;
		foreach (bool male in new[] { true, false })
			foreach (string kind in new[] { "dwarf", "elf", "thorwal" })
				for (int i = 0; i < 100; i++)
					Assert.DoesNotContain("name_", RandomName.generateCharName(male, new List<string> { kind }));
		Assert.Contains(", Tochter des ", RandomName.generateCharName(false, new List<string> { "dwarf" }));
	}

	[Fact]
	public void DebugDumpListsMembers()
	{
		var d = new DifficultySetting();
		d.FillBeginner();
		// Dump writes lines such as diff : Hunger with = False values. DumpList returns the same
		// lines as a list, with Thirst at index 7, and an empty list gives no lines.
		string dump = DebugTools.DebugDumper.Dump(d, "diff");
		Assert.Contains("diff : Hunger", dump);
		Assert.Contains("= False", dump);
		Assert.Contains("diff : Thirst", DebugTools.DebugDumper.DumpList(d, "diff")[7]);
		Assert.Empty(DebugTools.DebugDumper.DumpList(new List<int>(), "none"));
		// Nested members are prefixed by their path, with list elements shown by index, as the
		// hero's first durable effect shows.
		var pc = Heroes.New("viking");
		pc.addDurableEffect("betrunken");
		Assert.Contains("hero : durableEffect : [0] : intname", DebugTools.DebugDumper.Dump(pc, "hero"));
	}
}
