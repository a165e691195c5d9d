using System;
using System.IO;
using UnityEngine;

/// <summary>
/// One start of the game for the whole test run, as the example does it: the localisation object
/// and MCP, then a frame. Personal folders (saves, characters) go to a fresh home folder.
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
		Directory.CreateDirectory(home);
		Environment.SetEnvironmentVariable("HOME", home);
		var loca = new GameObject("_Localization").AddComponent<CraftyLocalization>();
		loca.languages = new[] { "de", "en" };
		loca.startingLanguage = "de";
		new GameObject("MCP").AddComponent<MCP>();
		Engine.Frame(0.01f);
	}
}
