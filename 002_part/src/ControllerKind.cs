/// <summary>
/// The kind of controller a device reports, mapped to Rewired's device type by the manager.
/// </summary>
internal enum ControllerKind
{
    Joystick,
    Gamepad,
    Wheel,
    Hotas
}
