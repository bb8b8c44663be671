using UnityEngine;

public class BobUpAndDown : MonoBehaviour
{
    public float speed, extent, z;
    Vector3 initialPosition;

    // Start is called before the first frame update
    void Start()
    {
        initialPosition = transform.localPosition;
    }

    // Update is called once per frame
    void Update()
    {
        // Eases toward a sine bob from -1.5 * extent to 0.5 * extent around the start position,
        // plus a fixed z offset.
        transform.localPosition = Vector3.Lerp(transform.localPosition, initialPosition + new Vector3(0, Mathf.Sin(Time.time * speed) * extent - extent * 0.5f, z), Time.deltaTime * 5);
    }
}
