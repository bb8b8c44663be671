using UnityEngine;
using System.Collections.Generic;

namespace SonicBloom.Koreo.Players.Fabric
{
	/// <summary>
	/// A MonoBehaviour that observes and reports Koreography Events from all Fabric AudioComponents in
	/// or under it's hierarchy.
	/// </summary>
	[AddComponentMenu("Koreographer/Fabric/Fabric Super Visor")]
	public class FabricSuperVisor : MonoBehaviour
	{
		[SerializeField]
		[Tooltip("[Optional] Specify a target Koreographer component to use for Koreography Event reporting.  If no Koreographer is specified, the default Koreographer component will be used.")]
		private Koreographer targetKoreographer = null;

		List<FabricVisor> visors = new List<FabricVisor>();


		void Start()
		{
			// First, check in the hierarchy (below this object) to see if any other FabricSuperVisors exist.
			// If they do, disable the children.
			FabricSuperVisor[] otherVisors = GetComponentsInChildren<FabricSuperVisor>(true);
			if (otherVisors.Length > 1)
			{
				// The first element in the array will be this instance, since the search starts on this
				// object!  So we want to set the rest to disabled.  The result of this is to leave the outermost 
				// Visor running as the single super visor.
				for (int i = 1; i < otherVisors.Length; ++i)
				{
					FabricSuperVisor otherVisor = otherVisors[i];
					Debug.LogWarning("Another Fabric Super Visor (on object '" + otherVisor.gameObject.name + "') exists in the sub-hierarchy of this one (on object '" + gameObject.name + "').  Disabling the child!", this);
					// A disabled child no longer gets Update, so only the outermost super visor
					// keeps polling its visors.
					otherVisor.enabled = false;
				}
			}

			// The search covers this object and inactive children. It happens only once in Start,
			// so AudioComponents added later are never tracked.
			global::Fabric.AudioComponent[] audioComs = gameObject.GetComponentsInChildren<global::Fabric.AudioComponent>(true);
			if (audioComs.Length == 0)
			{
				// No audio coms, so why have a Super Visor?  Sounds like an error to me!
				Debug.LogWarning("No Fabric AudioComponents found in sub-hierarchy!  Disabling this Fabric Super Visor (on object '" + gameObject.name + "').", this);
				// With enabled false Update stops, and the visors list stays empty.
				enabled = false;
			}
			else
			{
				for (int i = 0; i < audioComs.Length; ++i)
				{
					global::Fabric.AudioComponent audioCom = audioComs[i];
					// Sources that already carry a FabricSimpleVisor are skipped so their events
					// are not reported twice.
					if (audioCom.GetComponent<FabricSimpleVisor>() == null)
					{
						FabricVisor visor = new FabricVisor();
						visor.Init(audioCom, targetKoreographer);
						visors.Add(visor);
					}
				}
			}
		}


		void Update()
		{
			for (int i = 0; i < visors.Count; ++i)
			{
				// Every visor is polled each frame in the order its source was found.
				visors[i].Update();
			}
		}
	}
}
