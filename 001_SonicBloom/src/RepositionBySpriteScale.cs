using UnityEngine;

public class RepositionBySpriteScale  : MonoBehaviour {
    [SerializeField]
    private tk2dSprite ToCopy;

    private Vector3 initialPosition;

    // Use this for initialization
    void Start () {
        this.initialPosition = this.transform.localPosition;
    }
	
    // Update is called once per frame
    void Update () {
        // Mirrors horizontally with the sprite's facing; Mathf.Sign returns 1 for zero, so an
        // unscaled sprite counts as facing right.
        transform.localScale = new Vector3(Mathf.Sign(this.ToCopy.scale.x), 1, 1);
    }
}
