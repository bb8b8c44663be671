using UnityEngine;
using Unity.Entities;

[System.Serializable]
public class TargetLocation : ComponentDataWrapper<ITargetLocation> { }
/// <summary>
/// Where a formation flier belongs: the formation's position plus offset, which is baseOffset
/// rotated and scaled with the formation.
/// </summary>
[System.Serializable]
public struct ITargetLocation : IComponentData {
	public Vector3 position;
	public Vector3 offset;
	public Vector3 baseOffset;
}
