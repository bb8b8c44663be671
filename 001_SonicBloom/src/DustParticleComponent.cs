/*
 * Sets the particle system's emission rate over distance from rate every frame.
 */
using UnityEngine;

[System.Serializable]
public class DustParticleComponent : MonoBehaviour 
{
	public ParticleSystem.EmissionModule psEm;
	public ParticleSystem ps;
	public int rate;

	protected void OnEnable()
	{
		psEm = ps.emission;
	}	

	void Update()
	{
		psEm.rateOverDistance = rate;
	}
}
