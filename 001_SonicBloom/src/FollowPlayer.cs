/*
 * Eases the camera toward target each physics step at z −10, with y kept at or above screenBottom
 * and x within ±screenWidth. At a step of 0.02 it closes 10% of the gap.
 */
using UnityEngine;

public class FollowPlayer : MonoBehaviour
{
    [SerializeField]
	private Transform target;
	public float screenBottom;
	public float screenWidth;

	protected void FixedUpdate()
	{
		var tPos = target.position;
		tPos.z = -10;
		tPos.y = Mathf.Max(tPos.y, screenBottom);
        tPos.x = Mathf.Clamp(tPos.x, -screenWidth, screenWidth);
		transform.position = Vector3.Lerp(transform.position, tPos, Time.deltaTime * 5);
	}
}
