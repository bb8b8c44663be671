using System;
using System.Runtime.InteropServices;
using Rewired.Utils.Classes.Data;

/// <summary>
/// ioctl on an open device node.
/// </summary>
internal static class DeviceHandleApi
{
    [DllImport("libc", EntryPoint = "ioctl", SetLastError = true)]
    private static extern int IoctlPointer(int fd, UIntPtr request, IntPtr argument);

    [DllImport("libc", EntryPoint = "ioctl", SetLastError = true)]
    private static extern int IoctlValue(int fd, UIntPtr request, out long value);

    public static int Ioctl(int fd, ulong request, IntPtr argument)
    {
        return IoctlPointer(fd, (UIntPtr)request, argument);
    }

    public static int Ioctl(int fd, ulong request, out long value)
    {
        value = 0;
        return IoctlValue(fd, (UIntPtr)request, out value);
    }
}

/// <summary>
/// Opens and closes device nodes; SetFlags is fcntl.
/// </summary>
internal static class SlotAllocator
{
    [DllImport("libc", EntryPoint = "open", SetLastError = true)]
    public static extern int Open(string path, int flags, int mode);

    [DllImport("libc", EntryPoint = "fcntl", SetLastError = true)]
    private static extern int Fcntl(int fd, int command, IntPtr argument);

    [DllImport("libc", EntryPoint = "close", SetLastError = true)]
    public static extern int Close(int fd);

    public static int SetFlags(int fd, int command, int argument)
    {
        return Fcntl(fd, command, (IntPtr)argument);
    }
}

internal static class NativeFile
{
    [DllImport("libc", EntryPoint = "read", SetLastError = true)]
    private static extern IntPtr ReadEvents(int fd, [Out] NativeMethods.InputEvent[] buffer, UIntPtr count);

    [DllImport("libc", EntryPoint = "write", SetLastError = true)]
    private static extern IntPtr WriteBytes(int fd, IntPtr buffer, UIntPtr count);

    /// <summary>
    /// Returns the bytes read, or -1 when nothing is queued on a non-blocking node.
    /// </summary>
    public static int Read(int fd, NativeMethods.InputEvent[] buffer, int byteCount)
    {
        return (int)ReadEvents(fd, buffer, (UIntPtr)byteCount);
    }

    public static int Write(int fd, IntPtr buffer, int byteCount)
    {
        return (int)WriteBytes(fd, buffer, (UIntPtr)byteCount);
    }
}

/// <summary>
/// select() over an fd_set held in a native buffer (1024 bits).
/// </summary>
internal static class LinuxInputNative
{
    private const int FdSetSize = 128;

    [DllImport("libc", EntryPoint = "select", SetLastError = true)]
    public static extern int Select(int fdCount, IntPtr readFds, IntPtr writeFds, IntPtr exceptFds, IntPtr timeout);

    public static NativeBuffer CreateFdSet()
    {
        return new NativeBuffer(FdSetSize);
    }

    public static void FdZero(NativeBuffer set)
    {
        for (int i = 0; i < set.Length; i++)
        {
            set[i] = 0;
        }
    }

    /// <summary>
    /// The fd_set's longs are little-endian on x86-64 and Arm64, so bit fd sits in byte fd / 8.
    /// </summary>
    public static void FdSet(int fd, NativeBuffer set)
    {
        set[fd / 8] |= (byte)(1 << (fd % 8));
    }

    public static bool FdIsSet(int fd, NativeBuffer set)
    {
        return (set[fd / 8] & (1 << (fd % 8))) != 0;
    }
}
