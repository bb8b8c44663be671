/*
 * Tints a particle system's start color with a gradient that runs from the given color to white
 * while alpha fades from 1 to 0. The gradient is written through the main module, which applies it
 * to the serialized ps.
 */
using UnityEngine;

public class FireballHitVisuals : MonoBehaviour
{
    [SerializeField]
    private ParticleSystem ps;

    public void SetColor(Color c)
    {
        var gradient = new Gradient();
        gradient.SetKeys(new GradientColorKey[]
            {
            new GradientColorKey(c, 0f), 
            new GradientColorKey(Color.white, 1f)
        }, new GradientAlphaKey[]
            {
            new GradientAlphaKey(1f, 0f),
            new GradientAlphaKey(0f, 1f)
        });
        var main = ps.main;
        main.startColor = gradient;
    }
}
