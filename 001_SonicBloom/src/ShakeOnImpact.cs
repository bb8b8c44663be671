using UnityEngine;

/// <summary>
/// Shakes the camera while shakeFor is above zero; it counts down from when the object appears.
/// </summary>
public class ShakeOnImpact : MonoBehaviour {
	public float shakeFor = 0.6f;

	void Update() {
		shakeFor -= Time.deltaTime;
	}
}
