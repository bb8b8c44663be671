using UnityEngine;

/// <summary>
/// Keeps this perspective camera's view, on the plane z = 0, as tall as the main camera's
/// orthographic view, so both cameras frame the same area.
/// </summary>
public class AdjustFOV : MonoBehaviour {
	Camera cam;

	void Start() {
		cam = GetComponent<Camera>();
	}

	void LateUpdate() {
		float distance = Mathf.Abs(transform.position.z);
		cam.fieldOfView = 2f * Mathf.Atan(Camera.main.orthographicSize / distance) * Mathf.Rad2Deg;
	}
}
