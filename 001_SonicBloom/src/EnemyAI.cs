using UnityEngine;

/// <summary>
/// Holds a public desiredPosition; this class adds no behaviour.
/// </summary>
public class EnemyAI : MonoBehaviour {
    public Vector2 desiredPosition;
	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
