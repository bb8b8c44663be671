// Stand-in for Unity's effects: ParticleSystem (module structs write through to their system; nothing is simulated, Emit adds to
// particleCount), Animator (parameters and the current state kept), AudioSource/AudioClip/AudioSettings (playing clips advance
// their time each frame; stand-in only: AudioSource.played records every Play and PlayOneShot).
using System;
using System.Collections.Generic;

namespace UnityEngine {
    public enum ParticleSystemGradientMode { Color, Gradient, TwoColors, TwoGradients, RandomColor }

    public sealed class ParticleSystem : Component {
        [Serializable]
        public struct MinMaxCurve {
            public float constant;
            public MinMaxCurve(float constant) { this.constant = constant; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }
        [Serializable]
        public struct MinMaxGradient {
            public ParticleSystemGradientMode mode;
            public Color color, colorMin, colorMax;
            public Gradient gradient;
            public MinMaxGradient(Color color) : this() { this.color = color; }
            public MinMaxGradient(Gradient gradient) : this() { mode = ParticleSystemGradientMode.Gradient; this.gradient = gradient; }
            public MinMaxGradient(Color min, Color max) : this() { mode = ParticleSystemGradientMode.TwoColors; colorMin = min; colorMax = max; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
            public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient(gradient);
        }
        public struct MainModule {
            readonly ParticleSystem s; internal MainModule(ParticleSystem s) { this.s = s; }
            public MinMaxGradient startColor { get => s.startColorValue; set => s.startColorValue = value; }
            public float duration { get => s.durationValue; set => s.durationValue = value; }
            public bool loop { get => s.loopValue; set => s.loopValue = value; }
            public bool playOnAwake { get => s.playOnAwakeValue; set => s.playOnAwakeValue = value; }
        }
        public struct EmissionModule {
            readonly ParticleSystem s; internal EmissionModule(ParticleSystem s) { this.s = s; }
            public bool enabled { get => s.emissionEnabled; set => s.emissionEnabled = value; }
            public MinMaxCurve rateOverTime { get => s.rateOverTimeValue; set => s.rateOverTimeValue = value; }
            public MinMaxCurve rateOverDistance { get => s.rateOverDistanceValue; set => s.rateOverDistanceValue = value; }
        }
        public struct ShapeModule {
            readonly ParticleSystem s; internal ShapeModule(ParticleSystem s) { this.s = s; }
            public bool enabled { get => s.shapeEnabled; set => s.shapeEnabled = value; }
            public Vector3 scale { get => s.shapeScale; set => s.shapeScale = value; }
        }

        internal MinMaxGradient startColorValue = new MinMaxGradient(Color.white);
        internal MinMaxCurve rateOverTimeValue = 10f, rateOverDistanceValue = 0f;
        internal float durationValue = 5f;
        internal bool loopValue = true, playOnAwakeValue = true, emissionEnabled = true, shapeEnabled = true;
        internal Vector3 shapeScale = Vector3.one;
        [NonSerialized] bool playing;
        [NonSerialized] int count;

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public ShapeModule shape => new ShapeModule(this);
        public Color startColor { get => startColorValue.color; set => startColorValue = value; }
        public bool isPlaying => playing;
        public int particleCount => count;
        IEnumerable<ParticleSystem> Systems(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
        public void Play(bool withChildren = true) { foreach (var p in Systems(withChildren)) p.playing = true; }
        public void Stop(bool withChildren = true) { foreach (var p in Systems(withChildren)) p.playing = false; }
        public void Clear(bool withChildren = true) { foreach (var p in Systems(withChildren)) p.count = 0; }
        /// <summary>
        /// Particles never age or die in this stub, so particleCount only grows until Clear or
        /// disabling resets it; in Unity, emitted particles expire and the count falls again.
        /// </summary>
        public void Emit(int count) => this.count += count;
        internal override void Enabled(bool value) { if (value && playOnAwakeValue) playing = true; if (!value) { playing = false; count = 0; } }
    }

    public struct AnimatorStateInfo {
        internal string name;
        public bool IsName(string name) => name == this.name || name == "Base Layer." + this.name;
    }

    public sealed class Animator : Behaviour {
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        [NonSerialized] string state = "";
        T Get<T>(string n) => parameters.TryGetValue(n, out var v) ? (T)v : default;
        /// <summary>
        /// Any parameter name is accepted and stored here, and a trigger stays true until
        /// ResetTrigger because no transitions consume it; Unity warns about names its controller
        /// does not define and clears a trigger once a transition uses it.
        /// </summary>
        public void SetTrigger(string name) => parameters[name] = true;
        public void ResetTrigger(string name) => parameters[name] = false;
        public void SetBool(string name, bool value) => parameters[name] = value;
        public bool GetBool(string name) => Get<bool>(name);
        public void SetFloat(string name, float value) => parameters[name] = value;
        public float GetFloat(string name) => Get<float>(name);
        public void Play(string stateName, int layer = -1, float normalizedTime = 0f) => state = stateName;
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo { name = state };
    }

    public sealed class AudioClip : Object {
        public int samples, channels = 1, frequency = 44100;
        public float length => frequency > 0 ? (float)samples / frequency : 0f;
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
    }

    public sealed class AudioSource : Behaviour {
        public AudioClip clip;
        public float volume = 1f, pitch = 1f;
        public bool loop, playOnAwake = true;
        [NonSerialized] public readonly List<(AudioClip clip, float volumeScale)> played = new List<(AudioClip, float)>();
        [NonSerialized] bool playing;
        [NonSerialized] float t;
        public bool isPlaying => playing;
        public float time { get => t; set => t = value; }
        [NonSerialized] double startAt;
        public void Play() { if (clip == null) return; playing = true; t = 0; startAt = 0; played.Add((clip, 1f)); }
        public void PlayScheduled(double time) { Play(); startAt = time; }
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f) { if (clip != null) played.Add((clip, volumeScale)); }
        public void Stop() { playing = false; t = 0; }
        internal void Advance(float dt) {
            if (!playing || clip == null || AudioSettings.dspTime < startAt) return;
            t += dt * pitch;
            if (t >= clip.length) { if (loop && clip.length > 0) t %= clip.length; else Stop(); }
        }
        internal override void Enabled(bool value) { if (value && playOnAwake) Play(); else if (!value) Stop(); }
    }

    public static class AudioSettings {
        /// <summary>
        /// dspTime follows the stepped frame clock here, so it moves only when a frame runs;
        /// Unity's advances on its own as the audio system processes samples.
        /// </summary>
        public static double dspTime => Time.realtimeSinceStartup;
        /// <summary>
        /// Always gives 1024 and 4 in this stub; Unity reports the buffer settings actually in use.
        /// </summary>
        public static void GetDSPBufferSize(out int bufferLength, out int numBuffers) { bufferLength = 1024; numBuffers = 4; }
    }
}
