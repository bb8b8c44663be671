/*
 * Caches the particle system's emission module on enable so other code can toggle emission through
 * psEm.
 */
using System;
using UnityEngine;

[Serializable]
public class ChargeParticleComponent : MonoBehaviour
{
    [SerializeField]
    public ParticleSystem ps;
    public ParticleSystem.EmissionModule psEm;
    protected void OnEnable()
    {
        psEm = ps.emission;
    }
}
