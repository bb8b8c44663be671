using Unity.Entities;

/// <summary>
/// A respawn capsule that has landed.
/// </summary>
[System.Serializable]
public struct ReadyForRespawn : IComponentData { }
