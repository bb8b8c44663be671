using Unity.Entities;

/// <summary>
/// Ignores input for TTL seconds.
/// </summary>
[System.Serializable]
public struct InputDisabled : IComponentData {
	public float TTL;
}
