/*
 * Exercises the camera, the off-screen markers and a set of small behaviours. Each test builds its
 * scene in code, calls Game.Load, steps Engine frames with chosen time steps, and then checks
 * transforms, camera sizes and component state. Every test starts from Game.Reset, either through
 * CameraTests.Scene or by adding GameObjects by hand. CameraTests.Scene builds the program's scene
 * with a given number of computer players and overrides the zoom range. CameraTests.Near is the
 * comparison all three classes share, and many expected values are traced from the frame steps
 * passed to Engine.Frames.
 */
using System;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;
using UnityStandardAssets.ImageEffects;
using Xunit;

// G11: the camera. The start's scene has a 40 x 24 level around the origin and a 16:9 screen.
public class CameraTests {
    /// <summary>
    /// Builds the program's scene with the given number of computer players, then assigns the zoom
    /// bounds, so they replace whatever the built scene held. Callers still call Game.Load
    /// themselves, which lets a test change the scene before loading.
    /// </summary>
    internal static CameraOperator Scene(int cpus, float minZoom, float maxZoom) {
        Game.Reset();
        Program.BuildScene(cpus);
        var op = UnityEngine.Object.FindObjectOfType<CameraOperator>();
        op.minZoom = minZoom;
        op.maxZoom = maxZoom;
        return op;
    }

    /// <summary>
    /// Creates a bare entity with only Stamina, Velocity and Position2D, which the framing tests
    /// treat as a fighter. vx gives it a horizontal velocity, and in the framing test that velocity
    /// is what makes the camera lead it.
    /// </summary>
    static Entity Fighter(float x, float y, float vx = 0f) {
        Entity e = Game.Em.CreateEntity();
        Game.Em.AddComponentData(e, new Stamina());
        Game.Em.AddComponentData(e, new Velocity(new Vector2(vx, 0f)));
        Game.Em.AddComponentData(e, new Position2D { Value = new float2(x, y) });
        return e;
    }

    /// <summary>
    /// Passes when the gap is at most within, 0.01 by default, so the check is absolute rather than
    /// relative. The message carries both values for a failing run.
    /// </summary>
    internal static void Near(float expected, float actual, float within = 0.01f) {
        Assert.True(Math.Abs(expected - actual) <= within, "expected " + expected + ", got " + actual);
    }

    /// <summary>
    /// Compares by the length of the difference against a fixed 0.001, tighter than the float
    /// overload's default.
    /// </summary>
    internal static void Near(Vector3 expected, Vector3 actual) {
        Assert.True((expected - actual).magnitude <= 0.001f, "expected " + expected + ", got " + actual);
    }

    [Fact]
    public void TheCameraFramesTheSpawnedFightersAndFocusesOnAJoinerForOneAndAHalfRealSeconds() {
        // Two computer players and a zoom range of 4 to 12. The 89 frames let them spawn and the
        // camera settle before the checks, which want each of them inside the middle 90% of the
        // viewport.
        CameraOperator op = Scene(2, 4f, 12f);
        Game.Load();
        Engine.Frames(89);
        var cpus = UnityEngine.Object.FindObjectsOfType<PlayerSignifier>();
        Assert.Equal(2, cpus.Length);
        foreach (PlayerSignifier cpu in cpus) {
            Vector3 vp = Camera.main.WorldToViewportPoint(cpu.transform.position);
            Assert.InRange(vp.x, 0.05f, 0.95f);
            Assert.InRange(vp.y, 0.05f, 0.95f);
        }
        Assert.InRange(op.camera.orthographicSize, 4f, 12f);

        // Return is held for exactly one frame and then released, so the game sees a single press.
        // The time scale drops to 0.01 at once, and the operator's temporary target is the new
        // player rather than one of the computer players.
        Input.SetKey(KeyCode.Return, true);
        Engine.Frame();
        Input.SetKey(KeyCode.Return, false);
        Assert.Equal(0.01f, Time.timeScale);
        Transform joiner = op.tempTarget;
        Assert.NotNull(joiner);
        Assert.DoesNotContain(joiner.GetComponent<PlayerSignifier>(), cpus);
        Engine.Frames(60);
        // Counting from the press: after 61 frames the camera is centred on the joiner at size
        // 1.5, below the zoom minimum of 4, so the focus is not held to the zoom range. After 88
        // frames time is still slowed; after 92 it is back to 1 and the temporary target is
        // cleared.
        Near(joiner.position.x, op.transform.position.x);
        Near(1.5f, op.camera.orthographicSize);
        Engine.Frames(27);
        Assert.Equal(0.01f, Time.timeScale);
        Engine.Frames(4);
        Assert.Equal(1f, Time.timeScale);
        Assert.Null(op.tempTarget);
        Engine.Frame();
        // One frame after the focus ends, the size is exactly the minimum 4, with no easing toward
        // it.
        Assert.Equal(4f, op.camera.orthographicSize);
    }

    // With 0.1 s frames the zoom reaches its target at once and the position halves its gap each frame.
    [Fact]
    public void FramingLeadsMovingFightersOnlyAndTakesInTheDead() {
        // Zero computer players and a 1..100 zoom range that does not clamp. The expected values
        // fit a margin of 2 around the framed span, with the moving runner led 4 ahead. The span
        // -4..6 gives centre 1 and half-width 5 + 2 = 7. Since orthographicSize is half the
        // height, the size is 7 / aspect.
        CameraOperator op = Scene(0, 1f, 100f);
        Game.Load();
        Fighter(-4f, 0f);
        Entity runner = Fighter(2f, 0f, 20f);
        Engine.Frames(60, 0.1f);
        Near(1f, op.transform.position.x);
        Near(7f / op.camera.aspect, op.camera.orthographicSize);

        // Hit-locked, the runner is framed where it stands: the span -4..2 gives centre -1 and
        // half-width 3 + 2 = 5. Exhausted, it is not led either, and the centre stays at -1.
        Game.Em.AddComponentData(runner, new HitLocked { TTL = 100f });
        Engine.Frames(60, 0.1f);
        Near(-1f, op.transform.position.x);
        Near(5f / op.camera.aspect, op.camera.orthographicSize);
        Game.Em.RemoveComponent<HitLocked>(runner);
        Game.Em.AddComponentData(runner, new Exhausted());
        Engine.Frames(60, 0.1f);
        Near(-1f, op.transform.position.x);

        // An entity with PlayerDeath and a position is taken into the frame. With the fighters at
        // y 0 and the dead one at y 8, the centre is y 4 and the half-height 4 + 2 = 6, which then
        // decides the size.
        Entity dead = Game.Em.CreateEntity();
        Game.Em.AddComponentData(dead, new PlayerDeath());
        Game.Em.AddComponentData(dead, new Position2D { Value = new float2(0f, 8f) });
        Engine.Frames(60, 0.1f);
        Near(4f, op.transform.position.y);
        Near(6f, op.camera.orthographicSize);
    }

    // A second collider widens the level to x 30; the level's top stays at y 12.
    [Fact]
    public void ZoomStaysWithinItsRangeAndTheViewInsideTheLevel() {
        // Zoom is limited to 3..6. The added box spans x 10..30 (size 20 at offset 20), and it is
        // added before Game.Load.
        CameraOperator op = Scene(0, 3f, 6f);
        var wing = UnityEngine.Object.FindObjectOfType<LevelBounds>().gameObject.AddComponent<BoxCollider2D>();
        wing.size = new Vector2(20f, 4f);
        wing.offset = new Vector2(20f, 0f);
        Game.Load();
        // Fighters 30 apart need a half-width of at least 15, far more than 6 * aspect shows, so
        // the size is clamped to the maximum 6 with the centre at 0.
        Entity a = Fighter(-15f, 0f), b = Fighter(15f, 0f);
        Engine.Frames(60, 0.1f);
        Assert.Equal(6f, op.camera.orthographicSize);
        Near(0f, op.transform.position.x);

        // Both fighters in the level's top-right corner want the smallest size, 3, and the view is
        // then kept inside the level. Its right edge at x 30 puts the centre at 30 - 3 * aspect,
        // its top at y 12 puts it at 12 - 3 = 9, and z stays at -50.
        Game.Em.SetComponentData(a, new Position2D { Value = new float2(29f, 11f) });
        Game.Em.SetComponentData(b, new Position2D { Value = new float2(29f, 11f) });
        Engine.Frames(60, 0.1f);
        Assert.Equal(3f, op.camera.orthographicSize);
        Near(30f - 3f * op.camera.aspect, op.transform.position.x);
        Near(12f - 3f, op.transform.position.y);
        Near(-50f, op.transform.position.z);
    }

    // The camera eases half way to its target each 0.1 s frame and frames itself with the fighter at the
    // origin, so the shake offset of a frame is 2 * step + position / 2 (at size 4 it is not scaled).
    [Fact]
    public void HitLocksOfStaggeredFightersThatDoNotGrabAndShakingHolesShakeTheCamera() {
        // The fighter sits alone at the origin with zoom 4..8, and 60 frames of 0.1 s let the
        // camera settle before any shake is measured.
        CameraOperator op = Scene(0, 4f, 8f);
        Game.Load();
        Entity fighter = Fighter(0f, 0f);
        Engine.Frames(60, 0.1f);
        // Steps one 0.1 s frame and turns the camera's movement in that frame into the shake
        // offset. Only the magnitude is compared, so the direction of the shake is not checked.
        Func<float> shake = () => {
            Vector2 before = op.transform.position;
            Engine.Frame(0.1f);
            return (((Vector2)op.transform.position - before) * 2f + before / 2f).magnitude;
        };
        // A hit lock alone gives no shake. Adding Staggered gives the lock's Scale of 0.8, and
        // Grabbing cancels the fighter's shake again.
        Near(0f, shake());
        Game.Em.AddComponentData(fighter, new HitLocked { TTL = 100f, Scale = 0.8f });
        Near(0f, shake());
        Game.Em.AddComponentData(fighter, new Staggered());
        Near(0.8f, shake());
        Game.Em.AddComponentData(fighter, new Grabbing());
        Near(0f, shake());

        // One Hole entity with ShakeOnImpact gives 0.5 while the fighter still grabs. With a
        // second hole and Grabbing removed the total is 1, not the sum of the parts, and five
        // frames later it is back to 0.8.
        Game.Entity("Hole", typeof(ShakeOnImpact));
        Near(0.5f, shake());
        Game.Entity("Hole", typeof(ShakeOnImpact));
        Game.Em.RemoveComponent<Grabbing>(fighter);
        Near(1f, shake());
        Engine.Frames(5, 0.1f);
        Near(0.8f, shake());
    }

    [Fact]
    public void FollowPlayerEasesTowardTheTargetWithinTheScreenLimits() {
        // The camera starts at the origin and eases toward the target held inside the screen
        // limits: x 10 from screenWidth, y -2 from screenBottom, and z -10. One 0.02 s frame
        // covers a tenth of the way, (1, -0.2, -1), and 200 more frames arrive at the limit.
        Game.Reset();
        var target = new GameObject("Target");
        target.transform.position = new Vector3(30f, -8f, 0f);
        var follow = new GameObject("Camera").AddComponent<FollowPlayer>();
        Game.SetField(follow, "target", target.transform);
        follow.screenBottom = -2f;
        follow.screenWidth = 10f;
        Game.Load();
        Engine.Frame(0.02f);
        Near(new Vector3(1f, -0.2f, -1f), follow.transform.position);
        Engine.Frames(200, 0.02f);
        Near(new Vector3(10f, -2f, -10f), follow.transform.position);
    }

    [Fact]
    public void RackFocusBlursAfterItsDelayThenTurnsTheCameraOff() {
        // With 0.25 s frames the times are exact. At 0.75 s the blur has 2 iterations. At 2.5 s it
        // has 3 and the camera still draws every layer (mask -1). At 3 s, the 1 s delay plus the 2
        // s unfocus, the mask is 0, the blur is off and RackFocusOnStart is gone.
        Game.Reset();
        var cam = new GameObject("Focus Camera", typeof(Camera));
        var blur = cam.AddComponent<BlurOptimized>();
        var rack = cam.AddComponent<RackFocusOnStart>();
        rack.timeBeforeUnfocus = 1f;
        rack.timeToUnfocus = 2f;
        Game.Load();
        Engine.Frames(3, 0.25f);
        Assert.Equal(2, blur.blurIterations);
        Engine.Frames(7, 0.25f);
        Assert.Equal(3, blur.blurIterations);
        Assert.Equal(-1, cam.GetComponent<Camera>().cullingMask);
        Engine.Frames(2, 0.25f);
        Assert.Equal(0, cam.GetComponent<Camera>().cullingMask);
        Assert.False(blur.enabled);
        Assert.Null(cam.GetComponent<RackFocusOnStart>());
    }

    [Fact]
    public void BlasterMouseAndMouseMoveScriptFollowThePointer() {
        Game.Reset();
        // An orthographic main camera at z -10. BlasterMouse gets its point through the
        // OnScreenPositionChanged message, sent directly here, while MouseMoveScript reads
        // Input.mousePosition and the arrow keys.
        var cam = new GameObject("Main Camera") { tag = "MainCamera" };
        cam.transform.position = new Vector3(0f, 0f, -10f);
        cam.AddComponent<Camera>().orthographic = true;
        var blaster = new GameObject("Blaster", typeof(BlasterMouse));
        var mover = new GameObject("Mover", typeof(MouseMoveScript));
        Game.Load();
        // The expected point is 2.5 up and 2.5 times the 16:9 aspect across, the same fraction of
        // the view's half-height and half-width.
        blaster.SendMessage("OnScreenPositionChanged", new Vector2(1440f, 810f));
        Near(new Vector3(2.5f * 16f / 9f, 2.5f, 0f), blaster.transform.position);

        Input.mousePosition = new Vector3(1280f, 700f, 0f);
        // The turning rates follow from the yaw. Three 1/6 s frames with Left held reach 150
        // degrees, 50 per frame, and one frame with Right brings it back 50 to 100, so both keys
        // turn at 300 degrees a second.
        Input.SetKey(KeyCode.LeftArrow, true);
        Engine.Frames(3, 1f / 6f);
        Near(new Vector3(10f, 5f, 0f), mover.transform.position);
        Near(150f, mover.transform.eulerAngles.y, 0.1f);
        Input.SetKey(KeyCode.LeftArrow, false);
        Input.SetKey(KeyCode.RightArrow, true);
        Engine.Frame(1f / 6f);
        Near(100f, mover.transform.eulerAngles.y, 0.1f);
    }
}

// G12: edge markers for off-screen targets. The start's camera stays at the origin at size 5 (its avatars
// lose their stamina, so there are no fighters to frame): the view spans x -8.9..8.9 and y -5..5 inside
// the 40 x 24 level.
public class OffscreenMarkerTests {

    /// <summary>
    /// Builds a marker prefab with a renderer, a child camera and a child ring, and fills
    /// OffscreenFollower's private ring fields by reflection. It returns an instance aimed at the
    /// target; the prefab is only the template and gets no target.
    /// </summary>
    static OffscreenFollower Marker(Transform target) {
        GameObject prefab = GameObject.CreatePrefab("Marker");
        prefab.AddComponent<MeshRenderer>();
        var cam = new GameObject("Marker Camera");
        cam.transform.SetParent(prefab.transform);
        cam.AddComponent<Camera>();
        var ring = new GameObject("Ring");
        ring.transform.SetParent(prefab.transform);
        var follower = prefab.AddComponent<OffscreenFollower>();
        Game.SetField(follower, "_r_outerRing", ring.AddComponent<MeshRenderer>());
        Game.SetField(follower, "ringTransform", ring.transform);
        prefab.AddComponent<GameObjectEntity>();
        follower = UnityEngine.Object.Instantiate(prefab).GetComponent<OffscreenFollower>();
        follower.SetTarget(target);
        return follower;
    }

    /// <summary>
    /// A scene entity standing at the given point, for a marker to track.
    /// </summary>
    static Transform Target(float x, float y) {
        GameObject go = Game.Entity("Target");
        go.transform.position = new Vector3(x, y, 0f);
        return go.transform;
    }

    [Fact]
    public void AnOffScreenAvatarGetsAMarkerAtTheScreenEdgeSizedByItsRoomToTheLevelEdgeInItsColour() {
        CameraTests.Scene(2, 5f, 5f);
        // The StaminaComponent is removed from the player prefab before Game.Load, so the spawned
        // avatars have none. One frame then lets both avatars spawn.
        UnityEngine.Object.DestroyImmediate(UnityEngine.Object.FindObjectOfType<GameSettings>().PlayerPrefab.GetComponent<StaminaComponent>());
        Game.Load();
        Engine.Frame();
        var avatars = UnityEngine.Object.FindObjectsOfType<PlayerSignifier>();
        OffscreenFollower away = Marker(avatars[0].transform), near = Marker(avatars[1].transform);
        // The avatar at x 17 is past the view's right edge at 8.9 and gets a visible marker. The
        // one at (3, -2) is inside the view, so its marker is hidden, parked at 10000 on every
        // axis, and its camera is disabled.
        avatars[0].transform.position = new Vector3(17f, 2f, 0f);
        avatars[1].transform.position = new Vector3(3f, -2f, 0f);
        Engine.Frames(2, 0.1f);

        Assert.True(away.visible);
        Assert.Equal(0.6f, away.scaleFactor, 4);
        // The marker sits on the right edge, 10 * 8/9 = 8.89, at the target's y of 2 and at z 1.6.
        // It is pulled inward along the target's direction measured in view sizes (x 17 over the
        // view width 10 * 16/9, y 2 over the height 10) by 1.65 times the scale 0.6.
        Vector3 inset = new Vector3(17f / (10f * 16f / 9f), 0.2f, 0f);
        CameraTests.Near(new Vector3(10f * 8f / 9f, 2f, 1.6f) - inset.normalized * 1.65f * 0.6f, away.transform.position);
        CameraTests.Near(Vector3.one * 0.6f, away.transform.localScale);
        // The marker's own camera films the target: its orthographic size equals the scale 0.6, it
        // is placed at the target's x and y at z -40, and it renders into the texture the marker's
        // renderer shows. The ring takes the avatar's PlayerColor and points its up axis from the
        // marker toward the avatar.
        Camera markerCamera = away.GetComponentInChildren<Camera>();
        Assert.True(markerCamera.enabled);
        Assert.Equal(0.6f, markerCamera.orthographicSize, 4);
        CameraTests.Near(new Vector3(17f, 2f, -40f), markerCamera.transform.position);
        Assert.Same(markerCamera.targetTexture, away.GetComponent<Renderer>().material.mainTexture);
        Entity avatar = avatars[0].GetComponent<GameObjectEntity>().Entity;
        Assert.Equal(Game.Em.GetComponentData<PlayerColor>(avatar).Value, away.transform.Find("Ring").GetComponent<Renderer>().material.color);
        Vector2 toTarget = ((Vector2)avatars[0].transform.position - (Vector2)away.transform.position).normalized;
        CameraTests.Near(toTarget, away.transform.Find("Ring").up);

        Assert.False(near.visible);
        Assert.Equal(Vector3.one * 10000f, near.transform.position);
        Assert.False(near.GetComponentInChildren<Camera>().enabled);

        // The scale follows the target's room to the level's right edge at x 20: 3 left gives 0.6,
        // 0.5 left gives 0.35, and 4 left gives 0.8.
        avatars[0].transform.position = new Vector3(19.5f, 2f, 0f);
        Engine.Frame(0.1f);
        Assert.Equal(0.35f, away.scaleFactor, 4);
        avatars[0].transform.position = new Vector3(16f, 2f, 0f);
        Engine.Frame(0.1f);
        Assert.Equal(0.8f, away.scaleFactor, 4);
    }

    [Fact]
    public void MarkersHideWhileTimeIsScaledAndReapedOnesAreDestroyed() {
        // A time scale of 0.5 hides a marker as an on-screen target does: it is parked and its
        // camera disabled. reap removes the marker's entity on the next frame but the GameObject
        // only after two more, and the other marker shows again once time is back to 1.
        CameraTests.Scene(0, 5f, 5f);
        Game.Load();
        OffscreenFollower marker = Marker(Target(-15f, 0f)), reaped = Marker(Target(15f, 0f));
        Engine.Frame(0.1f);
        Assert.True(marker.visible);
        Time.timeScale = 0.5f;
        Engine.Frame(0.1f);
        Assert.False(marker.visible);
        Assert.Equal(Vector3.one * 10000f, marker.transform.position);
        Assert.False(marker.GetComponentInChildren<Camera>().enabled);

        Time.timeScale = 1f;
        reaped.reap = true;
        Entity entity = reaped.GetComponent<GameObjectEntity>().Entity;
        Engine.Frame(0.1f);
        Assert.False(Game.Em.Exists(entity));
        Assert.True(reaped != null);
        Engine.Frames(2, 0.1f);
        Assert.True(reaped == null);
        Assert.True(marker.visible);
    }

    // Both targets key to the right-hand slot; the smaller marker anchors it and the other moves away from
    // the anchor's target by half of min(gap, 2 * (0.25 + 0.6 / 2)).
    [Fact]
    public void MarkersSharingAnEdgeSlotSpreadApart() {
        // The nearer target at (18, 2.5) gets scale 0.4 and anchors the slot with no offset. The
        // gap between the targets, (1, 0.5), is about 1.118 long, more than 2 * (0.25 + 0.3) =
        // 1.1. So the other marker's offset is half of 1.1, 0.55, along (1, 0.5), and it is
        // subtracted from that marker's edge position.
        CameraTests.Scene(0, 5f, 5f);
        Game.Load();
        Transform far = Target(17f, 2f), nearer = Target(18f, 2.5f);
        OffscreenFollower big = Marker(far), small = Marker(nearer);
        Engine.Frame(0.1f);
        Assert.Equal(0.4f, small.scaleFactor, 4);
        Assert.Equal(Vector3.zero, small.offset);
        Vector3 away = new Vector3(1f, 0.5f, 0f).normalized * 0.55f;
        CameraTests.Near(away, big.offset);
        CameraTests.Near(big.edgePosition - away, big.transform.position);
        CameraTests.Near(small.edgePosition, small.transform.position);
    }
}

// G14: the small behaviours, each for its one effect.
public class SmallBehaviourTests {
    /// <summary>
    /// Makes a named GameObject at a world position with one component added, and returns the
    /// component for the test to configure.
    /// </summary>
    static T Add<T>(string name, Vector3 position) where T : Component {
        var go = new GameObject(name);
        go.transform.position = position;
        return go.AddComponent<T>();
    }

    [Fact]
    public void FollowersTrackTheirTransforms() {
        Game.Reset();
        Transform other = new GameObject("Other").transform, lead = new GameObject("Lead").transform;
        other.position = lead.position = new Vector3(2f, 3f, 0f);
        var follow = Add<FollowTransform>("Follow", Vector3.zero);
        follow.Other = lead;
        follow.offset = Vector3.up;

        Transform parent = new GameObject("Parent").transform;
        parent.position = new Vector3(1f, 1f, 0f);
        parent.rotation = Quaternion.Euler(0f, 0f, 90f);
        var keep = Add<KeepRotation>("Keep", Vector3.zero);
        keep.transform.SetParent(parent);
        keep.mix = 0.5f;

        var look = Add<LookAtTransform>("Look", Vector3.zero);
        Game.SetField(look, "target", other);

        var line = Add<LineRenderer>("Line", new Vector3(1f, 0f, 0f));
        line.useWorldSpace = false;
        line.gameObject.AddComponent<LineRendererFollowTransforms>().Children = new[] { other, parent };

        var sprite = Add<tk2dSprite>("Sprite", Vector3.zero);
        sprite.scale = new Vector3(-2f, 1f, 1f);
        var mirror = Add<RepositionBySpriteScale>("Mirror", Vector3.zero);
        Game.SetField(mirror, "ToCopy", sprite);

        Game.Load();
        Engine.Frame();
        // After one frame, FollowTransform sits at the lead plus its offset, (2, 3) + (0, 1).
        // KeepRotation, with mix 0.5 under a parent turned 90 degrees, ends at 45. LookAtTransform
        // faces from the origin toward (2, 3).
        CameraTests.Near(new Vector3(2f, 4f, 0f), follow.transform.position);
        CameraTests.Near(new Vector3(0.5f, 1.8f, 0f), keep.transform.position);
        CameraTests.Near(45f, keep.transform.eulerAngles.z);
        CameraTests.Near(new Vector3(2f, 3f, 0f).normalized, look.transform.forward);
        // The line is in local space at (1, 0). Its first point is its own origin, and the two
        // children follow as their world positions minus (1, 0): (2, 3) becomes (1, 3) and (1, 1)
        // becomes (0, 1).
        Assert.Equal(3, line.positionCount);
        Assert.Equal(Vector3.zero, line.GetPosition(0));
        CameraTests.Near(new Vector3(1f, 3f, 0f), line.GetPosition(1));
        CameraTests.Near(new Vector3(0f, 1f, 0f), line.GetPosition(2));
        // Only the sign of the sprite's x scale is copied: -2 gives -1, and once the scale goes
        // back to one, the mirror's does too.
        Assert.Equal(new Vector3(-1f, 1f, 1f), mirror.transform.localScale);

        // With its lead destroyed, FollowTransform keeps its last position, (2, 4), instead of
        // moving.
        UnityEngine.Object.Destroy(lead.gameObject);
        Engine.Frame();
        sprite.scale = Vector3.one;
        Engine.Frame();
        CameraTests.Near(new Vector3(2f, 4f, 0f), follow.transform.position);
        Assert.Equal(Vector3.one, mirror.transform.localScale);
    }

    [Fact]
    public void SpinnersTurnAndMoversWrapAround() {
        // The mover starts at 4.97 with speed 2. One 0.02 s frame takes it to 5.01, just past
        // endPos 5, and the next frame puts it at beginPos -5. The spinner turns at 90 degrees a
        // second and has run 0.02 + 0.02 + 0.46 = 0.5 s by the last check, hence 45.
        Game.Reset();
        var spin = Add<Norsavo.SpinScript>("Spin", Vector3.zero);
        spin.rotness = new Vector3(0f, 0f, 90f);
        var mover = Add<MoveRightAndHeal>("Mover", new Vector3(4.97f, 1f, 0f));
        mover.speed = 2f;
        mover.beginPos = -5f;
        mover.endPos = 5f;
        Game.Load();
        Engine.Frame(0.02f);
        CameraTests.Near(new Vector3(5.01f, 1f, 0f), mover.transform.position);
        Engine.Frame(0.02f);
        CameraTests.Near(new Vector3(-5f, 1f, 0f), mover.transform.position);
        Engine.Frame(0.46f);
        CameraTests.Near(45f, spin.transform.eulerAngles.z);
    }

    [Fact]
    public void EffectsTintPlayOnceAndStep() {
        Game.Reset();
        // On the first frame the tint is the sprite colour at quarter strength: (1, 0.5, 0, 1)
        // becomes (0.25, 0.125, 0, 0.25). After the sprite turns blue, the next frame lands
        // halfway between that tint and blue at quarter strength, (0, 0, 0.25, 0.25), giving
        // (0.125, 0.0625, 0.125, 0.25).
        var tinted = Add<MeshRenderer>("Glow", Vector3.zero);
        tinted.sharedMaterial = new Material(Shader.Find("Glow"));
        var sr = Add<SpriteRenderer>("Sprite", Vector3.zero);
        sr.color = new Color(1f, 0.5f, 0f, 1f);
        Game.SetField(sr.gameObject.AddComponent<ChangeRelatedColor>(), "otherRenderer", tinted);

        // Three animation frames with an event only on the first, shared by all three clips. Spark
        // is clip 0 and plays once; the other two loop.
        var frames = new[] { new tk2dSpriteAnimationFrame { triggerEvent = true }, new tk2dSpriteAnimationFrame(), new tk2dSpriteAnimationFrame() };
        var library = Add<tk2dSpriteAnimation>("Library", Vector3.zero);
        library.clips = new[] {
            new tk2dSpriteAnimationClip { name = "Spark", frames = frames, fps = 30f, wrapMode = tk2dSpriteAnimationClip.WrapMode.Once },
            new tk2dSpriteAnimationClip { name = "Run", frames = frames, fps = 30f },
            new tk2dSpriteAnimationClip { name = "Jump", frames = frames, fps = 30f }
        };
        // Spark's clip has 3 frames at 30 fps, so two 0.05 s frames take its clip time to 3 and it
        // stops. After that second frame DisableAfterPlay's object is found inactive, and
        // reactivating it makes the animator play again.
        var spark = Add<tk2dSpriteAnimator>("Spark", Vector3.zero);
        spark.Library = library;
        spark.gameObject.AddComponent<DisableAfterPlay>();

        var runner = Add<tk2dSpriteAnimator>("Runner", Vector3.zero);
        runner.Library = library;
        var source = runner.gameObject.AddComponent<AudioSource>();
        var steps = runner.gameObject.AddComponent<FootStepSound>();
        var step = AudioClip.Create("Step", 100, 1, 44100, false);
        steps.anim = runner;
        steps.stepSounds = new[] { step, AudioClip.Create("Step2", 100, 1, 44100, false) };

        Game.Load();
        Engine.Frame(0.05f);
        Assert.Equal(new Color(0.25f, 0.125f, 0f, 0.25f), tinted.sharedMaterial.GetColor("_TintColor"));
        Assert.True(spark.gameObject.activeSelf);
        sr.color = new Color(0f, 0f, 1f, 1f);
        Engine.Frame(0.05f);
        Assert.Equal(new Color(0.125f, 0.0625f, 0.125f, 0.25f), tinted.sharedMaterial.GetColor("_TintColor"));
        Assert.False(spark.gameObject.activeSelf);
        spark.gameObject.SetActive(true);
        Assert.True(spark.Playing);

        // Play enters frame 0 at once and fires that frame's event inside the call, so any step
        // sound is already in source.played before a frame runs. Jump's event gives none; Run's
        // gives one step at volume 1 with a pitch within 7.5% of 1.
        runner.Play("Jump");
        Assert.Empty(source.played);
        runner.Play("Run");
        Assert.Equal(new[] { (step, 1f) }, source.played);
        Assert.InRange(source.pitch, 0.925f, 1.075f);
    }

    [Fact]
    public void SettersChangeBodyAiDifficultyAndCollider() {
        Game.Reset();
        // Each setter acts once: MakeBotsDumb changes the saved AIDifficulty from 0.8 to 0 within
        // a frame, and the ChageIsKinematic message turns the kinematic body dynamic.
        var body = Add<Rigidbody2D>("Platform", Vector3.zero);
        body.bodyType = RigidbodyType2D.Kinematic;
        body.gameObject.AddComponent<MakeKinematicOnStart>();
        PlayerPrefs.SetFloat("AIDifficulty", 0.8f);
        Add<MakeBotsDumb>("Menu", Vector3.zero);
        var col = Add<BoxCollider2D>("Ghost", Vector3.zero);
        var ghost = col.gameObject.AddComponent<Dissapates>();
        ghost.col = col;
        Game.Load();
        Engine.Frame();
        Assert.Equal(0f, PlayerPrefs.GetFloat("AIDifficulty", 1f));
        body.SendMessage("ChageIsKinematic");
        Assert.Equal(RigidbodyType2D.Dynamic, body.bodyType);

        // Setting discorporated turns the collider off, but not on every frame: re-enabled by
        // hand, it stays on after the next frame. Clearing discorporated enables it again.
        ghost.discorporated = true;
        Engine.Frame();
        Assert.False(col.enabled);
        col.enabled = true;
        Engine.Frame();
        Assert.True(col.enabled);
        col.enabled = false;
        ghost.discorporated = false;
        Engine.Frame();
        Assert.True(col.enabled);
    }
}
