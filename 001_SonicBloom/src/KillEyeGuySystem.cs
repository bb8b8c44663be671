/*
 * Each update, this ECS system manages EyeGuy enemies. It kills those whose stamina is zero or
 * less, steers flying ones toward a bobbing point, kills staggered ones whose next move would
 * reach ground, and re-adds Flying to idle ones. Entity removal and component adds go through
 * PostUpdateCommands, and GameObjects are destroyed after twice the frame's delta time. Death
 * effects are collected in a list and spawned only after all loops. The killedEntities list keeps
 * the ground check from killing an entity the stamina check already killed.
 */
using System.Collections.Generic;
using UnityEngine;
using Unity.Entities;

public class KillEyeGuySystem : ComponentSystem {
    /// <summary>
    /// Matches EyeGuys that have none of Flying, Staggered or Exhausted; the last loop gives them
    /// Flying again.
    /// </summary>
    struct NonFlyingNonStagger {
        public readonly int Length;
        public EntityArray Entities;
        public readonly ComponentArray<EnemyAI> AI;
        public readonly ComponentArray<EyeGuy> EyeGuyAI;
        public readonly SubtractiveComponent<Flying> NonFlying;
        public readonly SubtractiveComponent<Staggered> NonStaggered;
        public readonly SubtractiveComponent<Exhausted> NonExhausted;
    }

    struct Filter {
        public readonly int Length;
        public EntityArray Entities;
        public GameObjectArray GameObjects;
        public ComponentArray<EnemyAI> AI;
        public readonly ComponentArray<EyeGuy> EyeGuyAI;
        public ComponentDataArray<Stamina> Staminas;
        public ComponentDataArray<Position2D> Positions;
    }

    [Inject] NonFlyingNonStagger _toRefly;
    [Inject] Filter _data;

    /// <summary>
    /// Only flying EyeGuys that are not hit-locked, staggered, or marked AttackLanded or
    /// ThrowLanded are steered.
    /// </summary>
    struct NormalEyeGuyFilter {
        public readonly int Length;
        public ComponentArray<EnemyAI> Enemy;
        public readonly ComponentArray<EyeGuy> EyeGuyAI;
        public ComponentDataArray<Flying> Flying;
        public ComponentDataArray<Position2D> Positions;
        public ComponentDataArray<Velocity> Velocities;
        public SubtractiveComponent<HitLocked> Locked;
        public SubtractiveComponent<Staggered> NonStaggered;
        public SubtractiveComponent<AttackLanded> _al;
        public SubtractiveComponent<ThrowLanded> _tl;
    }

    [Inject] NormalEyeGuyFilter _normalData;

    /// <summary>
    /// Staggered EyeGuys, tested each update for an imminent ground hit.
    /// </summary>
    struct KillGroundedEyeGuy {
        public readonly int Length;
        public EntityArray Entities;
        public GameObjectArray GameObjects;
        public ComponentArray<EnemyAI> AI;
        public readonly ComponentArray<EyeGuy> EyeGuyAI;
        public ComponentDataArray<Velocity> Velocities;
        public ComponentDataArray<Position2D> Positions;
        public ComponentDataArray<Staggered> Staggered;
    }

    [Inject] KillGroundedEyeGuy _toKill;

    protected override void OnUpdate () {
        List<EyeGuyDeathSpawnData> newDeathSpawnData = new List<EyeGuyDeathSpawnData>();
        List<Entity> killedEntities = new List<Entity>();

        //kill EyeGuys whose stamina has run out
        for (int i = 0; i < _data.Length; i++) {
            Stamina stamina = _data.Staminas[i];
            if (!killedEntities.Contains(_data.Entities[i])) {
                if (
                    stamina.currentStamina <= 0f
                ) {
                    // Destruction is queued in the command buffer because structural changes
                    // during iteration would invalidate the injected arrays.
                    PostUpdateCommands.DestroyEntity(_data.Entities[i]);
                    Object.Destroy(_data.GameObjects[i], Time.deltaTime * 2);

                    var deathSpawnData = new EyeGuyDeathSpawnData();
                    deathSpawnData.normal = Vector3.up;
                    deathSpawnData.position = (Vector2)_data.Positions[i].Value;
                    deathSpawnData.strength = 1f;
                    newDeathSpawnData.Add(deathSpawnData);
                    killedEntities.Add(_data.Entities[i]);
                }
            }
        }

        for (int i = 0; i < _normalData.Length; i++) {
            var velocity = _normalData.Velocities[i];
            var position = _normalData.Positions[i];
            // The target bobs vertically by sin(time*5)*2, so it swings between 2 units below and
            // 2 above desiredLocation.
            var eyePosition = _normalData.Flying[i].desiredLocation + ((Vector2.up * Mathf.Sin(Time.time * 5f)) * 2f);
            // Subtracting 0.5 makes the eye aim to stop half a unit short, e.g. a distance of 3
            // gives a speed cap of 2.5.
            float distanceToMove = Vector2.Distance((Vector2)position.Value, eyePosition) - 0.5f;
            Vector2 directionToMove = (eyePosition - (Vector2)position.Value).normalized;
            // A unit step toward the target is added to the current velocity, and the result is
            // capped at distanceToMove so speed drops near the target. For example, (1,0) plus
            // (0,1) has length about 1.41, which a cap of 0.8 cuts down.
            _normalData.Velocities[i] = new Velocity(Vector2.ClampMagnitude(velocity.asVector2() + directionToMove, distanceToMove));
        }

        //destroy EyeGuys if they are about to hit a ground layer
        for (int i = 0; i < _toKill.Length; i++) {
            // Skipping these prevents a second destroy and a second death effect.
            if (killedEntities.Contains(_toKill.Entities[i])) continue;

            var norm = _toKill.Velocities[i].asVector2().normalized;
            // The ray starts one unit ahead along the motion and covers 1.5 fixed steps of travel.
            // For example, speed 10, fixedDeltaTime 0.02 and timeScale 1 give length 0.3.
            RaycastHit2D hit = Physics2D.Raycast(
                (Vector2)_toKill.Positions[i].Value + norm,
                norm,
                _toKill.Velocities[i].asVector2().magnitude * Time.fixedDeltaTime * Time.timeScale * 1.5f,
                CRBootstrap.Settings.groundMask
            );

            if(hit.collider == null) continue;

            PostUpdateCommands.DestroyEntity(_toKill.Entities[i]);
            Object.Destroy(_toKill.GameObjects[i], Time.deltaTime * 2);
            var deathSpawnData = new EyeGuyDeathSpawnData();
            deathSpawnData.normal = Vector3.up;
            // The effect appears where the ray met the ground, not at the entity.
            deathSpawnData.position = hit.point;
            deathSpawnData.strength = 1f;
            newDeathSpawnData.Add(deathSpawnData);
        }

        for (int i = 0; i < _toRefly.Length; i++) {
            PostUpdateCommands.AddComponent(_toRefly.Entities[i], new Flying {
                desiredLocation = _toRefly.AI[i].desiredPosition
            });
        }

        foreach (var deathData in newDeathSpawnData) {
            EyeGuyDeathSpawn.Spawn(deathData);
        }
    }
}
