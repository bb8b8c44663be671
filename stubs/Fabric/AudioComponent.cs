// Stand-in for Fabric's AudioComponent: plays its clip through an AudioSource on its object, now or
// at a scheduled DSP time, and keeps its own play position, moved on with the DSP clock at the clip's
// frequency times the pitch, wrapping when looped and stopping at the end otherwise. GetTimeSamples
// counts down: it gives the samples left to play.
using UnityEngine;

namespace Fabric {
    public enum AudioComponentState { Stopped, Playing, Loop }

    public class AudioComponent : MonoBehaviour {
        public AudioClip AudioClip;
        public float Pitch = 1f;
        public bool Loop;

        double position;
        double clockedUpTo;

        public AudioSource AudioSource { get; private set; }
        public double DSPTimeTriggered { get; private set; }
        public AudioComponentState CurrentState { get; private set; }

        void Awake() {
            AudioSource = GetComponent<AudioSource>();
            if (AudioSource == null) {
                AudioSource = gameObject.AddComponent<AudioSource>();
            }
        }

        public bool IsLooped() {
            return Loop;
        }

        public int GetTimeSamples() {
            return AudioClip.samples - (int)position;
        }

        public void Play() {
            PlayScheduled(AudioSettings.dspTime);
        }

        public void PlayScheduled(double dspTime) {
            DSPTimeTriggered = clockedUpTo = dspTime;
            position = 0;
            CurrentState = AudioComponentState.Playing;
            AudioSource.clip = AudioClip;
            AudioSource.pitch = Pitch;
            AudioSource.loop = Loop;
            AudioSource.PlayScheduled(dspTime);
        }

        public void Stop() {
            CurrentState = AudioComponentState.Stopped;
            AudioSource.Stop();
        }

        void Update() {
            double now = AudioSettings.dspTime;
            if (CurrentState == AudioComponentState.Stopped || now < DSPTimeTriggered) {
                return;
            }
            int samples = AudioClip.samples;
            // A clip that reached its end last frame stops now, so visors see the end first.
            if (!Loop && position >= samples) {
                Stop();
                return;
            }
            position += (now - clockedUpTo) * AudioClip.frequency * Pitch;
            clockedUpTo = now;
            if (position >= samples) {
                if (Loop) {
                    position %= samples;
                    CurrentState = AudioComponentState.Loop;
                } else {
                    position = samples;
                }
            }
        }
    }
}
