using Unity.Entities;
using Unity.Mathematics;

/// <summary>
/// A throw that landed this entity at point.
/// </summary>
[System.Serializable]
public struct ThrowLanded : IComponentData {
	public float2 point;
}
