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
    bool lgNGKhfcMJqkcSkybHdFVUYOaDh { get; }
    Guid yqlSaIJSudaKZzoWsnecKLEaYJV { get; }
    string CXCLDWBVwMsfnUeuHCKlfAgZXeg { get; }
    string OBUlpEWjGIrgXGEowegSiIAvbJTy { get; }
    PidVid vrJkiGiDyKDNDlfcIUbGAXUryNA { get; }
    int XbLRjoEsghuSIiIrOEBfyqFgWMX { get; }
    int LdddgUUvJCOgLqkcoafvBhDFffwI { get; }
    ControllerKind kkiAEmdMEJqwpaLadEMLWZaynjHP { get; }
    int fMTPLjXnylAaXimstaFmWatUjvc { get; }
    int sfnnfWftWupoYDfoAiXseSwUPeNP { get; }
    int xduahJyevqCqKefjoWZWatplNTgf { get; }
    int NMwioaJBwuIaXyrliDuPqIQIeLh { get; }
    bool ecXtFReBKlSVejVjQpHEftDgrBB { get; }
    bool kaaHWkEZpPTUrupfWWnHhexzQyyk { get; }
    int SclNNvUiRMBOrtdruqAslRIWjtx { get; }
    Controller.Extension mbqHdVcKYWVOAvrsWSKzkKkRYkeg { get; }
    InputSource eUnzIUwjMsuLmghSqxNURnWoLBa { get; }

    void Acquire();

    void Unacquire();

    void SetVibration(int motorIndex, float motorLevel, bool stopOtherMotors);

    void StopVibration();

    float GetAxisValue(int index);

    bool GetButtonValue(int index);

    int GetHatValue(int index);
}
