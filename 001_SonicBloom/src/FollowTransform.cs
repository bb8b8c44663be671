using UnityEngine;

public class FollowTransform : MonoBehaviour {
    public Transform Other;
    public Vector3 offset;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        // Holds its last position while Other is null or destroyed; offset is in world space.
        if (Other != null) {
            transform.position = Other.position + offset;
        }
    }
}
