using Unity.Entities;

/// <summary>
/// Marks a player spawner.
/// </summary>
[System.Serializable]
public struct PlayerSpawner : IComponentData { }
