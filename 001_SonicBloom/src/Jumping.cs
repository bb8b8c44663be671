using Unity.Entities;

/// <summary>
/// In a jump.
/// </summary>
[System.Serializable]
public struct Jumping : IComponentData { }
