using Unity.Entities;

/// <summary>
/// Cannot be hit for TTL seconds.
/// </summary>
[System.Serializable]
public struct Invincible : IComponentData {
	public float TTL;
}
