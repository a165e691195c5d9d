using System.Linq;
using UnityEngine;

/// <summary>
/// Sizes of texts on the screen, for a font of CharWidth by LineHeight pixels.
/// </summary>
public static class MeasureTools
{
	public const float CharWidth = 8f;
	public const float LineHeight = 16f;

	public static Vector2 LabelPixelSize(UILabel label)
	{
		string[] lines = (label.text ?? "").Split('\n');
		return new Vector2(lines.Max(l => l.Length) * CharWidth, lines.Length * LineHeight);
	}
}
