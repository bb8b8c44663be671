using Unity.Entities;

/// <summary>
/// About to fire a beam.
/// </summary>
[System.Serializable]
public struct ShouldBlast : IComponentData { }
