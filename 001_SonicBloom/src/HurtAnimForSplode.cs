/*
 * Each frame it looks for any EyeGuyDeath. If one exists, bobbing stops, the hurt clip plays and x
 * jitters within ±0.1; otherwise bobbing and the chomp clip resume.
 */
using UnityEngine;

public class HurtAnimForSplode : MonoBehaviour {
	private tk2dSpriteAnimator _anim;
	
	private BobUpAndDown _baad;
	// Use this for initialization
	void Start () {
		_anim = GetComponent<tk2dSpriteAnimator>();
		_baad = GetComponent<BobUpAndDown>();
	}
	
	// Update is called once per frame
	void Update () {
		var eyeGuyDeath = FindObjectOfType<EyeGuyDeath>();

		if (eyeGuyDeath != null)
		{
			_baad.enabled = false;
			_anim.Play("ExampleOw");
			transform.localPosition = new Vector3(Random.Range(-.1f, .1f), 0,0);
		}
		else
		{
			_baad.enabled = true;
			_anim.Play("ExampleChomp");
		}

	}
}
