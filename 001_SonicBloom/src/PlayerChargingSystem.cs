using Unity.Entities;
using UnityEngine;

/// <summary>
/// Charging events are triggered by button presses, and easily prone to user interruption. For example, 
/// a player might be walking around, and change their mind and want to punch rather than special. They can
/// press their attack button to begin punching, and charing in the direction they're moving. Charging systems
/// use the PlayerInput component and the current Time.time to affect various components that affect other systems.
/// </summary>
[UpdateInGroup(typeof(DashingGroup))]
public class PlayerChargingSystem : ComponentSystem
{
    [Inject] Data _data;
    [Inject] EntityManager em;

    // Any per player entity that has any of these, it's excluded from the query (example:SubtractiveComponent<IsExhaustedComponent>)
    struct Data
    {
        public readonly int Length;
        public EntityArray Entities;
        public ComponentDataArray<PlayerInput> PlayerInputs;
        public ComponentArray<Transform> Transforms;
        public SubtractiveComponent<Blocking> _blockers;
        public SubtractiveComponent<AttackCharging> _attack;
        public SubtractiveComponent<SpecialCharging> _special;
        public SubtractiveComponent<Exhausted> _exhausteds;
        public SubtractiveComponent<Staggered> _staggered;
        public SubtractiveComponent<Grabbing> _grabbers;
    }

    protected override void OnUpdate()
    {
        // Every state started this frame shares one timestamp.
        float timer = Time.time;

        for (int i = 0; i < _data.Length; i++)
        {
            // Attack takes priority over special, and special over block, so each player gets at
            // most one new state per frame.
            if (
                _data.PlayerInputs[i].attackButtonState.state == PlayerInput.ButtonState.State.Pressed ||
                _data.PlayerInputs[i].attackButtonState.state == PlayerInput.ButtonState.State.Held
            )
            {
                // Adds are deferred through PostUpdateCommands because structural changes during
                // the loop would invalidate the injected arrays.
                PostUpdateCommands.AddComponent(
                    _data.Entities[i],
                    new AttackCharging { StartedAt = timer }
                );
            }
            else if (
                _data.PlayerInputs[i].specialButtonState.state == PlayerInput.ButtonState.State.Pressed ||
                _data.PlayerInputs[i].specialButtonState.state == PlayerInput.ButtonState.State.Held
            )
            {
                PostUpdateCommands.AddComponent(
                    _data.Entities[i],
                    new SpecialCharging { StartedAt = timer }
                );
            }
            else if (
                _data.PlayerInputs[i].blockButtonState.state == PlayerInput.ButtonState.State.Pressed ||
                _data.PlayerInputs[i].blockButtonState.state == PlayerInput.ButtonState.State.Held
            )
            {
                // Only the first frame of a block press starts a grab. A held block button blocks
                // instead, but only once the entity no longer has Grabbing, because Grabbing keeps
                // it out of the query.
                if (_data.PlayerInputs[i].blockButtonState.state == PlayerInput.ButtonState.State.Pressed)
                {
                    PostUpdateCommands.AddComponent(
                        _data.Entities[i],
                        new Grabbing { TTL=Time.deltaTime * 4.0f }
                    );
                } else
                {
                    PostUpdateCommands.AddComponent(
                        _data.Entities[i],
                        new Blocking { StartedAt = timer }
                    );
                }
            }
        }
    }
}
