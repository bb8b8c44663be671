using Unity.Entities;

/// <summary>
/// Blocking since StartedAt.
/// </summary>
[System.Serializable]
public struct Blocking : IComponentData {
	public float StartedAt;
}
