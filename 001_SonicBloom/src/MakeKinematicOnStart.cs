/*
 * Switches the attached Rigidbody2D to a dynamic body when called.
 */
using UnityEngine;

public class MakeKinematicOnStart : MonoBehaviour
{

    public void ChageIsKinematic(){
        var rb = GetComponent<Rigidbody2D>();
        rb.bodyType = RigidbodyType2D.Dynamic;
    }

}
