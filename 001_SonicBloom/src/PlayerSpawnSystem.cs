/*
 * Each frame, walks every player record and decides whether to destroy a removed player's avatar,
 * count down a respawn, or mark the player in or out of the round. Spawns and destroys are
 * collected into lists and carried out after the loop. When exactly one player is still in and at
 * least one is out, for two frames in a row, the winner's name is reported to the game settings.
 * SpawnPlayer builds an avatar from the prefab and attaches position, pre-spawn and protection
 * components, plus CPU- or human-specific input components. It writes Avatar and RespawnTTL back
 * to the player record, and the next frame reads them.
 */
using System.Collections.Generic;
using Rewired;
using TMPro;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.SceneManagement;

public class PlayerSpawnSystem : ComponentSystem {
	[Inject] ActivePlayerList _players;

	[Inject] SpawnerStruct _spawner;

	[Inject] PlayerColorFilter _colors;
	
	TextMeshPro roundOverIndicator;

	// stupid hacky thing
	int gameOverFrames;

	protected override void OnStartRunning() {
		base.OnStartRunning();
	}

	protected override void OnCreateManager() {
	}

	protected override void OnUpdate() {
		// These lists let the structural changes in SpawnPlayer and the destroys run only after
		// the loop over the injected arrays has finished.
		var spawnPlayers = new List<Entity>();
		var spawnBooms = new List<Entity>();
		var destroyPlayers = new List<Entity>();
		EntityManager em = World.Active.GetOrCreateManager<EntityManager>();
		
		int numAlive = 0;
		int toRemove = 0;
		// Holds the last playing player seen; it names the winner only when numAlive is 1.
		LocalPlayerDataComponent remainingPlayer = null;

		// A pending avatar destruction holds off game over for this frame.
		bool hasBeenRemoved = false;

		for (var i = 0; i < _players.Length; i++) {
			LocalPlayerDataComponent activeCheck = _players.Players[i];

			// A removed player whose avatar still exists gets it destroyed this frame; once the
			// avatar is gone the player is marked as out for good and counted with those out of
			// lives.
			if (activeCheck.ShouldRemove) {
				if (em.Exists(activeCheck.Avatar)) {
					hasBeenRemoved = true;
					destroyPlayers.Add(activeCheck.Avatar);
				} else {
					activeCheck.isPlaying = false;
					activeCheck.remainingLives = 0;
					activeCheck.ShouldRemove = true;
					toRemove++;
				}
			} else if ((activeCheck.remainingLives > 0 || activeCheck.hasBegunRespawn) && !em.Exists(activeCheck.Avatar)
			           && (_players.Players[i].ControllerId < 0 || ReInput.players.GetPlayer(_players.Players[i].ControllerId).isPlaying)) {
				// SpawnPlayer leaves RespawnTTL at 3, so at 60 fps a respawn waits about 180
				// frames.
				activeCheck.RespawnTTL -= Time.deltaTime;

				if (!activeCheck.hasBegunRespawn) {
					activeCheck.hasBegunRespawn = true;
				}

				if (activeCheck.RespawnTTL <= 0) {
					// Lives are only spent outside the scene at build index 0.
					if (SceneManager.GetActiveScene().buildIndex != 0) {
						activeCheck.remainingLives--;
					}
					
					// A player who was not yet playing is joining, so the spawn carries the join
					// announcement.
					if (!activeCheck.isPlaying) {
						spawnBooms.Add(_players.Entities[i]);
					} else {
						spawnPlayers.Add(_players.Entities[i]);
					}

					activeCheck.hasBegunRespawn = false;
				}

				// A player waiting to respawn still counts as in, so a death alone never ends the
				// round.
				activeCheck.isPlaying = true;
				remainingPlayer = activeCheck;
			} else {
				activeCheck.isPlaying = (activeCheck.remainingLives > 0 || activeCheck.hasBegunRespawn || em.Exists(activeCheck.Avatar))
				                   && (_players.Players[i].ControllerId < 0 || ReInput.players.GetPlayer(_players.Players[i].ControllerId).isPlaying);
				if (activeCheck.isPlaying) {
					remainingPlayer = activeCheck;
				} else if (activeCheck.remainingLives <= 0) {
					toRemove++;
				}
			}

			if (activeCheck.isPlaying) {
				numAlive++;
			}
		}

		bool gameOver = false;

		// wait a few frames for deaths and spawns to settle
		if (!hasBeenRemoved && numAlive == 1 && toRemove > 0 && numAlive + toRemove > 1 && remainingPlayer != null) {
			gameOverFrames++;
			gameOver = gameOverFrames > 1;
		} else {
			gameOverFrames = 0;
			gameOver = false;
		}

		if (gameOver) {
			string winName = ColorNamer.GetName(remainingPlayer.Color);
			if (remainingPlayer.OutlineColor != Color.black) {
				winName += " and " + ColorNamer.GetName(remainingPlayer.OutlineColor);
			}

			// A non-negative ControllerId marks a human, and a negative one a CPU.
			winName = winName + (remainingPlayer.ControllerId >= 0 ? " Player" : " CPU");

			CRBootstrap.Settings.GameWon(remainingPlayer.Color, winName);
		}

		foreach (var player in spawnPlayers) {
			SpawnPlayer(player, false);
		}

		foreach (var player in spawnBooms) {
			SpawnPlayer(player, true);
		}

		foreach (var player in destroyPlayers) {
			// The avatar is moved far away and its entity destroyed through the deferred commands.
			// It is then sent "Cleanup", and its GameObject is destroyed one frame's delta later.
			Transform t = em.GetComponentObject<Transform>(player);
			t.position = Vector3.one * 100000;
			PostUpdateCommands.DestroyEntity(player);
			t.gameObject.SendMessage("Cleanup");
			GameObject.Destroy(t.gameObject, Time.deltaTime);
		}

		// Example: with playerMaxStock 3, someone holding 1 life is raised to 2 when a player
		// joins after the first second.
		if (spawnBooms.Count > 0 && Time.timeSinceLevelLoad > 1f) {
			// Top off all the alive guys if someone just joined
			for (var i = 0; i < _players.Length; i++) {
				var alive = _players.Players[i];
				if (alive.isPlaying || alive.remainingLives > 0) {
					alive.remainingLives = Mathf.Max(alive.remainingLives, CRBootstrap.Settings.playerMaxStock - 1);
				}
			}
		}
	}

	/// <summary>
	/// Unless NonRandomStartPosition is set, this tries up to 30 random x values in [-11, 11] until
	/// a radius-1 circle 5 units above is empty. If all 30 fail, the last x is kept. The avatar
	/// starts 5 units above realPosition, which AwaitingInput keeps as its end position.
	/// </summary>
	void SpawnPlayer(Entity e, bool spawnBoom) {
		GameSettings settings = CRBootstrap.Settings;
		GameObject prefab = settings.PlayerPrefab;
		EntityManager em = World.Active.GetOrCreateManager<EntityManager>();
		Position2D position = em.GetComponentData<Position2D>(e);
		Vector3 realPosition = (Vector2) position.Value;
		if (!CRBootstrap.Settings.NonRandomStartPosition) {
			int NumberOfAttempts = 0;
			bool isCheckGood = false;
			ContactFilter2D f = new ContactFilter2D {
				useTriggers = true
			};
			f.SetLayerMask(~(1 << 1));
			Collider2D[] col = new Collider2D[1];
			while (NumberOfAttempts < 30 && !isCheckGood) {
				NumberOfAttempts++;
				realPosition.x = Random.Range(-11f, 11f);
				Collider2D plathit = Physics2D.OverlapCircle((realPosition + Vector3.up *5), 1);
				isCheckGood = plathit == null;
			}
		}
		GameObject go = Object.Instantiate(prefab, realPosition + Vector3.up * 5, Quaternion.identity);
		LocalPlayerDataComponent player = em.GetComponentObject<LocalPlayerDataComponent>(e);
		Vector3 coinFlip = Random.onUnitSphere;
		Color myColor = player.Color;
		Color myOutlineColor = player.OutlineColor;
		Entity entity = go.GetComponent<GameObjectEntity>().Entity;
		
		var spawnBoomTotal =
			Object.Instantiate(CRBootstrap.Settings.spawnBoom, Vector3.zero, Quaternion.identity);
		spawnBoomTotal.transform.parent = go.transform;
		// Places the burst 30 units along the avatar's local forward axis.
		spawnBoomTotal.transform.localPosition = Vector3.forward * 30;
		ColorParticleSystem cps = spawnBoomTotal.GetComponent<ColorParticleSystem>();
		cps.SetColor(myColor);
		
		// Spawns in the first second after the level loads are treated as starting players, so
		// they get no announcement or camera focus.
		if (spawnBoom && Time.timeSinceLevelLoad > 1f) {
			var camOp = Object.FindObjectOfType<CameraOperator>();

			string joinName = ColorNamer.GetName(myColor);
			if (myOutlineColor != Color.black) {
				joinName += " and " + ColorNamer.GetName(myOutlineColor);
			}

			CRBootstrap.Settings.PlayerJoined(myColor, joinName + " Player");
			camOp.SetTempTarget(go.transform);
		}
		
		em.AddComponentData(entity, new Position2D {
			Value = (float2) ((Vector2) realPosition + Vector2.up * 5f)
		});
		em.AddComponentData(entity, new AwaitingInput {
			TTL = 5f,
			endPosition = (float2) (Vector2)realPosition
		});
		em.AddComponentData(entity, new Invincible {
			TTL = Mathf.Infinity
		});
		em.AddComponentData(entity, new InputDisabled {
			TTL = 0.5f
		});
		em.AddComponentData(entity, new RecentlyJoined {
			TTL = 0.5f
		});

		var psig = go.GetComponent<PlayerSignifier>();
		go.transform.up = Vector3.up;

		if (player.ControllerId < 0) {
			psig.SetName("CPU"); //comes before setting outline color
			em.AddComponentData(entity, new PlayerColor {Value = myColor, OutlineValue = myOutlineColor});
			em.AddComponentData(entity, new AIPlayerComponent());

			// Among CPUs, -2 is permanently staggered at strength 9, and -3 gets no AI input. Any
			// other negative id gets AIInput with jump held.
			if (player.ControllerId == -2) {
				em.AddComponentData(entity, new AlwaysStaggered {
					minStrength = 9
				});
			} else if (player.ControllerId != -3) {
				// dummy
				em.AddComponentData(entity, new AIInput {
					Value = new PlayerInput {
						jumpButtonState = new PlayerInput.ButtonState {
							state = PlayerInput.ButtonState.State.Held
						}
					}
				});
			}
		} else {
			em.AddComponentData(entity, new PlayerColor {Value = player.Color, OutlineValue = myOutlineColor});

			// If the library fails to load, the prefab's own animation library stays.
			tk2dSpriteAnimation lib = Resources.Load(LibraryNameFor(player.PlayerCharacter), typeof(tk2dSpriteAnimation)) as tk2dSpriteAnimation;
			if (lib != null) {
				var spriteAnim = go.GetComponentInChildren<tk2dSpriteAnimator>();
				spriteAnim.Library = lib;
			}

			// Controller 0 is labelled "P1".
			psig.SetName("P" + (player.ControllerId + 1));
			em.AddComponentData(entity, new LocalPlayerInput {
				controllerId = player.ControllerId
			});
		}

		// Once Avatar is recorded, em.Exists(Avatar) holds next frame, which keeps the player out
		// of the respawn path until this avatar is gone.
		player.Avatar = entity;
		player.RespawnTTL = 3f;
	}

	/// <summary>
	/// BasicGuy, FingerGunGirl and any unlisted character use the default library.
	/// </summary>
	string LibraryNameFor(PlayableCharacters character) {
		string result = "CharacterAnimations";
		switch (character) {
			case PlayableCharacters.BasicGuy:
				break;
			case PlayableCharacters.PianoMan:
				result = "StickAnimations";
				break;
			case PlayableCharacters.ArmDude:
				result = "Sanic";
				break;
			case PlayableCharacters.FingerGunGirl:
				break;
		}
		return result;
	}

	/// <summary>
	/// The arrays share indices, so Entities[i] and Players[i] are the same player.
	/// </summary>
	struct ActivePlayerList {
		public readonly int Length;
		public EntityArray Entities;
		public ComponentDataArray<Position2D> Positions;
		public ComponentArray<LocalPlayerDataComponent> Players;
	}

	struct PlayerColorFilter {
		public readonly int Length;
		public ComponentDataArray<PlayerColor> Colors;
	}

	struct SpawnerStruct {
		public readonly int Length;
		public ComponentDataArray<PlayerSpawner> Spawners;
	}
}
