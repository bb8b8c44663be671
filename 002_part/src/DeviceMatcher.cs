using System;
using Rewired;
using Rewired.Utils.Classes.Data;
using Rewired.HID.Drivers;

internal abstract class DeviceMatcher : IDisposable, InputDeviceBase
{
    // FF_MAX: the highest force-feedback capability bit, so the gain and autocenter bits (96, 97)
    // are covered.
    private const int FfMax = 127;

    protected bool vibrationPending;

    private bool disposed;

    private readonly JoystickEntry m_deviceInfo;

    private int m_fileDescriptor = -1;

    private ConnectionState m_connectionState;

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

    protected bool IsOpen {

        get { return m_fileDescriptor >= 0; }
    }

    protected int FileDescriptor {

        get { return m_fileDescriptor; }
    }

    protected bool isWritable {

        // This is false while closed or while open in Disconnected mode.
        get { return IsOpen && (m_connectionState == ConnectionState.Active || m_connectionState == ConnectionState.Connected); }
    }

    public string DeviceName {

        get { return m_deviceInfo.Name; }
    }

    public DeviceMatcher(JoystickEntry deviceInfo) {

        if (deviceInfo == null) throw new ArgumentNullException("deviceInfo");

        m_deviceInfo = deviceInfo;
        // This reaches the abstract Initialize from the base constructor, before any derived
        // constructor body has run.
        OpenAndInitialize();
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

    public bool SupportsRumble => m_deviceInfo.ForceFeedback.Rumble;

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
        return IsOpen;
    }

    public bool Matches(JoystickEntry device)
    {
        if (device == null) return false;

        return m_deviceInfo.IsEquivalentTo(device);
    }

    protected bool TryOpen(ConnectionState type) {

        // Check if already open
        if (IsOpen) {

            // Already has a valid descriptor
            // Check to see if it's the same type
            if (m_connectionState == type) return true; // already of the right type, set to success
            else {

                // Switching types, so close the existing device
                if (!TryClose()) return false; // failed to close
            }
            
        }

        // Open the joystick device
        m_fileDescriptor = SlotAllocator.Open(m_deviceInfo.IdentityName, GetOpenFlags(type), 0);
        // On failure the descriptor stays negative, so IsOpen is false.
        if (m_fileDescriptor < 0) return false; // failed to open the joystick

        // Joystick is open
        SlotAllocator.SetFlags(m_fileDescriptor, 4, 4000);

        // The mode is recorded only after a successful open.
        m_connectionState = type;

        return true; // success
    }

    protected bool TryClose()
    {
        if (!IsOpen) return true; // nothing to close

        // A failed close keeps the descriptor, so IsOpen stays true and a later release can try
        // again.
        if (SlotAllocator.Close(m_fileDescriptor) < 0) return false; // failed to close

        // Device was closed
        m_fileDescriptor = -1;
        m_connectionState = ConnectionState.Disconnected;
        return true;
    }

    private void OpenAndInitialize() {

        // When the first open fails, Initialize is never called, so subclasses must allow for
        // staying uninitialized.
        if (!TryOpen(ConnectionState.Disconnected)) return;

        // If the force-feedback query succeeds but the device cannot be reopened as Active, it is
        // reopened as Disconnected, because TryOpen has already closed the first descriptor.
        // Initialize still runs even if that reopen fails.
        if (ReadForceFeedback(m_deviceInfo.ForceFeedback) && !TryOpen(ConnectionState.Active)) {

            TryOpen(ConnectionState.Disconnected);
        }

        Initialize();
    }

    private bool ReadForceFeedback(ButtonStates effects) {

        int wordCount, bitCount;
        NativeBuffer buffer;

        if (!IsOpen) return false;

        // Integer division with one extra word keeps all FfMax bits covered. With 32 bits
        // per word that is 1 + 127 / 32 = 4 words, so 128 bits are requested.
        wordCount = 1 + FfMax / NativeReader.BitsPerWord;
        bitCount = wordCount * NativeReader.BitsPerWord;

        // The byte size follows the pointer width, 8 or 4 bytes per word, so 4 words take 32 bytes
        // on a 64-bit process and 16 on a 32-bit one; either holds the kernel's 16-byte bitmap.
        buffer = new NativeBuffer(wordCount * (Rewired.Utils.SystemInfo.is64Bit ? 8 : 4));
        // On a failed query the method returns before writing any effect flag.
        if (DeviceHandleApi.Ioctl(FileDescriptor, NativeMethods.GetBitsRequest(21, bitCount), (IntPtr)buffer) < 0) return false;

        effects.Sine = NativeReader.TestBit(90, (IntPtr)buffer);
        effects.Constant = NativeReader.TestBit(82, (IntPtr)buffer);
        effects.Square = NativeReader.TestBit(88, (IntPtr)buffer);
        effects.Triangle = NativeReader.TestBit(89, (IntPtr)buffer);
        effects.SawUp = NativeReader.TestBit(91, (IntPtr)buffer);
        effects.SawDown = NativeReader.TestBit(92, (IntPtr)buffer);
        effects.Ramp = NativeReader.TestBit(87, (IntPtr)buffer);
        effects.Spring = NativeReader.TestBit(83, (IntPtr)buffer);
        effects.Friction = NativeReader.TestBit(84, (IntPtr)buffer);
        effects.Damper = NativeReader.TestBit(85, (IntPtr)buffer);
        effects.Inertia = NativeReader.TestBit(86, (IntPtr)buffer);
        effects.Custom = NativeReader.TestBit(93, (IntPtr)buffer);
        effects.Gain = NativeReader.TestBit(96, (IntPtr)buffer);
        effects.Autocenter = NativeReader.TestBit(97, (IntPtr)buffer);
        effects.Rumble = NativeReader.TestBit(80, (IntPtr)buffer);

        long effectCount;
        DeviceHandleApi.Ioctl(FileDescriptor, NativeMethods.GetEffectCountRequest(), out effectCount);
        // The 64-bit result is cast to int, so high bits are dropped.
        effects.EffectCount = (int)effectCount;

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
        TryClose();

        disposed = true;
    }

    protected enum ConnectionState : int {
        Disconnected = 0,
        Connected = 1,
        Active = 2,
    }

}
