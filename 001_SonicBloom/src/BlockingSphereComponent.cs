using UnityEngine;

/// <summary>
/// Scales the shield sprite each frame from size, which the appearance system sets.
/// </summary>
public class BlockingSphereComponent : MonoBehaviour
{
    public SpriteRenderer sprite;
    public float size;
    // Update is called once per frame
    void Update()
    {
        sprite.transform.localScale = Vector3.one * size;
    }
}
