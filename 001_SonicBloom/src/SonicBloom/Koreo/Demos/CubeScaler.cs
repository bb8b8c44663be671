using UnityEngine;

namespace SonicBloom.Koreo.Demos
{
	/// <summary>
	/// Example of changing the scale of an object via Koreography Callbacks.
	/// </summary>
	[AddComponentMenu("Koreographer/Demos/Cube Scaler")]
	public class CubeScaler : MonoBehaviour
	{
		[EventID]
		public string eventID;

		public float minScale = 0.5f;
		public float maxScale = 1.5f;

		void Start()
		{
			Koreographer.Instance.RegisterForEventsWithTime(eventID, AdjustScale);
		}

		void OnDestroy()
		{
			// Unregistering is skipped when no Koreographer instance is left.
			if (Koreographer.Instance != null)
			{
				Koreographer.Instance.UnregisterForAllEvents(this);
			}
		}

		// Simple scales cube due to Music or Sound.
		void AdjustScale(KoreographyEvent evt, int sampleTime, int sampleDelta, DeltaSlice deltaSlice)
		{
			// Scale by the curve value at the current sample time.
			if (evt.HasCurvePayload())
			{
				float curValue = evt.GetValueOfCurveAtTime(sampleTime);
				// Lerp clamps the curve value to 0..1, so with the defaults a value of 0.5 gives
				// scale 1.0, and anything above 1 stays at 1.5.
				transform.localScale = Vector3.one * Mathf.Lerp(minScale, maxScale, curValue);
			}
		}
	}
}
