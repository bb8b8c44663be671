using Unity.Entities;

[System.Serializable]
public class StaminaComponent : ComponentDataWrapper<Stamina> { }
/// <summary>
/// How much a fighter can still take before being launched.
/// </summary>
[System.Serializable]
public struct Stamina : IComponentData {
	public float currentStamina;
	public float maxStamina;
}
