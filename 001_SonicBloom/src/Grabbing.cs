using Unity.Entities;

/// <summary>
/// Grabbing for TTL seconds.
/// </summary>
[System.Serializable]
public struct Grabbing : IComponentData {
	public float TTL;
}
