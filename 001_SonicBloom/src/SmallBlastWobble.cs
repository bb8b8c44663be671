/*
 * Rewrites each small blast's velocity every frame as a forward push plus a fast sideways
 * oscillation that damps out.
 */
using System;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Assertions;
using static Unity.Mathematics.math;
using Random = Unity.Mathematics.Random;

public class SmallBlastWobble : ComponentSystem
{
    struct Filter
    {
        public readonly int Length;
        public ComponentDataArray<Velocity> Velocities;
        public ComponentDataArray<PlayerSmallBlast> SmallBlasts;
        public ComponentArray<SmallBlastVisuals> Visuals;
    }

    [Inject] private Filter _data;

    protected override void OnUpdate()
    {
       float t=Time.time;
        
        for (int i = 0; i < _data.Length; i++)
        {
            float elapsed = t - _data.SmallBlasts[i].startedAt;
            // Forward speed ramps up to 60 over the first 0.2 s of TimeAlive; at zero TimeAlive,
            // dir and its perpendicular are both zero.
            Vector2 dir = (Vector2)_data.SmallBlasts[i].direction * 60f * Mathf.Clamp01(_data.Visuals[i].TimeAlive * 5f);
            
            Vector2 perp = Vector2.Perpendicular(dir.normalized);
            // The wobble runs at about 25 Hz; its amplitude is 5 at the start, 2.5 at 0.25 s, and
            // stays at 0.5 from 0.45 s on.
            _data.Velocities[i] = new Velocity(dir+perp*Mathf.Cos(elapsed*5f*3.14f*10f)*(5f*math.clamp(1-(t-_data.SmallBlasts[i].startedAt)*2f,0.1f,1f)));
        }
    }
}
