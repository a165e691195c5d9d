using System;
using System.Collections.Generic;
using PRIVIVAN.Model;

/// <summary>
/// The dialog that lets the player pick one of a hero's items that takes an action (the one the
/// item in use works on); the choice, or the cancel, answers the callback.
/// </summary>
public static class ChooseItem
{
	public static string[] texts;
	public static List<ItemSet.ItemEntry> choices = new List<ItemSet.ItemEntry>();
	static Action<bool, ItemSet.ItemEntry, int> callback;
	static int who;

	public static void ShowOneChar(string[] texts, PlayerCharacter pc, Action<bool, ItemSet.ItemEntry, int> callback, string which)
	{
		ChooseItem.texts = texts;
		ChooseItem.callback = callback;
		who = MCP.cp.ap.character.IndexOf(pc);
		choices = new List<ItemSet.ItemEntry>();
		foreach (var slot in pc.inventory)
			if (slot.Value != null && slot.Value.baseitem.hasAction(which))
				choices.Add(new ItemSet.ItemEntry { item = slot.Value, originslot = slot.Key, originpc = pc.id });
	}

	public static void Choose(int index)
	{
		callback(true, choices[index], who);
	}

	public static void Cancel()
	{
		callback(false, null, who);
	}
}
