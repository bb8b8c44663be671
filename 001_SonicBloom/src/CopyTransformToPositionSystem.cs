/*
 * Gives a Position2D, taken from the Transform's world x and y, to each entity that has a
 * Transform but no Position2D yet. The component is added through PostUpdateCommands, so the
 * structural change waits until the loop over the injected arrays has finished. Once the component
 * is added, the entity no longer matches the filter.
 */
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;


public class CopyTransformToPositionSystem : ComponentSystem{
    struct Filter
    {
        public readonly int Length;
        public EntityArray Entities;
        public ComponentArray<Transform> Transforms;
        public SubtractiveComponent<Position2D> _pos;
    }

    [Inject]
    private Filter _data;

    protected override void OnUpdate()
    {
        for(int i = 0; i < _data.Length; i++)
        {
            Vector3 pos = _data.Transforms[i].position;
            PostUpdateCommands.AddComponent<Position2D>(_data.Entities[i], new Position2D { Value = new float2(pos.x, pos.y) });
        }
    }

}
