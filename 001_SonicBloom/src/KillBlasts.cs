/*
 * Advances each small blast entity per frame: it ages and reshapes the blast's visuals,
 * circle-casts a short way ahead, and ends the blast on a hit or after three seconds. Hits on the
 * blast's parent entity, or on a sibling blast with the same parent, are ignored. Other hits queue
 * a ground-hit spawn, defer the entity's destruction through PostUpdateCommands and fade the
 * GameObject out. The queued spawns run only after the loop finishes.
 */
using System.Collections.Generic;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;
using static Unity.Mathematics.math;

public class KillBlasts : ComponentSystem
{
    struct Filter
    {
        public readonly int Length;
        public EntityArray Entities;
        public GameObjectArray GameObjects;
        public ComponentArray<SmallBlastVisuals> SmallBlasts;
        public ComponentDataArray<PlayerSmallBlast> BlastData;
        public ComponentDataArray<Velocity> Velocities;
       public ComponentDataArray<Position2D> Positions;
    }

    [Inject] private Filter _data;

   

    protected override void OnUpdate()
    {
        EntityManager manager=Unity.Entities.World.Active.GetOrCreateManager<EntityManager>();
        var toSpawn=new List<BlastSpawnData>();
        for (int i = 0; i < _data.Length; i++)
        {
            
            _data.SmallBlasts[i].TimeAlive += Time.deltaTime;
            _data.GameObjects[i].transform.right=(Vector2)_data.BlastData[i].direction;
            // Scale holds at 0.45 until TimeAlive reaches 1.25 s, then shrinks linearly, for
            // example to 0.225 at 2.5 s.
            _data.GameObjects[i].transform.localScale=Vector3.one*0.45f*math.clamp(1.5f - _data.SmallBlasts[i].TimeAlive/2.5f,0,1);
            // Core x scale is clamp(TimeAlive*15, 0.5, 1.5)*(size+0.4), and y is capped at 1
            // instead; at 0.05 s with size 1, both come to 1.05.
            _data.SmallBlasts[i].center.scale=new Vector3(Mathf.Clamp(_data.SmallBlasts[i].TimeAlive * 15f, 0.5f, 1.5f)*(_data.SmallBlasts[i].size+0.4f),Mathf.Clamp(_data.SmallBlasts[i].TimeAlive * 15f, 0.5f, 1f)*(_data.SmallBlasts[i].size+0.4f),1);
            
            // The cast reaches 1.5 times this frame's travel and tests only the collidesWith
            // layers.
            var hit = Physics2D.CircleCast((Vector2) _data.Positions[i].Value,0.2f, _data.BlastData[i].direction,
                _data.Velocities[i].asVector2().magnitude * Time.deltaTime * 1.5f, (int) _data.SmallBlasts[i].collidesWith);
            if (hit.collider != null)
            {
                GameObjectEntity e;
                if ((e = hit.collider.gameObject.GetComponent<GameObjectEntity>())!=null && manager.Exists(e.Entity))
                {
                   
                    // On its own parent the blast just flies on untouched this frame.
                    if (e.Entity == _data.BlastData[i].parent)
                        continue;

                    if (manager.HasComponent<PlayerSmallBlast>(e.Entity))
                    {
                        if (manager.GetComponentData<PlayerSmallBlast>(e.Entity).parent ==
                            _data.BlastData[i].parent)
                            continue;
                    }

                }

                 // Any other collider ends the blast, even one without a GameObjectEntity; the hit
                 // effect faces back along the blast's path.
                 toSpawn.Add(new BlastSpawnData
                    {position = hit.point,
                        color = _data.SmallBlasts[i].desatColor,
                        direction = -(Vector2)_data.BlastData[i].direction,
                        parent = _data.BlastData[i].parent,duration = _data.SmallBlasts[i].size,Damage = 30 });
                    PostUpdateCommands.DestroyEntity(_data.Entities[i]);
                    _data.GameObjects[i].GetComponent<Collider2D>().enabled = false;
                    _data.SmallBlasts[i].SetColor(Color.clear);
                    // The center is cleared separately because SetColor rebuilds its color from
                    // hue, saturation and value, so the clear alpha is lost.
                    _data.SmallBlasts[i].center.color = Color.clear;
                    GameObject.Destroy(_data.GameObjects[i],0.5f);
            }else if (_data.SmallBlasts[i].TimeAlive > 3)
            {
                   PostUpdateCommands.DestroyEntity(_data.Entities[i]);
                GameObject.Destroy(_data.GameObjects[i],Time.deltaTime);
            }
            
        }

        foreach (var data in toSpawn)
        {
            GroundHitSpawnSystem.SpawnFireballHit(data);
        }
    }
}
