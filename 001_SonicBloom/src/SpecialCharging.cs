using Unity.Entities;

/// <summary>
/// Charging a special since StartedAt.
/// </summary>
[System.Serializable]
public struct SpecialCharging : IComponentData {
	public float StartedAt;
}
