/*
 * Names a colour by its nearest palette entry, comparing red, green and blue only, so alpha never
 * matters.
 */
using UnityEngine;

/// <summary>
/// Names a colour after the nearest (in RGB) colour of a small named palette.
/// </summary>
public static class ColorNamer {
	/// <summary>
	/// Names and Colors pair by index and must keep equal length.
	/// </summary>
	static readonly string[] Names = {
		"Red", "Orange", "Yellow", "Green", "Cyan", "Blue", "Purple", "Pink", "White", "Black", "Gray", "Brown"
	};

	static readonly Color[] Colors = {
		new Color(1f, 0f, 0f), new Color(1f, 0.5f, 0f), new Color(1f, 1f, 0f), new Color(0f, 0.8f, 0f),
		new Color(0f, 1f, 1f), new Color(0f, 0.2f, 1f), new Color(0.5f, 0f, 1f), new Color(1f, 0.5f, 0.75f),
		new Color(1f, 1f, 1f), new Color(0f, 0f, 0f), new Color(0.5f, 0.5f, 0.5f), new Color(0.55f, 0.3f, 0.1f)
	};

	public static string GetName(Color c) {
		int best = 0;
		float bestDistance = float.PositiveInfinity;
		for (int i = 0; i < Colors.Length; i++) {
			float dr = c.r - Colors[i].r, dg = c.g - Colors[i].g, db = c.b - Colors[i].b;
			// Squared distance ranks like true distance; (0.9, 0.1, 0) scores 0.02 for Red and
			// 0.17 for Orange.
			float distance = dr * dr + dg * dg + db * db;
			if (distance < bestDistance) {
				bestDistance = distance;
				best = i;
			}
		}
		return Names[best];
	}
}
