using UnityEngine;

public class KeepRotation : MonoBehaviour {

	public float mix;
	
	public Vector3 offset = new Vector3(-0.5f,.8f,0);
	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void LateUpdate () {
		
		
		// Follows the parent at a fixed offset. A mix of 0 gives no rotation, and 1 gives the
		// parent's full world rotation.
		transform.position = transform.parent.position + offset;
		transform.localRotation = Quaternion.identity;
		var rot = transform.rotation;
		transform.rotation = Quaternion.Slerp(Quaternion.identity, rot, mix);
		
	}
}
