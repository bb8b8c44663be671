/*
 * Each update turns the overlaps that HurtsStuff colliders recorded into hits on entities. Every
 * contact is resolved to its entity. Each eligible entity gets an AttackLanded holding a hit
 * direction and is pushed 0.3 units along it, both through PostUpdateCommands so they apply after
 * the loop. A hurt effect and the bonk sound are queued per hit and spawned only after all hurters
 * are scanned.
 */
using System.Collections.Generic;
using UnityEngine;
using Unity.Entities;
using Unity.Collections;
using Unity.Mathematics;

public class HurtStuffSystem : ComponentSystem
{
    /// <summary>
    /// Injected matches; the arrays share indexing, so index idx in Entities, Positions and Hurt
    /// describes the same hurter.
    /// </summary>
    private struct Filter
    {
        public readonly int Length;
        public EntityArray Entities;
        public ComponentDataArray<Position2D> Positions;
        public ComponentArray<HurtsStuff> Hurt;
        public GameObjectArray GameObjects;
    }

    [Inject] private Filter _toCheck;
    [Inject] private EntityManager em;

    private struct HurtSpawnData
    {
        public Vector2 position;
        public HurtsStuff.SpawnType HurtSpawn;
    }

    protected override void OnUpdate()
    {
        // Entities seen this update. An entity is added before the eligibility test, so it is
        // considered only once per update even when several hurters or contacts touch it.
        List<Entity> check = new List<Entity>();
        List<HurtSpawnData> spawnInHurtPart = new List<HurtSpawnData>();
        List<GroundHitSpawnData> spawnInGroundHit = new List<GroundHitSpawnData>();
        List<PlayerAttackSpawnData> spawnInAttack = new List<PlayerAttackSpawnData>();

        for (int idx = 0; idx < _toCheck.Length; idx++)
        {
            var currHurter = _toCheck.Hurt[idx];
            if (currHurter.skipcheck) continue;
            for (int i = 0, l = currHurter.Contacts.Length; i < l; i++)
            {
                var contact = currHurter.Contacts[i];
                // Unfilled slots of the fixed eight-entry Contacts array are null.
                if (contact == null) continue;

                var gameObjectEntity = contact.GetComponent<GameObjectEntity>();


                if (gameObjectEntity == null || check.Contains(gameObjectEntity.Entity)) continue;
                check.Add(gameObjectEntity.Entity);

                // Only entities with Stamina and without Invincible, HitLocked or a pending
                // AttackLanded can be hit.
                if (em.HasComponent<Stamina>(gameObjectEntity.Entity) 
                    && !em.HasComponent<Invincible>(gameObjectEntity.Entity)
                    && !em.HasComponent<HitLocked>(gameObjectEntity.Entity)
                    && !em.HasComponent<AttackLanded>(gameObjectEntity.Entity))
                {
                    if (em.HasComponent<Staggered>(gameObjectEntity.Entity))
                    {
                        var staggered = em.GetComponentData<Staggered>(gameObjectEntity.Entity);

                        // Skip an entity staggered within two frame-times: at deltaTime 0.016 a
                        // hit 0.02 s ago (below 0.032) is skipped, one 0.05 s ago is not.
                        if (Time.time - staggered.LastHit < Time.deltaTime * 2)
                        {
                            continue;
                        }
                    }

                    var pos = em.GetComponentData<Position2D>(gameObjectEntity.Entity).Value;

                    var receiverVel = em.GetComponentData<Velocity>(gameObjectEntity.Entity).asVector2();

                    AttackLanded attackLanded = new AttackLanded()
                    {
                        attacker = _toCheck.Entities[idx],
                        HitAt = Time.time,
                        LastHit = Time.time
                    };
                    
                    // Direction from hurter toward receiver, nudged by the receiver's x velocity
                    // divided by 30. With the hurter at (0,0) and the receiver at (0,1) with vx
                    // 30, (0,-1) minus (1,0) is (-1,-1), which is negated and normalized to about
                    // (0.71,0.71).
                    var attackDir = -((Vector2)(_toCheck.Positions[idx].Value - pos) - Vector2.right * receiverVel.x / 30).normalized;
                    
                    if (currHurter.SingleDirection)
                    {
                        // Uses the hurter's own direction, blended 30% toward a random unit-circle
                        // point.
                        attackLanded.direction = Vector2.Lerp(currHurter.localHurtDirection(), Random.insideUnitCircle, .3f).normalized;
                    }
                    else
                    {
                        if (currHurter.reverseDir)
                        {
                            // reverseDir requires a PolygonCollider2D; with no vertices, attackDir
                            // keeps the velocity-based value.
                            var poly = (PolygonCollider2D) currHurter.col;
                            var closest = float.PositiveInfinity;
                            // The direction ends up pointing from the vertex nearest the receiver
                            // toward the receiver; the vertices are taken into world space first.
                            foreach (var localPoint in poly.points)
                            {
                                Vector2 point = poly.transform.TransformPoint(localPoint + poly.offset);
                                var distance = Vector2.Distance(point, pos);
                                
                                if(distance < closest)
                                {
                                    closest = distance;
                                    attackDir = -(point - (Vector2)pos).normalized;
                                }
                                
                                
                            }
                        }
                        
                        attackLanded.direction = attackDir;
                    }

                    // The receiver is moved 0.3 units along the hit direction from the contact's
                    // transform, and the hurt effect spawns at that new position.
                    pos = (Vector2) contact.transform.position + attackLanded.direction * .3f;
                    attackLanded.AttackStrength = currHurter.StaggerStrength;
                    attackLanded.point = (Vector2) contact.transform.position;
                    // These commands run after OnUpdate, so HasComponent<AttackLanded> above
                    // cannot see hits added in this loop; the check list prevents double hits
                    // instead.
                    PostUpdateCommands.AddComponent(gameObjectEntity.Entity, attackLanded);
                    PostUpdateCommands.SetComponent(gameObjectEntity.Entity, new Position2D()
                    {
                        Value = pos
                    });

                    var hitFX = new GroundHitSpawnData()
                    {
                        Damage = 0,
                        normal = Vector2.up,
                        Originator = default(Entity),
                        position = (Vector2) pos,
                        skipAttack = true,
                        strength = 1.5f
                    };

                    spawnInHurtPart.Add(new HurtSpawnData()
                    {
                        position = pos,
                        HurtSpawn = currHurter.HurtPrefab
                    });
                }
            }
        }

        foreach (var spawnFX in spawnInHurtPart)
        {
            var spawnHit = PrefabMethodFor(spawnFX.HurtSpawn);
            spawnHit(spawnFX.position, Quaternion.identity);
            
            CRBootstrap.Settings.PlayBonkSound();
        }

        foreach (var spawnFX in spawnInGroundHit)
        {
            GroundHitSpawnSystem.SpawnGroundHit(spawnFX);
        }

        foreach (var spawnAttack in spawnInAttack)
        {
            PlayerAttackSpawnSystem.Attack(spawnAttack);
        }
    }

    /// <summary>
    /// Fire and Blood map to GroundHitSpawnSystem spawners; any other value yields a function
    /// creating an empty GameObject.
    /// </summary>
    private System.Func<Vector3, Quaternion, GameObject> PrefabMethodFor(HurtsStuff.SpawnType spawnType)
    {
        switch (spawnType)
        {
            case HurtsStuff.SpawnType.Fire:
                return GroundHitSpawnSystem.SpawnFireHit;
            case HurtsStuff.SpawnType.Blood:
                return GroundHitSpawnSystem.SpawnOtherHit;
            default:
                return (p, r)=> new GameObject();
        }
        
    }
}
