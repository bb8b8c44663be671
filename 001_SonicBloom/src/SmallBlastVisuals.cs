/*
 * Holds a blast's visual parts and derives their look from charge time and color; KillBlasts reads
 * size, TimeAlive and desatColor from here.
 */
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Rendering.PostProcessing;
using static Unity.Mathematics.math;

public class SmallBlastVisuals : MonoBehaviour
{
    public ParticleSystem lightning;
    public TrailRenderer trail;
    public tk2dSprite center;

    public bool hasCollided;

    public Color color;
    public float size;
    public Color desatColor;
    public float TimeAlive;
    public LayerMask collidesWith;
    
    public void SetSize(float heldTime)
    {
        // Charge time is doubled and clamped: 0.1 s gives 0.5, 0.4 s gives 0.8, and anything from
        // 0.6 s on gives 1.2.
        size = clamp(heldTime * 2f, 0.5f, 1.2f);
        trail.widthMultiplier = size;
    }

    public void SetColor(Color c)
    {
        var grad = new Gradient();
        grad.SetKeys(new[]{new GradientColorKey(c,0.5f),new GradientColorKey(Color.white,1)},new[]{new GradientAlphaKey(1,0),new GradientAlphaKey(0,1f)});
        float h, s, v;
        Color.RGBToHSV(c, out h, out s, out v);
        // Keeps the same hue and brightness at 30% saturation; this color is shared by the
        // lightning and the core sprite.
        var desat = Color.HSVToRGB(h, s * 0.3f, v);
        trail.colorGradient=grad;
        var m = lightning.main;
        m.startColor = desat;
        center.color = desat;
        color = c;
        desatColor = desat;
    }
}
