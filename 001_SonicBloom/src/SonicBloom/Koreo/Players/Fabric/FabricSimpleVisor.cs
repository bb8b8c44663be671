using UnityEngine;

namespace SonicBloom.Koreo.Players.Fabric
{
	/// <summary>
	/// A MonoBehaviour wrapper around a FabricVisor instance.
	/// </summary>
	[AddComponentMenu("Koreographer/Fabric/Fabric Simple Visor")]
	[RequireComponent(typeof(global::Fabric.AudioComponent))]
	public class FabricSimpleVisor : MonoBehaviour
	{
		[SerializeField]
		[Tooltip("[Optional] Specify a target Koreographer component to use for Koreography Event reporting.  If no Koreographer is specified, the default Koreographer component will be used.")]
		private Koreographer targetKoreographer = null;

		FabricVisor visor;

	
		void Start()
		{
			// Setup the visor to be used by this object.
			visor = new FabricVisor();
			// A null targetKoreographer makes Init fall back to Koreographer.Instance.
			visor.Init(GetComponent<global::Fabric.AudioComponent>(), targetKoreographer);
		}
		
		
		void Update()
		{
			// FabricSuperVisor skips AudioComponents that carry this component, so each source is
			// polled by only one visor.
			visor.Update();
		}
	}
}
