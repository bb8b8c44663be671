using UnityEngine;
using Unity.Entities;
using Unity.Mathematics;

/// <summary>
/// An attack that hit this entity: who, where, which way and how hard.
/// </summary>
[System.Serializable]
public struct AttackLanded : IComponentData {
	public Entity attacker;
	public float HitAt;
	public float LastHit;
	public float2 point;
	public Vector2 direction;
	public float AttackStrength;
}
