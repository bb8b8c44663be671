using Unity.Entities;

/// <summary>
/// Throwing a fireball.
/// </summary>
[System.Serializable]
public struct Fireballing : IComponentData { }
