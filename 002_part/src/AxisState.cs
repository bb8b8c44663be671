/*
 * Defines a four-string device event key and an axis state of six integers, which can be built
 * directly, read from native memory or converted implicitly from a LinuxNative.AbsoluteAxisInfo.
 */
using System;
using System.Runtime.InteropServices;

internal struct DeviceEventKey
{
    public string Node;
    public string SubSystem;
    public string DevType;
    public string Action;

    public DeviceEventKey(string node, string subSystem, string devType, string action)
    {
        this.Node = node;
        this.SubSystem = subSystem;
        this.DevType = devType;
        this.Action = action;
    }
}

internal class AxisState
{
    /// <summary>
    /// Six 4-byte integers make 24 bytes, so any memory passed to ReadFrom must hold at least this
    /// many bytes.
    /// </summary>
    public const int StructSize = 4 * 6;

    public int Value;
    public int Minimum;
    public int Maximum;
    public int Fuzz;
    public int Flat;
    public int Resolution;

    public AxisState()
    {
    }

    public AxisState(int value, int minimum, int maximum, int fuzz, int flat, int resolution)
    {
        this.Value = value;
        this.Minimum = minimum;
        this.Maximum = maximum;
        this.Fuzz = fuzz;
        this.Flat = flat;
        this.Resolution = resolution;
    }

    public AxisState(IntPtr ptr)
    {
        ReadFrom(ptr);
    }

    /// <summary>
    /// Reads each field in order at 4-byte steps, from Value at offset 0 to Resolution at offset
    /// 20, and overwrites this instance so it can be refreshed repeatedly.
    /// </summary>
    public void ReadFrom(IntPtr ptr)
    {
        Value = Marshal.ReadInt32(ptr, 0);
        Minimum = Marshal.ReadInt32(ptr, 1 * 4);
        Maximum = Marshal.ReadInt32(ptr, 2 * 4);
        Fuzz = Marshal.ReadInt32(ptr, 3 * 4);
        Flat = Marshal.ReadInt32(ptr, 4 * 4);
        Resolution = Marshal.ReadInt32(ptr, 5 * 4);
    }

    public static AxisState FromPointer(IntPtr ptr)
    {
        return new AxisState(ptr);
    }

    /// <summary>
    /// Copies all six fields into a new instance.
    /// </summary>
    public static implicit operator AxisState(LinuxNative.AbsoluteAxisInfo absInfo)
    {
        return new AxisState(absInfo.Value, absInfo.Minimum, absInfo.Maximum,
                    absInfo.Fuzz, absInfo.Flat, absInfo.Resolution);
    }
}
