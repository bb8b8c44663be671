/*
 * Eases each blocking sphere's size toward a target. The target is 0.5 plus half the stamina
 * fraction while the entity has Blocking and is not hit-locked, and 0 otherwise.
 */
using System;
using Unity.Mathematics;
using UnityEngine;
using Unity.Entities;
using Object = UnityEngine.Object;

public class BlockingSphereAppearanceSystem : ComponentSystem
{
    private struct BlockingSphere
    {
        public readonly int Length;
        public EntityArray Entities;
        public ComponentArray<BlockingSphereComponent> Spheres;
        public ComponentDataArray<Stamina> Staminas;
    }

    [Inject] private EntityManager em;
    [Inject]
    BlockingSphere _data;
    protected override void OnUpdate()
    {
        for (int i = 0; i < _data.Length; i++)
        {
            bool blocking = em.HasComponent<Blocking>(_data.Entities[i]) && !em.HasComponent<HitLocked>(_data.Entities[i]);
            ComponentArray<BlockingSphereComponent> spheres = _data.Spheres;
            ComponentDataArray<Stamina> staminas = _data.Staminas;
            float currentSphereScale = spheres[i].size;
            float mod = blocking ? 1f : 0f;
            float speed = (blocking ? 10f : 50f);
            float staminaPerc = staminas[i].currentStamina / staminas[i].maxStamina;
            // Full stamina gives a target of 1 and half stamina gives 0.75. Lerping by deltaTime ×
            // 10 closes most of the gap within a fraction of a second.
            currentSphereScale = math.lerp(currentSphereScale, mod * (0.5f + staminaPerc * 0.5f), Time.deltaTime * 10f);
            // Clamping keeps the stored size within 0..1 before BlockingSphereComponent scales its
            // sprite with it.
            spheres[i].size = math.clamp(currentSphereScale, 0f, 1f);
        }
    }
}
