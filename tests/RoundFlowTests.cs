/*
 * Tests round flow, the lives counter, joining, menu texts and spawn helpers on scenes that
 * Program.BuildScene makes and Engine.Frames runs. The constructor resets the game and the virtual
 * input and sends Console.Error into a buffer. Run fails a test as soon as any of its frames
 * writes to that buffer, and Dispose restores the error stream and resets everything again. Start
 * builds and loads a scene with CPU slots, a build index and a stock. Tests then act through
 * slots, Rewired players, virtual pads and keys, and read back entities, UI and announcements.
 * RunUntil polls with sleeps where device changes arrive from another thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using LinuxInputDevice;
using Rewired;
using TMPro;
using Unity.Entities;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Receives the spawn system's Cleanup message on an avatar.</summary>
public class RoundFlowCleanupProbe : MonoBehaviour {
    /// <summary>
    /// Counts Cleanup calls; the removal test expects exactly one.
    /// </summary>
    public int calls;
    void Cleanup() { calls++; }
}

/// <summary>
/// Round flow, lives counter, joining, menu texts and spawn helpers, as the engine stand-in runs them.
/// </summary>
public class RoundFlowTests : IDisposable {
    /// <summary>
    /// Collects everything written to the error stream during frames. Run asserts it is still empty
    /// after each batch of frames.
    /// </summary>
    readonly StringWriter errors = new StringWriter();
    readonly TextWriter stderr = Console.Error;
    List<LocalPlayerDataComponent> slots;

    public RoundFlowTests() {
        Game.Reset();
        VirtualInput.Reset();
        Console.SetError(errors);
    }

    public void Dispose() {
        Console.SetError(stderr);
        Game.Reset();
        VirtualInput.Reset();
    }

    static GameSettings Settings => CRBootstrap.Settings;
    static string Announced => Settings.announcement.text;

    /// <summary>
    /// Finds a slot by controller id. CPUs have the ids -1 down to -cpus, and the human player has
    /// 0.
    /// </summary>
    LocalPlayerDataComponent Slot(int id) => slots.Find(s => s.ControllerId == id);

    /// <summary>The start's scene with the given CPUs (ids -cpus..-1) and player 0, in build index scene.</summary>
    void Start(int cpus, int scene = 1, int maxStock = 5) {
        // Scene index 0 spends no lives, as the respawn test shows, so the default of 1 makes each
        // death cost a life.
        slots = Program.BuildScene(cpus);
        UnityEngine.SceneManagement.SceneManager.SetBuildIndex(scene);
        // The stock is set on the scene's settings before Game.Load, so it applies from the first
        // spawn.
        UnityEngine.Object.FindObjectOfType<GameSettings>().playerMaxStock = maxStock;
        Game.Load();
    }

    /// <summary>
    /// dt may be larger than a normal frame; the respawn test uses 0.1 s steps to cover seconds
    /// quickly.
    /// </summary>
    void Run(int frames, float dt = 1f / 60f) {
        Engine.Frames(frames, dt);
        Assert.Equal("", errors.ToString());
    }

    /// <summary>
    /// An avatar counts as spawned while its entity exists. A killed or removed avatar's entity is
    /// gone.
    /// </summary>
    static bool Spawned(LocalPlayerDataComponent slot) => Game.Em.Exists(slot.Avatar);
    static GameObject AvatarOf(LocalPlayerDataComponent slot) => Game.Em.GetComponentObject<Transform>(slot.Avatar).gameObject;
    /// <summary>
    /// Destroying the avatar object at once is how these tests make a fighter die.
    /// </summary>
    static void Kill(LocalPlayerDataComponent slot) => UnityEngine.Object.DestroyImmediate(AvatarOf(slot));

    // ---- G1 round flow ----

    [Fact]
    public void RoundFlowSpendsLivesOutsideSceneZeroAndAnnouncesTheLastOneStanding() {
        // With a maximum stock of 1, each CPU's only life is the one in play, so its remaining
        // lives read 0 right after spawning.
        Start(2, scene: 1, maxStock: 1);
        Run(1);
        Assert.True(Spawned(Slot(-1)) && Spawned(Slot(-2)));
        Assert.Equal(0, Slot(-1).remainingLives);
        Assert.Equal("", Announced);
        Kill(Slot(-2));
        Run(1);
        Assert.Equal("", Announced); // the one-left condition must hold on two frames in a row
        Run(1);
        Assert.Equal("White and Red CPU wins!", Announced);
        Assert.True(Settings.gameOver);
        // The killed CPU has no lives left, so after 300 frames it has neither respawned nor
        // stayed in play.
        Run(300);
        Assert.False(Spawned(Slot(-2)));
        Assert.False(Slot(-2).isPlaying);
    }

    [Fact]
    public void RespawnWaitsForTheTimerAndOnlyForCpusOrPlayingRewiredPlayers() {
        // Scene 0 with one CPU. Player 0 is not playing, so only the CPU spawns.
        Start(1, scene: 0);
        Run(1);
        Assert.True(Spawned(Slot(-1)));
        Assert.False(Spawned(Slot(0)));
        Kill(Slot(-1));
        // After 29 steps of 0.1 s (2.9 s) the respawn has begun but not finished. Two more steps
        // (3.1 s) finish it, so the timer lies in between.
        Run(29, 0.1f);
        Assert.False(Spawned(Slot(-1)));
        Assert.True(Slot(-1).hasBegunRespawn);
        Run(2, 0.1f);
        Assert.True(Spawned(Slot(-1)));
        Assert.Equal(5, Slot(-1).remainingLives); // scene 0 spends no lives
        Assert.False(Spawned(Slot(0)));
        // Once Rewired marks player 0 as playing, the player spawns on the next frame.
        ReInput.players.GetPlayer(0).isPlaying = true;
        Run(1);
        Assert.True(Spawned(Slot(0)));
    }

    [Fact]
    public void ALateJoinerIsAnnouncedAndTopsUpThoseStillIn() {
        Start(2);
        Run(1);
        Assert.Equal("", Announced); // no announcement in the first second
        // 60 frames take the round past its first second, so announcements can appear.
        Run(60);
        Slot(-1).remainingLives = 1;
        Slot(-2).remainingLives = 0;
        Kill(Slot(-2));
        ReInput.players.GetPlayer(0).isPlaying = true;
        Run(1);
        Assert.Equal("Red Player joined!", Announced);
        Assert.Equal(0.01f, Time.timeScale); // the camera turns to the newcomer
        // Every slot still in is topped up to 4 lives: -1 goes from 1 to 4 and the newcomer gets
        // 4. Slot -2, dead with none left, stays at 0.
        Assert.Equal(4, Slot(-1).remainingLives);
        Assert.Equal(4, Slot(0).remainingLives);
        Assert.Equal(0, Slot(-2).remainingLives);
        // Killing the last CPU with no lives left makes the newcomer the winner, announced within
        // two frames.
        Kill(Slot(-1));
        Slot(-1).remainingLives = 0;
        Run(2);
        Assert.Equal("Red Player wins!", Announced);
    }

    [Fact]
    public void ARemovedPlayersAvatarIsCleanedUpAndThenThePlayerIsOut() {
        Start(1, scene: 0);
        Run(1);
        GameObject avatar = AvatarOf(Slot(-1));
        var probe = avatar.AddComponent<RoundFlowCleanupProbe>();
        // On the next frame, Cleanup is sent once, the avatar is parked at 100000 on every axis
        // and its entity is gone. The frame after that destroys the object and takes the slot out
        // of play with no lives.
        Slot(-1).ShouldRemove = true;
        Run(1);
        Assert.Equal(1, probe.calls);
        Assert.Equal(Vector3.one * 100000, avatar.transform.position);
        Assert.False(Spawned(Slot(-1)));
        Run(1);
        Assert.True(avatar == null);
        Assert.False(Slot(-1).isPlaying);
        Assert.Equal(0, Slot(-1).remainingLives);
        Run(300);
        Assert.False(Spawned(Slot(-1)));
    }

    [Fact]
    public void CpusAndPlayersGetTheirOwnComponentsAndAnimations() {
        Start(3);
        var library = GameObject.CreatePrefab("Stick").AddComponent<tk2dSpriteAnimation>();
        Resources.Register("StickAnimations", library);
        var sprite = new GameObject("Sprite", typeof(tk2dSpriteAnimator));
        sprite.transform.SetParent(Settings.PlayerPrefab.transform);
        Slot(0).PlayerCharacter = PlayableCharacters.PianoMan;
        ReInput.players.GetPlayer(0).isPlaying = true;
        Run(1);
        EntityManager em = Game.Em;
        foreach (int id in new[] { -3, -2, -1 }) {
            Assert.True(em.HasComponent<AIPlayerComponent>(Slot(id).Avatar));
            Assert.Equal("CPU", AvatarOf(Slot(id)).GetComponent<TextMeshPro>().text);
        }
        Assert.False(em.HasComponent<AIInput>(Slot(-3).Avatar) || em.HasComponent<AlwaysStaggered>(Slot(-3).Avatar));
        Assert.Equal(9f, em.GetComponentData<AlwaysStaggered>(Slot(-2).Avatar).minStrength);
        Assert.False(em.HasComponent<AIInput>(Slot(-2).Avatar));
        Assert.Equal(PlayerInput.ButtonState.State.Held, em.GetComponentData<AIInput>(Slot(-1).Avatar).Value.jumpButtonState.state);
        Entity human = Slot(0).Avatar;
        Assert.False(em.HasComponent<AIPlayerComponent>(human));
        Assert.Equal(0, em.GetComponentData<LocalPlayerInput>(human).controllerId);
        Assert.Equal("P1", AvatarOf(Slot(0)).GetComponent<TextMeshPro>().text);
        Assert.Equal(Slot(0).Color, em.GetComponentData<PlayerColor>(human).Value);
        Assert.Same(library, AvatarOf(Slot(0)).GetComponentInChildren<tk2dSpriteAnimator>().Library);
    }

    // ---- G2 lives counter ----

    static GameObject Counter(LocalPlayerDataComponent slot) =>
        (GameObject)typeof(LocalPlayerDataComponent).GetField("UiContainer", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(slot);
    /// <summary>
    /// The counter's text holds the number on its first line and the label after it. Counter reads
    /// the slot's non-public UiContainer field by reflection.
    /// </summary>
    static string Shown(LocalPlayerDataComponent slot) => Counter(slot).GetComponentInChildren<TextMeshProUGUI>(true).text.Split('\n')[0];
    /// <summary>
    /// Includes inactive images. The tests treat index 0 as the fill and index 1 as the outline.
    /// </summary>
    static Image[] Images(LocalPlayerDataComponent slot) => Counter(slot).GetComponentsInChildren<Image>(true);

    [Fact]
    public void LivesCounterShowsTheLifeInPlayShakesOnChangeAndShrinksAwayAtGameOver() {
        Start(1);
        ReInput.players.GetPlayer(0).isPlaying = true;
        Run(2);
        LocalPlayerDataComponent player = Slot(0);
        Assert.True(Counter(player).activeSelf);
        Assert.Equal("5", Shown(player)); // 4 left and the one in play
        Assert.EndsWith("P1", Counter(player).GetComponentInChildren<TextMeshProUGUI>(true).text);
        // A full fill in the slot's colour at half alpha.
        Assert.Equal(1f, Images(player)[0].fillAmount);
        Assert.Equal(new Color(1f, 0f, 0f, 0.5f), Images(player)[0].color);
        Assert.Equal(Color.clear, Images(player)[1].color); // black outline: no border
        // After 90 frames the fill image sits back at its origin, so any shake has settled.
        Run(90);
        Assert.Equal(Vector3.zero, Images(player)[0].transform.localPosition);
        Kill(player);
        Run(3);
        Assert.Equal("4", Shown(player)); // respawn has begun
        // Once respawn has begun the counter shows 4 and the fill is 4/5 = 0.8. It shakes and
        // plays its particles.
        Assert.Equal(0.8f, Images(player)[0].fillAmount, 4);
        Assert.NotEqual(Vector3.zero, Images(player)[0].transform.localPosition);
        Assert.True(Counter(player).GetComponentInChildren<ParticleSystem>().isPlaying);
        Slot(-1).remainingLives = 0;
        Kill(Slot(-1));
        Run(3);
        Assert.True(Settings.gameOver);
        Assert.True(Counter(player).transform.localScale.x < 0.99f); // at game over even the winner's counter is pulled smaller
        // Four more seconds hide the loser's counter.
        Run(240);
        Assert.False(Counter(Slot(-1)).activeSelf);
    }

    [Fact]
    public void LivesCounterWaitsForItsCanvasTakesOutlinesFromTheSettingsAndNeverFillsBelowOneStock() {
        // Builds the scene directly instead of through Start, so the StockContainer tag can be
        // removed before loading.
        slots = Program.BuildScene(1);
        GameObject stock = GameObject.FindGameObjectWithTag("StockContainer");
        stock.tag = "Untagged";
        // The first outline choice, changed to blue, becomes player 0's outline at half alpha. The
        // CPU keeps its own outline colour.
        UnityEngine.Object.FindObjectOfType<GameSettings>().OutlineColorChoices[0] = Color.blue;
        Game.Load();
        Run(2);
        Assert.Null(Counter(Slot(0)));
        stock.tag = "StockContainer";
        // With the tag back, the counter exists on the next frame but stays inactive until the
        // player is playing.
        Run(1);
        Assert.False(Counter(Slot(0)).activeSelf); // not playing
        Assert.Equal(new Color(0f, 0f, 1f, 0.5f), Images(Slot(0))[1].color);
        Assert.Equal(new Color(0.8f, 0f, 0f, 0.5f), Images(Slot(-1))[1].color);
        ReInput.players.GetPlayer(0).isPlaying = true;
        Run(2);
        Assert.True(Counter(Slot(0)).activeSelf);
        Kill(Slot(0));
        Run(1);
        Slot(0).ShouldRemove = true;
        Run(2);
        Assert.Equal("0", Shown(Slot(0)));
        // Removed after its death, player 0 shows 0 lives yet fills 0.2, which is one stock out of
        // 5.
        Assert.Equal(0.2f, Images(Slot(0))[0].fillAmount, 4);
    }

    // ---- G3 joining ----

    const int BtnStart = 315;

    /// <summary>
    /// A pad with eleven buttons, including Start at 315, and two stick axes. The system player
    /// holds it until it joins.
    /// </summary>
    static int Pad() => VirtualInput.Add(new VirtualDeviceSpec {
        Name = "Pad", Vendor = 0x045e, Product = 0x028e,
        Keys = new[] { 304, 305, 307, 308, 310, 311, 314, BtnStart, 316, 317, 318 },
        Axes = new[] { new AbsAxis(0, -32768, 32767), new AbsAxis(1, -32768, 32767) }
    });

    /// <summary>
    /// Press and release fall on separate frames, so each call is a complete press.
    /// </summary>
    void PressStart(int pad) {
        VirtualInput.Key(pad, BtnStart, true);
        Run(1);
        VirtualInput.Key(pad, BtnStart, false);
        Run(1);
    }

    void PressReturn() {
        Input.SetKey(KeyCode.Return, true);
        Run(1);
        Input.SetKey(KeyCode.Return, false);
        Run(1);
    }

    /// <summary>
    /// A negative id stands for Rewired's system player, which holds pads no player has taken.
    /// </summary>
    static Player P(int id) => id < 0 ? ReInput.players.GetSystemPlayer() : ReInput.players.GetPlayer(id);
    /// <summary>
    /// pad is an index into ReInput's current joystick list, matched by Rewired id.
    /// </summary>
    static bool Holds(int player, int pad) => new List<Joystick>(P(player).controllers.Joysticks).Exists(j => j.id == ReInput.controllers.Joysticks[pad].id);

    [Fact]
    public void PressingStartOnAPadGivesTheNextPlayerThatPadAndAnAvatar() {
        // The pad is added before the scene, so it is already known at load and held by the system
        // player until Start is pressed.
        int pad = Pad();
        Start(1);
        Run(1);
        Assert.True(Holds(-1, 0));
        PressStart(pad);
        Assert.True(P(0).isPlaying);
        Assert.True(Holds(0, 0));
        Assert.False(Holds(-1, 0));
        Run(1);
        Assert.True(Spawned(Slot(0)));
    }

    [Fact]
    public void TheKeyboardJoinsOnceAndPadsJoinAfterItUpToMaxPlayers() {
        int first = Pad(), second = Pad();
        slots = Program.BuildScene(0);
        // maxPlayers is 2: the keyboard makes player 0, the second pad makes player 1, and the
        // first pad is refused.
        UnityEngine.Object.FindObjectOfType<PressStartToJoin>().maxPlayers = 2;
        Game.Load();
        Run(1);
        PressReturn();
        Assert.True(P(0).isPlaying && P(0).controllers.hasKeyboard && P(0).controllers.hasMouse);
        PressReturn(); // the system player's keyboard assignment map is off now
        Assert.False(P(1).isPlaying);
        PressStart(second);
        Assert.True(P(1).isPlaying && Holds(1, 1));
        PressStart(first); // at maxPlayers nothing more joins
        Assert.False(P(2).isPlaying);
        // The refused pad stays with the system player.
        Assert.True(Holds(-1, 0));
    }

    [Fact]
    public void AReconnectingPadStaysWithItsPlayerAndRemovedOrClearedPadsGoBackToTheSystemPlayer() {
        int pad = Pad();
        // A second pad that is never pressed.
        Pad();
        Start(0);
        Run(1);
        new GameObject("Reloaded", typeof(PressStartToJoin)); // a scene reload's copy destroys itself and hears no reconnect
        Run(1);
        PressStart(pad);
        var join = UnityEngine.Object.FindObjectOfType<PressStartToJoin>();
        // Pulling and re-adding the joined pad gives it back to player 0, not to the system
        // player. After re-enumeration it sits at index 1.
        VirtualInput.Remove(pad);
        RunUntil(() => ReInput.controllers.joystickCount == 1);
        pad = Pad();
        RunUntil(() => ReInput.controllers.joystickCount == 2);
        Assert.True(Holds(0, 1) && !Holds(-1, 1));
        // A pad never seen before goes to the system player.
        int fresh = Pad();
        RunUntil(() => ReInput.controllers.joystickCount == 3);
        Assert.True(Holds(-1, 2));
        // RemovePlayer takes player 0 out of play and hands its pad back to the system player.
        join.RemovePlayer(0);
        Assert.False(P(0).isPlaying);
        Assert.True(Holds(-1, 1) && !Holds(0, 1));
        PressStart(fresh); // the counter went back, so player 0 joins again
        Assert.True(P(0).isPlaying && Holds(0, 2));
        // Return now joins the keyboard as player 1.
        PressReturn();
        Assert.True(P(1).controllers.hasKeyboard);
        // ClearAllControllers hands player 0's pad back to the system player.
        join.ClearAllControllers();
        Assert.True(Holds(-1, 2) && !Holds(0, 2));
        PressReturn(); // the keyboard is heard by the system player again and the counter is back at 0
        Assert.True(P(0).controllers.hasKeyboard);
    }

    [Fact]
    public void RemovingAPlayerFreesAllItsPadsAndOnlyItsId() {
        int first = Pad(), second = Pad(), third = Pad(), fourth = Pad();
        Start(0);
        Run(1);
        // Three joins make players 0, 1 and 2, holding pads 0, 1 and 2.
        foreach (int pad in new[] { first, second, third }) PressStart(pad);
        // Pad 3 is given to player 0 by hand, so it holds two pads.
        P(0).controllers.AddController(ReInput.controllers.Joysticks[3], true); // player 0 holds two pads
        UnityEngine.Object.FindObjectOfType<PressStartToJoin>().RemovePlayer(0);
        Assert.True(Holds(-1, 0) && Holds(-1, 3) && P(0).controllers.joystickCount == 0);
        PressStart(fourth); // the join takes the freed id 0, not player 2's
        Assert.True(P(0).isPlaying && Holds(0, 3));
        // Player 2 keeps its own pad and does not receive the new one.
        Assert.True(Holds(2, 2) && !Holds(2, 3));
    }

    void RunUntil(Func<bool> condition) {
        // Polls up to 300 frames with 10 ms sleeps, so joystick changes from the monitor thread
        // can arrive. Run still checks the error stream on every frame.
        for (int i = 0; i < 300 && !condition(); i++) { System.Threading.Thread.Sleep(10); Run(1); }
        Assert.True(condition());
    }

    [Fact]
    public void TheAltJoinerGivesPadsAndTheKeyboardToPlayersUpToMaxPlayersAndKeepsPadsOnReconnect() {
        int pad = Pad(), other = Pad();
        slots = Program.BuildScene(0);
        // The regular joiner is destroyed, so only PressStartToJoinAlt handles joins, capped at 2
        // players.
        UnityEngine.Object.DestroyImmediate(UnityEngine.Object.FindObjectOfType<PressStartToJoin>().gameObject);
        new GameObject("Alt").AddComponent<PressStartToJoinAlt>().maxPlayers = 2;
        Game.Load();
        Run(1);
        Assert.True(Holds(-1, 0) && Holds(-1, 1));
        new GameObject("Reloaded", typeof(PressStartToJoinAlt));
        Run(1);
        PressStart(pad);
        Assert.True(P(0).isPlaying && Holds(0, 0));
        // Return gives the keyboard to player 1. The third join attempt is then refused, and that
        // pad stays with the system player.
        PressReturn();
        Assert.True(P(1).isPlaying && P(1).controllers.hasKeyboard);
        PressStart(other);
        Assert.False(P(2).isPlaying);
        Assert.True(Holds(-1, 1));
        // As with the regular joiner, the reconnected pad returns to player 0 at index 1.
        VirtualInput.Remove(pad);
        RunUntil(() => ReInput.controllers.joystickCount == 1);
        Pad();
        RunUntil(() => ReInput.controllers.joystickCount == 2);
        Assert.True(Holds(0, 1) && !Holds(-1, 1));
    }

    // ---- G4 menu texts ----

    static (Slider, T) Menu<T>(float max, float value) where T : MonoBehaviour {
        // Builds a slider and a text component of type T. It sets T's public parent field to the
        // slider by reflection and subscribes T's ChangeStocktext to value changes, so the text
        // follows each new slider value.
        var slider = new GameObject("Slider").AddComponent<Slider>();
        slider.maxValue = max;
        slider.value = value;
        var text = new GameObject("Text", typeof(TextMeshProUGUI)).AddComponent<T>();
        typeof(T).GetField("parent").SetValue(text, slider);
        slider.onValueChanged.AddListener((UnityEngine.Events.UnityAction<float>)Delegate.CreateDelegate(typeof(UnityEngine.Events.UnityAction<float>), text, "ChangeStocktext"));
        return (slider, text);
    }

    static string Text(MonoBehaviour menu) => menu.GetComponent<TextMeshProUGUI>().text;

    [Fact]
    public void MenuTextsShowTheirSlidersTruncatedAndTheLevelWithArrowsExceptAtTheEnds() {
        // 2.7 shows as 2, 3.9 as 3 and 4.5 as 4, so values are truncated rather than rounded.
        var (playersSlider, players) = Menu<UpdateNumberOfPlayersText>(8f, 2.7f);
        var (stockSlider, stock) = Menu<UpdateStockText>(10f, 3f);
        var (levelSlider, level) = Menu<UpdateSelectedLevelText>(2f, 0f);
        level.LevelNames = new[] { "Arena", "Caves", "Sky" };
        levelSlider.value = 1f; // before Start there is no text to write to
        // Setting the value back to 0 leaves the first level selected when Start writes the text.
        levelSlider.value = 0f;
        Game.Load();
        Run(1);
        Assert.Equal("Players: 2", Text(players));
        Assert.Equal("Stock: 3", Text(stock));
        // At the first level the left arrow is replaced by spaces, and at the last level (2) the
        // right arrow is.
        Assert.Equal("Level:   Arena >", Text(level));
        playersSlider.value = 3.9f;
        stockSlider.value = 4.5f;
        levelSlider.value = 1f;
        Assert.Equal("Players: 3", Text(players));
        Assert.Equal("Stock: 4", Text(stock));
        Assert.Equal("Level: < Caves >", Text(level));
        levelSlider.value = 2f;
        Assert.Equal("Level: < Sky  ", Text(level));
    }

    // ---- G5 spawn helpers ----

    [Fact]
    public void TheRecoveryPlatformTakesThePlayersColourThenDetachesDriftsUpFadesAndIsCulled() {
        Start(1);
        GameObject prefab = Settings.PlayerPrefab;
        var sprite = new GameObject("Platform");
        // The platform sprite sits on a child of the prefab, so each spawned avatar carries its
        // own copy.
        sprite.transform.SetParent(prefab.transform);
        var platformSprite = sprite.AddComponent<SpriteRenderer>();
        prefab.AddComponent<RecoveryPlatformComponent>().platformSprite = platformSprite;
        Run(2);
        var platform = AvatarOf(Slot(-1)).GetComponent<RecoveryPlatformComponent>();
        SpriteRenderer shown = platform.platformSprite;
        // The avatar's platform sprite is a copy, not the prefab's. It takes the slot colour and
        // is parented to the avatar.
        Assert.NotSame(platformSprite, shown);
        Assert.Equal(Slot(-1).Color, shown.color);
        Assert.Same(platform.transform, platform.platformTransform.parent);
        // Removing AwaitingInput starts the release. Within 10 frames the platform is unparented,
        // has risen by more than 0.5 and is below half alpha.
        Game.Em.RemoveComponent<AwaitingInput>(Slot(-1).Avatar);
        float y = platform.platformTransform.position.y;
        Run(10);
        Assert.Null(platform.platformTransform.parent);
        Assert.True(platform.platformTransform.position.y > y + 0.5f);
        Assert.True(shown.color.a < 0.5f);
        Assert.False(platform.hasBeenCulled);
        // About 1.08 s after the release the platform is culled and its sprite is destroyed.
        Run(55);
        Assert.True(platform.hasBeenCulled);
        Assert.True(shown == null);
    }

    static GameObject Capsule(Vector2 at, Vector2 velocity) {
        // A capsule with ground data, a 2D position and a velocity. The hit prefab that
        // CapsuleScene installs is what appears on impact.
        var go = new GameObject("Capsule", typeof(RespawnCapsuleComponent), typeof(GroundDistanceDataComponent));
        go.AddComponent<Position2DComponent>().Value = new Position2D { Value = new Unity.Mathematics.float2(at.x, at.y) };
        go.AddComponent<VelocityComponent>().Value = new Velocity(velocity);
        return go;
    }

    void CapsuleScene() {
        slots = Program.BuildScene(0);
        var hit = GameObject.CreatePrefab("Hit");
        var visuals = hit.AddComponent<FireballHitVisuals>();
        var ps = new GameObject("Particles");
        ps.transform.SetParent(hit.transform);
        // SetField fills the ps field by name with the child's particle system.
        Game.SetField(visuals, "ps", ps.AddComponent<ParticleSystem>());
        UnityEngine.Object.FindObjectOfType<GameSettings>().FireballHitPrefab = hit;
    }

    [Fact]
    public void ARespawnCapsuleHittingTheFloorMakesALargeGroundHitStopsAndIsReadyForRespawn() {
        CapsuleScene();
        // Falling at 60 from y -4, the capsule must end stopped at -6.5 and ready for respawn. It
        // leaves one ground hit at scale 3 and no hit lock.
        GameObject capsule = Capsule(new Vector2(0f, -4f), new Vector2(0f, -60f));
        Game.Load();
        Run(1);
        Entity e = Game.EntityOf(capsule);
        Assert.True(Game.Em.HasComponent<ReadyForRespawn>(e));
        Assert.Equal(Vector2.zero, Game.Em.GetComponentData<Velocity>(e).asVector2());
        Assert.Equal(-6.5f, Game.Em.GetComponentData<Position2D>(e).Value.y, 3);
        Assert.False(Game.Em.HasComponent<HitLocked>(e));
        var hits = UnityEngine.Object.FindObjectsOfType<FireballHitVisuals>();
        Assert.Single(hits);
        Assert.Equal(Vector3.one * 3f, hits[0].transform.localScale);
        // Giving the ready capsule its speed back makes no second hit.
        Game.Em.SetComponentData(e, new Velocity(new Vector2(0f, -60f)));
        Run(1);
        Assert.Single(UnityEngine.Object.FindObjectsOfType<FireballHitVisuals>()); // a ready capsule is left alone
    }

    [Fact]
    public void ARespawnCapsuleHittingAPlayerBlastsItAndHitLocksOnAHitAtTheEndOfItsTravel() {
        CapsuleScene();
        GameObject capsule = Capsule(Vector2.zero, new Vector2(60f, 0f));
        var player = new GameObject("Player", typeof(StaminaComponent));
        player.layer = 9;
        player.transform.position = new Vector3(2.45f, 0f, 0f);
        // The player box on layer 9 spans x 1.95..2.95. It must be hit on the first frame with
        // strength 180, while the capsule gets a hit lock at scale 0.5, is not ready and keeps
        // moving at 60.
        player.AddComponent<BoxCollider2D>().size = Vector2.one;
        Game.Load();
        Run(1);
        Entity e = Game.EntityOf(capsule);
        Assert.Equal(180f, Game.Em.GetComponentData<AttackLanded>(Game.EntityOf(player)).AttackStrength);
        Assert.Equal(0.5f, Game.Em.GetComponentData<HitLocked>(e).Scale);
        Assert.False(Game.Em.HasComponent<ReadyForRespawn>(e));
        Assert.Equal(60f, Game.Em.GetComponentData<Velocity>(e).x);
    }

    [Fact]
    public void AnEntityTakesItsPositionFromItsTransformOnce() {
        var go = Game.Entity("Thing");
        go.transform.position = new Vector3(3f, 4f, 1f);
        Game.Load();
        Run(1);
        Assert.Equal(new Unity.Mathematics.float2(3f, 4f), Game.Em.GetComponentData<Position2D>(Game.EntityOf(go)).Value);
        // Moving the transform later leaves Position2D at (3, 4), so the copy happens only once,
        // and z is dropped.
        go.transform.position = new Vector3(7f, 7f, 0f);
        Run(1);
        Assert.Equal(new Unity.Mathematics.float2(3f, 4f), Game.Em.GetComponentData<Position2D>(Game.EntityOf(go)).Value);
    }
}
