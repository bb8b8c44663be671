// Stand-in for joysticks plugged into a Linux machine: loads libvirtualinput.so (virtual evdev
// devices and libudev), points a backend assembly's libc and libudev imports at it, and drives it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace LinuxInputDevice
{
    public struct AbsAxis
    {
        public int Code, Value, Min, Max, Fuzz, Flat, Resolution;

        public AbsAxis(int code, int min, int max, int value = 0, int fuzz = 0, int flat = 0, int resolution = 0)
        {
            Code = code; Min = min; Max = max; Value = value; Fuzz = fuzz; Flat = flat; Resolution = resolution;
        }
    }

    public class VirtualDeviceSpec
    {
        public string Name = "Virtual Gamepad";
        public ushort Vendor, Product, Version = 1, BusType = 3;
        public bool JoystickProperty = true;
        public bool JsNode;
        public string UsbManufacturer, UsbProduct, UsbSerial;
        public string BluetoothAddress;
        public int[] Keys = new int[0];
        public AbsAxis[] Axes = new AbsAxis[0];
        public int[] RelAxes = new int[0];
        public bool Rumble;
        public bool Unopenable;
    }

    public struct RumbleState
    {
        public int Uploads, Plays;
        public bool Playing;
        public int Type, Id, Strong, Weak;
    }

    public static unsafe class VirtualInput
    {
        static readonly string[] LibraryNames = { "libc", "libudev.so.1", "libudev.so.0", "libudev.so", "libudev" };
        static readonly HashSet<Assembly> installed = new HashSet<Assembly>();
        static IntPtr library;

        static IntPtr Library
        {
            get
            {
                lock (installed)
                {
                    if (library == IntPtr.Zero)
                    {
                        string path = Path.Combine(Path.GetDirectoryName(typeof(VirtualInput).Assembly.Location) ?? "", "libvirtualinput.so");
                        if (!File.Exists(path)) path = Path.Combine(AppContext.BaseDirectory, "libvirtualinput.so");
                        library = NativeLibrary.Load(path);
                    }
                    return library;
                }
            }
        }

        static IntPtr Fn(string name) { return NativeLibrary.GetExport(Library, name); }

        public static void Install(Assembly backend)
        {
            IntPtr lib = Library;
            lock (installed)
            {
                // The runtime allows one resolver per assembly and throws on a second, so the set
                // stops repeat calls.
                if (installed.Contains(backend)) return;
                // Names outside the list get zero and load as usual; listed ones reach the virtual
                // library, not the system's libc or libudev.
                NativeLibrary.SetDllImportResolver(backend, (name, assembly, searchPath) =>
                    Array.IndexOf(LibraryNames, name) >= 0 ? lib : IntPtr.Zero);
                installed.Add(backend);
            }
        }

        public static int Add(VirtualDeviceSpec spec)
        {
            AbsAxis[] axes = spec.Axes ?? new AbsAxis[0];
            int[] keys = spec.Keys ?? new int[0], rels = spec.RelAxes ?? new int[0];
            int[] abs = new int[axes.Length * 7];
            for (int i = 0; i < axes.Length; i++)
            {
                AbsAxis a = axes[i];
                new[] { a.Code, a.Value, a.Min, a.Max, a.Fuzz, a.Flat, a.Resolution }.CopyTo(abs, i * 7);
            }
            string[] texts = { spec.Name, spec.UsbManufacturer, spec.UsbProduct, spec.UsbSerial, spec.BluetoothAddress };
            IntPtr[] s = new IntPtr[texts.Length];
            try
            {
                for (int i = 0; i < texts.Length; i++) s[i] = Marshal.StringToCoTaskMemUTF8(texts[i]);
                fixed (int* k = keys, ax = abs, r = rels)
                {
                    var add = (delegate* unmanaged<IntPtr, int, int, int, int, int, int, int, int, IntPtr, IntPtr, IntPtr,
                        IntPtr, int*, int, int*, int, int*, int, int>)Fn("vi_add");
                    return add(s[0], spec.BusType, spec.Vendor, spec.Product, spec.Version, spec.JoystickProperty ? 1 : 0,
                        spec.JsNode ? 1 : 0, spec.Rumble ? 1 : 0, spec.Unopenable ? 1 : 0, s[1], s[2], s[3], s[4],
                        k, keys.Length, ax, axes.Length, r, rels.Length);
                }
            }
            finally
            {
                foreach (IntPtr p in s) Marshal.FreeCoTaskMem(p);
            }
        }

        public static void Remove(int device) { ((delegate* unmanaged<int, void>)Fn("vi_remove"))(device); }

        public static void Key(int device, int code, bool down, bool emit = true)
        {
            ((delegate* unmanaged<int, int, int, int, void>)Fn("vi_key"))(device, code, down ? 1 : 0, emit ? 1 : 0);
        }

        public static void Abs(int device, int code, int value, bool emit = true)
        {
            ((delegate* unmanaged<int, int, int, int, void>)Fn("vi_abs"))(device, code, value, emit ? 1 : 0);
        }

        public static void Rel(int device, int code, int delta)
        {
            ((delegate* unmanaged<int, int, int, void>)Fn("vi_rel"))(device, code, delta);
        }

        public static void Dropped(int device) { ((delegate* unmanaged<int, void>)Fn("vi_dropped"))(device); }

        public static RumbleState Rumble(int device)
        {
            int* v = stackalloc int[7];
            ((delegate* unmanaged<int, int*, void>)Fn("vi_rumble"))(device, v);
            return new RumbleState { Uploads = v[0], Plays = v[1], Playing = v[2] != 0, Type = v[3], Id = v[4], Strong = v[5], Weak = v[6] };
        }

        public static void Reset() { ((delegate* unmanaged<void>)Fn("vi_reset"))(); }
    }
}
