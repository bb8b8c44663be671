/*
 * Bends a three-point LineRenderer from this object through a point halfway to midPoint and on to
 * terminus. When terminus is null, the tip wanders near midPoint and the particle system emits;
 * otherwise emission stops. All points stay in local space with z set to zero.
 */
using UnityEngine;

public class EyeStalk : MonoBehaviour {

	private LineRenderer avatar;
	private ParticleSystem.EmissionModule psEm;

	public Transform terminus;
	public Transform midPoint;
	public Transform t_ps;

	// Use this for initialization
	void Start () {
		avatar = this.GetComponent<LineRenderer> ();
		ParticleSystem ps = t_ps.GetComponent<ParticleSystem> ();
		psEm = ps.emission;
		psEm.rateOverTime = 0;
	}
	
	// Update is called once per frame
	void Update () {
		Vector3 mid = this.transform.InverseTransformPoint (midPoint.position);
		mid.z = 0;
		Vector3 term = Vector3.zero;
		if (terminus == null) {
			// Each frame moves deltaTime·3 of the gap (about 5% at 60 fps) toward a jittered point
			// just past mid.
			term = Vector3.Lerp (avatar.GetPosition (2), mid + (mid.normalized * .3f) + Random.onUnitSphere, Time.deltaTime * 3f);
			t_ps.localPosition = term;
			t_ps.transform.up = term.normalized;
			psEm.rateOverTime = 10;
		}
		else {
			psEm.rateOverTime = 0;
			term = this.transform.InverseTransformPoint (terminus.position);
		}
		term.z = 0;
		avatar.SetPosition (1, Vector2.Lerp (Vector2.zero, mid, 0.5f));
		avatar.SetPosition (2, term);
	}
}
