using Unity.Entities;

/// <summary>
/// A fighter that has just died.
/// </summary>
[System.Serializable]
public struct PlayerDeath : IComponentData { }
