/*
 * Checks the game's hazards, blasts and enemies by building each scene from GameObjects with ECS
 * wrappers, loading the game and stepping frames. It then reads entity components, particle
 * colours and played sounds back. Scene sets up the GameSettings and cameras every test needs, the
 * builders add players, hurters, pads, beams and enemies, and the short helpers reach components
 * through each object's GameObjectEntity. The constructor redirects stderr into a buffer, and
 * Dispose fails the test if the buffer holds anything, so an exception logged in any frame fails
 * it even when every assert passes.
 */
using System;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// Jobs G8–G10: hazards, blasts and enemies, run through the engine stand-in's frames.
public class HazardTests : IDisposable {
    // Game code's exceptions are caught by the engine and written to stderr; any of them fails the test.
    readonly System.IO.StringWriter errors = new System.IO.StringWriter();
    /// <summary>
    /// The real stderr is kept so Dispose can put it back before its own assert, which may throw.
    /// </summary>
    readonly System.IO.TextWriter stderr = Console.Error;
    public HazardTests() { Console.SetError(errors); }
    public void Dispose() { Console.SetError(stderr); Assert.Equal("", errors.ToString()); }

    static EntityManager Em => Game.Em;
    /// <summary>
    /// Accepts a GameObject or any component on one, and reaches the entity through its
    /// GameObjectEntity.
    /// </summary>
    static Entity E(Object o) => Game.EntityOf(o as GameObject ?? ((Component) o).gameObject);
    /// <summary>
    /// Checks Exists first, so a destroyed entity reads as lacking the component instead of being
    /// queried.
    /// </summary>
    static bool Has<T>(Object o) => Em.Exists(E(o)) && Em.HasComponent<T>(E(o));
    static T Get<T>(Object o) where T : struct, IComponentData => Em.GetComponentData<T>(E(o));
    static Vector2 Vel(Object o) => Get<Velocity>(o).asVector2();
    static void Add<T>(Object o, T data) where T : struct, IComponentData => Em.AddComponentData(E(o), data);
    static Vector2 V(float x, float y) => new Vector2(x, y);
    static Vector3 V3(float x, float y, float z) => new Vector3(x, y, z);
    static FireballHitVisuals[] Hits() => Object.FindObjectsOfType<FireballHitVisuals>();
    /// <summary>
    /// The first colour key of the start colour's gradient, the colour the hit-effect tests
    /// compare.
    /// </summary>
    static Color Tint(Component c) => c.GetComponent<ParticleSystem>().main.startColor.gradient.colorKeys[0].color;
    static void Near(Vector2 expected, Vector2 actual, float tolerance = 1e-3f) =>
        Assert.True((expected - actual).magnitude < tolerance, "expected " + expected + ", got " + actual);

    // Settings with a bonk sound, the hit-effect prefab and an fx grid (players on layer 9, ground on 8), and cameras.
    static GameSettings Scene() {
        Game.Reset();
        var settings = new GameObject("Settings").AddComponent<GameSettings>();
        settings.audioSource = settings.gameObject.AddComponent<AudioSource>();
        settings.bonkSound = AudioClip.Create("bonk", 441, 1, 44100, false);
        settings.playerMask = 1 << 9;
        settings.groundMask = 1 << 8;
        settings.FireballHitPrefab = GameObject.CreatePrefab("FireballHit");
        Game.SetField(settings.FireballHitPrefab.AddComponent<FireballHitVisuals>(), "ps", settings.FireballHitPrefab.AddComponent<ParticleSystem>());
        settings.fxGrid = new GameObject("FxGrid").AddComponent<FxGrid>();
        var main = new GameObject("Main Camera") { tag = "MainCamera" }; // and the camera EyeGuys are drawn with
        main.transform.position = V3(0, 0, -10);
        main.AddComponent<Camera>().orthographic = true;
        new GameObject("FOV Camera", typeof(Camera), typeof(AdjustFOV)).transform.position = V3(0, 0, -10);
        return settings;
    }

    /// <summary>
    /// A scene entity on the given layer at the given point, with the given components added as the
    /// GameObject is created.
    /// </summary>
    static GameObject Body(string name, Vector3 at, int layer, params Type[] components) {
        var go = Game.Entity(name, components);
        go.layer = layer;
        go.transform.position = at;
        return go;
    }

    // Wrappers go after Game.Entity's GameObjectEntity, or the stand-in adds a second one for them.
    static GameObject Fighter(Vector2 at, Vector2 velocity = default) {
        // Full stamina of 100, the given velocity and player input, on layer 9, which the hurters'
        // mask and settings.playerMask select.
        var go = Body("Player", at, 9, typeof(CircleCollider2D));
        go.AddComponent<StaminaComponent>().Value = new Stamina { currentStamina = 100, maxStamina = 100 };
        go.AddComponent<VelocityComponent>().Value = new Velocity(velocity);
        go.AddComponent<PlayerInputComponent>();
        return go;
    }

    static HurtsStuff Hurter(Vector2 at, Type collider = null) {
        // A trigger collider hurting layer 9 only, with stagger strength 5, which the tests then
        // read back as the AttackStrength of its hits.
        var go = Body("Spikes", at, 0, collider ?? typeof(BoxCollider2D), typeof(HurtsStuff));
        go.GetComponent<Collider2D>().isTrigger = true;
        var hurts = go.GetComponent<HurtsStuff>();
        hurts.hurtMask = 1 << 9;
        hurts.StaggerStrength = 5;
        return hurts;
    }

    static GameObject Ground() {
        // A 30 by 1 box centred at y -6, so its top is at y -5.5, where the ground tests expect
        // hits and deaths. It is on layer 8 to match groundMask.
        var ground = new GameObject("Ground", typeof(BoxCollider2D)) { layer = 8 };
        ground.transform.position = V(0, -6);
        ground.GetComponent<BoxCollider2D>().size = V(30, 1);
        return ground;
    }

    [Fact]
    public void SpikesHurtATouchingPlayerWithAFireHitAndABonk() {
        GameSettings settings = Scene();
        HurtsStuff spikes = Hurter(Vector2.zero);
        var player = Fighter(V(0.3f, 0.4f));
        Game.Load();
        Engine.Frames(5);

        var hit = Get<AttackLanded>(player);
        Assert.Equal(E(spikes), hit.attacker);
        Assert.Equal(5f, hit.AttackStrength);
        // The player at (0.3, 0.4) is 0.5 from the spikes' centre, so the hit direction is (0.6,
        // 0.8). After five frames the player is 0.8 out along it, at (0.48, 0.64), where the
        // orange hit effect also sits, and one bonk plays at volume 1.
        Near(V(0.6f, 0.8f), hit.direction);
        Near(V(0.48f, 0.64f), Get<Position2D>(player).Value);
        FireballHitVisuals fire = Assert.Single(Hits());
        Near(V(0.48f, 0.64f), fire.transform.position);
        Assert.Equal(new Color(1, 0.5f, 0), Tint(fire));
        Assert.Equal(new[] { (settings.bonkSound, 1f) }, settings.audioSource.played);
    }

    [Fact]
    public void HurtersSkipProtectedOrJustHitPlayersAndHitOncePerUpdate() {
        GameSettings settings = Scene();
        // Every fighter sits at y 0.6 over the 20 by 1 hurter spanning x -10..10, and the one at
        // (-8, 0.6) is also under the second hurter yet is hit once. Invincible, hit-locked and
        // freshly staggered fighters are skipped. A fighter already holding an AttackLanded keeps
        // its strength of 1, and an old LastHit gives no protection.
        Hurter(Vector2.zero).GetComponent<BoxCollider2D>().size = V(20, 1);
        Hurter(V(-8, 1));
        GameObject twice = Fighter(V(-8, 0.6f)), invincible = Fighter(V(-5, 0.6f)), locked = Fighter(V(-2, 0.6f));
        GameObject hit = Fighter(V(1, 0.6f)), fresh = Fighter(V(4, 0.6f)), stale = Fighter(V(7, 0.6f));
        Game.Load();
        Add(invincible, new Invincible { TTL = 9f });
        Add(locked, new HitLocked { TTL = 9f });
        Add(hit, new AttackLanded { AttackStrength = 1f });
        Add(fresh, new Staggered { LastHit = 2f / 60f });
        Add(stale, new Staggered { LastHit = -1f });
        Engine.Frames(2);

        Assert.True(Has<AttackLanded>(twice) && Has<AttackLanded>(stale));
        Assert.False(Has<AttackLanded>(invincible) || Has<AttackLanded>(locked) || Has<AttackLanded>(fresh));
        Assert.Equal(1f, Get<AttackLanded>(hit).AttackStrength);
        // Two hits, on twice and stale, give two bonks and two effects. Three frames later the
        // fresh stagger has lapsed and only its hit adds a bonk, since the fighters that now hold
        // AttackLanded are not hit again.
        Assert.Equal(2, settings.audioSource.played.Count);
        Assert.Equal(2, Hits().Length);

        Engine.Frames(3);
        Assert.True(Has<AttackLanded>(fresh));
        Assert.Equal(3, settings.audioSource.played.Count);
    }

    [Fact]
    public void HurtDirectionsAreFixedOrFromTheNearestPointOrAwayWithDrift() {
        Scene();
        // A fixed direction turns with the hurter: right rotated by 90 degrees is up, so the
        // fighter below is still pushed up.
        HurtsStuff fixedDir = Hurter(V(10, 0));
        fixedDir.transform.rotation = Quaternion.Euler(0, 0, 90);
        fixedDir.SingleDirection = true;
        fixedDir.hurtDirection = Vector2.right;
        var below = Fighter(V(10.3f, -0.6f));
        // With reverseDir, the expected directions run from the polygon's corner to the fighter:
        // (1, 1) to (0.8, 1.3) is (-0.2, 0.3). On the hurter scaled by 2 at x -20, the corner is
        // (-18, 2) in world space, and (-18.4, 2.3) gives (-0.4, 0.3).
        HurtsStuff reverse = Hurter(Vector2.zero, typeof(PolygonCollider2D));
        reverse.GetComponent<PolygonCollider2D>().points = new[] { V(-1, -1), V(1, -1), V(1, 1), V(-1, 1) };
        reverse.reverseDir = true;
        var corner = Fighter(V(0.8f, 1.3f));
        HurtsStuff moved = Hurter(V(-20, 0), typeof(PolygonCollider2D)); // its vertices are local: corners at (-20 +- 2, +-2)
        moved.transform.localScale = V3(2, 2, 1);
        moved.GetComponent<PolygonCollider2D>().points = new[] { V(-1, -1), V(1, -1), V(1, 1), V(-1, 1) };
        moved.reverseDir = true;
        var movedCorner = Fighter(V(-18.4f, 2.3f));
        Hurter(V(20, 0));
        // Directly above the hurter, the away direction is (0, 0.9). The fighter's velocity of 15
        // to the right goes with 0.5 added to x, giving (0.5, 0.9) before normalising.
        var drifting = Fighter(V(20, 0.9f), V(15, 0));
        Game.Load();
        Engine.Frames(2);

        Assert.True(Vector2.Dot(Get<AttackLanded>(below).direction, Vector2.up) > 0.9f);
        Near(V(-0.2f, 0.3f).normalized, Get<AttackLanded>(corner).direction);
        Near(V(-0.4f, 0.3f).normalized, Get<AttackLanded>(movedCorner).direction);
        Near(V(0.5f, 0.9f).normalized, Get<AttackLanded>(drifting).direction);
    }

    [Fact]
    public void AHitFadesADissapatingObjectInTheAttackersColourForAWhile() {
        GameSettings settings = Scene();
        var attacker = Game.Entity("Attacker");
        var ghost = Body("Ghost", V(0.5f, 0.5f), 0, typeof(BoxCollider2D), typeof(SpriteRenderer), typeof(ParticleSystem), typeof(Dissapates));
        ghost.AddComponent<StaminaComponent>();
        var fade = ghost.GetComponent<Dissapates>();
        fade.col = ghost.GetComponent<BoxCollider2D>();
        fade.sprite = ghost.GetComponent<SpriteRenderer>();
        fade.ps = ghost.GetComponent<ParticleSystem>();
        var main = fade.ps.main;
        main.playOnAwake = false;
        Game.Load();
        Add(attacker, new PlayerColor { Value = Color.blue });
        // The attack circle of radius 1 at (0.5, -0.5) reaches the ghost at (0.5, 0.5), marking it
        // Dissapated and starting its particles. The fx grid point under the attack takes the
        // attacker's blue and moves 3 up, to (0.5, 2.5).
        PlayerAttackSpawnSystem.Attack(new PlayerAttackSpawnData { position = V(0.5f, -0.5f), radius = 1f, strength = 10f, attacker = E(attacker) });
        Engine.Frame();

        Assert.True(Has<Dissapated>(fade) && fade.ps.isPlaying);
        int point = 8 * 32 + 16; // the grid point at (0.5, -0.5)
        Assert.Equal(Color.blue, settings.fxGrid.colors[point]);
        Near(V(0.5f, 2.5f), settings.fxGrid.points[point]);
        Em.RemoveComponent<AttackLanded>(E(fade)); // the landed attack is taken, as the game's attack handling would
        // Once the attack is taken, the next frame turns the collider off and fades the sprite to
        // about a quarter alpha. Twenty frames later the fade is over and both are restored.
        Engine.Frame();
        Assert.False(fade.col.enabled);
        Assert.InRange(fade.sprite.color.a, 0.25f, 0.3f);

        Engine.Frames(20);
        Assert.False(Has<Dissapated>(fade));
        Assert.Equal(1f, fade.sprite.color.a);
        Assert.True(fade.col.enabled);
    }

    /// <summary>
    /// A pad of the given width that bounces upward, with a five-point string 4 wide, so the
    /// string's ends sit at x -2 and 2.
    /// </summary>
    static BouncePlayer Pad(float width, float restitution) {
        var pad = Body("Pad", Vector2.zero, 0, typeof(BoxCollider2D), typeof(LineRenderer), typeof(BouncePlayer));
        pad.GetComponent<BoxCollider2D>().size = V(width, 0.5f);
        var bounce = pad.GetComponent<BouncePlayer>();
        bounce.Direction = Vector2.up;
        bounce.Restitution = restitution;
        var wobble = pad.AddComponent<OscillateOnCollision>();
        Game.SetField(wobble, "GuitarString", pad.GetComponent<LineRenderer>());
        Game.SetField(wobble, "numPositions", 5);
        wobble.Width = 4f;
        wobble.Frequency = 100f;
        return bounce;
    }

    [Fact]
    public void APadBouncesAFallingPlayerAndItsStringWobblesAndSettles() {
        Scene();
        var line = Pad(4f, 0.5f).GetComponent<LineRenderer>();
        var player = Fighter(V(0, 0.5f), V(1, -10));
        var body = player.AddComponent<Rigidbody2D>();
        Game.Load();
        Engine.Frames(5);

        // Restitution 0.5 halves the bounce: (1, -10) leaves as (0.5, 5), with the vertical part
        // turned up, and the Rigidbody2D gets the same velocity as the ECS component. The string's
        // inner points move by more than 0.3 in total while its ends stay fixed. After 180 frames
        // every point is back within 0.001 of the line.
        Near(V(0.5f, 5), Vel(player));
        Near(V(0.5f, 5), body.velocity);
        Assert.Equal(V3(-2, 0, 0), line.GetPosition(0));
        Assert.Equal(V3(2, 0, 0), line.GetPosition(4));
        Assert.True(Mathf.Abs(line.GetPosition(1).y) + Mathf.Abs(line.GetPosition(2).y) + Mathf.Abs(line.GetPosition(3).y) > 0.3f);

        Engine.Frames(180);
        for (int i = 0; i < 5; i++) Assert.True(Mathf.Abs(line.GetPosition(i).y) < 1e-3f);
    }

    [Fact]
    public void PadsBounceLandingStaggeredOrIncomingPlayersNotExhaustedOnes() {
        Scene();
        // With restitution 1, a bounce only flips the vertical speed of 4. The first frame lets
        // Time.time advance, and landing's LandedAt is one frame ahead, so it counts as just
        // landed and is bounced up. standing, landed long ago, and exhausted, skipped by
        // skipExhausted, keep falling.
        Pad(30f, 1f).skipExhausted = true;
        Vector2 down = V(0, -4), up = V(0, 4);
        GameObject landing = Fighter(V(-12, 0.5f), down), standing = Fighter(V(-8, 0.5f), down);
        GameObject exhausted = Fighter(V(-4, 0.5f), down), leaving = Fighter(V(0, 0.5f), up);
        var staggered = Fighter(V(4, 0.5f), up);
        Game.Load();
        Engine.Frame();
        Add(landing, new Grounded { LandedAt = Time.time + 1f / 60f });
        Add(standing, new Grounded { LandedAt = 0f });
        Add(exhausted, new Exhausted());
        Add(staggered, new Staggered());
        Engine.Frame();

        Near(up, Vel(landing));
        Near(down, Vel(standing));
        Near(down, Vel(exhausted));
        // A player moving up is left alone, but a staggered one moving up is bounced too, its (0,
        // 4) turned to (0, -4).
        Near(up, Vel(leaving));
        Near(down, Vel(staggered));
    }

    [Fact]
    public void AZoneEnablesItsScriptOnlyWhileAPlayerIsInside() {
        Scene();
        // The zone's trigger box keeps its default size around the origin. The crate's collider
        // belongs to no player, so only the fighter moving in and out toggles the script.
        var zone = new GameObject("Zone", typeof(BoxCollider2D), typeof(EnableScriptWhenPlayerInside));
        zone.GetComponent<BoxCollider2D>().isTrigger = true;
        var script = new GameObject("Bobber").AddComponent<BobUpAndDown>();
        zone.GetComponent<EnableScriptWhenPlayerInside>().ScriptToEnable = script;
        new GameObject("Crate", typeof(CircleCollider2D)); // no player
        var player = Fighter(V(5, 0));
        Game.Load();
        Engine.Frames(3);
        Assert.False(script.enabled);

        player.transform.position = V(0.5f, 0);
        Engine.Frames(3);
        Assert.True(script.enabled);

        player.transform.position = V(5, 0);
        Engine.Frames(3);
        Assert.False(script.enabled);
    }

    /// <summary>
    /// Builds a beam on layer 2 with a capsule collider turned by angle, and with every part
    /// BlastVisuals reads as a child object. The main line is given a material with no shader.
    /// </summary>
    static BlastVisuals Beam(float angle) {
        var go = Body("Beam", Vector2.zero, 2, typeof(CapsuleCollider2D));
        go.transform.rotation = Quaternion.Euler(0, 0, angle);
        var beam = go.AddComponent<BlastVisuals>();
        T Part<T>(string name) where T : Component { var part = new GameObject(name).AddComponent<T>(); part.transform.SetParent(go.transform); return part; }
        beam.collision = go.GetComponent<CapsuleCollider2D>();
        beam.main = Part<LineRenderer>("Main");
        beam.main.sharedMaterial = new Material((Shader) null);
        beam.sub = Part<LineRenderer>("Sub");
        beam.BlastHit = Part<Transform>("BlastHit");
        beam.blastPs = Part<ParticleSystem>("Blast");
        beam.lightningPs = Part<ParticleSystem>("Lightning");
        beam.swishyPs = Part<ParticleSystem>("Swishy");
        return beam;
    }

    [Fact]
    public void ABeamHitsItsTargetRepeatedlyAndGrowsToFullLengthWhenFree() {
        Scene();
        GameObject shooter = Game.Entity("Shooter"), target = Fighter(V(0, 10));
        BlastVisuals beam = Beam(0);
        Game.Load();
        // At angle 0 the beam reaches up to the fighter at (0, 10). Its sub line is red moved 70%
        // of the way to white, (1, 0.7, 0.7).
        Add(beam, new PlayerBlast { color = new float4(1, 0, 0, 1), parent = E(shooter) });
        beam.SetColor(Color.red);
        Engine.Frames(30);

        Assert.Equal(new Color(1, 0.7f, 0.7f), beam.sub.colorGradient.colorKeys[0].color);
        // Thirty frames give three hits of strength 40 on the same target, each effect red and
        // fading to zero alpha. The hit point (0, 9.5) is the fighter's circle edge, 0.5 below its
        // centre. The collider's length is 9.85 and its offset 9.85 / 2 - 0.5 = 4.425.
        Assert.Equal(target, beam.lastHit);
        Assert.Equal(3, Hits().Length);
        Assert.All(Hits(), h => Assert.Equal(Color.red, Tint(h)));
        Assert.Equal(0f, Hits()[0].GetComponent<ParticleSystem>().main.startColor.gradient.Evaluate(1f).a);
        var hit = Get<AttackLanded>(target);
        Assert.Equal(E(shooter), hit.attacker);
        Assert.Equal(40f, hit.AttackStrength);
        Near(V(0, 9.5f), hit.point);
        Near(V(0.1f, 9.85f), beam.collision.size);
        Near(V(0, 4.425f), beam.collision.offset);
        Assert.True(beam.psEm.enabled);

        // With nothing in its way, the beam grows to its full length of 40, dist goes to 1 and its
        // particle emission stops.
        Object.Destroy(target);
        Engine.Frames(20);
        Assert.Null(beam.lastHit);
        Assert.Equal(1f, beam.dist);
        Near(V(0.1f, 40), beam.collision.size);
        Assert.False(beam.psEm.enabled);
    }

    [Fact]
    public void ABeamOnTheGroundMakesGroundHits() {
        Scene();
        Ground();
        GameObject shooter = Game.Entity("Shooter"), bystander = Fighter(V(1.2f, -5));
        // Pointing down at 180 degrees, the beam meets the ground's top at y -5.5, and three white
        // hits sit there scaled 1.5. The fighter 1.2 to the side, standing on the ground, is hit
        // by the shooter, though the beam's lastHit stays null.
        BlastVisuals beam = Beam(180);
        Game.Load();
        Add(beam, new PlayerBlast { color = new float4(1, 0, 0, 1), parent = E(shooter) });
        Engine.Frames(30);

        Assert.Null(beam.lastHit);
        Assert.Equal(5.85f, beam.landDistance, 3);
        Assert.True(beam.psEm.enabled);
        Assert.Equal(3, Hits().Length);
        Assert.All(Hits(), h => {
            Near(V(0, -5.5f), h.transform.position);
            Assert.Equal(1.5f, h.transform.localScale.x, 4);
            Assert.Equal(Color.white, Tint(h));
        });
        Assert.Equal(E(shooter), Get<AttackLanded>(bystander).attacker);
    }

    /// <summary>
    /// A small red blast of size 0.4 on the given layer, by default colliding with every layer but
    /// its own layer 10. It flies in +x for its owner, timed from the current Time.time.
    /// </summary>
    static SmallBlastVisuals SmallBlast(Vector2 at, Entity owner, int layer = 10, int collidesWith = ~(1 << 10)) {
        var go = Body("SmallBlast", at, layer, typeof(CircleCollider2D), typeof(Rigidbody2D), typeof(TrailRenderer), typeof(ParticleSystem), typeof(tk2dSprite));
        go.GetComponent<CircleCollider2D>().radius = 0.2f;
        go.AddComponent<VelocityComponent>();
        var blast = go.AddComponent<SmallBlastVisuals>();
        blast.lightning = go.GetComponent<ParticleSystem>();
        blast.trail = go.GetComponent<TrailRenderer>();
        blast.center = go.GetComponent<tk2dSprite>();
        blast.collidesWith = collidesWith;
        blast.SetSize(0.4f);
        blast.SetColor(Color.red);
        Add(blast, new PlayerSmallBlast { direction = new float2(1, 0), parent = owner, startedAt = Time.time });
        return blast;
    }

    [Fact]
    public void ASmallBlastEndsOnAWallWithAPaleHit() {
        Scene();
        // A fighter made into a wall: its circle is swapped for a 0.5 by 2 box at x 0.6, so its
        // left face is at 0.35, where the pale hit appears. The blast's entity is gone, strength
        // 30 lands on the wall, and the blast's collider and centre sprite are switched off.
        GameObject owner = Game.Entity("Owner"), wall = Fighter(Vector2.zero);
        Object.DestroyImmediate(wall.GetComponent<CircleCollider2D>());
        wall.AddComponent<BoxCollider2D>().size = V(0.5f, 2);
        wall.transform.position = V(0.6f, 0);
        Game.Load();
        SmallBlastVisuals blast = SmallBlast(Vector2.zero, E(owner));
        Entity entity = E(blast);
        Engine.Frames(5);

        Assert.False(Em.Exists(entity));
        FireballHitVisuals hit = Assert.Single(Hits());
        Near(V(0.35f, 0), hit.transform.position);
        Assert.Equal(new Color(1, 0.7f, 0.7f), Tint(hit));
        var landed = Get<AttackLanded>(wall);
        Assert.Equal(E(owner), landed.attacker);
        Assert.Equal(30f, landed.AttackStrength);
        Assert.False(blast.GetComponent<Collider2D>().enabled);
        Assert.Equal(Color.clear, blast.center.color);

        Engine.Frames(48); // the blast lingers 0.5 s, the hit as many seconds as the blast's size
        Assert.True(blast == null);
        Assert.Empty(Hits());
    }

    [Fact]
    public void SmallBlastsTakeSizeAndColoursAndWobbleByAge() {
        Scene();
        Game.Load();
        SmallBlastVisuals first = SmallBlast(Vector2.zero, Entity.Null);
        // At size 0.4 the trail width is twice the size. The centre is pale red (1, 0.7, 0.7), and
        // the trail is full red at key 0.5, fading to zero alpha at its end.
        Assert.Equal(0.8f, first.trail.widthMultiplier, 4);
        first.SetSize(1f);
        Assert.Equal(1.2f, first.size);
        Assert.Equal(new Color(1, 0.7f, 0.7f), first.center.color);
        Assert.Equal(new GradientColorKey(Color.red, 0.5f), first.trail.colorGradient.colorKeys[0]);
        Assert.Equal(0f, first.trail.colorGradient.Evaluate(1f).a);

        // The velocity wobbles with the blast's age, not the clock. The first blast's velocity
        // after its first six frames, about (30, -4), is matched by a blast made nine frames
        // later, after its own six.
        Engine.Frames(6);
        Vector2 firstAt6 = Vel(first);
        Near(V(30, -4), firstAt6, 0.05f);
        Engine.Frames(9);
        SmallBlastVisuals later = SmallBlast(V(0, 5), Entity.Null);
        Engine.Frames(6);
        Near(firstAt6, Vel(later), 0.01f);
    }

    [Fact]
    public void SmallBlastsSpareTheirOwnerAndSiblingsAndExpire() {
        Scene();
        // The owner is on layer 11, and the blast on the owner hits nothing. Nor does the blast at
        // x 20 sharing its spot with a layer-11 blast whose collidesWith is 0. After 179 frames
        // all are alive with no hits, and by 182 the lone blast's entity and GameObject are gone.
        var owner = Body("Owner", V(10, 0), 11, typeof(CircleCollider2D));
        Game.Load();
        Entity ownerEntity = E(owner);
        SmallBlastVisuals onOwner = SmallBlast(V(10, 0), ownerEntity);
        SmallBlast(V(20, 0), ownerEntity, 11, 0);
        SmallBlastVisuals onSibling = SmallBlast(V(20, 0), ownerEntity);
        SmallBlastVisuals lone = SmallBlast(V(30, 0), ownerEntity);
        Entity loneEntity = E(lone);
        Engine.Frames(179);
        Assert.True(Has<PlayerSmallBlast>(onOwner) && Has<PlayerSmallBlast>(onSibling) && Em.Exists(loneEntity));
        Assert.Empty(Hits());

        Engine.Frames(3);
        Assert.False(Em.Exists(loneEntity));
        Assert.True(lone == null);
    }

    [Fact]
    public void APostBeamIsStyledToItsLengthAndFadesOut() {
        Scene();
        var post = new GameObject("PostBeam", typeof(ParticleSystem));
        var core = new GameObject("Core").AddComponent<LineRenderer>();
        core.transform.SetParent(post.transform);
        var styler = post.AddComponent<PostBeamStyler>();
        Game.Load();
        // The particle shape is 6 long, its start colour is a two-colour range from red, and the
        // core line runs 3 each side of the centre. After a frame, the width at the end of the
        // curve is 2/3.
        styler.Style(6f, Color.red);

        ParticleSystem ps = post.GetComponent<ParticleSystem>();
        Assert.Equal(V3(6, 1, 1), ps.shape.scale);
        Assert.Equal(Color.red, ps.main.startColor.colorMin);
        Assert.Equal(ParticleSystemGradientMode.TwoColors, ps.main.startColor.mode);
        Assert.Equal(V3(-3, 0, 0), core.GetPosition(0));
        Assert.Equal(V3(3, 0, 0), core.GetPosition(1));
        Engine.Frame();
        Assert.Equal(2f / 3f, core.widthCurve.Evaluate(1f), 3);

    }

    [Fact]
    public void TheUiBlastSpawnsAHitCutsTheTerrainAndBonks() {
        GameSettings settings = Scene();
        settings.destructibleTerrain = new GameObject("Terrain").AddComponent<DestructibleTerrain>();
        // A white 32 by 32 texture at 32 pixels per unit gives a 1-unit sprite centred on the
        // origin. So pixel x 24 lies at world 24/32 - 0.5 = 0.25, under the spawner, and pixel 4,
        // at -0.375, is outside the cut.
        var texture = new Texture2D(32, 32);
        texture.SetPixels(Array.ConvertAll(new Color[32 * 32], c => Color.white));
        var wall = new GameObject("Wall").AddComponent<SpriteRenderer>();
        wall.sprite = Sprite.Create(texture, new Rect(0f, 0f, 32f, 32f), V(0.5f, 0.5f), 32f);
        var destructible = wall.gameObject.AddComponent<Destructible2D.D2dDestructibleSprite>();
        var spawner = new GameObject("Spawner").AddComponent<UIBlastHitSpawner>();
        spawner.transform.position = V(0.25f, 0);
        Game.Load();
        destructible.Rebuild(); // as the editor leaves it

        // With false, SpawnBlastHit spawns nothing and plays nothing. With true, it places a hit
        // at the spawner, bonks at volume 10 and cuts the terrain there.
        spawner.SpawnBlastHit(0, false);
        Assert.Empty(Hits());
        Assert.Empty(settings.audioSource.played);
        spawner.SpawnBlastHit(0, true);
        Near(V(0.25f, 0), Assert.Single(Hits()).transform.position);
        Assert.Equal(new[] { (settings.bonkSound, 10f) }, settings.audioSource.played);
        Assert.False(destructible.IsSolid(24, 16));
        Assert.True(destructible.IsSolid(4, 16));
    }

    static GameObject Eye(Vector3 at, Vector2 desired = default) {
        // An enemy with EnemyAI and EyeGuy, 10 stamina and a velocity component, aiming for
        // desired.
        var eye = Body("EyeGuy", at, 0, typeof(CircleCollider2D), typeof(EnemyAI), typeof(EyeGuy));
        eye.AddComponent<StaminaComponent>().Value = new Stamina { currentStamina = 10f, maxStamina = 10f };
        eye.AddComponent<VelocityComponent>();
        eye.GetComponent<EnemyAI>().desiredPosition = desired;
        return eye;
    }

    [Fact]
    public void AnEyeGuyFliesIsHitWhereSeenAndDiesWithoutStamina() {
        Scene();
        // At depth 10 the eye flies straight up toward (2, 3). The collider offset (-1, -0.5)
        // moves the collider to (1, 0.5), where the line from the cameras' point (0, 0, -10) to
        // the eye at (2, 1, 10) crosses z 0.
        var eye = Eye(V3(2, 1, 10), V(2, 3));
        Game.Load();
        Engine.Frames(3);

        Assert.Equal(V(2, 3), Get<Flying>(eye).desiredLocation);
        Vector2 velocity = Vel(eye);
        Assert.True(velocity.y > 0.9f && Mathf.Abs(velocity.x) < 1e-4f);
        Near(V(-1, -0.5f), eye.GetComponent<Collider2D>().offset);

        Entity entity = E(eye);
        // Zero stamina removes the entity on the next frame and leaves an EyeGuyDeath and one
        // white hit at the eye's x and y. The GameObject is gone within three more frames.
        Em.SetComponentData(entity, new Stamina());
        Engine.Frame();
        Assert.False(Em.Exists(entity));
        Near(V(2, 1), Object.FindObjectOfType<EyeGuyDeath>().transform.position);
        FireballHitVisuals fx = Assert.Single(Hits());
        Near(V(2, 1), fx.transform.position);
        Assert.Equal(Color.white, Tint(fx));
        Engine.Frames(3);
        Assert.True(eye == null);
    }

    [Fact]
    public void StaggeredEyeGuysDieNearGroundOnlyRecoveredOnesFlyAndGroundedOnesSettle() {
        Scene();
        Ground();
        GameObject falling = Eye(V3(0, -4.2f, 0)), tumbling = Eye(V3(5, 3, 0));
        GameObject exhausted = Eye(V3(-5, 3, 0)), locked = Eye(V3(-10, 3, 0), V(-10, 8));
        var grounded = Body("Grounded", V(20, 0), 0, typeof(EnemyAI));
        grounded.AddComponent<VelocityComponent>().Value = new Velocity(V(6, -10));
        var hit = Body("Hit", V(1, 20), 0, typeof(EnemyAI), typeof(Rigidbody2D));
        var thrown = Body("Thrown", V(0, 20), 0, typeof(EnemyAI), typeof(Rigidbody2D));
        Game.Load();
        Engine.Frame();
        foreach (GameObject eye in new[] { falling, tumbling }) {
            Add(eye, new Staggered());
            Em.SetComponentData(E(eye), new Velocity(V(0, -12)));
        }
        Add(exhausted, new Exhausted());
        Em.RemoveComponent<Flying>(E(exhausted));
        Add(locked, new HitLocked());
        Em.SetComponentData(E(locked), new Velocity(Vector2.right));
        Add(grounded, new Grounded());
        Add(hit, new AttackLanded { point = new float2(0, 20), direction = Vector2.right });
        Add(thrown, new ThrowLanded { point = new float2(5, 5) });
        Entity fallingEntity = E(falling);
        Engine.Frame();

        // The staggered eye falling at 12 just above the ground top of -5.5 dies, with its death
        // placed on the ground surface, while the one high at y 3 survives. An exhausted eye
        // without Flying does not get it back, a hit-locked one keeps its velocity, and the
        // grounded body goes from (6, -10) to (5.7, -2).
        Assert.False(Em.Exists(fallingEntity));
        Near(V(0, -5.5f), Object.FindObjectOfType<EyeGuyDeath>().transform.position);
        Assert.True(Em.Exists(E(tumbling)));
        Assert.False(Has<Flying>(exhausted));
        Near(Vector2.right, Vel(locked));
        Near(V(5.7f, -2), Vel(grounded));
        // The hit body moves 0.4 along its AttackLanded direction, from x 1 to 1.4. The thrown one
        // is placed at its ThrowLanded point (5, 5).
        Near(V(1.4f, 20), Get<Position2D>(hit).Value);
        Near(V(5, 5), Get<Position2D>(thrown).Value);
    }

    [Fact]
    public void AFormationSpawnsAFlierPerVertexAndTurnsTheirTargets() {
        Scene();
        var formation = new GameObject("Formation", typeof(MeshFilter));
        formation.transform.position = V(3, 4);
        formation.GetComponent<MeshFilter>().sharedMesh = new Mesh { vertices = new[] { Vector3.right, Vector3.up * 2f, -Vector3.right } };
        var flier = formation.AddComponent<FormationFlier>();
        flier.prefab = GameObject.CreatePrefab("Flier");
        flier.prefab.AddComponent<GameObjectEntity>();
        Game.Load();
        // One flier per mesh vertex, all starting at the formation's position (3, 4).
        TargetLocation[] fliers = Object.FindObjectsOfType<TargetLocation>();
        Assert.Equal(3, fliers.Length);
        Assert.All(fliers, f => Assert.Equal(V3(3, 4, 0), f.transform.position));

        // The formation moves to (5, 5), turns 90 degrees and doubles in size. The flier made from
        // the right-hand vertex then targets the formation's position with offset (0, 2): (1, 0)
        // turned to (0, 1) and scaled by 2.
        formation.transform.position = V(5, 5);
        formation.transform.rotation = Quaternion.Euler(0, 0, 90);
        formation.transform.localScale = Vector3.one * 2f;
        Engine.Frame();
        TargetLocation right = Array.Find(fliers, f => f.Value.baseOffset == Vector3.right);
        ITargetLocation target = Get<ITargetLocation>(right);
        Assert.Equal(V3(5, 5, 0), target.position);
        Near(V(0, 2), target.offset);
    }

    [Fact]
    public void AnEyeStalkReachesItsTerminusOrWandersAndSparks() {
        Scene();
        var stalk = new GameObject("Stalk").AddComponent<LineRenderer>();
        stalk.positionCount = 3;
        stalk.transform.position = V(1, 0);
        Transform mid = new GameObject("Mid").transform, tip = new GameObject("Tip").transform;
        mid.position = V3(2, 2, 5);
        tip.position = V3(3, 1, 4);
        var sparks = new GameObject("Sparks").AddComponent<ParticleSystem>();
        sparks.transform.SetParent(stalk.transform);
        var eye = stalk.gameObject.AddComponent<EyeStalk>();
        eye.midPoint = mid;
        eye.terminus = tip;
        eye.t_ps = sparks.transform;
        Game.Load();
        Engine.Frame();
        // The stalk's points are local to its origin at (1, 0), with z dropped. The tip (3, 1)
        // gives (2, 1), and the middle point is half of the mid transform's (1, 2), that is (0.5,
        // 1). With a terminus, the sparks emit nothing.
        Assert.Equal(V3(0.5f, 1, 0), stalk.GetPosition(1));
        Assert.Equal(V3(2, 1, 0), stalk.GetPosition(2));
        Assert.Equal(0f, sparks.emission.rateOverTime.constant);

        // Without a terminus, the sparks rise to 10 and the end wanders, staying within 1.1 of a
        // point 1.134 times (1, 2).
        eye.terminus = null;
        Engine.Frames(60);
        Assert.Equal(10f, sparks.emission.rateOverTime.constant);
        Vector2 end = stalk.GetPosition(2);
        Assert.True((end - V(1, 2) * 1.134f).magnitude < 1.1f);
    }

    [Fact]
    public void AChomperSaysOwWhileAnEyeGuyDiesThenChompsAndBobs() {
        Scene();
        var library = new GameObject("Clips").AddComponent<tk2dSpriteAnimation>();
        library.clips = Array.ConvertAll(new[] { "ExampleOw", "ExampleChomp" }, n => new tk2dSpriteAnimationClip { name = n, frames = new[] { new tk2dSpriteAnimationFrame() } });
        var chomper = new GameObject("Chomper", typeof(tk2dSprite), typeof(tk2dSpriteAnimator), typeof(BobUpAndDown), typeof(HurtAnimForSplode));
        var animator = chomper.GetComponent<tk2dSpriteAnimator>();
        animator.Library = library;
        var bob = chomper.GetComponent<BobUpAndDown>();
        bob.extent = 1f;
        Game.Load();
        // After 120 frames the chomper chomps and bobs, its local y at -0.5 with extent 1. An
        // EyeGuy death switches it to ExampleOw with bobbing off, y reset to 0 and x shaking by at
        // most 0.1. Forty frames later it chomps and bobs again.
        Engine.Frames(120);
        Assert.True(animator.IsPlaying("ExampleChomp") && bob.enabled);
        Near(V(0, -0.5f), chomper.transform.localPosition);

        EyeGuyDeathSpawn.Spawn(new EyeGuyDeathSpawnData { position = Vector2.zero, normal = Vector2.up, strength = 0.5f });
        Engine.Frame();
        Assert.True(animator.IsPlaying("ExampleOw") && !bob.enabled);
        Assert.True(Mathf.Abs(chomper.transform.localPosition.x) <= 0.1f && chomper.transform.localPosition.y == 0f);

        Engine.Frames(40);
        Assert.True(animator.IsPlaying("ExampleChomp") && bob.enabled);
    }

    [Fact]
    public void TheSlugTailAttacksAfterASecondAndDiesWithTheEyeGuys() {
        Scene();
        // The far-away eye keeps an EyeGuy alive until it is destroyed. The tail zone is a 10 by 4
        // trigger at the origin.
        var eye = Eye(V3(20, 20, 0));
        var slug = new GameObject("Slug").AddComponent<ScreamWhenEyeGuyDies>();
        var tail = new GameObject("Tail", typeof(Animator), typeof(AudioSource), typeof(SlugTailAudio));
        var ouch = tail.GetComponent<SlugTailAudio>().ouch = AudioClip.Create("ouch", 441, 1, 44100, false);
        var animator = tail.GetComponent<Animator>();
        animator.Play("Idle");
        var zone = new GameObject("TailZone", typeof(BoxCollider2D));
        zone.GetComponent<BoxCollider2D>().isTrigger = true;
        zone.GetComponent<BoxCollider2D>().size = V(10, 4);
        var trigger = zone.AddComponent<TriggerTail>();
        Game.SetField(trigger, "parentSlug", slug);
        Game.SetField(trigger, "tailAnimator", animator);
        var player = Fighter(V(2, 0));
        Game.Load();
        Engine.Frames(30);
        // Leaving the zone for two frames restarts the wait, so the earlier 30 frames inside do
        // not count. 55 frames after the return AttackReady is still off, and by 65 it is on.
        player.transform.position = V(20, 0);
        Engine.Frames(2);
        player.transform.position = V(2, 0);
        Engine.Frames(55);
        Assert.False(animator.GetBool("AttackReady"));

        Engine.Frames(10);
        Assert.True(animator.GetBool("AttackReady"));
        // Ready to attack, the tail stands at (9, -5.5, 10), turned 70 degrees about y.
        Assert.Equal(V3(9, -5.5f, 10), tail.transform.position);
        Assert.Equal(70f, tail.transform.eulerAngles.y, 2);

        // Destroying the only EyeGuy sets SluggoDead, plays the ouch once at volume 1 and destroys
        // the trigger.
        Object.Destroy(eye);
        Engine.Frames(3);
        Assert.True(animator.GetBool("SluggoDead"));
        Assert.Equal(new[] { (ouch, 1f) }, tail.GetComponent<AudioSource>().played);
        Assert.True(trigger == null);
    }
}
