using UnityEngine;

/// <summary>
/// A grid of points around this object that hits push away and tint; the points ease back to their
/// rest places and to white.
/// </summary>
public class FxGrid : MonoBehaviour {
	public int width = 32;
	public int height = 18;
	public float spacing = 1f;
	public Vector2[] restPoints;
	public Vector2[] points;
	public Color[] colors;

	void Awake() {
		restPoints = new Vector2[width * height];
		points = new Vector2[width * height];
		colors = new Color[width * height];
		Vector2 corner = (Vector2) transform.position - new Vector2(width - 1, height - 1) * spacing * 0.5f;
		for (int i = 0; i < points.Length; i++) {
			restPoints[i] = points[i] = corner + new Vector2(i % width, i / width) * spacing;
			colors[i] = Color.white;
		}
	}

	/// <summary>
	/// Moves every point within radius of position by force, fading linearly to nothing at the
	/// radius; with tint the points also take color in the same measure.
	/// </summary>
	public void AddGridForce(Vector2 position, Vector2 force, float radius, Color color, bool tint) {
		for (int i = 0; i < points.Length; i++) {
			float amount = 1f - Vector2.Distance(points[i], position) / radius;
			if (amount <= 0f) continue;
			points[i] += force * amount;
			if (tint) {
				colors[i] = Color.Lerp(colors[i], color, amount);
			}
		}
	}

	void Update() {
		for (int i = 0; i < points.Length; i++) {
			points[i] = Vector2.Lerp(points[i], restPoints[i], Time.deltaTime * 5f);
			colors[i] = Color.Lerp(colors[i], Color.white, Time.deltaTime * 5f);
		}
	}
}
