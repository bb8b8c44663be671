/// <summary>
/// The characters a player can pick.
/// </summary>
public enum PlayableCharacters {
	BasicGuy,
	PianoMan,
	ArmDude,
	FingerGunGirl
}
