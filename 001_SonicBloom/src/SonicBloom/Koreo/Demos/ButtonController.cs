using UnityEngine;
using UnityEngine.UI;

namespace SonicBloom.Koreo.Demos
{
	/// <summary>
	/// Behavior script for a button GameObject in a Rhythm Game demo. There may be multiple instances of this
	/// object, one for each lane.
	/// </summary>
	[AddComponentMenu("Koreographer/Demos/Rhythm Game/Button Controller")]
	public class ButtonController : MonoBehaviour
	{
		[Tooltip("The lane to which this button will send signals.")]
		public LaneController laneController;

		[Tooltip("The Image component for the button graphic.  The texture will be tinted using the lane's color.")]
		public Image imageCom;
		[Tooltip("The Text component for the button.  The text used is specified in the Lane Controller.")]
		public Text textCom;

		/// <summary>
		/// Start this instance.
		/// </summary>
		void Start()
		{
			// Only the lane's RGB is used; the image keeps its own alpha. A lane with grayscale
			// 0.8 later gives text at grey 0.2, close to black.
			Color c = laneController.color;
			c.a = imageCom.color.a;
			imageCom.color = c;

			// Update the text of our button to match how it's mapped.
			textCom.text = laneController.keyboardButton.ToString();

			// Set the color of the text, too.  We base the color asymmetrically off this button's color
			// so we can be sure the text is legible.
			textCom.color = Color.Lerp(Color.black, Color.white, 1.0f - c.grayscale);
		}
	}
}
