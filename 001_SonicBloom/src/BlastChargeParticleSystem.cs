/*
 * Drives a charge particle effect for each entity from its charge state. While SpecialCharging is
 * present, the emitter slides across the character according to how long the charge has run and
 * which way the sprite faces, and it is started with emission on. Entities without
 * SpecialCharging, and entities that are dodge rolling, have their particles cleared and emission
 * turned off. The rolling loop runs last, so an entity that is both charging and rolling ends the
 * frame with emission off.
 */
using UnityEngine;
using Unity.Entities;
using Unity.Mathematics;

public class BlastChargeParticleSystem : ComponentSystem
{
    private struct ChargingFilter
    {
        public readonly int Length;
        public ComponentArray<AnimatorComponent> Animators;
        public ComponentArray<BlastChargeParticleComponent> ParticleSystems;
        public ComponentDataArray<SpecialCharging> Charges;
    }
    private struct NonChargingFilter
    {
        public readonly int Length;
        public ComponentArray<BlastChargeParticleComponent> ParticleSystems;
        public SubtractiveComponent<SpecialCharging> Charges;
    }
    private struct RollingChargers
    {
        public readonly int Length;
        public ComponentArray<BlastChargeParticleComponent> ParticleSystems;
        public ComponentDataArray<DodgeRolling> Rollers;
    }
    [Inject]
    private ChargingFilter _chargingFilter;
    [Inject]
    private RollingChargers _rollers;
    [Inject]
    private NonChargingFilter _nonChargingFilter;

    protected override void OnUpdate()
    {
        float now = Time.time;
        for (int i = 0; i < _chargingFilter.Length; i++)
        {
            // Seconds since the charge began, taken from the frame's Time.time.
            float chargeAmount = now - _chargingFilter.Charges[i].StartedAt;
            Vector3 pParticlesPos = _chargingFilter.ParticleSystems[i].pos;
            // Mathf.Lerp clamps its t to 0..1, so x sweeps from -0.4 to 0.4 only between 0.4 s and
            // 0.5 s of charge. For example, 0.45 s gives t = 0.5 and x = 0. The sign of the
            // sprite's x scale then mirrors the result, so a sprite with positive scale.x goes
            // from 0.4 to -0.4.
            pParticlesPos.x = Mathf.Lerp(-0.4f, 0.4f, (chargeAmount - 0.4f) * 10f) * -Mathf.Sign(_chargingFilter.Animators[i].anim.Sprite.scale.x);
            // The Vector3 is a struct copy, so the change only takes effect once it is written
            // back.
            _chargingFilter.ParticleSystems[i].pos = pParticlesPos;
            
            // Play is called only when the system is stopped, so a running effect keeps going
            // across frames.
            if (!_chargingFilter.ParticleSystems[i].ps.isPlaying)
            {
                _chargingFilter.ParticleSystems[i].ps.Play();
            }
            _chargingFilter.ParticleSystems[i].psEm.enabled = true;
        }
        for (int i = 0; i < _nonChargingFilter.Length; i++)
        {
            // Clear removes live particles at once rather than letting them fade out.
            _nonChargingFilter.ParticleSystems[i].ps.Clear();
            _nonChargingFilter.ParticleSystems[i].psEm.enabled = false;
        }
        for (int i = 0; i < _rollers.Length; i++)
        {
            // Rolling entities lose the effect even while charging, because this loop runs after
            // the charging loop.
            _rollers.ParticleSystems[i].ps.Clear();
            _rollers.ParticleSystems[i].psEm.enabled = false;
        }
    }
}
