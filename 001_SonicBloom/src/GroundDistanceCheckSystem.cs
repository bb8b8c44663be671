/*
 * Measures each entity's distance to the ground along its gravity direction and writes the result
 * back into its GroundDistanceData. The attribute orders this update before
 * PhyisicsSumulationSystem. It casts three parallel rays per entity and keeps the nearest
 * qualifying hit. If no ray hits, distance stays at Infinity, groundHeight at negative Infinity
 * and normal at zero.
 */
using Unity.Entities;
using UnityEngine;

[UpdateBefore(typeof(PhyisicsSumulationSystem))]
public class GroundDistanceCheckSystem : ComponentSystem
{
    struct Filter
    {
        public readonly int Length;
        public EntityArray Entities;
        public ComponentDataArray<GroundDistanceData> GroundChecks;
        public readonly ComponentDataArray<GravityDirection> GravityDirections;
        public readonly ComponentDataArray<Position2D> Positions;
    }

    [Inject]
    private Filter _data;

    protected override void OnUpdate()
    {
        var deltaTime = Time.deltaTime;
        var mask = CRBootstrap.Settings.groundMask;
        // One three-slot buffer is reused by every raycast in this update; only slot 0 is read
        // after each cast.
        var arr = new RaycastHit2D[3];
        for(var e = 0; e < _data.Length; e++)
        {
            Vector2 gravDir = _data.GravityDirections[e].Value;
            var groundable = _data.GroundChecks[e].groundableHeight;
            var pos = _data.Positions[e].Value;
            // Hits whose offset distance is more than 1000 are ignored.
            var minDistance = 1000f;
            var groundData = new GroundDistanceData {
                groundableHeight = _data.GroundChecks[e].groundableHeight,
                distance = Mathf.Infinity,
                groundHeight = Mathf.NegativeInfinity,
                normal = Vector2.zero
            };
            for (int i = 0; i < 3; i++)
            {
                // Ray origins are at x - 0.2, x and x + 0.2, each raised 0.5 in world y regardless
                // of gravity direction.
                var pt = new Vector2((pos.x - .2f) + .2f*i, pos.y + .5f);
                var hitCount = Physics2D.RaycastNonAlloc(pt, gravDir, arr, Mathf.Infinity, mask);
                var hitData = arr[0];
                // Subtracting 0.5 cancels the raised origin. Because of <=, an equally near later
                // ray replaces the earlier one.
                if (hitCount > 0 && hitData.collider != null && (hitData.distance - .5f) <= minDistance)
                {
                    minDistance = hitData.distance - .5f;
                    groundData.distance = minDistance;
                    groundData.groundHeight = hitData.point.y;
                    // The first accepted hit seeds the normal, so the Lerp below then blends it
                    // with itself.
                    if (groundData.normal == Vector2.zero)
                    {
                        groundData.normal = hitData.normal;
                    }
                    // Each later accepted hit is averaged half-and-half with the normal kept so
                    // far.
                    groundData.normal = Vector2.Lerp(hitData.normal, groundData.normal, .5f);
                }

            }

            _data.GroundChecks[e] = groundData;
        }
    }
}
