/*
 * Drives a tail attack on contact: something must stay in this trigger for about one second of
 * physics time before the idle tail is moved beside it and fires "AttackReady". FixedUpdate
 * restarts that wait after any step without contact and ends the behaviour once the parent reports
 * allDead.
 */
using UnityEngine;

public class TriggerTail : MonoBehaviour
{
	[SerializeField] private ScreamWhenEyeGuyDies parentSlug;
	[SerializeField] private BoxCollider2D leftCollider;
	[SerializeField] private BoxCollider2D rightCollider;
	private Transform tailTransform;
	[SerializeField] private Animator tailAnimator;
	private bool alreadyTriggered;
	private float lingerTimer;

	private void Start()
	{
		tailTransform = tailAnimator.transform;
	}

	private void FixedUpdate()
	{
		if(parentSlug.allDead)
		{
			tailAnimator.SetBool("SluggoDead", true);
			tailTransform.GetComponent<SlugTailAudio>().PlayOuch();
			Destroy(this);
		}
		if(!alreadyTriggered)
		{
			lingerTimer = 1;
		}
		else
		{
			alreadyTriggered = false;
		}
	}

	private void OnTriggerStay2D(Collider2D collision)
	{
		if(lingerTimer > 0)
		{
			alreadyTriggered = true;
			lingerTimer -= Time.deltaTime;
			return;
		}
		if(tailAnimator.GetCurrentAnimatorStateInfo(0).IsName("Idle"))
		{
			alreadyTriggered = true;
			Vector2 rel = (collision.transform.position - transform.position);
			// Keeps the tail at least 9 units out on the intruder's side: 4 units left gives x =
			// -max(7, 9) = -9, while 8 units right gives 11.
			tailTransform.position = new Vector3(Mathf.Sign(rel.x) * Mathf.Max(Mathf.Abs(rel.x) + 3f, 9f), -5.5f, 10);
			tailTransform.rotation = Quaternion.Euler(0, 90 * Mathf.Sign(rel.x) * Mathf.Clamp(1 - Mathf.Abs(rel.x)/(9), 0.5f, 1), 0);
			tailAnimator.SetTrigger("AttackReady");
		}
		else
		{
			tailAnimator.ResetTrigger("AttackReady");
		}
	}
}
