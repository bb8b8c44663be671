using Unity.Entities;

/// <summary>
/// Charging an attack since StartedAt.
/// </summary>
[System.Serializable]
public struct AttackCharging : IComponentData {
	public float StartedAt;
}
