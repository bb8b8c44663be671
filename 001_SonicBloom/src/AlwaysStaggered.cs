using Unity.Entities;

/// <summary>
/// Keeps the entity staggered with at least minStrength.
/// </summary>
[System.Serializable]
public struct AlwaysStaggered : IComponentData {
	public float minStrength;
}
