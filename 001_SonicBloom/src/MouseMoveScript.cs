using UnityEngine;
using UnityEngine.SceneManagement;
// This code moves an object with the mouse and rotates it with the arrow keys

public class MouseMoveScript : MonoBehaviour {


	// Use this for initialization
	void Start() {
	}

	// Update is called once per frame
	void Update () {
		// Divides the pixel offset from screen centre by scalefactor. On a 1920-wide screen, mouse
		// x 1280 gives (1280 - 960) / 32 = 10 units.
		float scalefactor = 32; //it's 16 for vertical games, 32 for horizontal tho

			transform.position = new Vector3((Input.mousePosition.x -(Screen.width / 2)) / scalefactor, (Input.mousePosition.y - (Screen.height / 2)) / scalefactor, 0);
		// Turns about y at 300 degrees a second, scaled by deltaTime so the speed does not depend
		// on frame rate.
		if (Input.GetKey("left"))
			transform.Rotate(0f, 300 * Time.deltaTime, 0f);
		if (Input.GetKey("right"))
			transform.Rotate(0f, -300 * Time.deltaTime, 0f);
	}
}
