using UnityEngine;
using Unity.Entities;

[System.Serializable]
public class GroundDistanceDataComponent : ComponentDataWrapper<GroundDistanceData> { }
/// <summary>
/// The nearest ground below along gravity: distance, height and normal (infinite distance when none).
/// </summary>
[System.Serializable]
public struct GroundDistanceData : IComponentData {
	public float groundableHeight;
	public float distance;
	public float groundHeight;
	public Vector2 normal;
}
