using Unity.Entities;

/// <summary>
/// Frozen by a hit for TTL seconds; Scale is the screen shake it causes.
/// </summary>
[System.Serializable]
public struct HitLocked : IComponentData {
	public float TTL;
	public float Scale;
}
