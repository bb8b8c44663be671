/*
 * Sets dust effects from entity state each frame through three injected filters: grounded entities
 * with input and no AwaitingInput burst on landing and get a run rate, grounded WillJump entities
 * burst 50 particles, and entities without Grounded get rate 0. An entity that matches both
 * grounded filters is handled by both loops in the same frame.
 */
using UnityEngine;
using Unity.Entities;
using Unity.Mathematics;

public class DustParticleSystem : ComponentSystem {
    private struct GroundedFilter {
        public readonly int Length;
        public ComponentArray<DustParticleComponent> Particles;
        public ComponentDataArray<PlayerInput> Input;
        public ComponentDataArray<Grounded> Groundeds;
        public SubtractiveComponent<AwaitingInput> PreSpawn;
    }
    private struct WillJumpGroundedFilter {
        public readonly int Length;
        public ComponentArray<DustParticleComponent> Particles;
        public ComponentDataArray<WillJump> AboutToJump;
        public ComponentDataArray<Grounded> Groundeds;
        public SubtractiveComponent<AwaitingInput> PreSpawn;
    }
    private struct UnGroundedFilter {
        public readonly int Length;
        public ComponentArray<DustParticleComponent> Particles;
        public SubtractiveComponent<Grounded> Groundeds;
    }
    [Inject] private WillJumpGroundedFilter _willJump;
    [Inject] private GroundedFilter _grounded;
    [Inject] private UnGroundedFilter _ungrounded;

    protected override void OnUpdate() {
        var time = Time.time;
        for (int i = 0; i < _grounded.Length; i++) {
            var rate = 0;
            // A landing counts as fresh within two frame durations: at deltaTime 0.02 the
            // 10-particle burst fires while Time.time − LandedAt ≤ 0.04, so it can fire on more
            // than one frame.
            if (time - _grounded.Groundeds[i].LandedAt <= Time.deltaTime * 2f) {
                _grounded.Particles[i].ps.Emit(10);
            }

            var input = _grounded.Input[i];
            // Any nonzero horizontal input gives rate 4; no input leaves it at 0.
            if (Mathf.Abs(input.movement.x) > Mathf.Epsilon) rate = 4;
            _grounded.Particles[i].rate = rate;
        }
        for (int i = 0; i < _willJump.Length; i++) {
            _willJump.Particles[i].ps.Emit(50);
        }
        for (int i = 0; i < _ungrounded.Length; i++) {
            _ungrounded.Particles[i].rate = 0;
        }
    }
}
