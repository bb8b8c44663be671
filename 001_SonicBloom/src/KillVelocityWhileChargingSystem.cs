/*
 * Slows players while they charge an attack or block. Attack chargers lose 10% of their velocity
 * every frame, a frame-rate dependent rate. Blockers are eased toward zero velocity by a
 * deltaTime-scaled lerp.
 */
using Unity.Entities;
using UnityEngine;

public class KillVelocityWhileChargingSystem : ComponentSystem
{
    struct Filter
    {
        public readonly int Length;
        public ComponentDataArray<Velocity> Velocities;
        public ComponentDataArray<AttackCharging> Charges;
    }

    struct BlockingFilter
    {
        public readonly int Length;
        public ComponentDataArray<Velocity> Velocities;
        public ComponentDataArray<Blocking> Blockers;
    }

    [Inject]
    private Filter _data;

    [Inject]
    private BlockingFilter _blockers;

    protected override void OnUpdate()
    {
        for(int i = 0; i < _data.Length; i++)
        {
            var vel = _data.Velocities[i];
            // After 10 frames the speed is about 0.35 of its start value (0.9^10).
            vel.x *= .9f;
            vel.y *= .9f;
            _data.Velocities[i] = vel;
        }

        for (int i = 0; i < _blockers.Length; i++)
        {
            var vel = _blockers.Velocities[i].asVector2();
            // At 60 fps the factor is about 0.05, so velocity (4, 0) becomes (3.8, 0).
            vel = Vector2.Lerp(vel, Vector2.zero, Time.deltaTime*3f);
            _blockers.Velocities[i] = new Velocity(vel);
        }
    }
}
