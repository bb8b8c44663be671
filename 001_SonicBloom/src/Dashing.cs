using Unity.Entities;

/// <summary>
/// Dashing.
/// </summary>
[System.Serializable]
public struct Dashing : IComponentData { }
