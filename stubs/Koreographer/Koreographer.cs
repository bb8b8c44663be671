// Stand-in for Koreographer's core: the Koreographer holds the loaded Koreography and the callbacks
// registered per event ID; visors report spans of the playing audio's samples to ProcessKoreography,
// which finds the events of that clip's tracks in the span and calls the callbacks.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SonicBloom.Koreo {
    public delegate void KoreographyEventCallback(KoreographyEvent koreoEvent);
    public delegate void KoreographyEventCallbackWithTime(KoreographyEvent koreoEvent, int sampleTime, int sampleDelta, DeltaSlice deltaSlice);

    // The part of the frame's time that a reported span covers, as fractions of the frame.
    public struct DeltaSlice {
        public float deltaOffset;
        public float deltaLength;
    }

    public struct AudioClipID {
        public int instanceID;
        public string name;
    }

    public class EventIDAttribute : PropertyAttribute {
    }

    public class Koreographer : MonoBehaviour {
        public static Koreographer Instance { get; private set; }

        // Events are reported this much later than the audio reaches them.
        public float EventDelayInSeconds;

        readonly List<Koreography> loaded = new List<Koreography>();
        readonly Dictionary<string, List<Delegate>> callbacks = new Dictionary<string, List<Delegate>>();

        void Awake() {
            if (Instance == null) {
                Instance = this;
            }
        }

        void OnDestroy() {
            if (Instance == this) {
                Instance = null;
            }
        }

        public void LoadKoreography(Koreography koreo) {
            if (!loaded.Contains(koreo)) {
                loaded.Add(koreo);
            }
        }

        public void RegisterForEvents(string eventID, KoreographyEventCallback callback) {
            Register(eventID, callback);
        }

        public void RegisterForEventsWithTime(string eventID, KoreographyEventCallbackWithTime callback) {
            Register(eventID, callback);
        }

        void Register(string eventID, Delegate callback) {
            List<Delegate> list;
            if (!callbacks.TryGetValue(eventID, out list)) {
                callbacks[eventID] = list = new List<Delegate>();
            }
            list.Add(callback);
        }

        // Drops every callback whose target is obj.
        public void UnregisterForAllEvents(object obj) {
            foreach (List<Delegate> list in callbacks.Values) {
                list.RemoveAll(d => d.Target == obj);
            }
        }

        // The clip's audio played the samples from startTime up to endTime (not included) this frame.
        public void ProcessKoreography(string clipName, int startTime, int endTime, DeltaSlice deltaSlice) {
            foreach (Koreography koreo in loaded.ToArray()) {
                if (koreo.SourceClipName != clipName) {
                    continue;
                }
                int delay = (int)(EventDelayInSeconds * koreo.SampleRate);
                foreach (KoreographyTrackBase track in koreo.Tracks) {
                    List<Delegate> list;
                    if (!callbacks.TryGetValue(track.EventID, out list)) {
                        continue;
                    }
                    foreach (KoreographyEvent evt in track.GetEventsInRange(startTime - delay, endTime - delay)) {
                        foreach (Delegate callback in list.ToArray()) {
                            KoreographyEventCallbackWithTime withTime = callback as KoreographyEventCallbackWithTime;
                            if (withTime != null) {
                                withTime(evt, endTime - delay, endTime - startTime, deltaSlice);
                            } else {
                                ((KoreographyEventCallback)callback)(evt);
                            }
                        }
                    }
                }
            }
        }
    }
}
