/*
 * Clones a prefab, unrotated, at a given position and returns the copy.
 */
using UnityEngine;

/// <summary>
/// Spawns enemies.
/// </summary>
public static class BadguySpawnSystem {
	public static GameObject SpawnAt(Vector3 position, GameObject prefab) {
		return Object.Instantiate(prefab, position, Quaternion.identity);
	}
}
