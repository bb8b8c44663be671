using UnityEngine;

/// <summary>
/// Copies a quarter of this sprite's colour, eased, into another renderer's _TintColor.
/// </summary>
public class ChangeRelatedColor : MonoBehaviour
{
    [SerializeField]
    private Renderer otherRenderer;
    SpriteRenderer sr;
    Material otherMaterial;
    Color currentColor;
    // Start is called before the first frame update
    void Start()
    {
        sr = GetComponent<SpriteRenderer>();
        // sharedMaterial is changed directly, so every renderer using that material picks up the
        // tint.
        otherMaterial = otherRenderer.sharedMaterial;
        currentColor = sr.color * 0.25f;
    }

    // Update is called once per frame
    void LateUpdate()
    {
        Color target = sr.color * 0.25f;
        // Eased at rate 10 per second, so colour changes fade in over about a tenth of a second.
        currentColor = Color.Lerp(currentColor, target, Time.deltaTime * 10f);
        otherMaterial.SetColor("_TintColor",currentColor);

    }
}
