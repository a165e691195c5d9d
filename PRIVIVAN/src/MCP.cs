using System.IO;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;
using PRIVIVAN;
using PRIVIVAN.Model;

/// <summary>
/// The game's main controller and its start: the engine creates it with the first scene. It wires
/// the MCPIF hooks, loads every settings file, starts the image store's load, starts a new game
/// and runs the game clock.
/// </summary>
public class MCP : MonoBehaviour
{
	public static MCP mInst;

	/// <summary>The party of the running game.</summary>
	public static Party cp { get; private set; }

	/// <summary>Runs the battles.</summary>
	public BattleController battle;

	/// <summary>The place the party is at, with the script engine its scripts run in.</summary>
	public CurrentLocation currentLocation;

	float secondsCarry;

	void Awake()
	{
		mInst = this;
		currentLocation = new CurrentLocation();
		battle = new BattleController();
	}

	void Start()
	{
		wireHooks();
		loadSettings();
		GlobalImgRepo.loadThreaded();
		NewGame();
	}

	/// <summary>
	/// Makes the image store's textures once its files are read, advances the party's clock by
	/// the frame time, faster while a journey moves, and steps the journey.
	/// </summary>
	void Update()
	{
		if (GlobalImgRepo.isReady)
			GlobalImgRepo.init();
		if (cp == null)
			return;
		var t = GlobalSettings.time;
		float factor = t.normalTimeFactor;
		if (cp.journey != null && cp.journey.moving)
			factor = cp.journey.route.type == RouteType.land ? t.landTravelTimeFactor : t.seaTravelTimeFactor;
		secondsCarry += Time.deltaTime * factor;
		int delta = (int)secondsCarry;
		secondsCarry -= delta;
		if (delta > 0)
			cp.advanceCurrentTime(delta);
		if (cp.journey != null && cp.journey.moving)
			cp.journey.updateJourney();
	}

	static void wireHooks()
	{
		MCPIF.logErrorCB = text => Debug.LogError(text);
		MCPIF.logWarningCB = text => Debug.LogWarning(text);
		MCPIF.logMessageCB = text => Debug.Log(text);
		MCPIF.logDiceCB = (text, type) => Debug.Log("[" + type + "] " + text);
		MCPIF.showMessageCB = text => Debug.Log("Message: " + text);
		MCPIF.checkPartyDeath = doit => cp.partyIsDead();
		MCPIF.getCurrentTime = () => cp.currentTime;
		MCPIF.getCurrentTimeL = () => cp.ctime.timestamplong;
		MCPIF.getCurrentParty = () => cp;
		MCPIF.needCharacterUpdateCB = () => { if (CharacterScreen.mInst != null) CharacterScreen.mInst.UpdateAll(); };
	}

	/// <summary>
	/// Every loader, in the order their data depend on each other.
	/// </summary>
	static void loadSettings()
	{
		new SkillDefinitionLoader().Load();
		new ItemDefinitionLoader().Load();
		new GlobalSettingsLoader().Load();
		new DurableEffectLoader().Load();
		new NPCDefinitionLoader().Load();
		new CharacterClassLoader().Load();
		new TraderDataLoader().Load();
		new DungeondefinitionLoader().Load();
		new GlobalFightLoader().Load();
		new TravelRouteLoader().Load();
		new TravelRouteEventsLoader().Load();
		new WonderDefinitionLoader().Load();
		new BuildingEventLoader().Load();
		new QuestDefinitionLoader().Load();
		AbstractXMLLoader.FinalizeLoading();
	}

	/// <summary>
	/// A new game: the default difficulty, the start time, the weather of its season, the party in
	/// its start town with its inventories counted, and the quest triggers.
	/// </summary>
	public static void NewGame()
	{
		var party = new Party();
		party.diff = new DifficultySetting();
		MCPIF.diff = party.diff;
		party.currentTime = GlobalSettings.time.starttime;
		party.weather = new WeatherForecast();
		party.weather.calcWeather(party.ctime.season, WeatherForecast.Area.general);
		cp = party;
		party.filldummydata();
		foreach (var pc in party.ap.character)
			pc.inventoryChanged();
		QuestDefinition.initGlobalTriggers();
		Debug.Log("New game at " + party.ctime.date + " " + party.ctime.time + " in " + party.ap.loc.dungeon);
	}

	static string savePath(string name)
	{
		return GlobalSettings.SavegamePath + name + ".xml";
	}

	/// <summary>
	/// Saves the running game under a name in the savegame folder.
	/// </summary>
	public static void SaveGame(string name)
	{
		cp.doSave();
		using (var writer = new StreamWriter(savePath(name)))
			new XmlSerializer(typeof(Party)).Serialize(writer, cp);
	}

	/// <summary>
	/// Loads a saved game, which then goes on where it stood. A missing or unreadable file, or a
	/// save that doLoad refuses, throws and leaves the running game as it was.
	/// </summary>
	public static void LoadGame(string name)
	{
		var doc = new XmlDocument();
		doc.Load(savePath(name));
		var party = (Party)new XmlSerializer(typeof(Party)).Deserialize(new XmlNodeReader(doc));
		Journey.FixAllJourneyXML(party, doc.DocumentElement);
		var running = cp;
		cp = party;
		try
		{
			party.doLoad();
		}
		catch
		{
			cp = running;
			MCPIF.diff = running.diff;
			throw;
		}
		party.loadingComplete();
		Debug.Log("Loaded game " + name + " at " + party.ctime.date + " " + party.ctime.time);
	}
}

/// <summary>
/// The location scene the party is in; its scripts (and item scripts) run in its engine.
/// </summary>
public class CurrentLocation
{
	public Jurassic.ScriptEngine engine = new Jurassic.ScriptEngine();
}
