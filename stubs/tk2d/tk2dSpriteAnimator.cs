// Stand-in for 2D Toolkit's sprite animation: a library of clips found by name, and an animator that
// plays one clip, advancing its frames with Time.deltaTime at the clip's fps, looping or stopping at
// the last frame, and calling AnimationEventTriggered for each frame it enters that has triggerEvent.
using System;
using UnityEngine;

public class tk2dSpriteAnimationFrame {
    public int spriteId;
    public bool triggerEvent;
}

public class tk2dSpriteAnimationClip {
    public enum WrapMode { Loop, Once }

    public string name;
    public tk2dSpriteAnimationFrame[] frames;
    public float fps = 30f;
    public WrapMode wrapMode;
}

public class tk2dSpriteAnimation : MonoBehaviour {
    public tk2dSpriteAnimationClip[] clips = new tk2dSpriteAnimationClip[0];

    public tk2dSpriteAnimationClip GetClipByName(string name) {
        return Array.Find(clips, c => c.name == name);
    }

    public tk2dSpriteAnimationClip GetClipById(int id) {
        return clips[id];
    }
}

public class tk2dSpriteAnimator : MonoBehaviour {
    public tk2dSpriteAnimation Library;
    public int DefaultClipId;
    public bool playAutomatically;
    public Action<tk2dSpriteAnimator, tk2dSpriteAnimationClip, int> AnimationEventTriggered;

    tk2dSpriteAnimationClip currentClip;
    float clipTime;
    int framesEntered;
    bool playing;

    public tk2dSpriteAnimationClip CurrentClip { get { return currentClip; } }
    public tk2dSpriteAnimationClip DefaultClip { get { return Library.GetClipById(DefaultClipId); } }
    public bool Playing { get { return playing; } }
    public tk2dBaseSprite Sprite { get { return GetComponent<tk2dBaseSprite>(); } }

    public bool IsPlaying(string name) {
        return playing && currentClip.name == name;
    }

    void Start() {
        if (playAutomatically) {
            Play(DefaultClip);
        }
    }

    public void Play() {
        Play(currentClip ?? DefaultClip);
    }

    public void Play(string name) {
        Play(Library.GetClipByName(name));
    }

    // Playing the clip that is already running carries on; anything else starts at frame 0.
    public void Play(tk2dSpriteAnimationClip clip) {
        if (playing && clip == currentClip) {
            return;
        }
        currentClip = clip;
        clipTime = 0f;
        framesEntered = 0;
        playing = true;
        EnterFrames(1);
    }

    void Update() {
        if (!playing) {
            return;
        }
        clipTime += Time.deltaTime * currentClip.fps;
        int count = currentClip.frames.Length;
        if (currentClip.wrapMode == tk2dSpriteAnimationClip.WrapMode.Once && clipTime >= count) {
            EnterFrames(count);
            playing = false;
            return;
        }
        EnterFrames((int)clipTime + 1);
    }

    void EnterFrames(int upTo) {
        tk2dSpriteAnimationClip clip = currentClip;
        while (framesEntered < upTo && clip == currentClip) {
            int index = framesEntered % clip.frames.Length;
            framesEntered++;
            tk2dBaseSprite sprite = Sprite;
            if (sprite != null) {
                sprite.spriteId = clip.frames[index].spriteId;
            }
            if (clip.frames[index].triggerEvent && AnimationEventTriggered != null) {
                AnimationEventTriggered(this, clip, index);
            }
        }
    }
}
