/*
 * Slows players who are special charging by scaling both velocity axes by 0.9 on every frame, so
 * the slowdown per second depends on frame rate.
 */
using Unity.Entities;
using UnityEngine;

public class KillVelocityWhileSpecialChargingSystem : ComponentSystem
{
    struct Filter
    {
        public readonly int Length;
        public ComponentDataArray<Velocity> Velocities;
        public ComponentDataArray<SpecialCharging> Charges;
    }

    [Inject]
    private Filter _data;


    protected override void OnUpdate()
    {
        for (int i = 0; i < _data.Length; i++)
        {
            var vel = _data.Velocities[i];
            vel.x *= .9f;
            vel.y *= .9f;
            _data.Velocities[i] = vel;
        }
    }
}
