using Unity.Entities;
using Unity.Mathematics;

/// <summary>
/// A fresh avatar waiting on its platform for input, up to TTL seconds; it ends at endPosition.
/// </summary>
[System.Serializable]
public struct AwaitingInput : IComponentData {
	public float TTL;
	public float2 endPosition;
}
