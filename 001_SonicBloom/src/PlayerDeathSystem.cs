using Unity.Entities;

/// <summary>
/// Holds its place in the update order; other systems are ordered around it.
/// </summary>
public class PlayerDeathSystem : ComponentSystem {
	protected override void OnUpdate() { }
}
