using System.Collections.Generic;
using Unity.Entities;
using UnityEngine;

/// <summary>
/// Lands attacks on the entities around a spot.
/// </summary>
public static class PlayerAttackSpawnSystem {
	/// <summary>
	/// Gives an AttackLanded, pointing from the spot to the entity, to every entity with Stamina
	/// whose collider overlaps the circle, except the attacker and entities that are invincible,
	/// hit-locked or already hit.
	/// </summary>
	public static void Attack(PlayerAttackSpawnData data) {
		EntityManager em = World.Active.GetOrCreateManager<EntityManager>();
		var seen = new List<Entity>();
		foreach (Collider2D col in Physics2D.OverlapCircleAll(data.position, data.radius)) {
			GameObjectEntity goe = col.GetComponent<GameObjectEntity>();
			if (goe == null || goe.Entity == data.attacker || seen.Contains(goe.Entity)) continue;
			seen.Add(goe.Entity);
			if (!em.Exists(goe.Entity) || !em.HasComponent<Stamina>(goe.Entity) || em.HasComponent<Invincible>(goe.Entity)
			    || em.HasComponent<HitLocked>(goe.Entity) || em.HasComponent<AttackLanded>(goe.Entity)) continue;
			em.AddComponentData(goe.Entity, new AttackLanded {
				attacker = data.attacker,
				HitAt = Time.time,
				LastHit = Time.time,
				point = data.position,
				direction = ((Vector2) col.transform.position - data.position).normalized,
				AttackStrength = data.strength
			});
		}
	}
}

/// <summary>
/// An attack by attacker reaching radius units around position with the given strength.
/// </summary>
public struct PlayerAttackSpawnData {
	public Vector2 position;
	public float radius;
	public float strength;
	public Entity attacker;
}
