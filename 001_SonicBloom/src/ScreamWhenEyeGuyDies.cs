using UnityEngine;

/// <summary>
/// Screams when EyeGuys start dying (an EyeGuyDeath appears), and sets allDead once there have
/// been EyeGuys and none is left.
/// </summary>
public class ScreamWhenEyeGuyDies : MonoBehaviour {
	public bool allDead;
	public AudioSource scream;
	bool sawEyeGuys;
	bool dying;

	void Update() {
		bool deathNow = FindObjectOfType<EyeGuyDeath>() != null;
		if (deathNow && !dying) {
			scream.Play();
		}
		dying = deathNow;

		bool anyLeft = FindObjectOfType<EyeGuy>() != null;
		sawEyeGuys |= anyLeft;
		allDead = sawEyeGuys && !anyLeft;
	}
}
