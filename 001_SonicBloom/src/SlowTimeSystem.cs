/*
 * Runs hit-lock timers on unscaled time, so they expire in real time whatever the time scale. Each
 * frame it counts down HitLocked and removes expired locks, and lets a locked player's input bend
 * the stagger direction once the lock runs out. It also arms a short LaunchSoundDelay on staggered
 * entities whose lock expired, and plays the launch sound when that delay ends. Order matters:
 * removals queued in PostUpdateCommands apply only after OnUpdate. An expiring entity therefore
 * still matches the locked groups this frame and joins the sound group from the next frame.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;
using Random = Unity.Mathematics.Random;

public class SlowTimeSystem:ComponentSystem
{ 
    struct Locked
    {
        public readonly int Length;
        public EntityArray Entities;
        public GameObjectArray GameObjects;
        public ComponentDataArray<HitLocked> HitLocked;
    }

    struct SoundFilter
    {
        public readonly int Length;
        public EntityArray Entities;
        public ComponentDataArray<LaunchSoundDelay> ToPlay;
        public ComponentDataArray<Staggered> Staggers;
        public ComponentDataArray<Velocity> Velocities;
        public ComponentDataArray<Stamina> Staminas;
        public SubtractiveComponent<HitLocked> _stillLocked;
        public SubtractiveComponent<AttackLanded> _landed;
    }

    struct StaggeredLockedFilter
    {
        public readonly int Length;
        public EntityArray Entities;
        public ComponentDataArray<HitLocked> Locked;
        public ComponentDataArray<Staggered> Staggers;
        public ComponentDataArray<Velocity> Velocities;
        public SubtractiveComponent<AttackLanded> _landed;
    }
    
    struct DIFilter
    {
        public readonly int Length;
        public ComponentDataArray<HitLocked> HitLocked;
        public ComponentDataArray<PlayerInput> Inputs;
        public ComponentDataArray<Staggered> Staggers;
    }
    [Inject] private Locked _locked;
    [Inject] private SoundFilter _toSound;
    [Inject] private StaggeredLockedFilter _toAddSound;
    [Inject] private DIFilter _toInfluence;

    protected override void OnUpdate()
    {
        float deltaTime = Time.unscaledDeltaTime;
        EntityManager manager = World.Active.GetOrCreateManager<EntityManager>();

        for (int i = 0; i < _locked.Length; i++)
        {
            var locked = _locked.HitLocked[i];
            locked.TTL -= deltaTime;
            // The TTL is written back before the later loops read HitLocked, so they see this
            // frame's decremented value.
            _locked.HitLocked[i] = locked;
            if (locked.TTL <= 0)
            {
              PostUpdateCommands.RemoveComponent<HitLocked>(_locked.Entities[i]);
            }
        }

        for (int i = 0; i < _toInfluence.Length; i++)
        {
            if (_toInfluence.HitLocked[i].TTL > 0f)
                continue;
            
            var stagger = _toInfluence.Staggers[i];
            // Example: staggerDir (1,0) with movement (0,1) lerps to (0.8,0.2), which normalizes
            // to about (0.97,0.24).
            stagger.StartedAt = stagger.LastHit = Time.time;
            stagger.staggerDir =
                Vector2.Lerp(stagger.staggerDir, _toInfluence.Inputs[i].movement, 0.2f).normalized;
            _toInfluence.Staggers[i] = stagger;
        }
       

        for (int i = 0; i < _toAddSound.Length; i++)
        {
            
            if (_toAddSound.Locked[i].TTL <= 0f)
            {
      
                        // An existing delay is reset instead of being added again.
                        if (manager.HasComponent<LaunchSoundDelay>(_toAddSound.Entities[i]))
                        {
                            PostUpdateCommands.SetComponent(_toAddSound.Entities[i],new LaunchSoundDelay {TTL=0.05f});
                            continue;
                        }

                
                PostUpdateCommands.AddComponent(_toAddSound.Entities[i],new LaunchSoundDelay {TTL=0.05f});
            }
        }

        
        
        for (int i = 0; i < _toSound.Length; i++)
        {
            var launch = _toSound.ToPlay[i];
            launch.TTL -= deltaTime;
            if (launch.TTL <= 0f)
            {
                // If strength is below 10 or stamina is above zero, the component stays and its
                // TTL keeps falling below zero. The sound then fires on the first later frame
                // where both conditions hold.
                if (_toSound.Staggers[i].StaggerStrength >= 10f)
                {
                    if (_toSound.Staminas[i].currentStamina <= 0f)
                    {
                        CRBootstrap.Settings.PlayLaunchSound(_toSound.Velocities[i].asVector2().magnitude);
                        PostUpdateCommands.RemoveComponent<LaunchSoundDelay>(_toSound.Entities[i]);
                    }

                }

            }

            // The TTL is written every frame, so a pending delay keeps counting down.
            _toSound.ToPlay[i] = launch;
        }


    }
}
