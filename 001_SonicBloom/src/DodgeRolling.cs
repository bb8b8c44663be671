using Unity.Entities;

/// <summary>
/// Dodge rolling.
/// </summary>
[System.Serializable]
public struct DodgeRolling : IComponentData { }
