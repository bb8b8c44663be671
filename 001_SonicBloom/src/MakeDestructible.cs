/*
 * Once the SpriteRenderer has a sprite, adds and rebuilds a Destructible2D polygon collider and
 * then a D2dDestructible, a single time; Built stops any repeat.
 */
using UnityEngine;


public class MakeDestructible : MonoBehaviour
{

    bool Built;
    SpriteRenderer spriteRenderer;

    void OnEnable()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
    }

    void Update()
    {
        if(Built) {
            return;
        }
        if(spriteRenderer.sprite == null) {
            return;
        }

        Built = true;
        var col = gameObject.AddComponent<Destructible2D.D2dPolygonCollider>();
        col.Rebuild();
        var des = gameObject.AddComponent<Destructible2D.D2dDestructible>();

    }
}
