/*
 * Each Koreography event with the configured ID sets the rigidbody's upward velocity to jumpSpeed.
 * It registers in Start and removes all of its callbacks on destroy, if a Koreographer still
 * exists.
 */
using UnityEngine;
using SonicBloom.Koreo;


namespace SonicBloom.Koreo.Demos
{
	/// <summary>
	/// Example of adding an impulse to a 3D object
	/// </summary>
	[RequireComponent(typeof(Rigidbody))]
	[AddComponentMenu("Koreographer/Demos/Musical Impulse")]
	public class MusicalImpulse : MonoBehaviour
	{
		[EventID]
		public string eventID;
		public float jumpSpeed = 3.0f;

		Rigidbody rigidbodyCom;

		// Use this for initialization
		void Start()
		{
			Koreographer.Instance.RegisterForEvents(eventID, AddImpulse);
			rigidbodyCom = GetComponent<Rigidbody>();
		}

		void OnDestroy()
		{
			if (Koreographer.Instance != null)
			{
				Koreographer.Instance.UnregisterForAllEvents(this);
			}
		}

		void AddImpulse(KoreographyEvent evt)
		{
			// Only y is replaced, so a falling or rising object ends with exactly jumpSpeed
			// upward, and its horizontal motion is kept.
			Vector3 velocity = rigidbodyCom.velocity;
			velocity.y = jumpSpeed;
			rigidbodyCom.velocity = velocity;
		}
	}
}
