/*
 * Tests the ground check, grounded steering, dust, charging states, animation clips, the shield,
 * stagger and hit lock by stepping ECS systems frame by frame. Scene resets the game and builds
 * the start's scene. A test either uses the avatars spawned in that scene or makes bare fighters
 * with Fighter and adds parts such as particle systems or tk2d animators. Components are set after
 * Game.Load, and results are read back with Get, Has and Clip. Engine.Frame advances 1/60 s, so
 * timed expectations are written in sixtieths, and easing is written as fractions of the remaining
 * distance per frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;
using Xunit;
using State = PlayerInput.ButtonState.State;

/// <summary>Ground and movement (G6), charging and states (G7).</summary>
public class MovementTests {
    /// <summary>
    /// The clips the systems under test may pick. Animated gives each of them one frame, so the
    /// animator can switch to any clip and Clip can read which one is current.
    /// </summary>
    static readonly string[] Clips = { "Idle", "Charge", "PreBlastCharge", "BlastCharge", "Blocking", "Grabbing", "JumpPhase",
        "FlyUp", "FlyUpForward", "FallFast", "FlyDown", "FlyDownForward", "FlyForward" };

    // The start's scene (settings, ground on layer 8 with its top at y -5.5 over x -15..15).
    static List<LocalPlayerDataComponent> Scene(int cpus = 0) {
        // Clears state left by earlier tests before the scene is built. The cpus argument sets how
        // many CPU slots the scene gets.
        Game.Reset();
        return Program.BuildScene(cpus);
    }

    /// <summary>
    /// Tests add parts to this prefab before Game.Load so that the avatars spawned from it carry
    /// those parts.
    /// </summary>
    static GameObject Prefab { get { return UnityEngine.Object.FindObjectOfType<GameSettings>().PlayerPrefab; } }
    static GameObject Avatar(LocalPlayerDataComponent slot) { return Game.Em.GetComponentObject<Transform>(slot.Avatar).gameObject; }

    /// <summary>
    /// Makes an entity with only a position. Each test sets the components it needs after
    /// Game.Load.
    /// </summary>
    static GameObject Fighter(float x, float y) {
        var go = Game.Entity("Fighter");
        go.transform.position = new Vector3(x, y, 0f);
        return go;
    }

    // A part of a fighter on a child object: a particle system or a shield sprite.
    static T Part<T>(GameObject go) where T : Component {
        // The part goes on its own child named after its type. Its local position can then be
        // checked separately from the fighter's, as the charge-particle test does.
        var child = new GameObject(typeof(T).Name);
        child.transform.SetParent(go.transform);
        return child.AddComponent<T>();
    }

    /// <summary>
    /// Builds a clip library from Clips, a sprite, and an animator that plays automatically. It
    /// then wires that animator into the AnimatorComponent, which the systems under test drive.
    /// </summary>
    static AnimatorComponent Animated(GameObject go) {
        var lib = new GameObject("Animations").AddComponent<tk2dSpriteAnimation>();
        lib.clips = Clips.Select(n => new tk2dSpriteAnimationClip { name = n, frames = new[] { new tk2dSpriteAnimationFrame() } }).ToArray();
        go.AddComponent<tk2dSprite>();
        var anim = go.AddComponent<tk2dSpriteAnimator>();
        anim.Library = lib;
        anim.playAutomatically = true;
        var a = go.AddComponent<AnimatorComponent>();
        a.anim = anim;
        return a;
    }

    static void Set<T>(GameObject go, T value) where T : struct, IComponentData { Game.Em.AddComponentData(Game.EntityOf(go), value); }
    static T Get<T>(GameObject go) where T : struct, IComponentData { return Game.Em.GetComponentData<T>(Game.EntityOf(go)); }
    static bool Has<T>(GameObject go) { return Game.Em.HasComponent<T>(Game.EntityOf(go)); }
    static string Clip(GameObject go) { return go.GetComponent<tk2dSpriteAnimator>().CurrentClip.name; }
    /// <summary>
    /// Only the movement vector is set; every button keeps its default state.
    /// </summary>
    static PlayerInput Stick(float x, float y) { return new PlayerInput { movement = new Vector2(x, y) }; }
    static PlayerInput.ButtonState Button(State s) { return new PlayerInput.ButtonState { state = s }; }

    // ---- G6 ground and movement ----

    [Fact]
    public void G6_ASpawnedFighterFindsTheGroundIsSteeredAndKicksUpDust() {
        // One CPU slot gives one spawned avatar. The dust part goes on the prefab before Game.Load
        // so the avatar has one.
        List<LocalPlayerDataComponent> slots = Scene(1);
        GameObject prefab = Prefab;
        prefab.AddComponent<DustParticleComponent>().ps = Part<ParticleSystem>(prefab);
        Game.Load();
        Engine.Frames(2);
        Entity avatar = slots[0].Avatar;
        GameObject go = Avatar(slots[0]);
        GroundDistanceData ground = Get<GroundDistanceData>(go);
        Assert.Equal(10.5f, ground.distance, 3);      // spawned 5 above, rays from 5.5 down to the top at -5.5
        Assert.Equal(-5.5f, ground.groundHeight, 3);
        Assert.Equal(Vector2.up, ground.normal);

        // It lands (as the landing code marks it) with the stick held right.
        Game.Em.RemoveComponent<AwaitingInput>(avatar);
        // A light impact such as -1 lets steering start at once; compare the -8 hard landing in
        // the steering test.
        Set(go, new Grounded { LandedAt = Time.time, impactSpeed = -1f });
        Set(go, Stick(1f, 0f));
        Engine.Frames(30);
        // Easing a twelfth of the way toward 10 on each frame gives 10·(1 − (11/12)^30) ≈ 9.26
        // after 30 frames. That is close to the top speed but below it.
        Assert.InRange(Get<Velocity>(go).x, 9f, 10f);
        Assert.Equal(Vector2.up, Get<Grounded>(go).normal);
        ParticleSystem dust = go.GetComponent<DustParticleComponent>().ps;
        // Moving on the ground emits a particle count inside this range and sets the trailing rate
        // of 4 per distance.
        Assert.InRange(dust.particleCount, 10, 30);
        Assert.Equal(4f, dust.emission.rateOverDistance.constant);
    }

    [Fact]
    public void GroundCheckCastsThreeRaysAlongGravityAndKeepsTheNearest() {
        Scene();
        // Under x -20.2 a ledge topped at -5, under -20 a 45-degree slope at -4.9, under -19.8 a lower block at -5.5.
        var ledge = new GameObject("Ledge") { layer = 8 };
        // The ledge spans x -21..-20.1 with its top at -5. The slope triangle spans -20.1..-19.9
        // and rises to -4.8. The low block spans -19.9..-19.1 with its top at -5.5.
        ledge.transform.position = new Vector3(-20.55f, -5.5f, 0f);
        ledge.AddComponent<BoxCollider2D>().size = new Vector2(0.9f, 1f);
        var slope = new GameObject("Slope") { layer = 8 };
        slope.AddComponent<PolygonCollider2D>().points = new[] { new Vector2(-20.1f, -5f), new Vector2(-19.9f, -5f), new Vector2(-19.9f, -4.8f) };
        var low = new GameObject("Low") { layer = 8 };
        low.transform.position = new Vector3(-19.5f, -6f, 0f);
        low.AddComponent<BoxCollider2D>().size = new Vector2(0.8f, 1f);
        GameObject onSlope = Fighter(-20f, 0f), upward = Fighter(10f, 0f);
        Game.Load();
        Set(onSlope, new GravityDirection { Value = new float2(0f, -1f) });
        Set(onSlope, new GroundDistanceData());
        Set(upward, new GravityDirection { Value = new float2(0f, 1f) });
        // Non-default starting values show that the check overwrites distance, height and normal
        // but keeps groundableHeight.
        Set(upward, new GroundDistanceData { groundableHeight = 1.5f, distance = 3f, groundHeight = -5.5f, normal = Vector2.up });
        Engine.Frames(2);

        GroundDistanceData d = Get<GroundDistanceData>(onSlope);
        // The fighter stands at y 0. Of the three surfaces at -5, -4.9 and -5.5, the slope is
        // nearest, giving a distance of 4.9.
        Assert.Equal(4.9f, d.distance, 3);
        Assert.Equal(-4.9f, d.groundHeight, 3);
        // The expected normal lies halfway between the slope normal (-0.707, 0.707) and straight
        // up, which is (-0.354, 0.854).
        Vector2 blend = Vector2.Lerp(new Vector2(-1f, 1f).normalized, Vector2.up, 0.5f);
        Assert.Equal(blend.x, d.normal.x, 3);
        Assert.Equal(blend.y, d.normal.y, 3);

        // Gravity pointing up finds nothing above: the no-ground defaults, groundable height kept.
        d = Get<GroundDistanceData>(upward);
        Assert.Equal(1.5f, d.groundableHeight);
        Assert.True(float.IsPositiveInfinity(d.distance) && float.IsNegativeInfinity(d.groundHeight));
        Assert.Equal(Vector2.zero, d.normal);
    }

    [Fact]
    public void GroundedSteeringEasesTowardTheStickAfterAHardLandingsPause() {
        Scene();
        GameObject hard = Fighter(0f, 0f), soft = Fighter(3f, 0f), fast = Fighter(6f, 0f), waiting = Fighter(9f, 0f);
        Game.Load();
        Engine.Frame();
        var fighters = new[] { hard, soft, fast, waiting };
        foreach (GameObject f in fighters) {
            Set(f, new GroundDistanceData());
            Set(f, new GravityDirection { Value = new float2(0f, -1f) });
            // Only the hard fighter lands at -8; the others land at -2. Only the hard landing gets
            // the pause before the stick counts.
            Set(f, new Grounded { LandedAt = Time.time, impactSpeed = f == hard ? -8f : -2f });
        }
        Set(hard, Stick(1f, 0f));
        // The hard fighter moves at (4, -3). One frame later its x is halved and its downward y is
        // dropped.
        Set(hard, new Velocity(new Vector2(4f, -3f)));
        // The stick also points up, but only x is steered, so y stays at the velocity's 2.
        Set(soft, Stick(-1f, 0.5f));
        Set(soft, new Velocity(new Vector2(0f, 2f)));
        Set(fast, Stick(1f, 0f));
        // Starting at 14, above the top speed of 10, the fighter is cut down to 10 in a single
        // frame.
        Set(fast, new Velocity(new Vector2(14f, 0f)));
        Set(waiting, new AwaitingInput { TTL = 5f });

        Engine.Frame();
        Assert.Equal(new Vector2(2f, 0f), Get<Velocity>(hard).asVector2());   // stick ignored, halved, never downward
        Assert.Equal(-10f / 12f, Get<Velocity>(soft).x, 4);                   // a twelfth of the way to -10 at 60 fps
        Assert.Equal(2f, Get<Velocity>(soft).y);
        Assert.Equal(10f, Get<Velocity>(fast).x);                             // clamped
        Assert.Equal(Vector2.up, Get<Grounded>(hard).normal);
        Assert.Equal(Vector2.zero, Get<Grounded>(waiting).normal);           // awaiting input: normal not copied

        Engine.Frames(18);                                                    // 0.317 s after landing: still ignored
        // The speed is halved on each of 18 more frames, which gives 2 / 2^18.
        Assert.Equal(2f / (1 << 18), Get<Velocity>(hard).x, 6);
        Engine.Frame();                                                       // 0.333 s: the stick counts
        // The first steering frame moves a twelfth of the way from almost zero toward 10.
        Assert.Equal(10f / 12f, Get<Velocity>(hard).x, 3);
    }

    [Fact]
    public void DustBurstsOnLandingTrailsWhileMovingBurstsBeforeAJumpAndStopsInTheAir() {
        Scene();
        GameObject landing = Fighter(0f, 0f), jumping = Fighter(3f, 0f), flying = Fighter(6f, 0f);
        // Every fighter gets its own dust particle system, and the dust array holds them in the
        // order landing, jumping, flying.
        var dust = new[] { landing, jumping, flying }.Select(f => f.AddComponent<DustParticleComponent>().ps = Part<ParticleSystem>(f)).ToArray();
        Game.Load();
        Engine.Frame();
        Set(landing, new Grounded { LandedAt = Time.time + 0.5f / 60f });      // half a frame before the next frame
        Set(landing, Stick(0.5f, 0f));
        // Landed a second ago and stands still with WillJump set, so only the pre-jump burst can
        // fire.
        Set(jumping, new Grounded { LandedAt = Time.time - 1f });
        Set(jumping, Stick(0f, 0f));
        Set(jumping, new WillJump());
        // The flying fighter has no Grounded. Its rate of 4 is set here only so the asserts can
        // show it being reset to 0.
        flying.GetComponent<DustParticleComponent>().rate = 4;
        Engine.Frame();
        // The first frame gives a landing burst of 10, a jump burst of 50, and nothing in the air.
        Assert.Equal(new[] { 10, 50, 0 }, dust.Select(d => d.particleCount));
        Engine.Frames(9);
        // The jump burst of 50 repeats on each frame while WillJump stays set, so 10 frames give
        // 500. The landing stops after two bursts of 10.
        Assert.Equal(new[] { 20, 500, 0 }, dust.Select(d => d.particleCount));   // the landing burst lasts two frame times
        // Only the moving grounded fighter trails at 4. The standing jumper and the airborne
        // fighter are both set to 0.
        Assert.Equal(new[] { 4f, 0f, 0f }, dust.Select(d => d.emission.rateOverDistance.constant));
    }

    // ---- G7 charging and states ----

    [Fact]
    public void G7_ASpawnedFighterChargesItsSpecialWhileTheDummyStaysStaggered() {
        // With two CPU slots, the first avatar is the dummy and the second is the fighter the test
        // drives.
        List<LocalPlayerDataComponent> slots = Scene(2);
        GameObject prefab = Prefab;
        // A prefab speed of 10 makes the charge damping visible on the spawned fighter.
        prefab.GetComponent<VelocityComponent>().Value = new Velocity(new Vector2(10f, 0f));
        prefab.AddComponent<BlastChargeParticleComponent>().ps = Part<ParticleSystem>(prefab);
        Animated(prefab);
        Game.Load();
        Engine.Frame();
        GameObject dummy = Avatar(slots[0]), fighter = Avatar(slots[1]);

        Set(fighter, new PlayerInput { specialButtonState = Button(State.Pressed) });
        Engine.Frames(2);
        Assert.True(Has<SpecialCharging>(fighter));
        // 9 is 10 × 0.9, one damped frame after charging began. The damping test shows the same
        // 0.9 per frame.
        Assert.Equal(9f, Get<Velocity>(fighter).x, 3);
        Assert.Equal("PreBlastCharge", Clip(fighter));
        Assert.True(fighter.GetComponent<BlastChargeParticleComponent>().ps.emission.enabled);
        // 30 more frames, half a second, are well past the switch to BlastCharge, which the clip
        // test sees by 0.4 s.
        Engine.Frames(30);
        Assert.Equal("BlastCharge", Clip(fighter));

        Staggered stagger = Get<Staggered>(dummy);
        // The dummy's strength of 9 matches the AlwaysStaggered baseline, and its TTL is infinite,
        // so it never wears off.
        Assert.Equal(9f, stagger.StaggerStrength);
        Assert.True(float.IsPositiveInfinity(stagger.TTL));
    }

    [Fact]
    public void ChargingTakesAttackOverSpecialOverBlockAndABlockPressGrabs() {
        Scene();
        GameObject attack = Fighter(0f, 0f), special = Fighter(1f, 0f), grab = Fighter(2f, 0f), block = Fighter(3f, 0f), idle = Fighter(4f, 0f);
        Game.Load();
        // With attack held and special and block pressed, only AttackCharging is added, so attack
        // ranks first.
        Set(attack, new PlayerInput { attackButtonState = Button(State.Held), specialButtonState = Button(State.Pressed), blockButtonState = Button(State.Pressed) });
        Set(special, new PlayerInput { specialButtonState = Button(State.Held), blockButtonState = Button(State.Held) });
        Set(grab, new PlayerInput { blockButtonState = Button(State.Pressed) });
        Set(block, new PlayerInput { blockButtonState = Button(State.Held) });
        // A released attack starts nothing.
        Set(idle, new PlayerInput { attackButtonState = Button(State.Released) });
        Engine.Frame();
        float now = Time.time;
        // One letter per state, so each expected string also shows that no fighter got two states
        // at once.
        string States(GameObject f) => (Has<AttackCharging>(f) ? "A" : "") + (Has<SpecialCharging>(f) ? "S" : "") + (Has<Grabbing>(f) ? "G" : "") + (Has<Blocking>(f) ? "B" : "");
        Assert.Equal(new[] { "A", "S", "G", "B", "" }, new[] { attack, special, grab, block, idle }.Select(States));
        Assert.Equal(now, Get<AttackCharging>(attack).StartedAt);
        Assert.Equal(now, Get<Blocking>(block).StartedAt);
        // A block press grabs for 4/60 s instead of blocking; only a held block blocks.
        Assert.Equal(4f / 60f, Get<Grabbing>(grab).TTL, 5);
        Engine.Frame();                                                      // a state keeps its start
        Assert.Equal(now, Get<AttackCharging>(attack).StartedAt);
    }

    [Fact]
    public void ChargingDampsVelocityPerFrameAndBlockingEasesItOut() {
        Scene();
        GameObject attack = Fighter(0f, 0f), both = Fighter(1f, 0f), block = Fighter(2f, 0f);
        Game.Load();
        foreach (GameObject f in new[] { attack, both, block }) Set(f, new Velocity(new Vector2(10f, -5f)));
        Set(attack, new AttackCharging());
        Set(both, new AttackCharging());
        Set(both, new SpecialCharging());
        Set(block, new Blocking());
        // Over two frames, attack goes 10 → 9 → 8.1 (×0.9 per frame). Attack plus special
        // compounds to ×0.81 per frame. Blocking is ×0.95 per frame on both axes.
        Engine.Frames(2);
        Assert.Equal(8.1f, Get<Velocity>(attack).x, 4);
        Assert.Equal(-4.05f, Get<Velocity>(attack).y, 4);
        Assert.Equal(10f * 0.81f * 0.81f, Get<Velocity>(both).x, 4);
        Assert.Equal(10f * 0.95f * 0.95f, Get<Velocity>(block).x, 4);
        Assert.Equal(-5f * 0.95f * 0.95f, Get<Velocity>(block).y, 4);
    }

    [Fact]
    public void TheAirborneClipFollowsTheSpeedBandAndFlippedGravity() {
        Scene();
        // Each case is a velocity, the y of gravity, and the expected clip. With gravity flipped,
        // (0,-5) reads as rising and (0,12) as falling fast. FallFast at -12 against FlyDown at
        // -5, and FlyForward at x 2.5 against Idle at x 1, bound the speed bands.
        var cases = new (Vector2 velocity, float gravity, string clip)[] {
            (new Vector2(0f, 3f), -1f, "FlyUp"), (new Vector2(-4f, 3f), -1f, "FlyUpForward"), (new Vector2(5f, -12f), -1f, "FallFast"),
            (new Vector2(4f, -5f), -1f, "FlyDownForward"), (new Vector2(0f, -5f), -1f, "FlyDown"), (new Vector2(2.5f, 1f), -1f, "FlyForward"),
            (new Vector2(1f, 1f), -1f, "Idle"), (new Vector2(0f, -5f), 1f, "FlyUp"), (new Vector2(0f, 12f), 1f, "FallFast") };
        GameObject[] fighters = cases.Select((c, i) => Fighter(i, 0f)).ToArray();
        foreach (GameObject f in fighters) Animated(f);
        GameObject grounded = Fighter(20f, 0f);
        Animated(grounded);
        Game.Load();
        for (int i = 0; i < cases.Length; i++) {
            Set(fighters[i], Stick(0f, 0f));
            Set(fighters[i], new Velocity(cases[i].velocity));
            Set(fighters[i], new GravityDirection { Value = new float2(0f, cases[i].gravity) });
        }
        Set(grounded, Stick(0f, 0f));
        Set(grounded, new Velocity(new Vector2(0f, 3f)));
        Set(grounded, new GravityDirection { Value = new float2(0f, -1f) });
        // A grounded fighter stays Idle even while rising at 3.
        Set(grounded, new Grounded());
        Engine.Frame();
        Assert.Equal(cases.Select(c => c.clip), fighters.Select(Clip));
        Assert.Equal(-1f, fighters[7].transform.up.y, 4);                    // turned to face away from gravity
        Assert.Equal("Idle", Clip(grounded));
    }

    [Fact]
    public void ChargingStatesPickTheirClips() {
        Scene();
        GameObject attack = Fighter(0f, 0f), groundedAttack = Fighter(1f, 0f), special = Fighter(2f, 0f), block = Fighter(3f, 0f),
            grab = Fighter(4f, 0f), roll = Fighter(5f, 0f);
        var fighters = new[] { attack, groundedAttack, special, block, grab, roll };
        foreach (GameObject f in fighters) Animated(f);
        Game.Load();
        foreach (GameObject f in fighters) Set(f, Stick(0f, 0f));
        // AttackCharging plays Charge in the air, but the grounded copy shows Idle.
        Set(attack, new AttackCharging());
        Set(groundedAttack, new AttackCharging());
        Set(groundedAttack, new Grounded());
        Set(special, new SpecialCharging { StartedAt = Time.time });
        // SpecialCharging together with Blocking picks PreBlastCharge, so for the clip the special
        // ranks above block.
        Set(special, new Blocking());
        Set(block, new Blocking());
        // The 30-degree tilt must be reset to identity while blocking.
        block.transform.localRotation = Quaternion.Euler(0f, 0f, 30f);
        Set(grab, new Grabbing());
        Set(roll, new Jumping());
        // DodgeRolling together with Jumping plays JumpPhase.
        Set(roll, new DodgeRolling());
        Engine.Frame();
        Assert.Equal(new[] { "Charge", "Idle", "PreBlastCharge", "Blocking", "Grabbing", "JumpPhase" }, fighters.Select(Clip));
        Assert.Equal(Quaternion.identity, block.transform.localRotation);
        Engine.Frames(24);                                                   // 0.4 s into the special charge
        Assert.Equal("BlastCharge", Clip(special));
    }

    [Fact]
    public void ChargeParticlesEmitWhileSpecialChargingSlideByFacingAndClearWhileRolling() {
        Scene();
        GameObject right = Fighter(0f, 0f), left = Fighter(1f, 0f), rolling = Fighter(2f, 0f), idle = Fighter(3f, 0f);
        var fighters = new[] { right, left, rolling, idle };
        var particles = fighters.Select(f => { Animated(f); var c = f.AddComponent<BlastChargeParticleComponent>(); c.ps = Part<ParticleSystem>(f); return c; }).ToArray();
        // A scale of -1 on x makes this fighter face left, which mirrors the particle offset.
        left.GetComponent<tk2dSprite>().scale = new Vector3(-1f, 1f, 1f);
        Game.Load();
        // Every system is stopped with 5 particles, so the asserts show which ones emit, keep
        // playing or lose their particles.
        foreach (BlastChargeParticleComponent p in particles) { p.ps.Stop(); p.ps.Emit(5); }
        // Started 0.475 s before now, so the next frame puts the charge at about 0.49 s.
        foreach (GameObject f in new[] { right, left, rolling }) Set(f, new SpecialCharging { StartedAt = Time.time - 0.475f });
        Set(rolling, new DodgeRolling());
        Engine.Frame();                                                      // 0.49 s into the charge: 90% of the slide
        Assert.Equal(new[] { true, true, false, false }, particles.Select(p => p.psEm.enabled));
        Assert.Equal(new[] { true, true, true, false }, particles.Select(p => p.ps.isPlaying));
        Assert.Equal(new[] { 5, 5, 0, 0 }, particles.Select(p => p.ps.particleCount));
        // At 90% of the slide, facing right puts the particles at -1/3 on x and facing left at
        // +1/3.
        Assert.Equal(-0.3333f, particles[0].ps.transform.localPosition.x, 3);
        Assert.Equal(0.3333f, particles[1].ps.transform.localPosition.x, 3);
    }

    [Fact]
    public void TheShieldEasesToTheStaminaSizeWhileBlockingAndVanishesWhileHitLocked() {
        Scene();
        GameObject blocker = Fighter(0f, 0f), locked = Fighter(1f, 0f);
        var spheres = new[] { blocker, locked }.Select(f => { var s = f.AddComponent<BlockingSphereComponent>(); s.sprite = Part<SpriteRenderer>(f); return s; }).ToArray();
        // The locked shield starts at 0.6 and eases a sixth of the way toward 0 on each frame: 0.6
        // × 5/6 = 0.5.
        spheres[1].size = 0.6f;
        Game.Load();
        foreach (GameObject f in new[] { blocker, locked }) {
            Set(f, new Stamina { currentStamina = 50f, maxStamina = 100f });
            Set(f, new Blocking());
        }
        Set(locked, new HitLocked { TTL = 10f });
        Engine.Frame();
        // The blocker at half stamina aims for a size of 0.75. After 120 frames it is there, and
        // the sprite's scale follows the size.
        Assert.Equal(0.75f / 6f, spheres[0].size, 4);                       // a sixth of the way to 0.75 at 60 fps
        Assert.Equal(0.5f, spheres[1].size, 4);
        Engine.Frames(120);
        Assert.Equal(0.75f, spheres[0].size, 3);
        Assert.Equal(0.75f, spheres[0].sprite.transform.localScale.x, 3);
        Assert.Equal(0f, spheres[1].size, 3);
    }

    [Fact]
    public void AlwaysStaggeredFightersGetTheBaselineStaggerAndKeepIt() {
        Scene();
        GameObject fresh = Fighter(0f, 0f), weak = Fighter(1f, 0f), strong = Fighter(2f, 0f);
        Game.Load();
        // All three have a baseline of 9. The fresh fighter has no stagger, the weak one has 3 and
        // the strong one has 15.
        foreach (GameObject f in new[] { fresh, weak, strong }) Set(f, new AlwaysStaggered { minStrength = 9f });
        Set(weak, new Staggered { StaggerStrength = 3f, TTL = 0.2f });
        Set(strong, new Staggered { StaggerStrength = 15f, TTL = 0.2f });
        Engine.Frame();
        Staggered s = Get<Staggered>(fresh);
        // The added stagger points up with strength 9, and both its start and last-hit times are
        // the current time.
        Assert.Equal((Vector2.up, 9f, Time.time, Time.time), (s.staggerDir, s.StaggerStrength, s.StartedAt, s.LastHit));
        Engine.Frame();
        // Weaker staggers are raised to 9, stronger ones are kept, and every TTL becomes infinite.
        Assert.Equal(new[] { 9f, 9f, 15f }, new[] { fresh, weak, strong }.Select(f => Get<Staggered>(f).StaggerStrength));
        Assert.True(new[] { fresh, weak, strong }.All(f => float.IsPositiveInfinity(Get<Staggered>(f).TTL)));
    }

    [Fact]
    public void HitLockCountsDownInRealTimeSteersTheStaggerAndDelaysTheLaunchSound() {
        Scene();
        GameSettings settings = UnityEngine.Object.FindObjectOfType<GameSettings>();
        settings.launchSound = AudioClip.Create("launch", 100, 1, 44100, false);
        GameObject strong = Fighter(0f, 0f), weak = Fighter(1f, 0f), fresh = Fighter(2f, 0f);
        Game.Load();
        // Time scale 0.1 would slow scaled time, yet the lock still counts down 1/60 s per frame,
        // so it runs on real time.
        Time.timeScale = 0.1f;
        var fighters = new[] { strong, weak, fresh };
        foreach (GameObject f in fighters) {
            Set(f, new HitLocked { TTL = 0.05f });
            // The weak fighter has strength 5 and the others 10. All hold the stick right, which
            // steers the stagger when the lock ends.
            Set(f, new Staggered { staggerDir = Vector2.up, StaggerStrength = f == weak ? 5f : 10f });
            Set(f, Stick(1f, 0f));
        }
        Set(strong, new Velocity(new Vector2(20f, 0f)));
        Set(weak, new Velocity(new Vector2(30f, 0f)));
        Set(fresh, new Velocity(new Vector2(10f, 0f)));
        Set(strong, new Stamina());
        Set(weak, new Stamina());
        // The fresh fighter has 10 stamina; the others have none.
        Set(fresh, new Stamina { currentStamina = 10f });

        Engine.Frame();
        // The 0.05 s lock is at 0.0333 after one frame, 0.0167 after two, and gone after the
        // third.
        Assert.Equal(0.05f - 1f / 60f, Get<HitLocked>(strong).TTL, 5);
        Engine.Frame();
        Assert.Equal(Vector2.up, Get<Staggered>(strong).staggerDir);         // not steered before the last frame
        Engine.Frame();
        Assert.False(Has<HitLocked>(strong));
        Staggered s = Get<Staggered>(strong);
        Assert.Equal(Time.time, s.StartedAt);
        // With the stick right, the up direction is blended 20% toward (1,0), giving (0.2, 0.8)
        // normalized.
        Assert.True((s.staggerDir - new Vector2(0.2f, 0.8f).normalized).magnitude < 1e-4f); // one 20% blend
        Assert.Empty(settings.audioSource.played);
        Engine.Frames(2);
        Assert.Empty(settings.audioSource.played);                           // 0.05 s delay not yet over
        Engine.Frames(2);
        // The sound plays only once the 0.05 s delay has run, between two and four frames after
        // the lock ends, and only one sound has played.
        Assert.Equal(new[] { (settings.launchSound, 0.5f) }, settings.audioSource.played);
        // Weak and fresh still carry a pending LaunchSoundDelay.
        Assert.True(Has<LaunchSoundDelay>(weak) && Has<LaunchSoundDelay>(fresh));
    }
}
