using Unity.Entities;

/// <summary>
/// Plays the launch sound once TTL runs out.
/// </summary>
[System.Serializable]
public struct LaunchSoundDelay : IComponentData {
	public float TTL;
}
