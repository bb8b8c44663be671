using Unity.Entities;

/// <summary>
/// Marks a CPU avatar.
/// </summary>
[System.Serializable]
public struct AIPlayerComponent : IComponentData { }
