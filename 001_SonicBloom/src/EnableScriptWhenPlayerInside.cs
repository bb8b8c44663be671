/*
 * Turns ScriptToEnable on only while this object's 2D collider overlaps a collider whose object
 * has a PlayerInputComponent, and off otherwise. FixedUpdate stores the physics overlaps, and
 * Update reads the latest count each frame to decide.
 */
using UnityEngine;

public class EnableScriptWhenPlayerInside : MonoBehaviour {
    public MonoBehaviour ScriptToEnable;
    private bool shouldBeEnabled;
    private int lastFoundAmount;

    private Collider2D overlapper;
    private Collider2D[] overlapped;

    // Start is called before the first frame update
    void Start() {
        overlapper = GetComponent<Collider2D>();
        // Holds at most five overlap results, so any colliders past the fifth are not seen.
        overlapped = new Collider2D[5];
    }

    void FixedUpdate() {
        lastFoundAmount = Physics2D.OverlapCollider(overlapper, new ContactFilter2D(), overlapped);
    }
    // Update is called once per frame
    void Update()
    {
        shouldBeEnabled = false;
        for (int i = 0; i < lastFoundAmount; i++) {
            Collider2D c = overlapped[i];
            if (c != null) {
                PlayerInputComponent input = c.gameObject.GetComponent<PlayerInputComponent>(); 
                if (input != null) {
                    shouldBeEnabled = true;
                }
            }
        }
        
        ScriptToEnable.enabled = shouldBeEnabled;
    }
}
