/*
 * Waits timeBeforeUnfocus seconds, then raises blur iterations linearly up to 4 over
 * timeToUnfocus. After that it clears the camera's culling mask, disables the blur and removes
 * itself.
 */
using UnityEngine;
using UnityStandardAssets.ImageEffects;

public class RackFocusOnStart : MonoBehaviour {
	BlurOptimized _thisBlur;
	Camera _thisCam;

	public float timeBeforeUnfocus;
	public float timeToUnfocus;

	float t;
	// Use this for initialization
	void Start () {
		_thisBlur = GetComponent<BlurOptimized>();
		_thisCam = GetComponent<Camera>();
		t = 0;
	}
	
	// Update is called once per frame
	void Update () {
		t += Time.deltaTime;
		if (t >= timeBeforeUnfocus) {
			float u = (t - timeBeforeUnfocus) / timeToUnfocus; 
			// Example: wait 1, duration 2, at t = 2 gives u = 0.5, so 2 iterations.
			_thisBlur.blurIterations = (int) (u * 4);
			if (t >= timeToUnfocus + timeBeforeUnfocus) {
				_thisCam.cullingMask = 0;
				_thisBlur.enabled = false;
				Object.Destroy(this);
			}
		}
	}
}
