/*
 * Plays the object's tk2dSpriteAnimator each time it is enabled, then deactivates the object once
 * that animation has stopped playing.
 */
using UnityEngine;

public class DisableAfterPlay : MonoBehaviour
{
    tk2dSpriteAnimator animator;
    void OnEnable()
    {
        if (animator == null)
        {
            animator = GetComponent<tk2dSpriteAnimator>();
        }
        if (animator != null)
        {
            animator.Play();
        }
    }

    void Update()
    {
        // Without an animator the object is never deactivated.
        if((animator == null) || animator.Playing)
        {
            return;
        }
        gameObject.SetActive(false);
	}
}
