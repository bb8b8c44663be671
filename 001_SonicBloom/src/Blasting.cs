using Unity.Entities;

/// <summary>
/// Firing a beam.
/// </summary>
[System.Serializable]
public struct Blasting : IComponentData { }
