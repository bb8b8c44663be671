using System;
using Rewired;
using Rewired.Utils.Classes.Data;
using Rewired.HID.Drivers;

internal abstract class DeviceMatcher : IDisposable, InputDeviceBase
{
    // FF_MAX: the highest force-feedback capability bit, so the gain and autocenter bits (96, 97)
    // are covered.
    private const int sizeOfJSEvent = 127;

    protected bool isInitialized;

    private bool disposed;

    private readonly JoystickEntry m_deviceInfo;

    private int m_fileDescriptor = -1;

    private ConnectionState m_joystickType;

    // Abstracts

    // Properties

    public abstract ControllerKind Kind { get; }

    // Methods 

    protected abstract void Initialize();

    public abstract void Update(UpdateLoopType updateLoopType);

    public abstract void UpdateFinished();

    public abstract void SetVibration(int motorIndex, float motorLevel, bool forceMotorSet);

    public abstract void StopVibration();

    // Public Properties

    protected bool HasSlot {

        get { return m_fileDescriptor >= 0; }
    }

    protected int SlotIndex {

        get { return m_fileDescriptor; }
    }

    protected bool isTypeRecognized {

        // This is false while closed or while open in Disconnected mode.
        get { return HasSlot && (m_joystickType == ConnectionState.Active || m_joystickType == ConnectionState.Connected); }
    }

    public string DeviceName {

        get { return m_deviceInfo.Name; }
    }

    public DeviceMatcher(JoystickEntry deviceInfo) {

        if (deviceInfo == null) throw new ArgumentNullException("deviceInfo");

        m_deviceInfo = deviceInfo;
        // This reaches the abstract Initialize from the base constructor, before any derived
        // constructor body has run.
        Initialize_();
    }

    /// <summary>
    /// Gets the device info for the joystick.
    /// </summary>
    public JoystickEntry DeviceInfo {

        get { return m_deviceInfo; }
    }

    /// <summary>
    /// Gets the device name for the joystick.
    /// </summary>
    public string ProductName {

        get { return m_deviceInfo.Name; }
    }

    public string Manufacturer {

        get { return m_deviceInfo.Product; }
    }

    public string SerialNumber {

        get { return m_deviceInfo.Manufacturer; }
    }

    public int VendorId {

        get { return m_deviceInfo.VendorId; }
    }

    public int ProductId {

        get { return m_deviceInfo.ProductId; }
    }

    public PidVid VendorProductId {

        get { return m_deviceInfo.VendorProductId; }
    }

    public Guid InstanceGuid {

        get { return m_deviceInfo.IdentityHash; }
    }

    public bool IsBluetooth {

        get { return m_deviceInfo.IsBluetooth; }
    }
    
    public HIDDeviceDriver HidDriver => null;

    public Controller.Extension ControllerExtension => null;

    public bool SupportsRumble => m_deviceInfo.ForceFeedback.Button15;

    /// <summary>
    /// Two motors are reported only when the rumble bit was set; otherwise none.
    /// </summary>
    public int VibrationMotorCount => SupportsRumble ? 2 : 0;

    public void RefreshIdentity(InputDeviceBase o)
    {
        throw new NotSupportedException();
    }

    public void Acquire()
    {
    }

    public void Unacquire()
    {
    }

    public bool IsAttached()
    {
        return HasSlot;
    }

    public bool Matches(JoystickEntry device)
    {
        if (device == null) return false;

        return m_deviceInfo.IsEquivalentTo(device);
    }

    protected bool TryClaim(ConnectionState type) {

        // Check if already open
        if (HasSlot) {

            // Already has a valid descriptor
            // Check to see if it's the same type
            if (m_joystickType == type) return true; // already of the right type, set to success
            else {

                // Switching types, so close the existing device
                if (!ReleaseSlot()) return false; // failed to close
            }
            
        }

        // Open the joystick device
        m_fileDescriptor = SlotAllocator.Open(m_deviceInfo.IdentityName, GetOpenFlags(type), 0);
        // On failure the descriptor stays negative, so HasSlot is false.
        if (m_fileDescriptor < 0) return false; // failed to open the joystick

        // Joystick is open
        SlotAllocator.SetFlags(m_fileDescriptor, 4, 4000);

        // The mode is recorded only after a successful open.
        m_joystickType = type;

        return true; // success
    }

    protected bool ReleaseSlot()
    {
        if (!HasSlot) return true; // nothing to close

        // A failed close keeps the descriptor, so HasSlot stays true and a later release can try
        // again.
        if (SlotAllocator.Close(m_fileDescriptor) < 0) return false; // failed to close

        // Device was closed
        m_fileDescriptor = -1;
        m_joystickType = ConnectionState.Disconnected;
        return true;
    }

    private void Initialize_() {

        // When the first open fails, Initialize is never called, so subclasses must allow for
        // staying uninitialized.
        if (!TryClaim(ConnectionState.Disconnected)) return;

        // If the device reports gamepad support but cannot be reopened as Active, it is reopened
        // as Disconnected, because TryClaim has already closed the first descriptor. Initialize
        // still runs even if that reopen fails.
        if (CheckGamepadSupport(m_deviceInfo.ForceFeedback) && !TryClaim(ConnectionState.Active)) {

            TryClaim(ConnectionState.Disconnected);
        }

        Initialize();
    }

    private bool CheckGamepadSupport(ButtonStates buttons) {

        int guidSize, sizeOfBlockRead;
        NativeBuffer buffer;

        if (!HasSlot) return false;

        // Integer division with one extra word keeps all sizeOfJSEvent bits covered. With 32 bits
        // per word that is 1 + 127 / 32 = 4 words, so 128 bits are requested.
        guidSize = 1 + sizeOfJSEvent / NativeReader.BitsPerWord;
        sizeOfBlockRead = guidSize * NativeReader.BitsPerWord;

        // The byte size follows the pointer width, 8 or 4 bytes per word, so 4 words take 32 bytes
        // on a 64-bit process and 16 on a 32-bit one; either holds the kernel's 16-byte bitmap.
        buffer = new NativeBuffer(guidSize * (Rewired.Utils.SystemInfo.is64Bit ? 8 : 4));
        // On a failed query the method returns before writing any button state.
        if (DeviceHandleApi.Ioctl(SlotIndex, (ulong)NativeMethods.BuildRequest(21, sizeOfBlockRead), (IntPtr)buffer) < 0) return false;

        buttons.Button1 = NativeReader.ReadBit(90, (IntPtr)buffer);
        buttons.Button2 = NativeReader.ReadBit(82, (IntPtr)buffer);
        buttons.Button3 = NativeReader.ReadBit(88, (IntPtr)buffer);
        buttons.Button4 = NativeReader.ReadBit(89, (IntPtr)buffer);
        buttons.Button5 = NativeReader.ReadBit(91, (IntPtr)buffer);
        buttons.Button6 = NativeReader.ReadBit(92, (IntPtr)buffer);
        buttons.Button7 = NativeReader.ReadBit(87, (IntPtr)buffer);
        buttons.Button8 = NativeReader.ReadBit(83, (IntPtr)buffer);
        buttons.Button9 = NativeReader.ReadBit(84, (IntPtr)buffer);
        buttons.Button10 = NativeReader.ReadBit(85, (IntPtr)buffer);
        buttons.Button11 = NativeReader.ReadBit(86, (IntPtr)buffer);
        buttons.Button12 = NativeReader.ReadBit(93, (IntPtr)buffer);
        buttons.Button13 = NativeReader.ReadBit(96, (IntPtr)buffer);
        buttons.Button14 = NativeReader.ReadBit(97, (IntPtr)buffer);
        buttons.Button15 = NativeReader.ReadBit(80, (IntPtr)buffer);

        long index;
        DeviceHandleApi.Ioctl(SlotIndex, (ulong)NativeMethods.GetInfoRequest(), out index);
        // The 64-bit result is cast to int, so high bits are dropped.
        buttons.ButtonIndex = (int)index;

        return true;
    }

    private int GetOpenFlags(ConnectionState type) {

        switch (type) {
            case ConnectionState.Disconnected:
                return 0;
            case ConnectionState.Connected:
                return 1;
            case ConnectionState.Active:
                return 2;
            default:
                // Any mode outside the three known values throws rather than opening with guessed
                // flags.
                throw new ArgumentOutOfRangeException("type");
        }
    }

    /// <summary>
    /// Releases all resource used by the <see cref="DeviceMatcher"/> object.
    /// </summary>
    /// <remarks>
    /// Call <see cref="Dispose()"/> when you are finished using the <see cref="DeviceMatcher"/>. The
    /// <see cref="Dispose()"/> method leaves the <see cref="DeviceMatcher"/> in an unusable state. After
    /// calling <see cref="Dispose()"/>, you must release all references to the
    /// <see cref="DeviceMatcher"/> instance.
    /// </remarks>
    public void Dispose() {

        Dispose(true);
        GC.SuppressFinalize(this);
    }

    ~DeviceMatcher() {

        Dispose(false);
    }

    /// <summary>
    /// Releases unmanaged and - optionally - managed resources.
    /// </summary>
    /// <param name="disposing">
    /// <c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.
    /// </param>
    protected virtual void Dispose(bool disposing) {

        // The flag is set even when the close fails, so a second Dispose or the finalizer does not
        // retry.
        if (disposed) return;
        
        // Release managed and unmanaged resources.
        ReleaseSlot();

        disposed = true;
    }

    protected enum ConnectionState : int {
        Disconnected = 0,
        Connected = 1,
        Active = 2,
    }

}
