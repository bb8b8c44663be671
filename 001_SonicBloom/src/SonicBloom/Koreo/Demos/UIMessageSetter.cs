using UnityEngine;
using SonicBloom.Koreo;

namespace SonicBloom.Koreo.Demos
{
	/// <summary>
	/// Example of toggling the visibility of a GUI panel.
	/// </summary>
	[AddComponentMenu("Koreographer/Demos/UI Message Setter")]
	public class UIMessageSetter : MonoBehaviour
	{
		[EventID]
		public string eventID;
		public GUIStyle style;

		KoreographyEvent curTextEvent;

		// Use this for initialization
		void Start()
		{
			Koreographer.Instance.RegisterForEventsWithTime(eventID, UpdateText);
		}
		
		void OnDestroy()
		{
			if (Koreographer.Instance != null)
			{
				Koreographer.Instance.UnregisterForAllEvents(this);
			}
		}

		// Temporary OnGUI function to draw text message to screen.
		// Obviously best used sparingly.
		void OnGUI()
		{
			// Drawn on every GUI pass while an event is held. A null event means no caption is
			// shown.
			if (curTextEvent != null)
			{
				// Text box across entire screen.  Uses built-in GUI.skin by default, but
				//	could be customized.
				GUI.Box(new Rect(0, 0, Screen.width, Screen.height),
					curTextEvent.GetTextValue(), style);
			}
		}
		
		void UpdateText(KoreographyEvent evt, int sampleTime, int sampleDelta, DeltaSlice deltaSlice)
		{
			// Events without a text payload are ignored and leave the current caption as it is.
			if (evt.HasTextPayload())
			{
				// If we don't currently have an event, or this event matches the one we have
				//	or this event is a newer event (based on its start sample).
				if (curTextEvent == null || evt == curTextEvent || evt.StartSample > curTextEvent.StartSample)
				{
					// Keep the requested event as our current fancy event to draw.
					curTextEvent = evt;
				}

				// If our current event has expired, clear it!
				if (curTextEvent.EndSample < sampleTime)
				{
					// This check runs after the swap above, so an event that has already ended is
					// dropped even if it was just taken. The box then stays hidden until another
					// text event arrives.
					curTextEvent = null;
				}
			}
		}
	}
}
