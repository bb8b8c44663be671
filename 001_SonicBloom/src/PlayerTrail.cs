/*
 * Exposes the assigned particle system's emission module, cached once in Start.
 */
using UnityEngine;

public class PlayerTrail : MonoBehaviour {
    [SerializeField]
	private ParticleSystem ps;

	public ParticleSystem.EmissionModule psEm;

	protected void Start() {
		psEm = this.ps.emission;
	}
}
