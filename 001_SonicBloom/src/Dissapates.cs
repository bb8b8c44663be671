/*
 * Holds a dissolve effect's particles, collider and sprite, and turns the collider off or on only
 * on frames where discorporated changes.
 */
using UnityEngine;

public class Dissapates : MonoBehaviour {

	public ParticleSystem ps;
	public Collider2D col;
	public SpriteRenderer sprite;
	public bool discorporated;
	bool hasDiscorporated;

	public bool doDisplace;

	void OnEnable () {	
	}
	
	// Update is called once per frame
	void Update () {
		if(discorporated && ! hasDiscorporated){
			col.enabled = false;
		}
		if(!discorporated && hasDiscorporated){
			col.enabled = true;
		}

		hasDiscorporated = discorporated;
	}
}
