using Unity.Entities;
using Unity.Mathematics;

/// <summary>
/// A beam: its colour (rgba) and the entity that fired it.
/// </summary>
[System.Serializable]
public struct PlayerBlast : IComponentData {
	public float4 color;
	public Entity parent;
}
