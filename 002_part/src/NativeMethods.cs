using System;
using System.Runtime.InteropServices;

/// <summary>
/// The kernel's input_event and the evdev ioctl request codes. Requests use the generic Linux
/// encoding shared by x86-64 and Arm64: direction in bits 30-31, size in 16-29, type 'E', number.
/// </summary>
internal static class NativeMethods
{
    private const uint IocWrite = 1;
    private const uint IocRead = 2;

    /// <summary>
    /// struct input_event: a timeval of two C longs, then type, code and value; 24 bytes on 64-bit.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct InputEvent
    {
        public IntPtr Seconds;
        public IntPtr Microseconds;
        public ushort Type;
        public ushort Code;
        public int Value;
    }

    /// <summary>
    /// EVIOCGBIT(ev, length): the capability bits of one event type.
    /// </summary>
    public static uint GetBitsRequest(int eventType, int length)
    {
        return Request(IocRead, 0x20 + eventType, length);
    }

    /// <summary>
    /// EVIOCGABS(code): the input_absinfo of one absolute axis.
    /// </summary>
    public static uint GetAbsInfoRequest(int code)
    {
        return Request(IocRead, 0x40 + code, AxisState.StructSize);
    }

    /// <summary>
    /// EVIOCGKEY(length): the pressed state of every key.
    /// </summary>
    public static uint GetKeyStateRequest(int length)
    {
        return Request(IocRead, 0x18, length);
    }

    /// <summary>
    /// EVIOCSFF: uploads a struct ff_effect.
    /// </summary>
    public static uint GetUploadEffectRequest()
    {
        return Request(IocWrite, 0x80, LinuxNative.BufferSizes.EffectSize);
    }

    /// <summary>
    /// EVIOCGEFFECTS: how many effects the device can hold at once.
    /// </summary>
    public static uint GetEffectCountRequest()
    {
        return Request(IocRead, 0x84, sizeof(int));
    }

    private static uint Request(uint direction, int number, int size)
    {
        return direction << 30 | (uint)size << 16 | (uint)'E' << 8 | (uint)number;
    }
}

internal static class InputNativeLimits
{
    public static class EventLimits
    {
        /// <summary>
        /// struct timeval is two C longs, so the event's type field follows it.
        /// </summary>
        public static readonly int TimevalSize = 2 * IntPtr.Size;
        public static readonly int TypeOffset = TimevalSize;
    }
}

internal static class LinuxNative
{
    /// <summary>
    /// struct input_absinfo: value, minimum, maximum, fuzz, flat, resolution.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct AbsoluteAxisInfo
    {
        public int Value;
        public int Minimum;
        public int Maximum;
        public int Fuzz;
        public int Flat;
        public int Resolution;
    }

    public static class BufferSizes
    {
        /// <summary>
        /// sizeof(struct ff_effect): a 16-byte header and a union whose largest member, the periodic
        /// effect, ends in a pointer: 48 bytes on 64-bit, 44 on 32-bit.
        /// </summary>
        public static readonly int EffectSize = 40 + IntPtr.Size;
    }
}

/// <summary>
/// Reads kernel bitmaps, which are arrays of C longs with bit n in long n / bits-per-long.
/// </summary>
internal static class NativeReader
{
    public const int BitsPerWord = 32;
    public static readonly int LongSize = IntPtr.Size;

    public static int GetLongCount(int maxBit)
    {
        return maxBit / (LongSize * 8) + 1;
    }

    public static bool TestBit(int bit, IntPtr bits)
    {
        int bitsPerLong = LongSize * 8;
        long word = Marshal.ReadIntPtr(bits, bit / bitsPerLong * LongSize).ToInt64();
        return (word >> (bit % bitsPerLong) & 1) != 0;
    }
}
