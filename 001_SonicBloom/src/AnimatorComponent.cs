using UnityEngine;

/// <summary>
/// A fighter's sprite animator.
/// </summary>
public class AnimatorComponent : MonoBehaviour {
	public tk2dSpriteAnimator anim;

	/// <summary>
	/// The sign of the sprite's x scale: 1 or -1.
	/// </summary>
	public float Facing {
		get { return Mathf.Sign(anim.Sprite.scale.x); }
	}
}
