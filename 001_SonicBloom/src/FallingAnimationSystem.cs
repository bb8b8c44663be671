/*
 * Chooses an airborne animation for players who are not grounded and are in none of the listed
 * action states. It also turns each transform so that its up axis points against that player's
 * gravity direction. The clip is picked from vertical speed measured along that up axis, together
 * with horizontal speed.
 */
using Unity.Entities;
using UnityEngine;

public class FallingAnimationSystem : ComponentSystem
{
    struct Filter
    {
        public readonly int Length;
        public readonly ComponentDataArray<PlayerInput> Inputs;
        public ComponentArray<Transform> Transforms;
        public ComponentArray<AnimatorComponent> Animators;
        public ComponentDataArray<GravityDirection> GravityDirections;
        public readonly ComponentDataArray<Velocity> Velocities;
        public SubtractiveComponent<Exhausted> _exhausteds;
        public SubtractiveComponent<Dashing> _dash;
        public SubtractiveComponent<AttackCharging> _charge;
        public SubtractiveComponent<SpecialCharging> _Scharge;
        public SubtractiveComponent<ShouldBlast> _shouldBlast;
        public SubtractiveComponent<Blasting> _blasting;
        public SubtractiveComponent<Fireballing> _fireballing;
        public SubtractiveComponent<Grounded> _grounded;
        public SubtractiveComponent<Staggered> _staggered;
        public SubtractiveComponent<Blocking> _blockers;
        public SubtractiveComponent<PlayerStaticAttack> _staticAttackers;
        public SubtractiveComponent<Teching> Techers;
        public SubtractiveComponent<DodgeRolling> _rollers;
        public SubtractiveComponent<Grabbing> _grabbers;
    }

    [Inject]
    private Filter _data;

    protected override void OnUpdate()
    {
        float deltaTime = Time.deltaTime;
        for(int i = 0; i < _data.Length; i++)
        {
            // Setting up first matters, because the next line reads up.y to measure vertical speed
            // relative to gravity.
            _data.Transforms[i].up = -(Vector2)_data.GravityDirections[i].Value;
            // Only the y part of up is used. With normal gravity, up.y = 1 and velocity.y = -5
            // give -5. With flipped gravity, up.y = -1, so velocity.y = 5 also gives -5 and counts
            // as falling.
            var yDelta = _data.Velocities[i].y*_data.Transforms[i].up.y;
            var xAbs = Mathf.Abs(_data.Velocities[i].x);
            if (yDelta >= 2f )
            {
                if(xAbs >= 3f)
                {
                    _data.Animators[i].anim.Play("FlyUpForward");
                }
                else
                {
                    _data.Animators[i].anim.Play("FlyUp");
                }
                
            }
            else if(yDelta <= -10f )
            {
                _data.Animators[i].anim.Play("FallFast");
            }

            else if( yDelta <= -2f )
            {
                if(xAbs >= 3f)
                {
                    _data.Animators[i].anim.Play("FlyDownForward");
                }
                else
                {
                    _data.Animators[i].anim.Play("FlyDown");
                }
                
            }

            else if(xAbs >= 2f)
            {
                _data.Animators[i].anim.Play("FlyForward");
            }

            else
            {
                _data.Animators[i].anim.Play("Idle");
            }
            
        }
    }
}
