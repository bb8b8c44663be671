/*
 * On each animation event from the clip named Run, plays the first step sound at a random pitch
 * between 0.925 and 1.075. stepSounds must hold at least one clip.
 */
using Rewired;
using UnityEngine;
using UnityEngine.Experimental.PlayerLoop;

public class FootStepSound : MonoBehaviour {
    public tk2dSpriteAnimator anim;
    public AudioClip[] stepSounds;
    public AudioClip[] landSounds;

    private AudioSource source;
    // Start is called before the first frame update
    void Start() {
        source = GetComponent<AudioSource>();
        anim.AnimationEventTriggered += PlaySound;
    }

    void PlaySound(tk2dSpriteAnimator _anim, tk2dSpriteAnimationClip clip, int i) {
        if (clip.name == "Run") {
            source.pitch = 1 + ((Random.value - .5f) * .15f);
            source.PlayOneShot(stepSounds[0]);
        }
    }
}
