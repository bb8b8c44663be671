/*
 * Each frame, after RigidbodyVelocitySystem, sets the horizontal velocity of grounded players from
 * their movement input and stops any downward velocity. It then copies the latest ground-check
 * normal into each entity's Grounded component.
 */
using UnityEngine;
using Unity.Entities;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;

[UpdateAfter(typeof(RigidbodyVelocitySystem))]
public class GroundedPlayerInputSystem : ComponentSystem
{
    struct Filter
    {
        public readonly int Length;
        public ComponentDataArray<PlayerInput> PlayerInputs;
        public ComponentDataArray<Position2D> Positions;
        public ComponentDataArray<Velocity> Velocities;
        public ComponentDataArray<GroundDistanceData> Distances;
        public ComponentDataArray<Grounded> Groundeds;

        /// <summary>
        /// Entities that have any of these state components are skipped, so only players free to
        /// walk are steered here.
        /// </summary>
        public SubtractiveComponent<Dashing> _Dashers;
        public SubtractiveComponent<Staggered> Staggers;
        public SubtractiveComponent<AttackCharging> _Chargers;
        public SubtractiveComponent<SpecialCharging> _Schargers;
        public SubtractiveComponent<AttackLanded> _landedAttack;
        public SubtractiveComponent<HitLocked> _locked;
        public SubtractiveComponent<Blasting> _Blasters;
        public SubtractiveComponent<Fireballing> _fb;
        public SubtractiveComponent<Jumping> _Jumpers;
        public SubtractiveComponent<WillJump> _preJump;
        public SubtractiveComponent<Exhausted> _Exhausteds;
        public SubtractiveComponent<Blocking> _blockers;
        public SubtractiveComponent<Teching> _techers;
    }

    struct GroundHeightMax {
        public readonly int Length;
        public ComponentDataArray<GroundDistanceData> Distances;
        public ComponentDataArray<Position2D> Positions;
        public SubtractiveComponent<Staggered> _staggers;
        public SubtractiveComponent<HitLocked> _locked;
        public SubtractiveComponent<Exhausted> _exhasuted;
        public ComponentArray<Transform> Transforms;
    }

    struct GroundNormalFilter
    {
        public readonly int Length;
        public ComponentDataArray<Grounded> Groundeds;
        public ComponentDataArray<GroundDistanceData> Checks;
        public SubtractiveComponent<AwaitingInput> PreSpawn;
    }


    [Inject] Filter _filter;
    [Inject] GroundHeightMax _toKeepAbove;
    [Inject] GroundNormalFilter _toUpdate;

    protected override void OnUpdate()
    {
        float delta       = Time.deltaTime;
        float currentTime = Time.time;
        for (int i = 0; i < _filter.Length; i++)
        {
            Velocity current = _filter.Velocities[i];
            //MOVEMENT STUFF
            Vector2 cur = _filter.Positions[i].Value;
            Vector2 movement = Vector2.zero;
            // A hard landing locks out input: when impactSpeed is -5 or lower, movement stays zero
            // until 0.325 seconds after LandedAt. For example, landing at -8 when the time is 2.0
            // ignores input until 2.325.
            if (_filter.Groundeds[i].impactSpeed > -5f || currentTime - _filter.Groundeds[i].LandedAt >= 0.325f) {
                movement = _filter.PlayerInputs[i].movement;
            }
            movement.y = 0f;

            if (Mathf.Abs(movement.x) > 0)
            {
                // Eases toward ten times the stick value at rate delta*5. At 60 fps, with x at 0
                // and input 1, the new x is about 0.83.
                current.x = Mathf.Lerp(current.x, movement.x*10f, delta * 5f);
            }
            else
            {
                // With no horizontal input, speed halves each frame instead of dropping to zero at
                // once.
                current.x *= 0.5f;
            }

            Vector2 normal = _filter.Groundeds[i].normal;

            current.x = Mathf.Clamp(current.x, -10f, 10f);
        	// Upward velocity is kept, but downward velocity is removed while the player is
        	// grounded.
        	current.y = math.max(current.y, 0f);
            _filter.Velocities[i] = current;
        }

        for (int i = 0; i < _toKeepAbove.Length; i++)
        {
        }

        // This loop also covers grounded entities excluded from the steering loop, such as
        // staggered or dashing ones.
        for (int i = 0; i < _toUpdate.Length; i++) {
            Grounded ground = _toUpdate.Groundeds[i];
            ground.normal = _toUpdate.Checks[i].normal;
            _toUpdate.Groundeds[i] = ground;
        }
    }
}
