using System;
using System.Runtime.InteropServices;
using System.Text;

/// <summary>
/// Owns a StructSize unmanaged block that native code fills; call Refresh afterwards to copy it
/// into State.
/// </summary>
internal class NativeAxisBuffer
{
    AxisState m_state;
    IntPtr m_pointer;

    public AxisState State { get { return m_state; } }
    public IntPtr Pointer { get { return m_pointer; } }

    public int Value { get { return m_state.Value; } }
    public int Minimum { get { return m_state.Minimum; } }
    public int Maximum { get { return m_state.Maximum; } }
    public int Flat { get { return m_state.Flat; } }
    public int Fuzz { get { return m_state.Fuzz; } }
    public int Resolution { get { return m_state.Resolution; } }

    public NativeAxisBuffer()
    {
        m_pointer = Marshal.AllocHGlobal(AxisState.StructSize);
        // The allocated block is not zeroed, so State holds zeros only until the first Refresh.
        m_state = new AxisState();
    }

    /// <summary>
    /// Memory is released only by the finalizer, so the block lives until this object is collected.
    /// </summary>
    ~NativeAxisBuffer()
    {
        if (m_pointer != IntPtr.Zero)
        {
            Marshal.FreeHGlobal(m_pointer);
        }
    }

    public void Refresh()
    {
        m_state.ReadFrom(m_pointer);
    }

    /// <summary>
    /// Passing a null buffer yields IntPtr.Zero instead of throwing.
    /// </summary>
    public static implicit operator IntPtr(NativeAxisBuffer obj)
    {
        return obj == null ? IntPtr.Zero : obj.Pointer;
    }

    /// <summary>
    /// Returns the shared state object, not a copy; later Refresh calls change it in place.
    /// </summary>
    public static implicit operator AxisState(NativeAxisBuffer obj)
    {
        return obj == null ? null : obj.m_state;
    }
}

/// <summary>
/// struct ff_effect's 14-byte head of 16-bit fields at even offsets: type, id, direction, trigger
/// and replay. EndOffset marks where the head stops.
/// </summary>
internal unsafe class ReportBuffer : Rewired.Utils.Classes.Data.NativeBuffer
{
    public const int TypeOffset = 0;
    public const int IdOffset = 2;
    public const int DirectionOffset = 4;
    public const int TriggerButtonOffset = 6;
    public const int TriggerIntervalOffset = 8;
    public const int ReplayLengthOffset = 10;
    public const int ReplayDelayOffset = 12;
    public const int EndOffset = 14;

    public ushort Type { get { return ReadUShort(TypeOffset); } set { Write(value, TypeOffset); } }
    /// <summary>
    /// Id is the only signed field, so a value of -1 can be stored.
    /// </summary>
    public short Id { get { return ReadShort(IdOffset); } set { Write(value, IdOffset); } }
    public ushort Direction { get { return ReadUShort(DirectionOffset); } set { Write(value, DirectionOffset); } }
    public ushort TriggerButton { get { return ReadUShort(TriggerButtonOffset); } set { Write(value, TriggerButtonOffset); } }
    public ushort TriggerInterval { get { return ReadUShort(TriggerIntervalOffset); } set { Write(value, TriggerIntervalOffset); } }
    public ushort ReplayLength { get { return ReadUShort(ReplayLengthOffset); } set { Write(value, ReplayLengthOffset); } }
    public ushort ReplayDelay { get { return ReadUShort(ReplayDelayOffset); } set { Write(value, ReplayDelayOffset); } }

    public ReportBuffer()
        : base(LinuxNative.BufferSizes.EffectSize)
    {
    }
}

internal class ControllerReport : ReportBuffer
{
    /// <summary>
    /// The rumble magnitudes start at 16, two bytes past EndOffset.
    /// </summary>
    public const int StrongMagnitudeOffset = 16;
    public const int WeakMagnitudeOffset = 18;

    public ushort StrongMagnitude { get { return ReadUShort(StrongMagnitudeOffset); } set { Write(value, StrongMagnitudeOffset); } }
    public ushort WeakMagnitude { get { return ReadUShort(WeakMagnitudeOffset); } set { Write(value, WeakMagnitudeOffset); } }

    public ControllerReport()
    {
        // New reports start with type 80 (rumble) and id -1 (a new effect).
        Type = 80;
        Id = -1;
    }

    /// <summary>
    /// Note the argument order is weak then strong.
    /// </summary>
    public void SetMagnitudes(ushort weak, ushort strong)
    {
        WeakMagnitude = weak;
        StrongMagnitude = strong;
    }
}

/// <summary>
/// Wraps a native null-terminated UTF-8 pointer; a null pointer converts to an empty string.
/// </summary>
internal unsafe struct Utf8String
{
    private const int MAX_BUFFER_STRING_LENGTH = 255;
    private const int BUFFER_STRING_SIZE_INCREMENT = 100;

    // Static variables for internal use only.
    private static byte[] byteBuffer = new byte[MAX_BUFFER_STRING_LENGTH];
    /// <summary>
    /// Guards the shared byteBuffer, which every conversion reuses and may replace.
    /// </summary>
    private static object staticLockObject = new object();

    // Native pointer.
    private unsafe void* ptr;

    public unsafe Utf8String(void* ptr)
    {
        this.ptr = ptr;
    }

    public static unsafe implicit operator Utf8String(void* ptr)
    {
        return new Utf8String(ptr);
    }

    public static implicit operator string(Utf8String value)
    {
        return value.ToString();
    }

    public override unsafe string ToString()
    {
        if (ptr == null) return string.Empty;
        return GetString(ptr);
    }

    // Gets a managed string object from a native utf-8 encoded string.
    // cPtr: A pointer to the native string. String is expected to be null terminated.
    private static unsafe string GetString(void* cPtr)
    {
        if (cPtr == null) return string.Empty;

        byte* ptr = (byte*)cPtr;
        int length = 0;
        while (ptr[length] != 0) length++;
        if (length == 0) return string.Empty; // nothing in the string

        string result;
        lock (staticLockObject)
        {
            // Ensure the buffer is large enough
            if (byteBuffer.Length < length) EnsureBufferSize(length);

            // Copy the buffer to managed memory
            Marshal.Copy(new IntPtr(cPtr), byteBuffer, 0, length);

            // Convert to a string using the utf-8 encoding
            result = Encoding.UTF8.GetString(byteBuffer, 0, length);
        }

        return result;
    }

    // Ensures the buffer is of a proper size and reallocates if necessary.
    // length: The length of the new buffer.
    private static void EnsureBufferSize(int length)
    {
        int newSize = byteBuffer.Length;
        while (newSize < length) newSize += BUFFER_STRING_SIZE_INCREMENT;
        byteBuffer = new byte[newSize];
    }
}
