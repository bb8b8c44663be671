/*
 * Moves this object to the world point under a screen position, 10 units in front of the main
 * camera.
 */
using UnityEngine;

public class BlasterMouse : MonoBehaviour
{

    public void OnScreenPositionChanged(Vector2 screenPosition)
    {
        Vector3 newPos = Camera.main.ScreenToWorldPoint(new Vector3(screenPosition.x, screenPosition.y, 10f));
        transform.position = newPos;
    }
}
