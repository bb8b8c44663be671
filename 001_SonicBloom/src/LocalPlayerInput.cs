using Unity.Entities;

/// <summary>
/// Marks an avatar steered by the Rewired player with this id.
/// </summary>
[System.Serializable]
public struct LocalPlayerInput : IComponentData {
	public int controllerId;
}
