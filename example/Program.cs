// Does the engine's part and no more: creates the first scene's objects (the localisation object
// with its languages, the main controller MCP), delivers Awake and Start, then runs frames.
using System;
using UnityEngine;

class Program
{
	static void Main(string[] args)
	{
		int frames = args.Length > 0 ? int.Parse(args[0]) : 120;

		var loca = new GameObject("_Localization").AddComponent<CraftyLocalization>();
		loca.languages = new[] { "de", "en" };
		loca.startingLanguage = "de";
		new GameObject("MCP").AddComponent<MCP>();

		for (int i = 0; i < frames; i++)
			Engine.Frame(1f / 30f);

		var party = MCP.cp;
		Console.WriteLine("Party in " + party.ap.loc.dungeon + " with " + party.ap.character.Count + " heroes, "
			+ party.ctime.date + " " + party.ctime.time);
	}
}
