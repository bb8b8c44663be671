using Unity.Entities;

/// <summary>
/// Recovering from a hit against a surface.
/// </summary>
[System.Serializable]
public struct Teching : IComponentData { }
