/*
 * Holds the level bounds, zoom limits and an optional temporary focus target for a camera, all
 * read by PlaceCameraSystem. SetTempTarget slows time to 1% and, 1.5 real seconds later, restores
 * normal time and clears the target.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CameraOperator : MonoBehaviour
{
    public Rect bounds;
    Coroutine tempFocus;
    public Vector3 camVel;
    public new Camera camera;
    public Transform tempTarget;
    public float minZoom;
    public float maxZoom;
    void OnEnable()
    {
        camera = GetComponent<Camera>();
        LevelBounds lb = GameObject.FindObjectOfType<LevelBounds>();
        // The bounds come from the scene's LevelBounds object when the component is enabled.
        bounds = lb.GetRect();
    }

    public void SetTempTarget(Transform t)
    {
        tempTarget = t;
        Time.timeScale = 0.01f;
        // A second call stops the earlier focus, so the time scale and target last a full 1.5 s again.
        if (tempFocus != null) StopCoroutine(tempFocus);
        tempFocus = StartCoroutine(deFocus());
    }

    IEnumerator deFocus()
    {
        // A realtime wait is needed because, at a time scale of 0.01, a scaled 1.5 s wait would
        // last 150 real seconds.
        yield return new WaitForSecondsRealtime(1.5f);
        Time.timeScale = 1f;
        tempTarget = null;
    }

    // Update is called once per frame
    void Update()
    {
        // Draws the bounds rectangle in the Scene view for one frame.
        Debug.DrawLine(new Vector2(bounds.min.x, bounds.min.y), new Vector2(bounds.max.x, bounds.min.y), Color.blue, Time.deltaTime);
        Debug.DrawLine(new Vector2(bounds.min.x, bounds.max.y), new Vector2(bounds.max.x, bounds.max.y), Color.blue, Time.deltaTime);
        Debug.DrawLine(new Vector2(bounds.min.x, bounds.max.y), new Vector2(bounds.min.x, bounds.min.y), Color.blue, Time.deltaTime);
        Debug.DrawLine(new Vector2(bounds.max.x, bounds.min.y), new Vector2(bounds.max.x, bounds.max.y), Color.blue, Time.deltaTime);
    }
}
