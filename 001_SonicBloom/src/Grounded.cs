using UnityEngine;
using Unity.Entities;

/// <summary>
/// On the ground since LandedAt, having landed at impactSpeed (negative when falling).
/// </summary>
[System.Serializable]
public struct Grounded : IComponentData {
	public float LandedAt;
	public float impactSpeed;
	public Vector2 normal;
}
