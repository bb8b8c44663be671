using UnityEngine;
using Unity.Entities;

/// <summary>
/// An enemy flying toward desiredLocation.
/// </summary>
[System.Serializable]
public struct Flying : IComponentData {
	public Vector2 desiredLocation;
}
