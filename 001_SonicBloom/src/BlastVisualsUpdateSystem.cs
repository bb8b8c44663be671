/*
 * Updates every blast that is neither battling nor hit-locked, once per frame. It advances the
 * blast's lifetime and reads the hit stored by BlastVisuals.FixedUpdate. From that hit it sets the
 * beam length, collider, line points and particle emission. It queues a fireball hit when the beam
 * touches an entity and a ground hit when it touches plain geometry, throttled by destroyTimer to
 * one every 0.15 s. Queued spawns are issued through GroundHitSpawnSystem only after the loop.
 */
using System.Collections.Generic;
using UnityEngine;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
public class BlastVisualsUpdateSystem : ComponentSystem
{
    private struct Filter
    {
        public readonly int Length;
        public EntityArray Entities;
        public ComponentArray<BlastVisuals> BlastVisuals;
        public ComponentDataArray<PlayerBlast> Players;
        public SubtractiveComponent<BlastBattling> Battlers;
        public ComponentArray<Transform> Transforms;
        public SubtractiveComponent<HitLocked> Locked;
    }
    private struct BattlingFilter
    {
        public readonly int Length;
        public EntityArray Entities;
        public ComponentArray<BlastVisuals> BlastVisuals;
        public ComponentArray<Transform> Transforms;
        public ComponentDataArray<BlastBattling> Battlers;
    }
    [Inject]
    Filter _data;
    [Inject]
    BattlingFilter _battlers;
    protected override void OnUpdate()
    {
        float now = Time.time;
        List<BlastSpawnData> fireballToSpawns = new List<BlastSpawnData>();
        List<GroundHitSpawnData> groundHitsToSpawn = new List<GroundHitSpawnData>();
        List<BlastBattling> battlingUpdates = new List<BlastBattling>();

        for (int i = 0; i < _data.Length; i++)
        {
            Transform transform = _data.Transforms[i];
            BlastVisuals blastVisuals = _data.BlastVisuals[i];
            PlayerBlast pb = _data.Players[i];
            // Converts the blast's float4 color into a UnityEngine Color for the spawn data.
            Color c = new Color(pb.color.x, pb.color.y, pb.color.z, pb.color.w);
            blastVisuals.TimeAlive += Time.deltaTime;

            RaycastHit2D raycastHit = blastVisuals.raycastHit;
            blastVisuals.ScrollUV();
            if (raycastHit.collider != null)
            {
                // The hit distance becomes a fraction of 40 units; a hit at 20 units gives dist
                // 0.5.
                blastVisuals.dist = raycastHit.distance / 40f;
                blastVisuals.BlastHit.up = raycastHit.normal;
                // A GameObjectEntity on the hit collider marks an entity target; anything else
                // counts as ground.
                GameObjectEntity goe = raycastHit.collider.GetComponent<GameObjectEntity>();
                if (goe != null)
                {
                    // Switching to a new target resets the timer, so the first hit on it spawns at
                    // once.
                    if (blastVisuals.lastHit != raycastHit.collider.gameObject)
                    {
                        blastVisuals.lastHit = raycastHit.collider.gameObject;
                        blastVisuals.destroyTimer = 0f;
                    }
                }
                else
                {
                    // A landDistance under 40 enables the ground-hit branch further down, and
                    // clearing lastHit keeps the fireball branch out.
                    blastVisuals.landDistance = raycastHit.distance;
                    blastVisuals.lastHit = null;
                    blastVisuals.BlastHit.position = raycastHit.point;
                }
                // mod stays 1, so each fireball hit carries 40 damage.
                float mod = 1f;
                if (blastVisuals.lastHit != null && blastVisuals.destroyTimer <= 0f)
                {
                    blastVisuals.BlastHit.position = raycastHit.point;
                    blastVisuals.destroyTimer = 0.15f;
                    BlastSpawnData bsd = new BlastSpawnData()
                    {
                        position = raycastHit.point,
                        direction = -transform.up,
                        color = c,
                        Damage = 40f * mod,
                        parent = _data.Players[i].parent,
                        duration = 1.5f
                    };
                    fireballToSpawns.Add(bsd);
                }
            }
            else
            {
                // On a miss, a landDistance of 40 shuts off the ground branch, and the beam grows
                // with TimeAlive, reaching full length at 0.5 s.
                blastVisuals.landDistance = 40;
                blastVisuals.lastHit = null;
                blastVisuals.BlastHit.up = -transform.up;
                blastVisuals.dist = math.clamp(blastVisuals.TimeAlive * 2f, 0f, 1f);
            }
            // The particles go to the tip from the previous frame's points, because the positions
            // are recomputed below.
            blastVisuals.blastPs.transform.position = blastVisuals.mainPositions[9];

            // The collider is 40 × max(dist, 0.1) long and offset to start at the base; dist 0.5
            // gives size 20 and offset 9.5.
            blastVisuals.collision.size = new Vector2(0.1f, math.max(blastVisuals.dist, 0.1f) * 40f);
            blastVisuals.collision.offset = new Vector2(0, math.max(blastVisuals.dist, 0.1f) * 20f - 0.5f);
            // The timer decreases every frame whether or not anything was hit.
            blastVisuals.destroyTimer -= Time.deltaTime;
            Vector3[] positions = blastVisuals.mainPositions;
            positions[0] = transform.position;
            for (int p = 1; p < positions.Length; p++)
            {
                float percentage = p / 9f;
                // Point p sits at p/9 of the beam length with a random sideways jitter of ±0.1;
                // point 9 lands at 40 × dist.
                positions[p] = transform.position + transform.right * Random.Range(-0.1f, 0.1f) + transform.up * 40f * (p / 9f) * blastVisuals.dist;
            }
            blastVisuals.mainPositions = positions;
            blastVisuals.main.SetPositions(positions);
            // The same array feeds the sub beam after the main beam takes it, with the root nudged
            // 0.25 units forward.
            positions[0] += transform.up * 0.25f;
            float hitDist = blastVisuals.dist;
            // Ground hits spawn only when the ray struck non-entity geometry within range and the
            // beam has length.
            if (blastVisuals.landDistance < 40f && blastVisuals.dist > 0f && blastVisuals.lastHit == null)
            {
                if (blastVisuals.destroyTimer <= 0f)
                {
                    blastVisuals.destroyTimer = 0.15f;
                    GroundHitSpawnData ghs = new GroundHitSpawnData()
                    {
                        position = blastVisuals.BlastHit.position,
                        strength = 1.5f,
                        Damage = 40f,
                        Originator = _data.Players[i].parent,
                        normal = -transform.up
                    };
                    groundHitsToSpawn.Add(ghs);
                }
                blastVisuals.psEm.enabled = true;
            }
            else
            {
                // Otherwise particles emit only while the beam is touching an entity.
                blastVisuals.psEm.enabled = blastVisuals.lastHit != null;
            }
            blastVisuals.sub.SetPositions(positions);
            // Width falls from 2 at dist 0 to a floor of 1 from dist 0.5 onward.
            blastVisuals.main.endWidth = math.max(1f - blastVisuals.dist, 0.5f) * 2f;
            blastVisuals.BlastHit.position = positions[9];
        }
        // Spawning happens after the loop so the filter arrays are not touched while spawns are
        // created.
        foreach (BlastSpawnData fsd in fireballToSpawns)
        {
            GroundHitSpawnSystem.SpawnFireballHit(fsd);
        }
        foreach (GroundHitSpawnData ghs in groundHitsToSpawn)
        {
            GroundHitSpawnSystem.SpawnGroundHit(ghs);
        }
    }
}
