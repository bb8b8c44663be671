/*
 * ECS component holding a 2D position, plus a wrapper for attaching it to GameObjects.
 */
using UnityEngine;
using Unity.Entities;
using Unity.Mathematics;

[System.Serializable]
public class Position2DComponent : ComponentDataWrapper<Position2D> { }
[System.Serializable]
public struct Position2D : IComponentData {
	public float2 Value { get; set; }
}
