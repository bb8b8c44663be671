using Unity.Entities;

/// <summary>
/// Out of stamina.
/// </summary>
[System.Serializable]
public struct Exhausted : IComponentData { }
