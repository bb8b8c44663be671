/*
 * Every update copies each matched entity's Velocity onto its Rigidbody2D, replacing the body's
 * own velocity.
 */
using Unity.Entities;
using UnityEngine;

/// <summary>
/// Applies each entity's Velocity to its Rigidbody2D.
/// </summary>
public class RigidbodyVelocitySystem : ComponentSystem {
	struct Filter {
		/// <summary>
		/// Both arrays share this length and index order.
		/// </summary>
		public readonly int Length;
		public ComponentDataArray<Velocity> Velocities;
		public ComponentArray<Rigidbody2D> Rigidbodies;
	}

	[Inject] Filter _data;

	protected override void OnUpdate() {
		for (int i = 0; i < _data.Length; i++) {
			_data.Rigidbodies[i].velocity = _data.Velocities[i].asVector2();
		}
	}
}
