using UnityEngine;
using UnityEngine.UI;

namespace SonicBloom.Koreo.Demos
{
	[AddComponentMenu("Koreographer/Demos/Rhythm Game/Demo Delay Display UI")]
	/// <summary>
	/// Display for the current value of the EventDelay.
	/// </summary>
	public class DemoDelayDisplayUI : MonoBehaviour
	{
		[Tooltip("The Text Component that will display the Event Delay number.")]
		public Text readoutText;

		[Tooltip("The Slider that controls the Event Delay number.")]
		public Slider slider;

		/// <summary>
		/// Initialize the display...
		/// </summary>
		void Start()
		{
			float initDelay = Koreographer.Instance.EventDelayInSeconds;
			// Reading slider.value back picks up the slider's clamping to its range, so the
			// Koreographer receives a value the slider can show.
			slider.value = initDelay;
			SetNewDelay(slider.value);
		}

		/// <summary>
		/// Update event delay to the given new delay value.
		/// </summary>
		/// <param name="newDelay">New delay.</param>
		public void SetNewDelay(float newDelay)
		{
			Koreographer.Instance.EventDelayInSeconds = newDelay;
			// Shows up to four decimals with trailing zeros dropped, for example 0.5s or 0.1235s
			// for 0.123456.
			readoutText.text = newDelay.ToString("0.####") + "s";
		}
	}
}
