/*
 * Handles the recovery platform under a spawning avatar in three passes. Avatars still awaiting
 * input with input disabled have their landing pushed ahead. Avatars awaiting input get their
 * platform tinted to the player colour. Once AwaitingInput is gone, the platform is detached and
 * then fades and rises until RecoveryPlatformComponent reports it culled.
 */
using Unity.Entities;
using UnityEngine;

public class RecoveryPlatformDisplaySystem : ComponentSystem {
	[Inject] NotLanded _notLanded;

	[Inject] AwaitingFilter _awaiting;

	[Inject] PlayingFilter _playing;

	protected override void OnUpdate() {
		for (int i = 0; i < _notLanded.Length; i++) {
			var grounded = _notLanded.Groundeds[i];
			// LandedAt is rewritten every frame to 0.325 s from now, so it stays in the future
			// while the avatar waits.
			grounded.LandedAt = Time.time + (1.3f / 4);
			grounded.impactSpeed = -5;
			_notLanded.Groundeds[i] = grounded;
		}

		for (int i = 0; i < _awaiting.Length; ++i) {
			Color platColor = _awaiting.Colors[i].Value;
			_awaiting.Platforms[i].platformSprite.color = platColor;
		}

		for (int i = 0; i < _playing.Length; ++i) {
			if (_playing.Platforms[i].hasBeenCulled) {
				continue;
			}
			
			Color platColor = _playing.Colors[i].Value;
			platColor.a = 0;

			Color spriteColor = _playing.Platforms[i].platformSprite.color;
			// Detaching the platform starts the culling countdown in RecoveryPlatformComponent and
			// lets it move free of the avatar.
			if (_playing.Platforms[i].platformTransform.parent != null) {
				_playing.Platforms[i].platformTransform.parent = null;
			}
			// At 60 fps each frame closes about a sixth of the gap to clear, while the platform
			// rises 5 units per second.
			_playing.Platforms[i].platformSprite.color = Color.Lerp(spriteColor, Color.clear, Time.deltaTime * 10f);
			_playing.Platforms[i].platformTransform.Translate(Vector3.up * Time.deltaTime * 5f);
		}
	}

	struct AwaitingFilter {
		public readonly int Length;
		public ComponentArray<RecoveryPlatformComponent> Platforms;
		public ComponentDataArray<PlayerColor> Colors;
		public ComponentDataArray<AwaitingInput> PreSpawns;
	}

	struct NotLanded {
		public readonly int Length;
		public ComponentDataArray<AwaitingInput> Awaiting;
		public ComponentDataArray<InputDisabled> Disabled;
		public ComponentDataArray<Grounded> Groundeds;
	}

	struct PlayingFilter {
		public readonly int Length;
		public ComponentArray<RecoveryPlatformComponent> Platforms;
		public ComponentDataArray<PlayerColor> Colors;
		public ComponentArray<Transform> Transforms;
		/// <summary>
		/// Selects only entities without AwaitingInput, which are avatars that have left the
		/// pre-spawn state.
		/// </summary>
		public SubtractiveComponent<AwaitingInput> PreSpawns;
	}

}
