/*
 * Moves each flying respawn capsule by sweeping a circle along its velocity every frame while
 * spinning its transform. The injected filter selects capsules that do not yet have
 * ReadyForRespawn. A floor hit within this frame's travel queues a large ground hit, pins the
 * capsule at the hit, zeroes its velocity and tags it ReadyForRespawn, so later frames skip it.
 * Any other hit in range queues a damaging blast. Components are added through PostUpdateCommands,
 * and the queued effects are spawned only after every capsule has been processed.
 */
using System.Collections.Generic;
using Unity.Collections;
using Unity.Entities;
using UnityEngine;

public class RespawnCapsuleSystem : ComponentSystem {
    struct Filter {
        public readonly int                          Length;
        public GameObjectArray                       GameObjects;
        public EntityArray                           Entities;
        public ComponentDataArray<Position2D>        Positions;
        public ComponentDataArray<Velocity>          Velocities;
        public ComponentArray<Transform>             Transforms;
        public ComponentDataArray<GroundDistanceData> Groundeds;
        public ComponentArray<RespawnCapsuleComponent> Respawns;
        public SubtractiveComponent<ReadyForRespawn> _notReady;
    }

    [Inject]
    private Filter _data;

    protected override void OnUpdate() {

        List<BlastSpawnData> blastsToSpawn = new List<BlastSpawnData>();
        List<GroundHitSpawnData> hitsToSpawn = new List<GroundHitSpawnData>();

        var settings = CRBootstrap.Settings;

        // Combining both masks lets one cast detect floor and players.
        int layermask = (int)settings.groundMask | (int)settings.playerMask;

        // Length is the count of matching entities, and all the filter arrays are indexed in step
        // with it.
        for (int i = 0; i < _data.Length; i++) {
            Vector2 vel = _data.Velocities[i].asVector2();

            EntityManager em = World.Active.GetOrCreateManager<EntityManager>();

            // 3600 degrees per second is ten turns a second; at a deltaTime of 0.02 that is 72
            // degrees per frame.
            _data.Transforms[i].Rotate(Vector3.up, 3600f*Time.deltaTime, Space.Self);

            // The radius-1 circle travels exactly this frame's distance: with a velocity of
            // (0,-30) and a deltaTime of 0.02, it sweeps 0.6 units downward.
            RaycastHit2D[] hits = Physics2D.CircleCastAll(_data.Positions[i].Value, 1f, vel.normalized, vel.magnitude*Time.deltaTime, layermask);
            // One lock per capsule, however many of this sweep's hits qualify.
            bool locked = em.HasComponent<HitLocked>(_data.Entities[i]);

            foreach (RaycastHit2D hit in hits) {
                if (hit.collider != null) {
                    // This threshold uses unscaled time at 90%, whereas the range check below uses
                    // scaled time.
                    if (hit.distance >= vel.magnitude*Time.unscaledDeltaTime*0.9f && !locked ) {
                        locked = true;
                        PostUpdateCommands.AddComponent<HitLocked>( _data.Entities[i], new HitLocked{ TTL = 0.5f, Scale = 0.5f } );
                    }
                
                    // Only hits within this frame's scaled travel produce effects.
                    if (hit.distance <= vel.magnitude*Time.deltaTime) {
                        if (hit.collider.gameObject.layer == LayerMask.NameToLayer("floor")) {
                        
                            var hitData = new GroundHitSpawnData 
                            {
                                position = hit.point + vel*Time.deltaTime*0.5f,
                                normal = -vel.normalized,
                                strength = 3.0f
                            };

                            hitsToSpawn.Add(hitData);

                            // vel holds the velocity from before the reset, so the capsule is
                            // placed one frame's travel beyond the hit point and then stopped.
                            _data.Positions[i] = new Position2D { Value = hit.point + vel*Time.deltaTime };
                            _data.Velocities[i] = new Velocity (new Vector2(0,0));
                            
                            PostUpdateCommands.AddComponent( _data.Entities[i], new ReadyForRespawn() );
                            // The capsule has landed and stopped, so the farther hits of this sweep
                            // are not reached.
                            break;

                        } else {

                            var blastData = new BlastSpawnData {
                                position = hit.point,
                                direction = -vel.normalized,
                                color = Color.white,
                                duration = 3.0f,
                                Damage = 180,
                            };

                            blastsToSpawn.Add(blastData);
                        }
                    }
                }
            }
        }

        // The effects are spawned only after the loop has finished with the filter arrays.
        foreach (var hit in hitsToSpawn) 
        {
            GroundHitSpawnSystem.SpawnLargeGroundHit(hit);
        }

        foreach (var blast in blastsToSpawn) 
        {
            GroundHitSpawnSystem.SpawnShipPlayerHit(blast);
        }

    }
}
