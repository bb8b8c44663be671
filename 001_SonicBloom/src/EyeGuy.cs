/*
 * Moves this object's 2D collider to where its position lands after going through the AdjustFOV
 * camera's viewport into the main camera's world, and draws a debug line between the two points.
 * Start needs an AdjustFOV object with a Camera in the scene.
 */
using UnityEngine;

public class EyeGuy : MonoBehaviour {
    Collider2D col;
    Camera mainCam;
    Camera cam;
    Vector3 pos;
    // Start is called before the first frame update
    void Start() {
        pos = transform.position;
        col = GetComponent<Collider2D>();
        AdjustFOV adjustFOV = FindObjectOfType<AdjustFOV>();
        mainCam = Camera.main;
        cam = adjustFOV.GetComponent<Camera>();
    }

    // Update is called once per frame
    void Update() {
        var viewportPoint = cam.WorldToViewportPoint(transform.position);
        var inUniverse = mainCam.ViewportToWorldPoint(viewportPoint);
        var ViewframeOffset = transform.position - inUniverse;
        col.offset = -ViewframeOffset;
        Debug.DrawLine(transform.position, inUniverse, Color.white, Time.deltaTime, false);
    }
}
