using Unity.Entities;
using Unity.Mathematics;

[System.Serializable]
public class GravityDirectionComponent : ComponentDataWrapper<GravityDirection> { }
/// <summary>
/// The direction gravity pulls this entity in.
/// </summary>
[System.Serializable]
public struct GravityDirection : IComponentData {
	public float2 Value;
}
