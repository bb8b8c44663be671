/*
 * Acts on presses only: spawns the configured fireball hit effect here, carves a radius-1 hole in
 * the shared destructible terrain and plays the bonk sound.
 */
using UnityEngine;

public class UIBlastHitSpawner : MonoBehaviour
{
	public void SpawnBlastHit(int button, bool pressed)
	{
		if (!pressed)
			return;

		GameObject blastHitPrefab = CRBootstrap.Settings.FireballHitPrefab;

		Instantiate(blastHitPrefab, this.transform.position, Quaternion.identity);

		CRBootstrap.Settings.destructibleTerrain.AddHole(this.transform.position, 1f);
		CRBootstrap.Settings.PlayBonkSound(10.0f);
	}
}
