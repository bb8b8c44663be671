using Unity.Entities;
using Unity.Mathematics;

/// <summary>
/// A small blast flying along direction, fired at startedAt by parent.
/// </summary>
[System.Serializable]
public struct PlayerSmallBlast : IComponentData {
	public float2 direction;
	public float startedAt;
	public Entity parent;
}
