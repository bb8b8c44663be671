/*
 * Each physics step moves the object along x by speed per second and snaps it back to beginPos
 * once it passes endPos.
 */
using UnityEngine;

public class MoveRightAndHeal : MonoBehaviour
{

    public float speed;
    public float endPos;
    public float beginPos;
    GameObject shadow;
    
    Rigidbody2D rb;

    // Start is called before the first frame update
    void Start()
    {
        shadow = new GameObject();
        gameObject.transform.position = this.transform.position;

        rb = GetComponent<Rigidbody2D>();
    }

    void OnDestroy()
    {
        Destroy(shadow);
    }

    void FixedUpdate()
    {

        var pos = transform.position;
        var sign = Mathf.Sign(this.speed);



        // Multiplying both sides by speed flips the test for negative speed: speed -2 with endPos
        // -10 wraps at x <= -10; zero speed makes this true every step.
        if (speed * pos.x >= speed * endPos)
        {
            pos.x = beginPos;
            transform.position = pos;
        } 
        else {
            transform.position = pos + Vector3.right * speed * Time.deltaTime;
        }
    }
}
