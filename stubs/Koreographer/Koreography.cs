// Stand-in for Koreographer's data: a Koreography names the audio clip it belongs to and holds
// tracks; a track holds the events of one event ID; an event spans samples and may carry a payload.
using System.Collections.Generic;
using UnityEngine;

namespace SonicBloom.Koreo {
    public interface IPayload {
        IPayload GetCopy();
    }

    // The curve runs over the event's span: time 0 at StartSample, time 1 at EndSample.
    public class CurvePayload : IPayload {
        public AnimationCurve CurveData;

        public IPayload GetCopy() {
            return new CurvePayload { CurveData = CurveData };
        }
    }

    public class TextPayload : IPayload {
        public string TextVal;

        public IPayload GetCopy() {
            return new TextPayload { TextVal = TextVal };
        }
    }

    public class KoreographyEvent {
        public int StartSample;
        public int EndSample;
        public IPayload Payload;

        public bool IsOneOff() {
            return StartSample == EndSample;
        }

        public bool HasCurvePayload() {
            return Payload is CurvePayload;
        }

        public bool HasTextPayload() {
            return Payload is TextPayload;
        }

        public float GetValueOfCurveAtTime(int sampleTime) {
            float t = IsOneOff() ? 0f : Mathf.Clamp01((float)(sampleTime - StartSample) / (EndSample - StartSample));
            return ((CurvePayload)Payload).CurveData.Evaluate(t);
        }

        public string GetTextValue() {
            return ((TextPayload)Payload).TextVal;
        }
    }

    public abstract class KoreographyTrackBase : ScriptableObject {
        public string EventID;
        readonly List<KoreographyEvent> events = new List<KoreographyEvent>();

        // Kept in start order.
        public void AddEvent(KoreographyEvent evt) {
            int i = events.FindLastIndex(e => e.StartSample <= evt.StartSample);
            events.Insert(i + 1, evt);
        }

        // The events that touch the samples from startSample up to, not including, endSample.
        public List<KoreographyEvent> GetEventsInRange(int startSample, int endSample) {
            return events.FindAll(e => e.StartSample < endSample && e.EndSample >= startSample);
        }
    }

    public class KoreographyTrack : KoreographyTrackBase {
    }

    public class Koreography : ScriptableObject {
        public string SourceClipName;
        public int SampleRate = 44100;
        public List<KoreographyTrackBase> Tracks = new List<KoreographyTrackBase>();
    }
}
