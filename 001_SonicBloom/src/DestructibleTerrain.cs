using Destructible2D;
using UnityEngine;

/// <summary>
/// Cuts holes through every Destructible2D object in the scene.
/// </summary>
public class DestructibleTerrain : MonoBehaviour {
	// The shape of a hole; without one a round hole is used.
	public Texture2D holeShape;

	void Awake() {
		if (holeShape == null) {
			holeShape = new Texture2D(32, 32);
			for (int y = 0; y < 32; y++) {
				for (int x = 0; x < 32; x++) {
					bool inside = new Vector2(x - 15.5f, y - 15.5f).magnitude <= 16f;
					holeShape.SetPixel(x, y, inside ? Color.white : Color.clear);
				}
			}
			holeShape.Apply();
		}
	}

	/// <summary>
	/// Cuts a hole size units across centred on position.
	/// </summary>
	public void AddHole(Vector2 position, float size) {
		D2dStamp.All(D2dDestructible.PaintType.Cut, position, Vector2.one * size, 0f, holeShape, Color.white);
	}
}
