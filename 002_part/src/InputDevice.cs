using System;
using Rewired;

/// <summary>
/// A device the input source updates each frame and disposes when it is dropped.
/// </summary>
internal interface InputDeviceBase : IDisposable
{
    void Update(UpdateLoopType updateLoop);

    void UpdateFinished();

    bool IsAttached();
}

/// <summary>
/// A joystick as JoystickInputManager reads it: identity, element counts, values and rumble.
/// </summary>
internal interface InputDevice
{
    bool HasChangedInput { get; }
    Guid InstanceGuid { get; }
    string ProductName { get; }
    string DeviceName { get; }
    PidVid VendorProductId { get; }
    int ProductId { get; }
    int Version { get; }
    ControllerKind Kind { get; }
    int JoystickId { get; }
    int AxisCount { get; }
    int ButtonCount { get; }
    int HatCount { get; }
    bool IsBluetooth { get; }
    bool SupportsRumble { get; }
    int VibrationMotorCount { get; }
    Controller.Extension ControllerExtension { get; }
    InputSource InputSource { get; }

    void Acquire();

    void Unacquire();

    void SetVibration(int motorIndex, float motorLevel, bool stopOtherMotors);

    void StopVibration();

    float GetAxisValue(int index);

    bool GetButtonValue(int index);

    int GetHatValue(int index);
}
