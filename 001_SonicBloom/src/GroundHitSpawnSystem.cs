using Unity.Entities;
using UnityEngine;

/// <summary>
/// Spawns hit effects, each an instance of the settings' FireballHitPrefab. Blast hits and ground
/// hits (unless skipAttack) also attack whatever is around the spot.
/// </summary>
public static class GroundHitSpawnSystem {
	/// <summary>
	/// A hit facing direction, tinted with color; it lasts and reaches duration (seconds, units).
	/// </summary>
	public static void SpawnFireballHit(BlastSpawnData data) {
		SpawnTintedHit(data.position, Quaternion.LookRotation(Vector3.forward, data.direction), data.color, data.duration);
		PlayerAttackSpawnSystem.Attack(new PlayerAttackSpawnData {
			position = data.position,
			radius = data.duration,
			strength = data.Damage,
			attacker = data.parent
		});
	}

	/// <summary>
	/// The respawn capsule hitting a player: a blast hit like a fireball's.
	/// </summary>
	public static void SpawnShipPlayerHit(BlastSpawnData data) {
		SpawnFireballHit(data);
	}

	/// <summary>
	/// A white hit facing normal, strength times the prefab's size, for one second; it pushes the
	/// effects grid and, unless skipAttack, attacks within strength units.
	/// </summary>
	public static void SpawnGroundHit(GroundHitSpawnData data) {
		SpawnTintedHit(data.position, Quaternion.LookRotation(Vector3.forward, data.normal), Color.white, 1f).transform.localScale *= data.strength;
		if (CRBootstrap.Settings.fxGrid != null) {
			CRBootstrap.Settings.fxGrid.AddGridForce(data.position, data.normal * data.strength, data.strength * 2f, Color.white, false);
		}
		if (!data.skipAttack) {
			PlayerAttackSpawnSystem.Attack(new PlayerAttackSpawnData {
				position = data.position,
				radius = data.strength,
				strength = data.Damage,
				attacker = data.Originator
			});
		}
	}

	/// <summary>
	/// The respawn capsule landing: a ground hit (its size comes from strength).
	/// </summary>
	public static void SpawnLargeGroundHit(GroundHitSpawnData data) {
		SpawnGroundHit(data);
	}

	/// <summary>
	/// An orange hit for one second.
	/// </summary>
	public static GameObject SpawnFireHit(Vector3 position, Quaternion rotation) {
		return SpawnTintedHit(position, rotation, new Color(1f, 0.5f, 0f), 1f);
	}

	/// <summary>
	/// A red hit for one second.
	/// </summary>
	public static GameObject SpawnOtherHit(Vector3 position, Quaternion rotation) {
		return SpawnTintedHit(position, rotation, Color.red, 1f);
	}

	static GameObject SpawnTintedHit(Vector3 position, Quaternion rotation, Color color, float duration) {
		GameObject go = Object.Instantiate(CRBootstrap.Settings.FireballHitPrefab, position, rotation);
		go.GetComponent<FireballHitVisuals>().SetColor(color);
		Object.Destroy(go, duration);
		return go;
	}
}

/// <summary>
/// A blast hitting at position, facing direction, fired by parent.
/// </summary>
public struct BlastSpawnData {
	public Vector2 position;
	public Vector2 direction;
	public Color color;
	public float Damage;
	public Entity parent;
	public float duration;
}

/// <summary>
/// A hit on the ground at position with its surface normal, caused by Originator.
/// </summary>
public struct GroundHitSpawnData {
	public Vector2 position;
	public Vector2 normal;
	public float strength;
	public float Damage;
	public Entity Originator;
	public bool skipAttack;
}
