using System;
using System.IO;
using UnityEngine;

/// <summary>
/// One start of the game for the whole test run, as the example does it: the localisation object
/// and MCP, then a frame, and one more once the image store has read its files. Personal folders (saves, characters) go to the documents of a fresh home.
/// </summary>
static class Game
{
	static bool started;

	public static void Start()
	{
		if (started)
			return;
		started = true;
		string home = Path.Combine(Path.GetTempPath(), "privivan-tests-" + Environment.ProcessId);
		Directory.CreateDirectory(Path.Combine(home, "Documents"));
		Environment.SetEnvironmentVariable("HOME", home);
		var loca = new GameObject("_Localization").AddComponent<CraftyLocalization>();
		loca.languages = new[] { "de", "en" };
		loca.startingLanguage = "de";
		new GameObject("MCP").AddComponent<MCP>();
		Engine.Frame(0.01f);
		for (int i = 0; i < 500 && !PRIVIVAN.Model.GlobalImgRepo.isReady; i++)
			System.Threading.Thread.Sleep(10);
		Engine.Frame(0f);
	}

	/// <summary>Game time passes in one frame of the engine.</summary>
	public static void PassHours(float hours)
	{
		Engine.Frame(hours * 3600f / PRIVIVAN.Model.GlobalSettings.time.normalTimeFactor);
	}

	/// <summary>A new game on the started program, for a test that changes the party.</summary>
	public static PRIVIVAN.Model.Party NewGame()
	{
		Start();
		MCP.NewGame();
		return MCP.cp;
	}
}

static class Heroes
{
	/// <summary>
	/// A hero of a class as the character generation makes one: attributes of 12, LE/AE at the
	/// class's maximum, then the class's own start skills, spells, god gifts and equipment, and
	/// the derived values as for a hero who joins the party.
	/// </summary>
	public static PRIVIVAN.Model.PlayerCharacter New(string cls, string name = "Test")
	{
		Game.Start();
		var pc = new PRIVIVAN.Model.PlayerCharacter(name, name + " Testsson");
		pc.klasse = new PRIVIVAN.Model.CharacterClass(cls, 0);
		var k = PRIVIVAN.Model.CharacterClass.repo[cls];
		foreach (var a in new[] { "MU", "KL", "CH", "FF", "GE", "IN", "KK" })
			pc.attribs[a].val = 12;
		pc.attribs["LE"].val = pc.attribs["cLE"].val = k.startle.rangeU;
		if (k.candomagic)
			pc.attribs["AE"].val = pc.attribs["cAE"].val = k.startae.rangeU;
		k.initSkillsAndSpells(pc);
		k.initInventory(pc);
		pc.addCharRecalc();
		pc.inventoryChanged();
		return pc;
	}
}

static class Rolls
{
	/// <summary>A seed whose first W20 throws are the given faces, in order.</summary>
	public static int SeedFor(params int[] faces)
	{
		for (int s = 0; ; s++)
		{
			UnityEngine.Random.seed = s;
			if (System.Linq.Enumerable.All(faces, f => UnityEngine.Random.Range(1, 21) == f))
				return s;
		}
	}
}
