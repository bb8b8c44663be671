using UnityEngine;

/// <summary>
/// Tints every particle system of an effect.
/// </summary>
public class ColorParticleSystem : MonoBehaviour {
	public void SetColor(Color c) {
		foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>()) {
			var main = ps.main;
			main.startColor = c;
		}
	}
}
