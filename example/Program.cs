// The game's start: does the engine's part. It builds the smallest scene in code, installs one
// virtual gamepad, loads, runs the frames asked for, presses the pad's start button at the frame
// asked for, and prints what the game announces and each player slot's state as it changes.
// Usage: dotnet run --project example -- <frames> <CPU players> <frame at which the pad presses start>
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using LinuxInputDevice;
using TMPro;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.UI;

public static class Program {
    /// <summary>
    /// Must stay in the pad's Keys list below, or the presses go to a key the device does not have.
    /// </summary>
    const int BtnStart = 315;

    public static int Main(string[] args) {
        // Missing arguments fall back to the defaults; a non-number makes int.Parse throw.
        int frames = args.Length > 0 ? int.Parse(args[0]) : 600;
        int cpus = args.Length > 1 ? int.Parse(args[1]) : 2;
        // A value below 1 or above frames never presses. If pressAt + 5 is past frames, start is
        // still held when the run ends.
        int pressAt = args.Length > 2 ? int.Parse(args[2]) : 120;

        Engine.Reset();
        // Install comes before Add, and the pad is added before the scene is built and loaded, so
        // it is there from the first frame.
        VirtualInput.Install(Assembly.Load("LinuxInput"));
        int pad = VirtualInput.Add(new VirtualDeviceSpec {
            Name = "Virtual Gamepad", Vendor = 0x045e, Product = 0x028e, Rumble = true,
            Keys = new[] { 304, 305, 307, 308, 310, 311, 314, BtnStart, 316, 317, 318 },
            Axes = new[] { new AbsAxis(0, -32768, 32767), new AbsAxis(1, -32768, 32767), new AbsAxis(3, -32768, 32767), new AbsAxis(4, -32768, 32767), new AbsAxis(16, -1, 1), new AbsAxis(17, -1, 1) }
        });

        List<LocalPlayerDataComponent> slots = BuildScene(cpus);
        Engine.Load(typeof(GameSettings).Assembly);

        var states = new Dictionary<LocalPlayerDataComponent, string>();
        for (int frame = 1; frame <= frames; frame++) {
            // Presses and releases happen before Engine.Frame, so that frame sees them. Start is
            // held for five frames, pressAt to pressAt + 4.
            if (frame == pressAt) VirtualInput.Key(pad, BtnStart, true);
            if (frame == pressAt + 5) VirtualInput.Key(pad, BtnStart, false);
            Engine.Frame();
            foreach (LocalPlayerDataComponent slot in slots) {
                string state = Describe(slot);
                // A slot prints only when its state changes. On frame 1 there is no last state, so
                // every slot prints.
                if (!states.TryGetValue(slot, out string last) || last != state) Console.WriteLine("frame " + frame + ": " + state);
                states[slot] = state;
            }
        }
        Engine.Reset();
        VirtualInput.Reset();
        return 0;
    }

    static string Describe(LocalPlayerDataComponent slot) {
        // BuildScene gives CPUs ids from -cpus to -1 and the pad id 0, so "player 0" is the pad.
        string who = slot.ControllerId < 0 ? "CPU " + slot.ControllerId : "player " + slot.ControllerId;
        bool spawned = World.Active.GetOrCreateManager<EntityManager>().Exists(slot.Avatar);
        // The private field is read by name. If it is renamed, GetField gives null and GetValue
        // throws.
        var counter = (GameObject)typeof(LocalPlayerDataComponent).GetField("UiContainer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(slot);
        string lives = counter != null && counter.activeSelf ? counter.GetComponentInChildren<TextMeshProUGUI>().text.Split('\n')[0] : "hidden";
        return who + (slot.isPlaying ? " playing" : " waiting") + (spawned ? ", spawned" : "") + ", lives counter " + lives;
    }

    /// <summary>
    /// Settings with blank placeholder prefabs (the player's holds a fighter's component data), level
    /// bounds and ground, camera, stock canvas, Rewired's input manager, PressStartToJoin, and a
    /// player slot per CPU plus one for the pad.
    /// </summary>
    public static List<LocalPlayerDataComponent> BuildScene(int cpus) {
        // Layer 8 is the ground's layer and the bit in groundMask (1 << 8 = 256). Keep all three
        // in step.
        LayerMask.SetLayerName(8, "floor");
        var canvas = new GameObject("Canvas", typeof(Canvas));
        var stock = new GameObject("Stock", typeof(RectTransform)) { tag = "StockContainer" };
        stock.transform.SetParent(canvas.transform);
        var announcement = new GameObject("Announcement").AddComponent<TextMeshProUGUI>();
        announcement.transform.SetParent(canvas.transform);

        var settings = new GameObject("Settings").AddComponent<GameSettings>();
        settings.announcement = announcement;
        settings.audioSource = settings.gameObject.AddComponent<AudioSource>();
        settings.groundMask = 1 << 8;
        settings.playerMask = 1 << 9;
        settings.PlayerPrefab = GameObject.CreatePrefab("Player");
        settings.PlayerPrefab.AddComponent<GameObjectEntity>();
        settings.PlayerPrefab.AddComponent<PlayerSignifier>();
        settings.PlayerPrefab.AddComponent<TextMeshPro>();
        settings.PlayerPrefab.AddComponent<StaminaComponent>();
        settings.PlayerPrefab.AddComponent<VelocityComponent>();
        settings.PlayerPrefab.AddComponent<GravityDirectionComponent>().Value = new GravityDirection { Value = new float2(0f, -1f) };
        settings.PlayerPrefab.AddComponent<GroundDistanceDataComponent>();
        settings.PlayerPrefab.AddComponent<PlayerInputComponent>();
        settings.spawnBoom = GameObject.CreatePrefab("SpawnBoom");
        settings.spawnBoom.AddComponent<ColorParticleSystem>();
        settings.RemainingLivesPrefab = GameObject.CreatePrefab("RemainingLives");
        foreach (Type part in new[] { typeof(TextMeshProUGUI), typeof(Image), typeof(Image), typeof(ParticleSystem) }) {
            var child = new GameObject(part.Name);
            child.transform.SetParent(settings.RemainingLivesPrefab.transform);
            child.AddComponent(part);
        }

        // Unity's "Ignore Raycast" layer, so queries from inside the level pass through its bounds.
        var bounds = new GameObject("LevelBounds", typeof(LevelBounds)) { layer = 2 };
        // The bounds are 40 by 24 around the origin. The ground is 30 wide at y = -6, spanning x
        // -15 to 15 with its top at y = -5.5.
        bounds.AddComponent<BoxCollider2D>().size = new Vector2(40f, 24f);
        var ground = new GameObject("Ground") { layer = 8 };
        ground.transform.position = new Vector3(0f, -6f, 0f);
        ground.AddComponent<BoxCollider2D>().size = new Vector2(30f, 1f);

        var camera = new GameObject("Main Camera") { tag = "MainCamera" };
        camera.transform.position = new Vector3(0f, 0f, -10f);
        camera.AddComponent<Camera>().orthographic = true;
        var cameraOperator = camera.AddComponent<CameraOperator>();
        cameraOperator.minZoom = 4f;
        cameraOperator.maxZoom = 12f;
        camera.AddComponent<GameObjectEntity>();

        // The file is looked up beside the built program, so data/rewired.json must be copied to
        // the output.
        new GameObject("Rewired Input Manager").AddComponent<Rewired.InputManager>().dataFile = Path.Combine(AppContext.BaseDirectory, "data", "rewired.json");
        new GameObject("PressStartToJoin", typeof(PressStartToJoin));

        var slots = new List<LocalPlayerDataComponent>();
        // This makes cpus + 1 slots, the pad last. With cpus = 2 the ids are -2, -1, 0 at x = -6,
        // -3, 0. A negative cpus gives no slots at all.
        for (int id = -cpus; id <= 0; id++) {
            var slot = new GameObject("Slot " + id);
            slot.transform.position = new Vector3(id * 3f, 0f, 0f);
            slot.AddComponent<GameObjectEntity>();
            var data = slot.AddComponent<LocalPlayerDataComponent>();
            data.ControllerId = id;
            slots.Add(data);
        }
        return slots;
    }
}
