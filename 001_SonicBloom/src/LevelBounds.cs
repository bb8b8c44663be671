using UnityEngine;
using UnityEngine.SceneManagement;

public class LevelBounds : MonoBehaviour {

   

    Collider2D col;
    // Use this for initialization
    void Start () {
        col = GetComponent<Collider2D>();
	}
	
	// Update is called once per frame
	void Update () {
    }

    public Rect GetRect()
    {
        // Infinite starting values let the first collider set the bounds. With no Collider2D, the
        // Rect is built from these infinite values.
        Vector2 v_min = Vector2.one * float.PositiveInfinity;
        Vector2 v_max = Vector2.one * float.NegativeInfinity;

        // we need to loop over ALL colliders incase someone used multiple colliders for one level
        foreach (Collider2D col in GetComponents<Collider2D>())
        {
            v_min.x = Mathf.Min(v_min.x, col.bounds.min.x);
            v_min.y = Mathf.Min(v_min.y, col.bounds.min.y);
            v_max.x = Mathf.Max(v_max.x, col.bounds.max.x);
            v_max.y = Mathf.Max(v_max.y, col.bounds.max.y);
        }

        // For example, colliders spanning x 0..10 and 5..20 give x 0 with width 20.
        return Rect.MinMaxRect(v_min.x, v_min.y, v_max.x, v_max.y);
    }
}
