using Unity.Entities;

/// <summary>
/// Joined (or respawned) TTL seconds ago at most.
/// </summary>
[System.Serializable]
public struct RecentlyJoined : IComponentData {
	public float TTL;
}
