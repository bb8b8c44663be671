using Unity.Entities;

/// <summary>
/// A beam locked against another beam.
/// </summary>
[System.Serializable]
public struct BlastBattling : IComponentData { }
