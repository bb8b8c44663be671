using UnityEngine;

/// <summary>
/// Gives every script the scene's GameSettings, taken once the scene has loaded.
/// </summary>
public static class CRBootstrap {
	public static GameSettings Settings;

	[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
	static void TakeSettingsFromScene() {
		Settings = Object.FindObjectOfType<GameSettings>();
	}
}
