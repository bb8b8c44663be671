using Unity.Entities;

/// <summary>
/// Doing a standing attack.
/// </summary>
[System.Serializable]
public struct PlayerStaticAttack : IComponentData { }
