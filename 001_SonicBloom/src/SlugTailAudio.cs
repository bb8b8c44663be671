using UnityEngine;

/// <summary>
/// The slug tail's sounds.
/// </summary>
public class SlugTailAudio : MonoBehaviour {
	public AudioClip ouch;
	AudioSource source;

	void Awake() {
		source = GetComponent<AudioSource>();
	}

	public void PlayOuch() {
		source.PlayOneShot(ouch);
	}
}
