/*
 * Holds the state and renderers of one blast beam: two line renderers, a hit marker, particle
 * systems and a capsule collider. OnEnable resets the beam to 10 points at the object's position
 * and zeroes its length and lifetime. FixedUpdate casts up to three rays along transform.up and
 * keeps the first hit in raycastHit. BlastVisualsUpdateSystem reads that hit each frame to size
 * the beam and spawn hits. SetColor derives both beam gradients and the particle colors from one
 * color.
 */
using UnityEngine;
using Unity.Mathematics;

public class BlastVisuals : MonoBehaviour
{
    public LineRenderer main, sub;
    public Transform BlastHit;
    public ParticleSystem blastPs, lightningPs, swishyPs;
    /// <summary>
    /// Module structs act as handles to their particle system, so toggling enabled on these cached
    /// copies affects the live system.
    /// </summary>
    public ParticleSystem.EmissionModule psEm;
    public ParticleSystem.ShapeModule psSh;
    public CapsuleCollider2D collision;
    public Color color;
    /// <summary>
    /// Time of the most recent raycast, set in FixedUpdate.
    /// </summary>
    public float lastQueried;
    public GameObject lastHit;
    public float TimeAlive;
    /// <summary>
    /// Beam length as a fraction of the full 40 units, kept in 0..1 by BlastVisualsUpdateSystem.
    /// </summary>
    public float dist;
    public float landDistance;
    /// <summary>
    /// Countdown between spawned hits; a hit may spawn only when it is at or below zero, and each
    /// spawn sets it to 0.15 s.
    /// </summary>
    public float destroyTimer;
    public Mesh mainMesh;
    public RaycastHit2D raycastHit;
    [SerializeField]
    LayerMask GroundMask;
    /// <summary>
    /// Ten world-space points along the beam; index 9 is the tip.
    /// </summary>
    public Vector3[] mainPositions;

    // Start is called before the first frame update
    void Start()
    {

    }

    public void SetColor(Color c)
    {
        color = c;
        Gradient grad = new Gradient();
        Gradient subgrad = new Gradient();

        // The main beam fades from the given color at its root to white at its tip, fully opaque
        // throughout.
        grad.SetKeys(
            new GradientColorKey[] {
                new GradientColorKey(c, 0),
                new GradientColorKey(Color.white, 1)
            },
            new GradientAlphaKey[]
            {
                new GradientAlphaKey(1, 0),
                new GradientAlphaKey(1, 1),
            }
        );
        Color.RGBToHSV(c, out float h, out float s, out float v);
        // Same hue, 30% of the saturation and full value, which gives a paler tint for the sub
        // beam; pure red (h 0, s 1, v 1) becomes a light pink at s 0.3.
        var col = Color.HSVToRGB(h, s * 0.3f, 1);
        subgrad.SetKeys(
          new GradientColorKey[] {
                new GradientColorKey(col, 0),
                new GradientColorKey(Color.white, 1)
          },
          new GradientAlphaKey[]
          {
                new GradientAlphaKey(1, 0),
                new GradientAlphaKey(1, 1),
          }
      );
        // One mesh per beam, baked again on each call.
        if (mainMesh == null) mainMesh = new Mesh();
        main.SetPositions(mainPositions);
        // Passing true bakes the line with the renderer's transform applied.
        main.BakeMesh(mainMesh, true);
        var blastPsM = blastPs.main;
        blastPsM.startColor = grad;
        var lightM = lightningPs.main;
        lightM.startColor = c;
        main.colorGradient = grad;
        sub.colorGradient = subgrad;
    }

    public void ScrollUV()
    {
        // The w component of _MainTex_ST is the V offset, so tying it to TimeAlive scrolls the
        // texture along the beam as the blast ages.
        main.materials[0].SetVector("_MainTex_ST", new Vector4(1, 1, 0, TimeAlive));
    }
    void OnEnable()
    {
        psEm = blastPs.emission;
        psSh = swishyPs.shape;
        // Ten points here must match mainPositions, because the update system writes all ten and
        // reads index 9.
        main.positionCount = 10;
        sub.positionCount = 10;
        mainPositions = new Vector3[10];
        for (int i = 0; i < mainPositions.Length; i++)
        {
            mainPositions[i] = transform.position;
        }
        var swM = swishyPs.main;
        // Only point 1 is set here; BlastVisualsUpdateSystem overwrites every point on its next
        // update.
        main.SetPosition(1, Vector3.zero);
        sub.SetPosition(1, Vector3.up * 0.25f);
        dist = 0;
        landDistance = 60;
        TimeAlive = 0;
        psEm.enabled = false;
    }
    void FixedUpdate()
    {
        // The ray starts 0.35 units behind the origin. Its length is 40.5 × clamp(TimeAlive × 2,
        // 0.05, 1): 2.025 at spawn, 20.25 at 0.25 s, and the full 40.5 from 0.5 s on.
        raycastHit = Physics2D.Raycast(transform.position - transform.up * 0.35f, transform.up, 40.5f * math.min(math.max(TimeAlive * 2, 0.05f),1f));
        if (raycastHit.collider == null)
        {
            // If the centre ray misses, rays offset 0.125 units to the right and then to the left
            // are tried; the first one that hits is kept.
            raycastHit = Physics2D.Raycast(transform.position - transform.up * 0.35f + transform.right * 0.125f, transform.up, 40.5f * math.min(math.max(TimeAlive * 2, 0.05f), 1f));
        }
        if (raycastHit.collider == null)
        {
            raycastHit = Physics2D.Raycast(transform.position - transform.up * 0.35f + transform.right * -0.125f, transform.up, 40.5f * math.min(math.max(TimeAlive * 2, 0.05f), 1f));
        }
        lastQueried = Time.time;
    }

}
