using System;
using Unity.Entities;
using UnityEngine;

/// <summary>
/// Shared by the game's tests: a fresh engine, the game's assembly loaded, entity access.
/// </summary>
static class Game {
    public static EntityManager Em { get { return World.Active.GetOrCreateManager<EntityManager>(); } }

    /// <summary>
    /// Clears the engine; the scene is then built in code before Load. The backend's libc and
    /// libudev imports go to the virtual input device before any scene's Rewired starts it.
    /// </summary>
    public static void Reset() {
        LinuxInputDevice.VirtualInput.Install(typeof(JoystickInputManager).Assembly);
        Rewired.ReInput.Shutdown();
        Engine.Reset();
        // A fresh run of the game starts without the joiners' one-per-run flags set.
        foreach (Type joiner in new[] { typeof(PressStartToJoin), typeof(PressStartToJoinAlt) })
            joiner.GetField("created", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false);
    }

    public static void Load() {
        Engine.Load(typeof(GameSettings).Assembly);
    }

    /// <summary>A scene object that is also an entity.</summary>
    public static GameObject Entity(string name, params Type[] components) {
        var go = new GameObject(name, components);
        if (go.GetComponent<GameObjectEntity>() == null) go.AddComponent<GameObjectEntity>();
        return go;
    }

    /// <summary>Sets a private serialized field, as the scene's inspector data would.</summary>
    public static void SetField(object target, string field, object value) {
        target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(target, value);
    }

    public static Entity EntityOf(GameObject go) {
        return go.GetComponent<GameObjectEntity>().Entity;
    }
}
