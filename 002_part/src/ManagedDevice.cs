/*
 * Wraps one joystick-like device read through a file descriptor. Initialize allocates native
 * buffers, asks the device which key, absolute and relative codes it reports, and builds button,
 * axis and hat objects plus lookup tables keyed by code. Each Update tags buttons with the update
 * loop, drains the event queue, routes each event to its element by type and code, and then sends
 * any rumble change made since the previous update. UpdateFinished clears per-frame button flags
 * after that. Index-based getters return neutral values for out-of-range indices.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Rewired.Utils.Classes.Data;

internal class ManagedDevice : DeviceMatcher, System.IDisposable, InputDeviceBase, InputDevice
{
    /// <summary>
    /// Capacity of eventBuffer, so one read returns at most 32 events; longer queues are drained by
    /// repeated reads.
    /// </summary>
    private const int EventBufferSize = 32;
    /// <summary>
    /// Inclusive upper bound of the absolute-axis scan in LoadElements.
    /// </summary>
    private const int LastAbsoluteAxis = 46;

    /// <summary>
    /// Starts from NextJoystickId but can be overwritten through SetJoystickId.
    /// </summary>
    private int joystickId;
    /// <summary>
    /// Set only when all three capability queries in LoadElements succeed; IsReady depends on it.
    /// </summary>
    private bool elementsLoaded;
    private int buttonCount;
    private int axisCount;
    private int hatCount;
    /// <summary>
    /// 1 when featureData was created during loading, otherwise 0.
    /// </summary>
    private int featureInfoFlag;
    private CalibratedAxis[] axes;
    private ButtonInput[] buttons;
    private AnalogStickInput[] hats;
    private ZeroInput featureData;
    /// <summary>
    /// Relative axes are stored under the bitwise complement of their code, so their keys are
    /// negative and never collide with absolute codes.
    /// </summary>
    private Dictionary<int, CalibratedAxis> axesByCode;
    private Dictionary<int, ButtonInput> buttonsByCode;
    /// <summary>
    /// Keyed by the even X code of each hat pair; the odd Y code is never a key.
    /// </summary>
    private Dictionary<int, AnalogStickInput> hatsByCode;
    /// <summary>
    /// Latches once any element reports Started; this class never clears it.
    /// </summary>
    private bool hasChangedInput;
    /// <summary>
    /// Shared scratch buffer reused by every axis-info query, so each value must be consumed before
    /// the next query overwrites it.
    /// </summary>
    private NativeAxisBuffer axisBuffer;
    /// <summary>
    /// Holds the device's key-state bitmap, read by bit index through GetBit.
    /// </summary>
    private NativeBuffer keyStateBuffer;
    /// <summary>
    /// Raw read target; ProcessEvents treats only whole InputEvent records in it as valid.
    /// </summary>
    private NativeMethods.InputEvent[] eventBuffer;
    private int eventBufferByteSize;
    private int eventSize;
    /// <summary>
    /// Sized for exactly one InputEvent; PlayEffect fills and writes it for each rumble send.
    /// </summary>
    private NativeBuffer playEventBuffer;
    /// <summary>
    /// Single rumble report shared by all vibration setters; only its latest magnitudes are sent.
    /// </summary>
    private ControllerReport rumbleEffect;
    private bool disposed;

    /// <summary>
    /// Static, so ids are unique across all instances in the process, starting at 0.
    /// </summary>
    private static int nextJoystickId;

    private static int NextJoystickId
    {
        get
        {
            // Post-increment: the first device constructed gets 0, the second gets 1, and so on.
            return nextJoystickId++;
        }
    }

    public bool IsReady
    {
        get
        {
            // A device whose capability queries failed or that exposes no elements is treated as
            // not ready.
            if (!elementsLoaded) return false;
            return HasElements;
        }
    }

    public int ButtonCount
    {
        get
        {
            return buttonCount;
        }
    }

    public int AxisCount
    {
        get
        {
            return axisCount;
        }
    }

    public int HatCount
    {
        get
        {
            return hatCount;
        }
    }

    public int FeatureInfoFlag
    {
        get
        {
            return featureInfoFlag;
        }
    }

    public CalibratedAxis[] Axes
    {
        get
        {
            return axes;
        }
    }

    public ButtonInput[] Buttons
    {
        get
        {
            return buttons;
        }
    }

    public AnalogStickInput[] Hats
    {
        get
        {
            return hats;
        }
    }

    public ZeroInput FeatureData
    {
        get
        {
            return featureData;
        }
    }

    public override ControllerKind Kind
    {
        get
        {
            return ControllerKind.Joystick;
        }
    }

    public ManagedDevice(JoystickEntry deviceInfo)
        : base(deviceInfo)
    {
        joystickId = NextJoystickId;
    }

    protected override void Initialize()
    {
        axisBuffer = new NativeAxisBuffer();
        keyStateBuffer = new NativeBuffer(768);
        eventBuffer = new NativeMethods.InputEvent[EventBufferSize];
        // With 32 slots this is 32 times one event's size; it caps each read in ProcessEvents.
        eventBufferByteSize = eventBuffer.Length * Marshal.SizeOf(typeof(NativeMethods.InputEvent));
        eventSize = Marshal.SizeOf(typeof(NativeMethods.InputEvent));
        // Fills buttons, axes and hats and sets the counts that everything below relies on.
        LoadElements();

        // When not ready, the lookup tables stay null; ProcessEvents null-checks them before use.
        if (!IsReady)
        {
            return;
        }

        // Each button code comes from a distinct loop value in LoadElements, so Add cannot hit a
        // duplicate key.
        if (buttonCount > 0)
        {
            buttonsByCode = new Dictionary<int, ButtonInput>();
            for (int i = 0; i < buttonCount; i++)
            {
                buttonsByCode.Add(buttons[i].KeyCode, buttons[i]);
            }
        }

        if (axisCount > 0)
        {
            axesByCode = new Dictionary<int, CalibratedAxis>();
            for (int i = 0; i < axisCount; i++)
            {
                // Relative axes are keyed by the complement of their code, so an absolute and a
                // relative axis with the same code both fit.
                axesByCode.Add(axes[i].Range.IsAbsolute ? axes[i].KeyCode : ~axes[i].KeyCode, axes[i]);
            }
        }

        // Hat keys are 16, 18, 20 or 22, one per pair created in LoadElements.
        if (hatCount > 0)
        {
            hatsByCode = new Dictionary<int, AnalogStickInput>();
            for (int i = 0; i < hatCount; i++)
            {
                hatsByCode.Add(hats[i].KeyCode, hats[i]);
            }
        }

        // rumbleEffect and playEventBuffer are allocated only past this check. Every rumble entry
        // point repeats the SupportsRumble test before touching them.
        if (!SupportsRumble)
        {
            return;
        }

        rumbleEffect = new ControllerReport();
        playEventBuffer = new NativeBuffer(Marshal.SizeOf(typeof(NativeMethods.InputEvent)));
    }

    public override void Update(Rewired.UpdateLoopType updateLoop)
    {
        // Buttons learn the current loop before events arrive, so values set during ProcessEvents
        // are recorded against it.
        for (int i = 0; i < buttonCount; i++)
        {
            buttons[i].SetUpdateLoop(updateLoop);
        }

        ProcessEvents();
        // vibrationPending marks a pending rumble change. Any number of vibration calls between
        // updates are merged and sent once, after events are processed.
        if (vibrationPending)
        {
            SendVibration();
            vibrationPending = false;
        }
    }

    public override void UpdateFinished()
    {
        // Must run after every Update, or a press seen in one frame would still read as new in the
        // next.
        for (int i = 0; i < buttonCount; i++)
        {
            buttons[i].ClearWasTrueThisFrame();
        }
    }

    public override void SetVibration(int motorIndex, float motorLevel, bool stopOtherMotors)
    {
        // Out-of-range indices are ignored silently, as are devices without rumble support.
        if (motorIndex < 0 || motorIndex >= VibrationMotorCount)
        {
            return;
        }

        if (!SupportsRumble)
        {
            return;
        }

        // Both magnitudes are zeroed first, so only the motor set below keeps a non-zero level.
        if (stopOtherMotors)
        {
            rumbleEffect.WeakMagnitude = 0;
            rumbleEffect.StrongMagnitude = 0;
        }

        // Scales 0 to 1 onto the full ushort range and truncates: a level of 0.5 gives 32767.5,
        // stored as 32767.
        ushort level = (ushort)(Rewired.Utils.MathTools.Clamp01(motorLevel) * 65535f);
        switch (motorIndex)
        {
            // Motor 0 drives the strong magnitude and motor 1 the weak one. Other indices were rejected above.
            case 0:
                rumbleEffect.StrongMagnitude = level;
                break;
            case 1:
                rumbleEffect.WeakMagnitude = level;
                break;
        }

        // The hardware is not touched here; Update sends the report on its next pass.
        vibrationPending = true;
    }

    /// <summary>
    /// The first parameter is the weak motor's level and the second is the strong motor's.
    /// </summary>
    public void SetVibrationMotors(float weakLevel, float strongLevel)
    {
        if (!SupportsRumble)
        {
            return;
        }

        // Unlike SetVibration, this always overwrites both magnitudes.
        rumbleEffect.StrongMagnitude = (ushort)(Rewired.Utils.MathTools.Clamp01(strongLevel) * 65535f);
        rumbleEffect.WeakMagnitude = (ushort)(Rewired.Utils.MathTools.Clamp01(weakLevel) * 65535f);
        vibrationPending = true;
    }

    public override void StopVibration()
    {
        // Sets both magnitudes to zero and marks them pending, so the device actually stops on the
        // next Update.
        SetVibrationMotors(0f, 0f);
    }

    private void SendVibration()
    {
        // A pending change reaching a closed device is dropped, because Update clears the flag
        // after this call anyway.
        if (!IsOpen)
        {
            return;
        }

        // The effect is uploaded before the play event, because the play event refers to it by
        // effect.Id.
        UploadEffect(rumbleEffect);
        PlayEffect(rumbleEffect);
    }

    private void UploadEffect(ReportBuffer effect)
    {
        // The object cast compares the reference directly, bypassing any equality operator on the
        // report type.
        if ((object)effect == null)
        {
            return;
        }

        // Passes the report itself as the ioctl argument, so the device reads its fields from the
        // report's memory.
        DeviceHandleApi.Ioctl(FileDescriptor, NativeMethods.GetUploadEffectRequest(), (IntPtr)effect);
    }

    private void PlayEffect(ReportBuffer effect)
    {
        // Builds one event record in playEventBuffer: type 21, then the effect Id as the code,
        // then value 1, each written after the previous field.
        int offset = InputNativeLimits.EventLimits.TypeOffset;
        playEventBuffer.Write((ushort)21, offset);
        offset += 2;
        playEventBuffer.Write((ushort)effect.Id, offset);
        offset += 2;
        playEventBuffer.Write(1, offset);
        // Writes the whole buffer, one InputEvent in size, as a single event to the device.
        NativeFile.Write(FileDescriptor, (IntPtr)playEventBuffer, playEventBuffer.Length);
    }

    public int JoystickId
    {
        get
        {
            return joystickId;
        }
    }

    public bool HasElements
    {
        get
        {
            // True if the device has at least one button, axis or hat.
            return buttonCount > 0 || axisCount > 0 || hatCount > 0;
        }
    }

    public Rewired.InputSource InputSource
    {
        get
        {
            return Rewired.InputSource.Linux;
        }
    }

    public bool HasChangedInput
    {
        get
        {
            if (hasChangedInput)
            {
                return true;
            }

            // Scans axes, then buttons, then hats, and stops at the first started element it
            // finds.
            for (int i = 0; i < axisCount; i++)
            {
                if (axes[i].Started)
                {
                    hasChangedInput = true;
                    return true;
                }
            }

            for (int i = 0; i < buttonCount; i++)
            {
                if (buttons[i].Started)
                {
                    hasChangedInput = true;
                    return true;
                }
            }

            for (int i = 0; i < hatCount; i++)
            {
                if (hats[i].Started)
                {
                    hasChangedInput = true;
                    return true;
                }
            }

            return false;
        }
    }

    public void SetJoystickId(int id)
    {
        joystickId = id;
    }

    public float GetAxisValue(int index)
    {
        // Out-of-range indices return 0 instead of throwing.
        if (index < 0 || index >= axisCount)
        {
            return 0.0f;
        }

        // Returns the processed value, while GetAxisRawValue returns the stored integer for the
        // same axis.
        return axes[index].CalibratedValue;
    }

    public int GetAxisRawValue(int index)
    {
        if (index < 0 || index >= axisCount)
        {
            return 0;
        }

        return axes[index].Value;
    }

    public bool GetButtonValue(int index)
    {
        if (index < 0 || index >= buttonCount)
        {
            return false;
        }

        return buttons[index].IsPressed;
    }

    public int GetHatValue(int index)
    {
        if (index < 0 || index >= hatCount)
        {
            // An out-of-range hat reports -1 rather than an angle.
            return -1;
        }

        return hats[index].Angle;
    }

    private void LoadElements()
    {
        // Each capability bitmap is sized in whole native longs large enough to hold its highest
        // code.
        int keyLongCount = NativeReader.GetLongCount(767);
        int absLongCount = NativeReader.GetLongCount(63);
        int relLongCount = NativeReader.GetLongCount(15);
        int keyBitsSize = keyLongCount * NativeReader.LongSize;
        int absBitsSize = absLongCount * NativeReader.LongSize;
        int relBitsSize = relLongCount * NativeReader.LongSize;
        IntPtr keyBits = Marshal.AllocHGlobal(keyBitsSize);
        IntPtr absBits = Marshal.AllocHGlobal(absBitsSize);
        IntPtr relBits = Marshal.AllocHGlobal(relBitsSize);
        List<CalibratedAxis> axisList = new List<CalibratedAxis>();
        List<ButtonInput> buttonList = new List<ButtonInput>();
        List<AnalogStickInput> hatList = new List<AnalogStickInput>();

        // Reads the current key state first, so each button below starts with the pressed state it
        // has at load time.
        ReadKeyState(keyStateBuffer);

        try
        {
            // Elements are built only if all three bitmap queries succeed; otherwise the lists
            // stay empty and every count ends at 0.
            if (DeviceHandleApi.Ioctl(FileDescriptor, NativeMethods.GetBitsRequest(1, keyBitsSize), keyBits) >= 0 &&
                DeviceHandleApi.Ioctl(FileDescriptor, NativeMethods.GetBitsRequest(3, absBitsSize), absBits) >= 0 &&
                DeviceHandleApi.Ioctl(FileDescriptor, NativeMethods.GetBitsRequest(2, relBitsSize), relBits) >= 0)
            {
                // Scan order sets button indices: codes 288 to 767 come first, then 256 to 287,
                // then 0 to 255. A device with codes 1 and 304 gets 304 at index 0 and 1 at index
                // 1.
                for (int code = 288; code <= 767; code++)
                {
                    if (NativeReader.TestBit(code, keyBits))
                    {
                        buttonList.Add(new ButtonInput(code, GetBit(code, keyStateBuffer)));
                    }
                }

                for (int code = 256; code < 288; code++)
                {
                    if (NativeReader.TestBit(code, keyBits))
                    {
                        buttonList.Add(new ButtonInput(code, GetBit(code, keyStateBuffer)));
                    }
                }

                for (int code = 0; code < 256; code++)
                {
                    if (NativeReader.TestBit(code, keyBits))
                    {
                        buttonList.Add(new ButtonInput(code, GetBit(code, keyStateBuffer)));
                    }
                }

                for (int code = 0; code <= LastAbsoluteAxis; code++)
                {
                    // Skips the hat range: code becomes 23 and the loop increment moves it to 24,
                    // so codes 16 to 23 are handled only by the hat loop.
                    if (code == 16)
                    {
                        code = 23;
                        continue;
                    }

                    if (!NativeReader.TestBit(code, absBits))
                    {
                        continue;
                    }

                    // Codes whose info query fails are left out even when their capability bit is
                    // set.
                    if (!TryReadAxisInfo(code, axisBuffer))
                    {
                        continue;
                    }

                    axisList.Add(CalibratedAxis.CreateFromAbsolute(code, axisBuffer));
                }

                // Relative axes are appended after all absolute ones, so they take the highest
                // axis indices.
                for (int code = 0; code <= 15; code++)
                {
                    if (NativeReader.TestBit(code, relBits))
                    {
                        axisList.Add(CreateRelativeAxis(code));
                    }
                }

                for (int code = 16; code <= 23; code += 2)
                {
                    // A hat is created if either axis of the pair is reported, but both info
                    // queries must still succeed.
                    if (!NativeReader.TestBit(code, absBits) && !NativeReader.TestBit(code + 1, absBits))
                    {
                        continue;
                    }

                    if (!TryReadAxisInfo(code, axisBuffer))
                    {
                        continue;
                    }

                    // Takes the X axis info before the shared buffer is reused for the Y query
                    // below.
                    AxisState xState = new AxisState((IntPtr)axisBuffer);

                    if (!TryReadAxisInfo(code + 1, axisBuffer))
                    {
                        continue;
                    }

                    hatList.Add(new AnalogStickInput(code, code + 1, xState, axisBuffer));
                }

                // featureData exists only when relative code 0 or 1 is reported.
                if (NativeReader.TestBit(0, relBits) || NativeReader.TestBit(1, relBits))
                {
                    featureData = new ZeroInput();
                }

                elementsLoaded = true;
            }
        }
        finally
        {
            // The finally block frees all three bitmaps whether the queries succeeded or not.
            if (keyBits != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(keyBits);
            }

            if (absBits != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(absBits);
            }

            if (relBits != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(relBits);
            }
        }

        // Counts are taken from the arrays, so a failed load leaves empty arrays and zero counts
        // rather than nulls.
        buttons = buttonList.ToArray();
        axes = axisList.ToArray();
        hats = hatList.ToArray();
        buttonCount = buttons.Length;
        axisCount = axes.Length;
        hatCount = hats.Length;
        featureInfoFlag = (featureData == null ? 0 : 1);
    }

    /// <summary>
    /// Reads every queued input event and hands it to its element. A dropped-events report means
    /// the queue overflowed, so the whole state is read again.
    /// </summary>
    private void ProcessEvents()
    {
        if (!IsOpen)
        {
            return;
        }

        // Every event handled in this call is stamped with the same time.
        double time = Rewired.ReInput.realTime;
        int bytesRead;
        // Keeps reading until a read returns less than one whole event; a partial trailing record
        // is ignored through the integer division below.
        while ((bytesRead = NativeFile.Read(FileDescriptor, eventBuffer, eventBufferByteSize)) >= eventSize)
        {
            for (int i = 0; i < bytesRead / eventSize; i++)
            {
                NativeMethods.InputEvent inputEvent = eventBuffer[i];
                int code = inputEvent.Code;
                ButtonInput button;
                CalibratedAxis axis;
                AnalogStickInput hat;
                switch (inputEvent.Type)
                {
                    case 0:
                        // A type 0 event with code 3 triggers a full state reread; other type 0
                        // events are ignored.
                        if (code == 3)
                        {
                            PollState();
                        }
                        break;
                    case 1:
                        if (buttonsByCode != null && buttonsByCode.TryGetValue(code, out button))
                        {
                            button.SetValue(inputEvent.Value, time);
                        }
                        break;
                    case 2:
                        // Relative events are looked up under the complemented code, matching how
                        // Initialize keyed them.
                        if (axesByCode != null && axesByCode.TryGetValue(~code, out axis) && !axis.Range.IsAbsolute)
                        {
                            axis.Advance(inputEvent.Value, time);
                        }
                        break;
                    case 3:
                        // Hat codes come in X/Y pairs keyed by the even X code.
                        if (code >= 16 && code <= 23)
                        {
                            // Masking the low bit finds the pair's key and the low bit picks the
                            // axis: code 19 maps to hat 18 with axis 1.
                            if (hatsByCode != null && hatsByCode.TryGetValue(code & ~1, out hat))
                            {
                                hat.UpdateAxis(inputEvent.Value, code & 1, time);
                            }
                        }
                        else if (axesByCode != null && axesByCode.TryGetValue(code, out axis) && axis.Range.IsAbsolute)
                        {
                            axis.SetValue(inputEvent.Value, time);
                        }
                        break;
                }
            }
        }
    }

    private void PollState()
    {
        double time = Rewired.ReInput.realTime;

        for (int i = 0; i < axisCount; i++)
        {
            // Relative axes have no readable state, so only absolute axes are refreshed here.
            if (!axes[i].Range.IsAbsolute)
            {
                continue;
            }

            // Each query overwrites the shared axisBuffer, so its value is applied before moving
            // to the next axis.
            if (!TryReadAxisInfo(axes[i].KeyCode, axisBuffer))
            {
                continue;
            }

            axisBuffer.Refresh();
            axes[i].SetValue(axisBuffer.Value, time);
        }

        for (int i = 0; i < hatCount; i++)
        {
            if (TryReadAxisInfo(hats[i].KeyCode, axisBuffer))
            {
                axisBuffer.Refresh();
                hats[i].UpdateAxis(axisBuffer.Value, 0, time);
            }

            if (TryReadAxisInfo(hats[i].KeyCodeY, axisBuffer))
            {
                hats[i].UpdateAxis(axisBuffer.Value, 1, time);
            }
        }

        // After axes and hats, rereads the key bitmap and resets every button from it.
        ReadKeyState(keyStateBuffer);

        for (int i = 0; i < buttonCount; i++)
        {
            buttons[i].SetValue(GetBit(buttons[i].KeyCode, keyStateBuffer), time);
        }
    }

    private bool TryReadAxisInfo(int code, NativeAxisBuffer buffer)
    {
        // Refresh runs even when the query fails, so callers must check the returned flag before
        // trusting the buffer.
        int result = DeviceHandleApi.Ioctl(FileDescriptor, NativeMethods.GetAbsInfoRequest(code), (IntPtr)buffer);
        buffer.Refresh();
        return result >= 0;
    }

    private bool ReadKeyState(NativeBuffer buffer)
    {
        // Reports failure as false when the query returns a negative result.
        int result = DeviceHandleApi.Ioctl(FileDescriptor, NativeMethods.GetKeyStateRequest(buffer.Length), (IntPtr)buffer);

        if (result < 0)
        {
            return false;
        }

        return true;
    }

    private int GetBit(int bit, NativeBuffer buffer)
    {
        // Bit 13 falls in byte 1 at bit 5; the result is 1 if that bit is set and 0 otherwise.
        int byteIndex = bit / 8;
        int bitIndex = bit % 8;

        if ((buffer[byteIndex] & (1 << bitIndex)) > 0)
        {
            return 1;
        }

        return 0;
    }

    private CalibratedAxis CreateRelativeAxis(int code)
    {
        // Only devices listed for relative-to-absolute conversion get a custom range and event
        // timeout; all others get the default axis for the code.
        if (Rewired.HID.SpecialDevices.RequiresRelativeToAbsoluteAxisConversion((ushort)VendorId, (ushort)ProductId, (string)null) && code >= 0 && code <= 15)
        {
            float timeout = Rewired.HID.SpecialDevices.GetRelativeToAbsoluteAxisEventTimeout((ushort)VendorId, (ushort)ProductId, (string)null);
            int min, max, zero;
            Rewired.HID.SpecialDevices.GetRelativeAxisRanges((ushort)VendorId, (ushort)ProductId, out min, out max, out zero);
            return CalibratedAxis.CreateCalibrated(code, new AxisRange(min, max, zero, timeout));
        }

        return CalibratedAxis.CreateDefault(code);
    }

    ~ManagedDevice()
    {
        // The finalizer passes false, so the base class is told the call did not come from
        // Dispose.
        Dispose(false);
    }

    protected override void Dispose(bool disposing)
    {
        // The disposed flag makes repeat calls no-ops, so the base cleanup runs at most once.
        if (disposed)
        {
            return;
        }

        base.Dispose(disposing);
        disposed = true;
    }

    public void GetHatDebugData(int index, out string first, out string second)
    {
        // Both outputs are null when the index is out of range.
        first = null;
        second = null;

        if (index < 0 || index >= hatCount)
        {
            return;
        }

        hats[index].GetDebugText(out first, out second);
    }

    public static bool IsSupportedSpecialDevice(ushort vendorId, ushort productId)
    {
        // The lookup passes null as its third argument and relies only on vendor and product ids.
        return Rewired.HID.SpecialDevices.IsSupportedSpecialDevice(vendorId, productId, (string)null);
    }

    // The version is the id/version sysattr, kept as hex text in Version.
    int InputDevice.Version { get { int version; int.TryParse(DeviceInfo.Version, System.Globalization.NumberStyles.HexNumber, null, out version); return version; } }
}
