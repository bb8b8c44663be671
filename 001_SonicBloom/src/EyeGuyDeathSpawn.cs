using UnityEngine;

/// <summary>
/// Spawns an EyeGuy's death: an EyeGuyDeath object at the spot for strength seconds (others react
/// while one exists) and a ground hit there that attacks no one.
/// </summary>
public static class EyeGuyDeathSpawn {
	public static void Spawn(EyeGuyDeathSpawnData data) {
		GameObject go = new GameObject("EyeGuyDeath", typeof(EyeGuyDeath));
		go.transform.position = data.position;
		Object.Destroy(go, data.strength);
		GroundHitSpawnSystem.SpawnGroundHit(new GroundHitSpawnData {
			position = data.position,
			normal = data.normal,
			strength = data.strength,
			skipAttack = true
		});
	}
}

/// <summary>
/// Where an EyeGuy died, the surface normal there and the size of the death.
/// </summary>
public struct EyeGuyDeathSpawnData {
	public Vector2 position;
	public Vector2 normal;
	public float strength;
}
