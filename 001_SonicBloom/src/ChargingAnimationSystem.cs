/*
 * Picks which animation clip to play each frame for players who are charging, blocking, grabbing
 * or dodge rolling. Each action has its own injected filter, and each filter's loop runs in turn
 * within one update. Filters use SubtractiveComponent to leave out entities that have a given
 * component. The two charge loops call Play only when the wanted clip is not already the current
 * one. The blocking, grabbing and dodge-roll loops call Play on every frame.
 */
using Unity.Entities;
using UnityEngine;


public class ChargingAnimationSystem : ComponentSystem
{
    /// <summary>
    /// Matches attack-charging players with an animator, transform and input that have none of
    /// Grounded, Blasting, Staggered or HitLocked, so only airborne chargers who are free to act.
    /// </summary>
    struct AttackChargingFilter
    {
        public readonly int Length;
        public ComponentDataArray<AttackCharging> Charges;
        public ComponentArray<AnimatorComponent> Animators;
        public ComponentArray<Transform> Transforms;
        public ComponentDataArray<PlayerInput> Inputs;
        public SubtractiveComponent<Grounded> Groundeds;
        public SubtractiveComponent<Blasting> _blasters;
        public SubtractiveComponent<Staggered> _staggered;
        public SubtractiveComponent<HitLocked> _locked;
    }

    /// <summary>
    /// Same shape as the attack filter, keyed on SpecialCharging, and it also leaves out entities
    /// that are DodgeRolling.
    /// </summary>
    struct SpecialChargingFilter
    {
        public readonly int Length;
        public ComponentDataArray<SpecialCharging> Charges;
        public ComponentArray<AnimatorComponent> Animators;
        public ComponentArray<Transform> Transforms;
        public ComponentDataArray<PlayerInput> Inputs;
        public SubtractiveComponent<Grounded> Groundeds;
        public SubtractiveComponent<Blasting> _blasters;
        public SubtractiveComponent<Staggered> _staggered;
        public SubtractiveComponent<HitLocked> _locked;
        public SubtractiveComponent<DodgeRolling> _rollers;
    }

    /// <summary>
    /// Grounded is not excluded here, so blockers match both on the ground and in the air unless
    /// they are Blasting or Staggered.
    /// </summary>
    struct BlockingFilter
    {
        public readonly int Length;
        public ComponentDataArray<Blocking> Blockers;
        public ComponentArray<AnimatorComponent> Animators;
        public SubtractiveComponent<Blasting> _blasters;
        public SubtractiveComponent<Staggered> _staggered;
        public ComponentArray<Transform> Transforms;
    }

    struct GrabbingFilter
    {
        public readonly int Length;
        public ComponentDataArray<Grabbing> Grabbers;
        public ComponentArray<AnimatorComponent> Animators;
        public SubtractiveComponent<HitLocked> _locked;
    }

    /// <summary>
    /// An entity must carry both Jumping and DodgeRolling to match.
    /// </summary>
    struct DodgeRollFilter
    {
        public readonly int Length;
        public ComponentDataArray<Jumping> Jumpers;
        public ComponentArray<Transform> Transforms;
        public ComponentDataArray<DodgeRolling> DodgeRollers;
        public ComponentArray<AnimatorComponent> Animators;
    }

    [Inject]
    private AttackChargingFilter _attackChargers;

    [Inject]
    private SpecialChargingFilter _specialChargers;

    [Inject]
    private BlockingFilter _blockers;

    [Inject]
    private GrabbingFilter _grabbers;

    [Inject]
    private DodgeRollFilter _dodgeRollers;

    protected override void OnUpdate()
    {
        // Sampled once so every special charger in this frame is timed against the same clock
        // value.
        var time = Time.time;

        for (int i = 0; i < _attackChargers.Length; i++)
        {
            var x = _attackChargers.Inputs[i].movement.x;
            var y = _attackChargers.Inputs[i].movement.y;

            var inputDir = _attackChargers.Inputs[i].movement;
            var facing = _attackChargers.Animators[i].Facing;
            inputDir.x *= facing;

            var inputAngle = Mathf.Atan2(facing * y, Mathf.Abs(x)) * Mathf.Rad2Deg;


            // The name check keeps Play from being called again on frames where Charge is already
            // the current clip.
            if (_attackChargers.Animators[i].anim.CurrentClip.name != "Charge")
            {
                _attackChargers.Animators[i].anim.Play("Charge");
            }



        }

        for(int i = 0; i < _blockers.Length; i++)
        {
            _blockers.Animators[i].anim.Play("Blocking");
            // Rotation is reset to identity every frame while blocking, so any tilt from other
            // systems is cleared.
            _blockers.Transforms[i].localRotation = Quaternion.identity;
        }

        for(int i = 0; i < _grabbers.Length; i++)
        {
            _grabbers.Animators[i].anim.Play("Grabbing");
        }

        for(int i = 0; i < _dodgeRollers.Length; i++)
        {
            _dodgeRollers.Animators[i].anim.Play("JumpPhase");
        }

        for (int i = 0; i < _specialChargers.Length; i++)
        {
            var x = _specialChargers.Inputs[i].movement.x;
            var y = _specialChargers.Inputs[i].movement.y;

            var inputDir = _specialChargers.Inputs[i].movement;
            var facing = _specialChargers.Animators[i].Facing;
            inputDir.x *= facing;
            var inputAngle = Mathf.Atan2(facing*y, Mathf.Abs(x)) * Mathf.Rad2Deg;
            // Special chargers are also forced upright each frame before their clip is chosen.
            _specialChargers.Transforms[i].localRotation = Quaternion.identity;

            // Seconds since the charge began. With StartedAt = 10.0, time 10.3 gives 0.3, which
            // plays PreBlastCharge; time 10.5 gives 0.5, which switches to BlastCharge.
            var deltaT = time - _specialChargers.Charges[i].StartedAt;
            if(deltaT >= .4f)
            {
                if (_specialChargers.Animators[i].anim.CurrentClip.name != "BlastCharge")
                {
                    _specialChargers.Animators[i].anim.Play("BlastCharge");
                }
            }
            else
            {
                if (_specialChargers.Animators[i].anim.CurrentClip.name != "PreBlastCharge")
                {
                    _specialChargers.Animators[i].anim.Play("PreBlastCharge");
                }
            }
        }
    }
}
