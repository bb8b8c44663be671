using System;
using Unity.Entities;
using UnityEngine;

/// <summary>
/// Shared by the game's tests: a fresh engine, the game's assembly loaded, entity access.
/// </summary>
static class Game {
    public static EntityManager Em { get { return World.Active.GetOrCreateManager<EntityManager>(); } }

    /// <summary>Clears the engine; the scene is then built in code before Load.</summary>
    public static void Reset() {
        Rewired.ReInput.Shutdown();
        Engine.Reset();
    }

    public static void Load() {
        Engine.Load(typeof(GameSettings).Assembly);
    }

    /// <summary>A scene object that is also an entity.</summary>
    public static GameObject Entity(string name, params Type[] components) {
        var go = new GameObject(name, components);
        go.AddComponent<GameObjectEntity>();
        return go;
    }

    public static Entity EntityOf(GameObject go) {
        return go.GetComponent<GameObjectEntity>().Entity;
    }
}
