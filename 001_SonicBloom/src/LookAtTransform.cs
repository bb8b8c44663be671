using UnityEngine;

public class LookAtTransform : MonoBehaviour
{

    [SerializeField]
    private Transform target;

    // Start is called before the first frame update
    void Start()
    {

    }

    void Update(){
        // Each frame this points the forward axis at target.
        transform.LookAt(target);
    }

}
