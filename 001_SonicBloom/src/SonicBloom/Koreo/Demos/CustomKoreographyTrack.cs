using System;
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
	/// </remarks>
	[CreateAssetMenu(fileName="New CustomKoreographyTrack", menuName="Custom Koreography Track")]
	public class CustomKoreographyTrack : KoreographyTrack
	{
		// We're going to crib these data structures from KoreographyTrackBase
		[HideInInspector]
		[SerializeField]
		protected List<MaterialPayload> _MaterialPayloads;
		[HideInInspector]
		[SerializeField]
		protected List<int> _MaterialPayloadIdxs;
	}

	/// <summary>
	/// Events whose payload is missing or of another type count as having no MaterialPayload.
	/// </summary>
	public static class MaterialPayloadEventExtensions
	{
		public static bool HasMaterialPayload(this KoreographyEvent koreoEvent)
		{
			return koreoEvent.Payload as MaterialPayload != null;
		}

		/// <summary>
		/// Returns null when the event carries no MaterialPayload.
		/// </summary>
		public static Material GetMaterialValue(this KoreographyEvent koreoEvent)
		{
			Material mat = null;

			MaterialPayload mpl = koreoEvent.Payload as MaterialPayload;
			if (mpl != null)
			{
				mat = mpl.MaterialVal;
			}

			return mat;
		}
	}

	/// <summary>
	/// A Custom Payload class type that contains a Material.  Good for simple Material swapping
	/// events, if you want to use Koreography to switch the skybox material.  Or why not
	/// Decals for bullet holes, paint splatters, etc.?
	/// </summary>
	[Serializable]
	public class MaterialPayload : IPayload
	{
		[SerializeField]
		[Tooltip("The Material reference stored in the payload.")]
		private Material mMaterialVal;
		public Material MaterialVal
		{
			get { return mMaterialVal; }
			set { mMaterialVal = value; }
		}

		public static string GetFriendlyName()
		{
			return "Material";
		}

		/// <summary>
		/// The copy refers to the same Material asset and does not duplicate it.
		/// </summary>
		public IPayload GetCopy()
		{
			return new MaterialPayload
			{
				MaterialVal = MaterialVal
			};
		}
	}
}
