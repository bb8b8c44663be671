using UnityEngine;
using Unity.Entities;

[System.Serializable]
public class VelocityComponent : ComponentDataWrapper<Velocity> { }
/// <summary>
/// A 2D velocity in units per second.
/// </summary>
[System.Serializable]
public struct Velocity : IComponentData {
	public float x;
	public float y;

	public Velocity(Vector2 v) {
		x = v.x;
		y = v.y;
	}

	public Vector2 asVector2() {
		return new Vector2(x, y);
	}
}
