using Unity.Entities;

/// <summary>
/// Input scripted for a CPU avatar.
/// </summary>
[System.Serializable]
public struct AIInput : IComponentData {
	public PlayerInput Value;
}
