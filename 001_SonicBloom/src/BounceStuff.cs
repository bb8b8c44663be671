/*
 * For each bouncer, goes through the contacts BouncePlayer gathered and reflects the velocity of
 * any live entity with Velocity that is moving against the bouncer's Direction or is staggered.
 * The new velocity is scaled by Restitution. Each counted contact also raises the object's
 * oscillation intensity.
 */
using System.Collections.Generic;
using UnityEngine;
using Unity.Entities;
using Unity.Mathematics;

/// <summary>
/// Runs before RigidbodyVelocitySystem so the reflected velocity is in place before that system
/// runs.
/// </summary>
[UpdateBefore(typeof(RigidbodyVelocitySystem))]
public class BounceStuff : ComponentSystem
{
    private struct Filter
    {
        public readonly int Length;
        public EntityArray Entities;
        public readonly ComponentArray<BouncePlayer> Bouncers;
        public readonly GameObjectArray GameObjects;
        public ComponentArray<OscillateOnCollision> Oscillators;
    }
    [Inject]
    private Filter _toCheck;
    [Inject]
    private EntityManager em;


    protected override void OnUpdate()
    {
        List<Vector2> deflectionVectorsForMtps = new List<Vector2>();
        List<GroundHitSpawnData> groundHitsToSpawn = new List<GroundHitSpawnData>();
        for (int i = 0; i < _toCheck.Length; i++)
        {
            BouncePlayer bouncer = _toCheck.Bouncers[i];
            OscillateOnCollision osc = _toCheck.Oscillators[i];
            Collider2D bounceCol = bouncer.col;
            // Skips bouncers whose Start has not yet cached a collider.
            if (bounceCol == null){continue;}
            foreach (Collider2D c in bouncer.Contacts)
            {
                if (c == null) { continue; }
                GameObjectEntity goe = c.GetComponent<GameObjectEntity>();
                // Both the bouncer entity and the touched entity must still exist before any
                // component access.
                if (em.Exists(_toCheck.Entities[i]) && goe != null && em.Exists(goe.Entity))
                {
                    if (em.HasComponent<Velocity>(goe.Entity))//Update Velocity
                    {
                        if (em.HasComponent<Grounded>(goe.Entity))
                        {
                            Grounded g = em.GetComponentData<Grounded>(goe.Entity);
                            // Grounded entities count only during the frame they landed; after
                            // that, standing on the bouncer does nothing.
                            if ((Time.time - g.LandedAt) >= Time.deltaTime)
                            {
                                continue;
                            }
                        }
                        // Each counted contact adds 0.5 to the intensity, capped at 1.
                        osc.Intensity = math.clamp(osc.Intensity + 0.5f,0f,1f);
                        if (bouncer.skipExhausted && em.HasComponent<Exhausted>(goe.Entity))
                        {
                            continue;
                        }
                        Vector2 v = em.GetComponentData<Velocity>(goe.Entity).asVector2();
                        // Reflection happens only when moving into the surface (negative dot) or
                        // when staggered. For example, v (0, -5), Direction (0, 1) and Restitution
                        // 0.8 give (0, 5) × 0.8 = (0, 4).
                        if (Vector2.Dot(v.normalized, bouncer.Direction) < 0f || em.HasComponent<Staggered>(goe.Entity))
                        {
                            v = Vector2.Reflect(v, bouncer.Direction) * bouncer.Restitution;
                            // PostUpdateCommands defers the write until after OnUpdate finishes.
                            PostUpdateCommands.SetComponent<Velocity>(goe.Entity, new Velocity(v));
                        }
                    }
                }
            }
        }
    }
}
