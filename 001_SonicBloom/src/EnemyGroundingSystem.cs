/*
 * Adjusts enemy motion and placement each frame. Grounded enemies have their fall speed capped and
 * their horizontal speed eased toward zero. Enemies hit by an attack are pushed a fixed 0.4 units
 * away from the hit. Enemies with a landed throw are snapped to the throw's landing point.
 */
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;
using static Unity.Mathematics.math;

public class EnemyGroundingSystem : ComponentSystem
{
    struct Filter
    {
        public readonly int Length;
        public EntityArray Entities;
        public ComponentArray<EnemyAI> Enemies;
        public ComponentDataArray<Velocity> Velocities;
        /// <summary>
        /// Although named like an exclusion, this is a ComponentDataArray, so Grounded is required,
        /// not left out.
        /// </summary>
        public ComponentDataArray<Grounded> _grounded;
    }

    struct AttackedPosition
    {
        public readonly int Length;
        public ComponentArray<EnemyAI> ToPlace;
        public ComponentArray<Rigidbody2D> Rigidbodies;
        public ComponentDataArray<AttackLanded> LandedAttacks;
        public ComponentDataArray<Position2D> Positions;
    }

    struct ThrownPosition
    {
        public readonly int Length;
        public ComponentArray<EnemyAI> ToPlace;
        public ComponentArray<Rigidbody2D> Rigidbodies;
        public ComponentDataArray<ThrowLanded> LandedAttacks;
        public ComponentDataArray<Position2D> Positions;
    }

    [Inject]
    private Filter _data;

    [Inject]
    private AttackedPosition _toAttackPlace;

    [Inject]
    private ThrownPosition _toThrowPlace;

    protected override void OnUpdate()
    {
        var time = Time.time;

        for (int i = 0; i < _data.Length; i++)
        {
            var vel = _data.Velocities[i];
            // Caps downward speed at -2; upward speed is left as is.
            vel.y = max(vel.y, -2f);
            // Frame-rate dependent decay. At 60 fps the factor is about 0.05, so an x speed of 10
            // becomes 9.5.
            vel.x = lerp(vel.x, 0f, Time.deltaTime * 3f);
            _data.Velocities[i] = vel;
        }

        for(int i = 0; i < _toAttackPlace.Length; i++)
        {
            var pos = _toAttackPlace.Positions[i].Value;
            // Moves the enemy 0.4 units along the normalized sum of (position minus hit point) and
            // the attack direction. If that sum is zero, normalizesafe returns the zero fallback
            // and the enemy does not move.
            pos +=  normalizesafe(pos - _toAttackPlace.LandedAttacks[i].point + (float2) _toAttackPlace.LandedAttacks[i].direction, math.float2(0,0))*.4f;
            _toAttackPlace.Positions[i] = new Position2D{Value = pos };
        }

        for(int i = 0; i < _toThrowPlace.Length; i++)
        {
            _toThrowPlace.Positions[i] = new Position2D{ Value = _toThrowPlace.LandedAttacks[i].point };
        }
    }
}
