/*
 * Runs between PlayerAttackCleanupSystem and LandedAttackSystem. Entities already marked
 * Dissapated have their TTL counted down and their sprite faded; once TTL goes negative, the
 * marker is removed, discorporated is cleared and the sprite becomes fully opaque. Entities with a
 * landed attack and no Dissapated marker get one with a 0.25 second TTL, become discorporated,
 * push a force into the effects grid and play their particles.
 */
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

[UpdateAfter(typeof(PlayerAttackCleanupSystem))]
[UpdateBefore(typeof(LandedAttackSystem))]
public class DissapationSystem : ComponentSystem
{
	[Inject] private UnDisappate _unDissapate;
	[Inject] private HitDissipates _hit;
	[Inject] private Dissapable _canDisappate;
	[Inject] private EntityManager entityManager;

	struct Dissapable
	{
		public readonly int Length;
		public ComponentArray<Dissapates> CanDissapate;
		public SubtractiveComponent<Dissapated> AlreadyDisappated;
	}

	struct HitDissipates
	{
		public readonly int Length;
		public EntityArray Entities;
		public ComponentDataArray<AttackLanded> LandedAttacks;
		public ComponentArray<Dissapates> ToDissapate;
		public SubtractiveComponent<Dissapated> AlreadyDisappated;
	}

	struct UnDisappate
	{
		public readonly int Length;
		public EntityArray Entities;
		public ComponentDataArray<Dissapated> Dissapateds;
		public ComponentArray<Dissapates> UnDissappates;
	}

	protected override void OnUpdate()
	{
		for (var i = 0; i < _unDissapate.Length; i++)
		{
			var dissapated = _unDissapate.Dissapateds[i];
			dissapated.TTL -= Time.deltaTime;
			// The component is a copied struct, so the lowered TTL only persists once it is
			// written back.
			_unDissapate.Dissapateds[i] = dissapated;
			var dissapates = _unDissapate.UnDissappates[i];
			var color = dissapates.sprite.color;
			
			if(dissapated.TTL < 0.0f)
			{
				// Removal is deferred through PostUpdateCommands, so the injected arrays are not
				// changed while the loop runs.
				PostUpdateCommands.RemoveComponent<Dissapated>(_unDissapate.Entities[i]);
				dissapates.discorporated = false;
				color.a = 1.0f;
			}
			else
			{
				// Lerp clamps its factor: TTL 0.25 gives factor 0.5 and alpha 0.25, while TTL 0
				// gives alpha 0.5.
				color.a = Mathf.Lerp(0.0f, 0.5f, (1.0f - dissapated.TTL * 2.0f) / 1.0f);
			}

			dissapates.sprite.color = color;
		}
		

		for (var i = 0; i < _hit.Length; i++)
		{
			PostUpdateCommands.AddComponent(_hit.Entities[i], new Dissapated{
				TTL = 0.25f,
				MaxTTL = 0.25f
			});
			var dissapates = _hit.ToDissapate[i];
			dissapates.discorporated = true;
			var point = (Vector2)_hit.LandedAttacks[i].point;
			var color = UnityEngine.Color.white;
			// If the attacker no longer exists or has no PlayerColor, the grid force stays white.
			if (entityManager.Exists(_hit.LandedAttacks[i].attacker))
			{
				if(entityManager.HasComponent<PlayerColor>(_hit.LandedAttacks[i].attacker))
				{
					color = entityManager.GetComponentData<PlayerColor>(_hit.LandedAttacks[i].attacker).Value;
				}
			}
			
			Vector2 dir = _hit.LandedAttacks[i].direction;

			if (CRBootstrap.Settings.fxGrid != null)
			{
				CRBootstrap.Settings.fxGrid.AddGridForce(point, dir * 3.0f, 2.0f, color, true);
			}

			dissapates.ps.Play();
		}
	}
}
