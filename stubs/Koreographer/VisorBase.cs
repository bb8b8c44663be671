// Stand-in for Koreographer's VisorBase: each Update it asks the audio player (through the overrides)
// where the playing audio is, and reports the samples played since the last Update to the
// Koreographer; a loop back to the start is reported as the tail and the head of the clip.
using UnityEngine;

namespace SonicBloom.Koreo {
    public abstract class VisorBase {
        protected Koreographer koreographerCom;
        // The sample time reported up to by the last Update.
        protected int sourceSampleTime;

        protected abstract string GetAudioName();
        protected abstract bool GetIsAudioPlaying();
        protected abstract bool GetIsAudioLooping();
        protected abstract bool GetDidAudioLoop();
        protected abstract int GetAudioSampleTime();
        protected abstract int GetAudioStartSampleExtent();
        protected abstract int GetAudioEndSampleExtent();
        protected abstract int GetDeltaTimeInSamples();

        // Audio runs on unscaled time.
        protected float GetRawFrameTime() {
            return Time.unscaledDeltaTime;
        }

        public void Update() {
            if (!GetIsAudioPlaying()) {
                return;
            }
            string name = GetAudioName();
            int time = GetAudioSampleTime();
            int start = GetAudioStartSampleExtent();
            int end = GetAudioEndSampleExtent();
            // Standing still counts as a whole loop only when the frame was long enough to play the clip.
            bool wholeLoop = time == sourceSampleTime && GetDeltaTimeInSamples() >= end - start && GetDidAudioLoop();
            if (time > sourceSampleTime) {
                Report(name, sourceSampleTime, time, 0f, 1f);
            } else if (time < sourceSampleTime || wholeLoop) {
                if (GetIsAudioLooping()) {
                    float tail = (float)(end - sourceSampleTime) / (end - sourceSampleTime + time - start);
                    Report(name, sourceSampleTime, end, 0f, tail);
                    Report(name, start, time, tail, 1f - tail);
                } else {
                    // Started again from the beginning.
                    Report(name, start, time, 0f, 1f);
                }
            }
            sourceSampleTime = time;
        }

        void Report(string name, int from, int to, float offset, float length) {
            koreographerCom.ProcessKoreography(name, from, to, new DeltaSlice { deltaOffset = offset, deltaLength = length });
        }
    }
}
