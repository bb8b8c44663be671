using UnityEngine;
using Unity.Entities;

/// <summary>
/// Knocked back along staggerDir with StaggerStrength; LastHit is the time of the latest hit.
/// </summary>
[System.Serializable]
public struct Staggered : IComponentData {
	public Vector2 staggerDir;
	public float StaggerStrength;
	public float LastHit;
	public float StartedAt;
	public float TTL;
}
