/*
 * Keeps the platform sprite unrotated each frame. Once the sprite is detached from its parent, it
 * destroys the sprite's object after one second and sets hasBeenCulled when its own one-second
 * countdown runs out.
 */
using UnityEngine;
public class RecoveryPlatformComponent : MonoBehaviour {
	public SpriteRenderer platformSprite;
	public Transform platformTransform;
	private bool hasBegunCulling = false;
	public bool hasBeenCulled = false;

	float destroyTime = 1.0f;

	void OnEnable() {
		platformTransform = platformSprite.transform;
		transform.rotation = Quaternion.identity;
	}

	// Update is called once per frame
	private void Update () {
		if (platformTransform != null) {
			this.platformTransform.rotation = Quaternion.identity;
		}
		
		// Detaching the platform is the trigger, and hasBegunCulling makes this run once.
		if (!hasBegunCulling && platformTransform.parent == null) {
			hasBegunCulling = true;
			destroyTime = 1f;
			destroyTime = 1f;
			Destroy(platformTransform.gameObject, 1f);
		}

		if (hasBegunCulling) {
			destroyTime -= Time.deltaTime;
		}

		// RecoveryPlatformDisplaySystem reads this flag and stops animating the platform.
		if (!hasBeenCulled && hasBegunCulling && destroyTime <= 0) {
			this.hasBeenCulled = true;
		}
	}
}
