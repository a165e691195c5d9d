using UnityEngine;

/// <summary>
/// The message box: shows a text to the player.
/// </summary>
public static class Messagebox
{
	public static string text;

	public static void show(string text, bool flag)
	{
		Messagebox.text = text;
		Debug.Log("Messagebox: " + text);
	}
}
