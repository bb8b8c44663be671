using System.Collections.Generic;
using TMPro;
using UnityEngine;

/// <summary>
/// The scene's settings: prefabs, stock, player colours, layer masks, announcements, shared sounds,
/// the effects grid and the destructible terrain.
/// </summary>
public class GameSettings : MonoBehaviour {
	public GameObject PlayerPrefab;
	public GameObject spawnBoom;
	public GameObject RemainingLivesPrefab;
	public GameObject FireballHitPrefab;

	public int playerMaxStock = 5;
	public bool NonRandomStartPosition;
	public LayerMask playerMask;
	public LayerMask groundMask;
	public float ScreenShakeAmount = 1f;
	public bool gameOver;

	// Players take colours from the start (P1 red), CPUs from the end (-1 white).
	public Color[] PlayerColors = {
		new Color(1f, 0f, 0f), new Color(0f, 0.3f, 1f), new Color(1f, 0.9f, 0f), new Color(0f, 0.8f, 0f),
		new Color(1f, 0.5f, 0f), new Color(0f, 1f, 1f), new Color(0.6f, 0f, 1f), new Color(1f, 0.4f, 0.7f),
		new Color(0.6f, 1f, 0.4f), new Color(0.3f, 0.6f, 1f), new Color(1f, 0.3f, 0.3f), new Color(0.8f, 0.4f, 1f),
		new Color(0.3f, 1f, 0.7f), new Color(0.55f, 0.3f, 0.1f), new Color(0.5f, 0.5f, 0.5f), new Color(1f, 1f, 1f)
	};
	public Dictionary<int, Color> OutlineColorChoices = new Dictionary<int, Color>();

	public FxGrid fxGrid;
	public DestructibleTerrain destructibleTerrain;

	public TextMeshProUGUI announcement;
	public AudioSource audioSource;
	public AudioClip bonkSound;
	public AudioClip launchSound;

	public Color GetPlayerColor(int controllerId) {
		return PlayerColors[controllerId % PlayerColors.Length];
	}

	/// <summary>
	/// CPU ids are negative: -1 takes the last colour, -2 the one before it, and so on.
	/// </summary>
	public Color GetBotColor(int controllerId) {
		int n = PlayerColors.Length;
		return PlayerColors[(n + controllerId % n) % n];
	}

	/// <summary>
	/// Announces the winner and ends the round. Only the first call announces, since the spawn
	/// system calls this every frame once the round is over.
	/// </summary>
	public void GameWon(Color color, string name) {
		if (gameOver) return;
		gameOver = true;
		Announce(color, name + " wins!");
	}

	public void PlayerJoined(Color color, string name) {
		Announce(color, name + " joined!");
	}

	void Announce(Color color, string message) {
		announcement.text = message;
		announcement.color = color;
		Debug.Log(message);
	}

	public void PlayBonkSound(float volume = 1f) {
		audioSource.PlayOneShot(bonkSound, volume);
	}

	/// <summary>
	/// Louder for faster launches, full volume from 40 units per second.
	/// </summary>
	public void PlayLaunchSound(float speed) {
		audioSource.PlayOneShot(launchSound, Mathf.Clamp01(speed / 40f));
	}
}
