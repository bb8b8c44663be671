/*
 * Keeps every entity that has AlwaysStaggered permanently staggered, running after
 * PlayerDeathSystem. Entities lacking Staggered get one queued, and entities that already have one
 * get their timer made infinite and their strength raised to the baseline.
 */
using UnityEngine;
using Unity.Entities;

[UpdateAfter(typeof(PlayerDeathSystem))]
public class KeepStaggeredSystem : ComponentSystem {
	[Inject] NonStaggered _nonStaggered;

	[Inject] KeepStaggered _keepStaggered;

	protected override void OnUpdate() {
		float time = Time.time;
		for (int i = 0; i < _nonStaggered.Length; ++i) {
			// The add is queued on PostUpdateCommands, so it takes effect after this update and
			// the injected arrays stay valid through the loop; from the next frame the entity
			// falls into the second group instead.
			PostUpdateCommands.AddComponent(
				_nonStaggered.Entities[i],
				new Staggered {
					staggerDir = Vector2.up,
					StaggerStrength = _nonStaggered.Baselines[i].minStrength,
					LastHit = time,
					StartedAt = time,
					TTL = Mathf.Infinity
				}
			);
		}

		for (int i = 0; i < _keepStaggered.Length; ++i) {
			var stagger = _keepStaggered.Staggers[i];
			stagger.TTL = Mathf.Infinity;
			// Strength only goes up: a current 12 with minStrength 9 stays 12, while 4 becomes 9.
			stagger.StaggerStrength = Mathf.Max(stagger.StaggerStrength, _keepStaggered.Baselines[i].minStrength);
			_keepStaggered.Staggers[i] = stagger;
		}
	}

	struct KeepStaggered {
		public readonly int Length;
		public ComponentDataArray<AlwaysStaggered> Baselines;
		public ComponentDataArray<Staggered> Staggers;
	}

	struct NonStaggered {
		public readonly int Length;
		public EntityArray Entities;
		public ComponentDataArray<AlwaysStaggered> Baselines;
		public SubtractiveComponent<Staggered> _non;
	}

}
