using UnityEngine;
using Unity.Entities;

[System.Serializable]
public class PlayerInputComponent : ComponentDataWrapper<PlayerInput> { }
/// <summary>
/// One frame of a fighter's controls: the stick and each button's state.
/// </summary>
[System.Serializable]
public struct PlayerInput : IComponentData {
	public Vector2 movement;
	public ButtonState attackButtonState;
	public ButtonState specialButtonState;
	public ButtonState blockButtonState;
	public ButtonState jumpButtonState;

	[System.Serializable]
	public struct ButtonState {
		public State state;

		// None is the default, so a button that is not set is not pressed.
		public enum State { None, Pressed, Held, Released }
	}
}
