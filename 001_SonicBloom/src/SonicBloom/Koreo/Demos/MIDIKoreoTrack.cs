using System.Collections.Generic;
using UnityEngine;

namespace SonicBloom.Koreo.Demos
{
	/// <summary>
	/// An example class demonstrating all you need to do to create a Koreography Track
	/// with custom Payload types attached.
	/// </summary>
	/// <remarks>
	/// Always a good idea to create a custom menu entry for your Track asset type for
	/// ease of "Create" use of this custom track data type.
	/// This one allows us to *THEORETICALLY* create MIDI tracks.
	/// </remarks>
	[CreateAssetMenu(fileName="New CustomKoreographyTrack", menuName="Custom Koreography Track")]
	public class MIDIKoreoTrack : KoreographyTrackBase
	{
		// We're going to crib these data structures from KoreographyTrackBase
		[HideInInspector]
		[SerializeField]
		protected List<MIDIPayload> _MIDIPayloads;
		[HideInInspector]
		[SerializeField]
		protected List<int> _MIDIPayloadIdxs;
	}

	/// <summary>
	/// Helpers for reading note and velocity from an event's MIDIPayload.
	/// </summary>
	public static class MIDIPayloadEventExtensions
	{
		public static bool HasMIDIPayload(this KoreographyEvent koreoEvent)
		{
			return koreoEvent.Payload as MIDIPayload != null;
		}

		/// <summary>
		/// note and velocity are left untouched when the event has no MIDIPayload, so callers
		/// should set defaults before calling.
		/// </summary>
		public static void GetMIDIValues(this KoreographyEvent koreoEvent, ref int note, ref int velocity)
		{
			MIDIPayload mpl = koreoEvent.Payload as MIDIPayload;
			if (mpl != null)
			{
				note = mpl.NoteVal;
				velocity = mpl.VelocityVal;
			}
		}
	}
}
