using UnityEngine;

namespace Destructible2D
{
	/// <summary>This component allows you to save the alpha data of a <b>SpriteRenderer</b>. This then allows you to create a <b>D2dSnapshotCollider</b>, or paste the snapshot onto another sprite.</summary>
	[RequireComponent(typeof(D2dDestructible))]
	[HelpURL("https://destructible2d-docs.example/wiki/D2dSnapshot")]
	[AddComponentMenu("Destructible 2D/D2D Snapshot")]
	public class D2dSnapshot : MonoBehaviour
	{
		[SerializeField]
		private D2dSnapshotData data;

		/// <summary>This stores the snapshot shape and color data. This will automatically be created when you call <b>Save</b> if it's null.</summary>
		public D2dSnapshotData Data
		{
			set
			{
				data = value;
			}

			// Data is created on first read, so this never returns null. Use DataRaw to test for
			// absence without allocating.
			get
			{
				if (data == null)
				{
					data = new D2dSnapshotData();
				}

				return data;
			}
		}

		/// <summary>This stores the snapshot shape and color data. This will automatically be created when you call <b>Save</b> if it's null.</summary>
		public D2dSnapshotData DataRaw
		{
			set
			{
				data = value;
			}

			get
			{
				return data;
			}
		}

		/// <summary>If you call this method then this component will reset the snapshot data to an unpainted state.</summary>
		[ContextMenu("Clear")]
		public void Clear()
		{
			// With no data this does nothing and creates none.
			if (data != null)
			{
				data.Clear();
			}
		}
	}
}
