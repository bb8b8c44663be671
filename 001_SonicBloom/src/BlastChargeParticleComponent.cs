/*
 * Wraps a particle system, exposing its local position and emission module.
 */
using UnityEngine;

[System.Serializable]
public class BlastChargeParticleComponent : MonoBehaviour {
	public ParticleSystem ps;
	public ParticleSystem.EmissionModule psEm;

	/// <summary>
	/// The particle system's local position.
	/// </summary>
	public Vector3 pos {
		get { return ps.transform.localPosition; }
		set { ps.transform.localPosition = value; }
	}

	protected void OnEnable() {
		// This runs on each enable, so ps must be set before then.
		psEm = ps.emission;
	}
}
