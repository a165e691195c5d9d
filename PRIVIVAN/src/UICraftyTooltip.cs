using UnityEngine;

/// <summary>
/// The tooltip: a caption and a text at a position; a null caption hides it.
/// </summary>
public class UICraftyTooltip : MonoBehaviour
{
	public static string caption;
	public static string text;
	public static Vector3 position;

	public static void ShowText(string caption, string text)
	{
		UICraftyTooltip.caption = caption;
		UICraftyTooltip.text = text;
	}

	public static void ShowText(string caption, string text, Vector3 pos)
	{
		ShowText(caption, text);
		position = pos;
	}
}
