/*
 * Edge-of-screen marker for one target: a child camera renders the target's area into a 128 by 128
 * point-filtered render texture shown on this object's renderer. OffscreenFollowerPlacementSystem
 * writes visible, edgePosition, offset and scaleFactor each frame and drives the camera through
 * SetCameraPosition and UpdateCamera. LateUpdate then places the marker at edgePosition minus
 * offset, tints the outer ring from the target's PlayerColor entity data and turns the ring toward
 * the target.
 */
using System;
using Unity.Entities;
using UnityEngine;

public class OffscreenFollower : MonoBehaviour, IComparable<OffscreenFollower>
{
    private Camera thisCamera;
    
    [SerializeField] private Renderer _r;
    
    [SerializeField] private Renderer _r_outerRing;
    
    /// <summary>
    /// Set by the placement system; LateUpdate moves the marker only while this is true.
    /// </summary>
    public bool visible;
    public bool reap;

    /// <summary>
    /// 0 to 1 size taken from the target's distance to the level edge; also the sort key in
    /// CompareTo.
    /// </summary>
    public float scaleFactor;
    
    [SerializeField]
    private Transform target;
    
    [SerializeField]
    private Transform cameraTransform;
    
    [SerializeField]
    private Transform ringTransform;
    
    public Vector3 onScreenPoint;
    public Vector3 inset;
    /// <summary>
    /// Push away from a crowded neighbor, subtracted from edgePosition.
    /// </summary>
    public Vector3 offset;
    public Vector3 edgePosition;
    
    private bool colored;

    private RenderTexture rt;

    void OnEnable()
    {
        thisCamera = GetComponentInChildren<Camera>();
        cameraTransform = thisCamera.transform;
        // The texture is made once and kept across enables; it goes with the marker.
        if (rt == null) rt = new RenderTexture(128, 128, 24);
        rt.filterMode = FilterMode.Point;
        thisCamera.SetTargetBuffers(rt.colorBuffer, rt.depthBuffer);
        _r = GetComponent<Renderer>();
        _r.material.SetTexture("_MainTex", rt);
    }

    void OnDestroy()
    {
        Destroy(rt);
    }

    public void SetTarget(Transform _t)
    {
        target = _t;
    }

    public void UpdateCamera(bool isEnabled, float size = 1.0f)
    {
        thisCamera.enabled = isEnabled;
        thisCamera.orthographicSize = size;
    }

    public void SetCameraPosition(Vector3 position)
    {
        cameraTransform.position = position;
    }
    
    public Vector3 GetTargetPosition()
    {
        return target.position;
    }

    /// <summary>
    /// Ascending by scaleFactor, so List.Sort puts the smallest markers first.
    /// </summary>
    public int CompareTo(OffscreenFollower other)
    {
        if (scaleFactor > other.scaleFactor)
            return 1;
        else if (scaleFactor < other.scaleFactor)
            return -1;
        else
            return 0;
    }

    public void SetColor(Color c)
    {
        _r_outerRing.material.color = c;
        colored = true;
    }

    void LateUpdate()
    {
        // Retries every frame until the target's entity carries PlayerColor.
        if (!colored)
        {
            var goe = target.GetComponent<GameObjectEntity>();
            var em = World.Active.GetOrCreateManager<EntityManager>();
            if (em.HasComponent<PlayerColor>(goe.Entity))
            {
                var c = em.GetComponentData<PlayerColor>(goe.Entity);
                SetColor(c.Value);
            }
        }
        
        if (visible)
        {
            transform.position = edgePosition - offset;
        }
        // While paused, the ring keeps its last direction.
        if(Time.timeScale != 1) return;

        var dir = ((Vector2) transform.position - (Vector2) target.position).normalized;
        // dir points from the target to the marker, so -dir turns the ring's up axis toward the
        // target.
        ringTransform.localRotation = Quaternion.LookRotation(Vector3.forward, -dir);
    }

    private float remap(float value, float inLow, float inHigh, float outLow, float outHigh)
    {
        // Input is clamped first: remap01(7, 0, 5) gives 1 and remap01(2, 0, 5) gives 0.4.
        value = Mathf.Clamp(value, inLow, inHigh);
        return outLow + (outHigh - outLow) * ((value - inLow) / (inHigh - inLow));
    }

    public float remap01(float value, float inLow, float inHigh)
    {
        return remap(value, inLow, inHigh, 0, 1);
    }
}
