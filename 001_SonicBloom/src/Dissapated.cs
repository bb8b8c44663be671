using Unity.Entities;

/// <summary>
/// Faded out after a hit; fades back in over TTL of MaxTTL seconds.
/// </summary>
[System.Serializable]
public struct Dissapated : IComponentData {
	public float TTL;
	public float MaxTTL;
}
