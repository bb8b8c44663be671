using System;
using System.Runtime.InteropServices;

/// <summary>
/// Static dispatcher that decides once which native device-management backend to use and forwards
/// every call to it. The choice is stored in a readonly field set only by the static constructor,
/// so it cannot change for the life of the process. While the field stays Unset, every method skips
/// the native call and returns a neutral value: IntPtr.Zero for handles, -1 for integer results,
/// default(Utf8String) for strings, and nothing for void methods.
/// </summary>
internal static class UdevDispatcher {
    /// <summary>
    /// Exposed so related native declarations can share one character set. Nothing in this class
    /// reads it.
    /// </summary>
    public const CharSet AutoCharSet = CharSet.Unicode;
    /// <summary>
    /// Written only by the static constructor. Every forwarding method switches on it, so the first
    /// access to any member runs the probe before any native call is made.
    /// </summary>
    private static readonly BackendKind mode;

    /// <summary>
    /// Probes the backends in a fixed order: Primary, then Fallback, then Secondary. This order
    /// differs from the case order used in the switches below. The first probe whose open call
    /// completes without throwing decides the mode. An open call that returns IntPtr.Zero without
    /// throwing still selects that backend, because only an exception moves the probe on.
    /// Reordering these blocks changes which library wins when several are installed.
    /// </summary>
    static UdevDispatcher() {
        // Explicit starting value, so that if all three probes throw, the mode stays Unset and
        // every call falls through to its neutral return.
        mode = BackendKind.Unset;

        // A missing native library surfaces as an exception from the first call into it. The empty
        // catch turns that exception into "try the next backend".
        try {
            IntPtr primaryHandle = PrimaryBackend.OpenLibrary();
            // The probe handle exists only to prove the library loads. It is released at once so
            // the probe leaves no live handle behind. The release is skipped for a null handle.
            if(primaryHandle != IntPtr.Zero) {
                PrimaryBackend.ReleaseHandle(primaryHandle);
            }
            // Reached only when the open call did not throw. This return stops the lower-priority
            // backends from being probed or overriding the choice.
            mode = BackendKind.Primary;
            return;
        } catch { }

        // Second choice. Tried only when the Primary probe threw.
        try {
            IntPtr fallbackHandle = FallbackBackend.OpenLibrary();
            if(fallbackHandle != IntPtr.Zero) {
                FallbackBackend.ReleaseHandle(fallbackHandle);
            }
            mode = BackendKind.Fallback;
            return;
        } catch { }

        // Last choice. Tried only when both earlier probes threw.
        try {
            IntPtr secondaryHandle = SecondaryBackend.OpenLibrary();
            if(secondaryHandle != IntPtr.Zero) {
                SecondaryBackend.ReleaseHandle(secondaryHandle);
            }
            mode = BackendKind.Secondary;
            return;
        } catch { }

        // Reached only when all three probes threw. The class still loads, but every call
        // afterwards returns its neutral value, so callers see empty results rather than
        // exceptions.
        Rewired.Logger.Log("Libudev was not found! This is a required dependency.");
    }

    /// <summary>
    /// Each forwarding method below follows the same pattern: it dispatches on the mode chosen at
    /// startup. When the mode is Unset, it returns IntPtr.Zero.
    /// </summary>
    public static IntPtr ResolveHandle(IntPtr _self) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.ResolveHandle(_self);

            case BackendKind.Secondary:
                return SecondaryBackend.ResolveHandle(_self);

            case BackendKind.Fallback:
                return FallbackBackend.ResolveHandle(_self);

        }
        return IntPtr.Zero;
    }

    /// <summary>
    /// Forwards the release to the chosen backend. When the mode is Unset, this does nothing.
    /// </summary>
    public static void ReleaseHandle(IntPtr _self) {
        switch(mode) {
            case BackendKind.Primary:
                PrimaryBackend.ReleaseHandle(_self);
                break;

            case BackendKind.Secondary:
                SecondaryBackend.ReleaseHandle(_self);
                break;

            case BackendKind.Fallback:
                FallbackBackend.ReleaseHandle(_self);
                break;

        }
    }

    /// <summary>
    /// Each call returns a new handle from the chosen backend, separate from the probe handle that
    /// was already released. It returns IntPtr.Zero when no backend was found.
    /// </summary>
    public static IntPtr OpenLibrary() {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.OpenLibrary();

            case BackendKind.Secondary:
                return SecondaryBackend.OpenLibrary();

            case BackendKind.Fallback:
                return FallbackBackend.OpenLibrary();

        }
        return IntPtr.Zero;
    }

    /// <summary>
    /// Integer results use -1 when no backend was found, so callers cannot tell that case from a
    /// native error return of -1.
    /// </summary>
    public static Int32 QueryStatus(IntPtr _self) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.QueryStatus(_self);

            case BackendKind.Secondary:
                return SecondaryBackend.QueryStatus(_self);

            case BackendKind.Fallback:
                return FallbackBackend.QueryStatus(_self);

        }
        return -1;
    }

    public static void SetOption(IntPtr _self, Int32 _value) {
        switch(mode) {
            case BackendKind.Primary:
                PrimaryBackend.SetOption(_self, _value);
                break;

            case BackendKind.Secondary:
                SecondaryBackend.SetOption(_self, _value);
                break;

            case BackendKind.Fallback:
                FallbackBackend.SetOption(_self, _value);
                break;

        }
    }

    /// <summary>
    /// String-returning methods give default(Utf8String) when no backend was found. Callers that
    /// convert the result should expect that default.
    /// </summary>
    public static Utf8String GetDeviceInfo(IntPtr _device) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.GetDeviceInfo(_device);

            case BackendKind.Secondary:
                return SecondaryBackend.GetDeviceInfo(_device);

            case BackendKind.Fallback:
                return FallbackBackend.GetDeviceInfo(_device);

        }
        return default(Utf8String);
    }

    public static Utf8String GetDeviceStatus(IntPtr _device) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.GetDeviceStatus(_device);

            case BackendKind.Secondary:
                return SecondaryBackend.GetDeviceStatus(_device);

            case BackendKind.Fallback:
                return FallbackBackend.GetDeviceStatus(_device);

        }
        return default(Utf8String);
    }

    public static Utf8String GetDeviceProperty(IntPtr _device) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.GetDeviceProperty(_device);

            case BackendKind.Secondary:
                return SecondaryBackend.GetDeviceProperty(_device);

            case BackendKind.Fallback:
                return FallbackBackend.GetDeviceProperty(_device);

        }
        return default(Utf8String);
    }

    public static IntPtr GetParentDevice(IntPtr _device) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.GetParentDevice(_device);

            case BackendKind.Secondary:
                return SecondaryBackend.GetParentDevice(_device);

            case BackendKind.Fallback:
                return FallbackBackend.GetParentDevice(_device);

        }
        return IntPtr.Zero;
    }

    public static void AttachChild(IntPtr _self, IntPtr _child) {
        switch(mode) {
            case BackendKind.Primary:
                PrimaryBackend.AttachChild(_self, _child);
                break;

            case BackendKind.Secondary:
                SecondaryBackend.AttachChild(_self, _child);
                break;

            case BackendKind.Fallback:
                FallbackBackend.AttachChild(_self, _child);
                break;

        }
    }

    public static IntPtr GetNextDevice(IntPtr _self) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.GetNextDevice(_self);

            case BackendKind.Secondary:
                return SecondaryBackend.GetNextDevice(_self);

            case BackendKind.Fallback:
                return FallbackBackend.GetNextDevice(_self);

        }
        return IntPtr.Zero;
    }

    public static void AddReference(IntPtr _self) {
        switch(mode) {
            case BackendKind.Primary:
                PrimaryBackend.AddReference(_self);
                break;

            case BackendKind.Secondary:
                SecondaryBackend.AddReference(_self);
                break;

            case BackendKind.Fallback:
                FallbackBackend.AddReference(_self);
                break;

        }
    }

    public static IntPtr GetDevicePath(IntPtr _device) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.GetDevicePath(_device);

            case BackendKind.Secondary:
                return SecondaryBackend.GetDevicePath(_device);

            case BackendKind.Fallback:
                return FallbackBackend.GetDevicePath(_device);

        }
        return IntPtr.Zero;
    }

    public static IntPtr GetDeviceName(IntPtr _device) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.GetDeviceName(_device);

            case BackendKind.Secondary:
                return SecondaryBackend.GetDeviceName(_device);

            case BackendKind.Fallback:
                return FallbackBackend.GetDeviceName(_device);

        }
        return IntPtr.Zero;
    }

    public static Int32 ReadSysattr(IntPtr _device, String _attribute) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.ReadSysattr(_device, _attribute);

            case BackendKind.Secondary:
                return SecondaryBackend.ReadSysattr(_device, _attribute);

            case BackendKind.Fallback:
                return FallbackBackend.ReadSysattr(_device, _attribute);

        }
        return -1;
    }

    public static Int32 WriteSysattr(IntPtr _device, String _attribute) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.WriteSysattr(_device, _attribute);

            case BackendKind.Secondary:
                return SecondaryBackend.WriteSysattr(_device, _attribute);

            case BackendKind.Fallback:
                return FallbackBackend.WriteSysattr(_device, _attribute);

        }
        return -1;
    }

    public static Int32 AddFilter(IntPtr _self, String _first, String _second) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.AddFilter(_self, _first, _second);

            case BackendKind.Secondary:
                return SecondaryBackend.AddFilter(_self, _first, _second);

            case BackendKind.Fallback:
                return FallbackBackend.AddFilter(_self, _first, _second);

        }
        return -1;
    }

    public static Int32 AddMatchProperty(IntPtr _enumerate, String _property, String _value) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.AddMatchProperty(_enumerate, _property, _value);

            case BackendKind.Secondary:
                return SecondaryBackend.AddMatchProperty(_enumerate, _property, _value);

            case BackendKind.Fallback:
                return FallbackBackend.AddMatchProperty(_enumerate, _property, _value);

        }
        return -1;
    }

    public static Int32 AddMatchSysattr(IntPtr _enumerate, String _attribute, String _value) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.AddMatchSysattr(_enumerate, _attribute, _value);

            case BackendKind.Secondary:
                return SecondaryBackend.AddMatchSysattr(_enumerate, _attribute, _value);

            case BackendKind.Fallback:
                return FallbackBackend.AddMatchSysattr(_enumerate, _attribute, _value);

        }
        return -1;
    }

    public static Int32 AddMatchTag(IntPtr _enumerate, String _tag) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.AddMatchTag(_enumerate, _tag);

            case BackendKind.Secondary:
                return SecondaryBackend.AddMatchTag(_enumerate, _tag);

            case BackendKind.Fallback:
                return FallbackBackend.AddMatchTag(_enumerate, _tag);

        }
        return -1;
    }

    public static Int32 AttachMonitor(IntPtr _self, IntPtr _monitor) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.AttachMonitor(_self, _monitor);

            case BackendKind.Secondary:
                return SecondaryBackend.AttachMonitor(_self, _monitor);

            case BackendKind.Fallback:
                return FallbackBackend.AttachMonitor(_self, _monitor);

        }
        return -1;
    }

    public static Int32 GetFd(IntPtr _self) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.GetFd(_self);

            case BackendKind.Secondary:
                return SecondaryBackend.GetFd(_self);

            case BackendKind.Fallback:
                return FallbackBackend.GetFd(_self);

        }
        return -1;
    }

    public static Int32 HasTag(IntPtr _device, String _tag) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.HasTag(_device, _tag);

            case BackendKind.Secondary:
                return SecondaryBackend.HasTag(_device, _tag);

            case BackendKind.Fallback:
                return FallbackBackend.HasTag(_device, _tag);

        }
        return -1;
    }

    public static Int32 SetSysattr(IntPtr _device, String _attribute) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.SetSysattr(_device, _attribute);

            case BackendKind.Secondary:
                return SecondaryBackend.SetSysattr(_device, _attribute);

            case BackendKind.Fallback:
                return FallbackBackend.SetSysattr(_device, _attribute);

        }
        return -1;
    }

    public static Int32 GetMonitorFd(IntPtr _monitor) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.GetMonitorFd(_monitor);

            case BackendKind.Secondary:
                return SecondaryBackend.GetMonitorFd(_monitor);

            case BackendKind.Fallback:
                return FallbackBackend.GetMonitorFd(_monitor);

        }
        return -1;
    }

    public static Int32 GetDeviceNumber(IntPtr _device) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.GetDeviceNumber(_device);

            case BackendKind.Secondary:
                return SecondaryBackend.GetDeviceNumber(_device);

            case BackendKind.Fallback:
                return FallbackBackend.GetDeviceNumber(_device);

        }
        return -1;
    }

    public static IntPtr GetDeviceNode(IntPtr _device) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.GetDeviceNode(_device);

            case BackendKind.Secondary:
                return SecondaryBackend.GetDeviceNode(_device);

            case BackendKind.Fallback:
                return FallbackBackend.GetDeviceNode(_device);

        }
        return IntPtr.Zero;
    }

    public static IntPtr GetListEntry(IntPtr _enumerate) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.GetListEntry(_enumerate);

            case BackendKind.Secondary:
                return SecondaryBackend.GetListEntry(_enumerate);

            case BackendKind.Fallback:
                return FallbackBackend.GetListEntry(_enumerate);

        }
        return IntPtr.Zero;
    }

    public static void DisposeDevice(IntPtr _device) {
        switch(mode) {
            case BackendKind.Primary:
                PrimaryBackend.DisposeDevice(_device);
                break;

            case BackendKind.Secondary:
                SecondaryBackend.DisposeDevice(_device);
                break;

            case BackendKind.Fallback:
                FallbackBackend.DisposeDevice(_device);
                break;

        }
    }

    public static IntPtr GetMonitorDevice(IntPtr _monitor) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.GetMonitorDevice(_monitor);

            case BackendKind.Secondary:
                return SecondaryBackend.GetMonitorDevice(_monitor);

            case BackendKind.Fallback:
                return FallbackBackend.GetMonitorDevice(_monitor);

        }
        return IntPtr.Zero;
    }

    public static IntPtr OpenMonitor(IntPtr _self, String _name) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.OpenMonitor(_self, _name);

            case BackendKind.Secondary:
                return SecondaryBackend.OpenMonitor(_self, _name);

            case BackendKind.Fallback:
                return FallbackBackend.OpenMonitor(_self, _name);

        }
        return IntPtr.Zero;
    }

    public static IntPtr CreateDeviceSearch(IntPtr _self, Char _type, IntPtr _number) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.CreateDeviceSearch(_self, _type, _number);

            case BackendKind.Secondary:
                return SecondaryBackend.CreateDeviceSearch(_self, _type, _number);

            case BackendKind.Fallback:
                return FallbackBackend.CreateDeviceSearch(_self, _type, _number);

        }
        return IntPtr.Zero;
    }

    public static IntPtr CreateEnumerator(IntPtr _self, String _first, String _second) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.CreateEnumerator(_self, _first, _second);

            case BackendKind.Secondary:
                return SecondaryBackend.CreateEnumerator(_self, _first, _second);

            case BackendKind.Fallback:
                return FallbackBackend.CreateEnumerator(_self, _first, _second);

        }
        return IntPtr.Zero;
    }

    public static IntPtr GetEntryList(IntPtr _enumerate) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.GetEntryList(_enumerate);

            case BackendKind.Secondary:
                return SecondaryBackend.GetEntryList(_enumerate);

            case BackendKind.Fallback:
                return FallbackBackend.GetEntryList(_enumerate);

        }
        return IntPtr.Zero;
    }

    public static IntPtr GetNextEntry(IntPtr _entry) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.GetNextEntry(_entry);

            case BackendKind.Secondary:
                return SecondaryBackend.GetNextEntry(_entry);

            case BackendKind.Fallback:
                return FallbackBackend.GetNextEntry(_entry);

        }
        return IntPtr.Zero;
    }

    /// <summary>
    /// Public entry point for the entry-list search. All of the logic is in the private helper.
    /// </summary>
    public static IntPtr FindDevice(IntPtr _device, String _subsystem, String _devType) {
        return InternalGetParentBlob(_device, _subsystem, _devType);
    }

    /// <summary>
    /// Scans entries linked after _device and returns the first one whose name equals _subsystem.
    /// When _devType is not empty, the entry's value must also equal _devType. Both comparisons
    /// ignore case. The entry passed in is only the starting point and is never tested itself. It
    /// returns IntPtr.Zero when nothing matches, when the start is IntPtr.Zero, or when no backend
    /// was found, because GetNextEntry then returns IntPtr.Zero.
    /// </summary>
    private static IntPtr InternalGetParentBlob(IntPtr _device, String _subsystem, String _devType) {
        IntPtr result = IntPtr.Zero;
        // A zero start returns before the subsystem check, so a blank subsystem with a zero device
        // does not throw.
        if(_device == IntPtr.Zero)
            return IntPtr.Zero;
        // A null or empty subsystem could never match anything, so it is rejected with an
        // exception instead of a silent IntPtr.Zero.
        if(String.IsNullOrEmpty(_subsystem)) {
            throw new ArgumentNullException("subsystem cannot be blank.");
        }

        try {
            IntPtr walk = _device;

            // The assignment advances first, so the first entry tested is the one after _device.
            // The loop ends when the backend returns IntPtr.Zero for the next entry.
            while((walk = GetNextEntry(walk)) != IntPtr.Zero) {
                // The per-entry catch lets a failing read or conversion on one entry skip only
                // that entry, and the scan continues with the next one.
                try {
                    // The explicit conversion from Utf8String is what produces the managed string
                    // compared below.
                    String subsystemString = (String)GetDeviceName2(walk);

                    // Entries without a name are skipped rather than compared.
                    if(String.IsNullOrEmpty(subsystemString)) {
                        continue;
                    }

                    if(_subsystem.Equals(subsystemString, StringComparison.OrdinalIgnoreCase)) {
                        // An empty _devType means any entry type is accepted once the name
                        // matches.
                        if(String.IsNullOrEmpty(_devType)) {
                            result = walk;
                            break;
                        } else {
                            // The value is read only for entries whose name already matched, so
                            // entries with other names never pay for the second native call.
                            String devicetypeString = (String)GetEntryValue(walk);
                            // Equals is called on _devType, which is known to be non-empty here,
                            // so a null value from the entry simply fails the match.
                            if(_devType.Equals(devicetypeString, StringComparison.OrdinalIgnoreCase)) {
                                result = walk;
                                break;
                            }
                        }
                    }

                } catch { }
            }
        } catch { }
        return result;
    }

    public static Utf8String GetDeviceFlags(IntPtr _device) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.GetDeviceFlags(_device);

            case BackendKind.Secondary:
                return SecondaryBackend.GetDeviceFlags(_device);

            case BackendKind.Fallback:
                return FallbackBackend.GetDeviceFlags(_device);

        }
        return default(Utf8String);
    }

    public static Utf8String GetDeviceName2(IntPtr _entry) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.GetDeviceName2(_entry);

            case BackendKind.Secondary:
                return SecondaryBackend.GetDeviceName2(_entry);

            case BackendKind.Fallback:
                return FallbackBackend.GetDeviceName2(_entry);

        }
        return default(Utf8String);
    }

    public static Utf8String GetEntryValue(IntPtr _entry) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.GetEntryValue(_entry);

            case BackendKind.Secondary:
                return SecondaryBackend.GetEntryValue(_entry);

            case BackendKind.Fallback:
                return FallbackBackend.GetEntryValue(_entry);

        }
        return default(Utf8String);
    }

    public static Utf8String GetDeviceSysattr(IntPtr _device) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.GetDeviceSysattr(_device);

            case BackendKind.Secondary:
                return SecondaryBackend.GetDeviceSysattr(_device);

            case BackendKind.Fallback:
                return FallbackBackend.GetDeviceSysattr(_device);

        }
        return default(Utf8String);
    }

    public static Utf8String GetDeviceOwner(IntPtr _device) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.GetDeviceOwner(_device);

            case BackendKind.Secondary:
                return SecondaryBackend.GetDeviceOwner(_device);

            case BackendKind.Fallback:
                return FallbackBackend.GetDeviceOwner(_device);

        }
        return default(Utf8String);
    }

    public static Utf8String GetDeviceSeat(IntPtr _device) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.GetDeviceSeat(_device);

            case BackendKind.Secondary:
                return SecondaryBackend.GetDeviceSeat(_device);

            case BackendKind.Fallback:
                return FallbackBackend.GetDeviceSeat(_device);

        }
        return default(Utf8String);
    }

    public static Utf8String GetDeviceAction(IntPtr _device) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.GetDeviceAction(_device);

            case BackendKind.Secondary:
                return SecondaryBackend.GetDeviceAction(_device);

            case BackendKind.Fallback:
                return FallbackBackend.GetDeviceAction(_device);

        }
        return default(Utf8String);
    }

    public static Int32 GetDeviceMajor(IntPtr _device) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.GetDeviceMajor(_device);

            case BackendKind.Secondary:
                return SecondaryBackend.GetDeviceMajor(_device);

            case BackendKind.Fallback:
                return FallbackBackend.GetDeviceMajor(_device);

        }
        return -1;
    }

    public static IntPtr GetDeviceRoot(IntPtr _device) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.GetDeviceRoot(_device);

            case BackendKind.Secondary:
                return SecondaryBackend.GetDeviceRoot(_device);

            case BackendKind.Fallback:
                return FallbackBackend.GetDeviceRoot(_device);

        }
        return IntPtr.Zero;
    }

    public static IntPtr GetDeviceParentChild(IntPtr _device) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.GetDeviceParentChild(_device);

            case BackendKind.Secondary:
                return SecondaryBackend.GetDeviceParentChild(_device);

            case BackendKind.Fallback:
                return FallbackBackend.GetDeviceParentChild(_device);

        }
        return IntPtr.Zero;
    }

    public static IntPtr GetDeviceSubsystem(IntPtr _device) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.GetDeviceSubsystem(_device);

            case BackendKind.Secondary:
                return SecondaryBackend.GetDeviceSubsystem(_device);

            case BackendKind.Fallback:
                return FallbackBackend.GetDeviceSubsystem(_device);

        }
        return IntPtr.Zero;
    }

    public static Utf8String GetDeviceAttribute(IntPtr _device, String _attribute) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.GetDeviceAttribute(_device, _attribute);

            case BackendKind.Secondary:
                return SecondaryBackend.GetDeviceAttribute(_device, _attribute);

            case BackendKind.Fallback:
                return FallbackBackend.GetDeviceAttribute(_device, _attribute);

        }
        return default(Utf8String);
    }

    public static Utf8String GetDeviceRole(IntPtr _device) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.GetDeviceRole(_device);

            case BackendKind.Secondary:
                return SecondaryBackend.GetDeviceRole(_device);

            case BackendKind.Fallback:
                return FallbackBackend.GetDeviceRole(_device);

        }
        return default(Utf8String);
    }

    public static IntPtr GetDeviceDriver(IntPtr _device) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.GetDeviceDriver(_device);

            case BackendKind.Secondary:
                return SecondaryBackend.GetDeviceDriver(_device);

            case BackendKind.Fallback:
                return FallbackBackend.GetDeviceDriver(_device);

        }
        return IntPtr.Zero;
    }

    public static Utf8String GetDeviceSession(IntPtr _device) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.GetDeviceSession(_device);

            case BackendKind.Secondary:
                return SecondaryBackend.GetDeviceSession(_device);

            case BackendKind.Fallback:
                return FallbackBackend.GetDeviceSession(_device);

        }
        return default(Utf8String);
    }

    public static Utf8String GetDeviceTag(IntPtr _device, String _tag) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.GetDeviceTag(_device, _tag);

            case BackendKind.Secondary:
                return SecondaryBackend.GetDeviceTag(_device, _tag);

            case BackendKind.Fallback:
                return FallbackBackend.GetDeviceTag(_device, _tag);

        }
        return default(Utf8String);
    }

    public static IntPtr GetDeviceDevnode(IntPtr _device) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.GetDeviceDevnode(_device);

            case BackendKind.Secondary:
                return SecondaryBackend.GetDeviceDevnode(_device);

            case BackendKind.Fallback:
                return FallbackBackend.GetDeviceDevnode(_device);

        }
        return IntPtr.Zero;
    }

    public static IntPtr GetDeviceLink(IntPtr _device) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.GetDeviceLink(_device);

            case BackendKind.Secondary:
                return SecondaryBackend.GetDeviceLink(_device);

            case BackendKind.Fallback:
                return FallbackBackend.GetDeviceLink(_device);

        }
        return IntPtr.Zero;
    }

    public static IntPtr GetDeviceHandle(IntPtr _device) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.GetDeviceHandle(_device);

            case BackendKind.Secondary:
                return SecondaryBackend.GetDeviceHandle(_device);

            case BackendKind.Fallback:
                return FallbackBackend.GetDeviceHandle(_device);

        }
        return IntPtr.Zero;
    }

    public static Int32 GetDeviceIndex(IntPtr _device) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.GetDeviceIndex(_device);

            case BackendKind.Secondary:
                return SecondaryBackend.GetDeviceIndex(_device);

            case BackendKind.Fallback:
                return FallbackBackend.GetDeviceIndex(_device);

        }
        return -1;
    }

    public static IntPtr GetDeviceParent(IntPtr _device) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.GetDeviceParent(_device);

            case BackendKind.Secondary:
                return SecondaryBackend.GetDeviceParent(_device);

            case BackendKind.Fallback:
                return FallbackBackend.GetDeviceParent(_device);

        }
        return IntPtr.Zero;
    }

    public static IntPtr GetDeviceByName(IntPtr _self, String _name) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.GetDeviceByName(_self, _name);

            case BackendKind.Secondary:
                return SecondaryBackend.GetDeviceByName(_self, _name);

            case BackendKind.Fallback:
                return FallbackBackend.GetDeviceByName(_self, _name);

        }
        return IntPtr.Zero;
    }

    public static Utf8String GetDeviceChild(IntPtr _device) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.GetDeviceChild(_device);

            case BackendKind.Secondary:
                return SecondaryBackend.GetDeviceChild(_device);

            case BackendKind.Fallback:
                return FallbackBackend.GetDeviceChild(_device);

        }
        return default(Utf8String);
    }

    public static Utf8String GetDeviceSibling(IntPtr _device) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.GetDeviceSibling(_device);

            case BackendKind.Secondary:
                return SecondaryBackend.GetDeviceSibling(_device);

            case BackendKind.Fallback:
                return FallbackBackend.GetDeviceSibling(_device);

        }
        return default(Utf8String);
    }

    public static IntPtr GetDeviceNext(IntPtr _device) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.GetDeviceNext(_device);

            case BackendKind.Secondary:
                return SecondaryBackend.GetDeviceNext(_device);

            case BackendKind.Fallback:
                return FallbackBackend.GetDeviceNext(_device);

        }
        return IntPtr.Zero;
    }

    public static void RemoveDevice(IntPtr _device) {
        switch(mode) {
            case BackendKind.Primary:
                PrimaryBackend.RemoveDevice(_device);
                break;

            case BackendKind.Secondary:
                SecondaryBackend.RemoveDevice(_device);
                break;

            case BackendKind.Fallback:
                FallbackBackend.RemoveDevice(_device);
                break;

        }
    }

    public static IntPtr GetDevicePrevious(IntPtr _device) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.GetDevicePrevious(_device);

            case BackendKind.Secondary:
                return SecondaryBackend.GetDevicePrevious(_device);

            case BackendKind.Fallback:
                return FallbackBackend.GetDevicePrevious(_device);

        }
        return IntPtr.Zero;
    }

    public static IntPtr GetDeviceByPath(IntPtr _self, String _syspath) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.GetDeviceByPath(_self, _syspath);

            case BackendKind.Secondary:
                return SecondaryBackend.GetDeviceByPath(_self, _syspath);

            case BackendKind.Fallback:
                return FallbackBackend.GetDeviceByPath(_self, _syspath);

        }
        return IntPtr.Zero;
    }

    public static IntPtr GetDeviceByNumber(IntPtr _self, String _number) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.GetDeviceByNumber(_self, _number);

            case BackendKind.Secondary:
                return SecondaryBackend.GetDeviceByNumber(_self, _number);

            case BackendKind.Fallback:
                return FallbackBackend.GetDeviceByNumber(_self, _number);

        }
        return IntPtr.Zero;
    }

    public static Int32 GetDeviceCount(IntPtr _self) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.GetDeviceCount(_self);

            case BackendKind.Secondary:
                return SecondaryBackend.GetDeviceCount(_self);

            case BackendKind.Fallback:
                return FallbackBackend.GetDeviceCount(_self);

        }
        return -1;
    }

    public static Int32 SetDeviceFlag(IntPtr _device, Int32 _flag) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.SetDeviceFlag(_device, _flag);

            case BackendKind.Secondary:
                return SecondaryBackend.SetDeviceFlag(_device, _flag);

            case BackendKind.Fallback:
                return FallbackBackend.SetDeviceFlag(_device, _flag);

        }
        return -1;
    }

    public static Int32 GetDeviceFlag(IntPtr _device) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.GetDeviceFlag(_device);

            case BackendKind.Secondary:
                return SecondaryBackend.GetDeviceFlag(_device);

            case BackendKind.Fallback:
                return FallbackBackend.GetDeviceFlag(_device);

        }
        return -1;
    }

    public static IntPtr GetDeviceEnumerator(IntPtr _self) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.GetDeviceEnumerator(_self);

            case BackendKind.Secondary:
                return SecondaryBackend.GetDeviceEnumerator(_self);

            case BackendKind.Fallback:
                return FallbackBackend.GetDeviceEnumerator(_self);

        }
        return IntPtr.Zero;
    }

    public static Int32 AddMatchValue(IntPtr _enumerate, String _key, String _value) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.AddMatchValue(_enumerate, _key, _value);

            case BackendKind.Secondary:
                return SecondaryBackend.AddMatchValue(_enumerate, _key, _value);

            case BackendKind.Fallback:
                return FallbackBackend.AddMatchValue(_enumerate, _key, _value);

        }
        return -1;
    }

    public static Int32 MatchSubsystem(IntPtr _enumerate, String _subsystem) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.MatchSubsystem(_enumerate, _subsystem);

            case BackendKind.Secondary:
                return SecondaryBackend.MatchSubsystem(_enumerate, _subsystem);

            case BackendKind.Fallback:
                return FallbackBackend.MatchSubsystem(_enumerate, _subsystem);

        }
        return -1;
    }

    public static Int32 GetDeviceSeqnum(IntPtr _device) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.GetDeviceSeqnum(_device);

            case BackendKind.Secondary:
                return SecondaryBackend.GetDeviceSeqnum(_device);

            case BackendKind.Fallback:
                return FallbackBackend.GetDeviceSeqnum(_device);

        }
        return -1;
    }

    public static Int32 GetDeviceUsec(IntPtr _device) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.GetDeviceUsec(_device);

            case BackendKind.Secondary:
                return SecondaryBackend.GetDeviceUsec(_device);

            case BackendKind.Fallback:
                return FallbackBackend.GetDeviceUsec(_device);

        }
        return -1;
    }

    public static IntPtr GetDeviceLinksList(IntPtr _device) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.GetDeviceLinksList(_device);

            case BackendKind.Secondary:
                return SecondaryBackend.GetDeviceLinksList(_device);

            case BackendKind.Fallback:
                return FallbackBackend.GetDeviceLinksList(_device);

        }
        return IntPtr.Zero;
    }

    public static void EnableReceiving(IntPtr _monitor) {
        switch(mode) {
            case BackendKind.Primary:
                PrimaryBackend.EnableReceiving(_monitor);
                break;

            case BackendKind.Secondary:
                SecondaryBackend.EnableReceiving(_monitor);
                break;

            case BackendKind.Fallback:
                FallbackBackend.EnableReceiving(_monitor);
                break;

        }
    }

    public static IntPtr GetDeviceProperties(IntPtr _device) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.GetDeviceProperties(_device);

            case BackendKind.Secondary:
                return SecondaryBackend.GetDeviceProperties(_device);

            case BackendKind.Fallback:
                return FallbackBackend.GetDeviceProperties(_device);

        }
        return IntPtr.Zero;
    }

    public static IntPtr GetDeviceSysnum(IntPtr _device) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.GetDeviceSysnum(_device);

            case BackendKind.Secondary:
                return SecondaryBackend.GetDeviceSysnum(_device);

            case BackendKind.Fallback:
                return FallbackBackend.GetDeviceSysnum(_device);

        }
        return IntPtr.Zero;
    }

    public static Int32 GetDeviceIsInitialized(IntPtr _device) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.GetDeviceIsInitialized(_device);

            case BackendKind.Secondary:
                return SecondaryBackend.GetDeviceIsInitialized(_device);

            case BackendKind.Fallback:
                return FallbackBackend.GetDeviceIsInitialized(_device);

        }
        return -1;
    }

    public static Int32 GetDeviceIsDisk(IntPtr _device) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.GetDeviceIsDisk(_device);

            case BackendKind.Secondary:
                return SecondaryBackend.GetDeviceIsDisk(_device);

            case BackendKind.Fallback:
                return FallbackBackend.GetDeviceIsDisk(_device);

        }
        return -1;
    }

    public static Int32 AddMonitorFilter(IntPtr _monitor, IntPtr _filter) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.AddMonitorFilter(_monitor, _filter);

            case BackendKind.Secondary:
                return SecondaryBackend.AddMonitorFilter(_monitor, _filter);

            case BackendKind.Fallback:
                return FallbackBackend.AddMonitorFilter(_monitor, _filter);

        }
        return -1;
    }

    public static Int32 SetMonitorPermission(IntPtr _monitor, IntPtr _first, IntPtr _second) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.SetMonitorPermission(_monitor, _first, _second);

            case BackendKind.Secondary:
                return SecondaryBackend.SetMonitorPermission(_monitor, _first, _second);

            case BackendKind.Fallback:
                return FallbackBackend.SetMonitorPermission(_monitor, _first, _second);

        }
        return -1;
    }

    public static IntPtr GetDeviceUserdata(IntPtr _device) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.GetDeviceUserdata(_device);

            case BackendKind.Secondary:
                return SecondaryBackend.GetDeviceUserdata(_device);

            case BackendKind.Fallback:
                return FallbackBackend.GetDeviceUserdata(_device);

        }
        return IntPtr.Zero;
    }

    public static IntPtr GetDeviceDevlinks(IntPtr _device) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.GetDeviceDevlinks(_device);

            case BackendKind.Secondary:
                return SecondaryBackend.GetDeviceDevlinks(_device);

            case BackendKind.Fallback:
                return FallbackBackend.GetDeviceDevlinks(_device);

        }
        return IntPtr.Zero;
    }

    public static IntPtr GetDeviceTags(IntPtr _device) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.GetDeviceTags(_device);

            case BackendKind.Secondary:
                return SecondaryBackend.GetDeviceTags(_device);

            case BackendKind.Fallback:
                return FallbackBackend.GetDeviceTags(_device);

        }
        return IntPtr.Zero;
    }

    public static Int32 CompareSysattr(String _attribute, IntPtr _first, IntPtr _second) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.CompareSysattr(_attribute, _first, _second);

            case BackendKind.Secondary:
                return SecondaryBackend.CompareSysattr(_attribute, _first, _second);

            case BackendKind.Fallback:
                return FallbackBackend.CompareSysattr(_attribute, _first, _second);

        }
        return -1;
    }

	/// <summary>
	/// Unset is the first member, so it is also the enum's default value. Cases are listed only for
	/// the three real backends, so Unset always falls through to the neutral return in every
	/// switch.
	/// </summary>
	private enum BackendKind {
		Unset,
		Primary,
		Secondary,
		Fallback
	}

}
