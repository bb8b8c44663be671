/*
 * Routes each libudev call to one of three native backends, chosen once when the class is first
 * used. The static constructor probes PrimaryBackend, then FallbackBackend, then SecondaryBackend
 * by calling udev_new on each, and keeps the first that returns without throwing. It stores that
 * choice in the readonly mode field, which each plain wrapper switches on to pick the backend.
 * When no probe succeeds, mode stays Unset and the wrappers return fixed values: IntPtr.Zero for
 * handles, -1 for integers, default(Utf8String) for strings, and nothing for void calls. The
 * ancestor search is the one wrapper with logic of its own; it is built on the dispatched parent,
 * subsystem and devtype getters.
 */
using System;
using System.Runtime.InteropServices;

internal static class UdevDispatcher {
    /// <summary>
    /// A const can appear in attribute arguments, so this value can be used where a CharSet is
    /// required at compile time.
    /// </summary>
    public const CharSet AutoCharSet = CharSet.Unicode;
    /// <summary>
    /// Being static readonly, the field can only be assigned in the static constructor, so the
    /// backend choice is fixed for the life of the process and is the same for every caller and
    /// thread.
    /// </summary>
    private static readonly BackendKind mode;

    static UdevDispatcher() {
        // This is the value left in place when all three probes throw, which sends every
        // dispatched call to its fallback return.
        mode = BackendKind.Unset;

        // A probe counts as a success when udev_new returns at all, even with IntPtr.Zero. Only an
        // exception, such as a missing library or entry point, moves on to the next probe; the
        // bare catch swallows every exception type.
        try {
            IntPtr primaryHandle = PrimaryBackend.udev_new();
            // A non-zero context is released at once, so probing leaves no context alive and later
            // callers create their own through udev_new.
            if(primaryHandle != IntPtr.Zero) {
                PrimaryBackend.udev_unref(primaryHandle);
            }
            // Assigned only after the call returned. The return skips the remaining probes and the
            // log line below.
            mode = BackendKind.Primary;
            return;
        } catch { }

        // Fallback is probed second even though it is the last enum member. The order of these
        // blocks, not the enum order, sets which backend wins when several load.
        try {
            IntPtr fallbackHandle = FallbackBackend.udev_new();
            if(fallbackHandle != IntPtr.Zero) {
                FallbackBackend.udev_unref(fallbackHandle);
            }
            mode = BackendKind.Fallback;
            return;
        } catch { }

        // Secondary is tried only after both Primary and Fallback have thrown.
        try {
            IntPtr secondaryHandle = SecondaryBackend.udev_new();
            if(secondaryHandle != IntPtr.Zero) {
                SecondaryBackend.udev_unref(secondaryHandle);
            }
            mode = BackendKind.Secondary;
            return;
        } catch { }

        // Reached only when all three probes threw. The constructor itself does not throw, so the
        // class stays usable and each wrapper then returns its fallback value.
        Rewired.Logger.Log("Libudev was not found! This is a required dependency.");
    }

    /// <summary>
    /// Passes the backend's result straight through. With mode Unset it returns IntPtr.Zero, which
    /// a caller cannot tell apart from a backend that returned a null context.
    /// </summary>
    public static IntPtr udev_ref(IntPtr _udev) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.udev_ref(_udev);

            case BackendKind.Secondary:
                return SecondaryBackend.udev_ref(_udev);

            case BackendKind.Fallback:
                return FallbackBackend.udev_ref(_udev);

        }
        // Reached only when mode is Unset, because each of the three cases above returns. The same
        // holds for every wrapper below that has a value after its switch.
        return IntPtr.Zero;
    }

    /// <summary>
    /// Void wrappers do nothing at all when mode is Unset. No pointer is checked here, so
    /// IntPtr.Zero is passed to native code unchanged.
    /// </summary>
    public static void udev_unref(IntPtr _udev) {
        switch(mode) {
            case BackendKind.Primary:
                PrimaryBackend.udev_unref(_udev);
                break;

            case BackendKind.Secondary:
                SecondaryBackend.udev_unref(_udev);
                break;

            case BackendKind.Fallback:
                FallbackBackend.udev_unref(_udev);
                break;

        }
    }

    /// <summary>
    /// The usual first call. Its result is the context handed to udev_enumerate_new,
    /// udev_monitor_new_from_netlink and the udev_device_new_from_* calls, so a zero result should
    /// be checked before those calls.
    /// </summary>
    public static IntPtr udev_new() {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.udev_new();

            case BackendKind.Secondary:
                return SecondaryBackend.udev_new();

            case BackendKind.Fallback:
                return FallbackBackend.udev_new();

        }
        return IntPtr.Zero;
    }

    /// <summary>
    /// -1 is the fallback for every Int32 wrapper in this class, whatever the native function
    /// normally returns.
    /// </summary>
    public static Int32 udev_get_log_priority(IntPtr _udev) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.udev_get_log_priority(_udev);

            case BackendKind.Secondary:
                return SecondaryBackend.udev_get_log_priority(_udev);

            case BackendKind.Fallback:
                return FallbackBackend.udev_get_log_priority(_udev);

        }
        return -1;
    }

    public static void udev_set_log_priority(IntPtr _udev, Int32 _priority) {
        switch(mode) {
            case BackendKind.Primary:
                PrimaryBackend.udev_set_log_priority(_udev, _priority);
                break;

            case BackendKind.Secondary:
                SecondaryBackend.udev_set_log_priority(_udev, _priority);
                break;

            case BackendKind.Fallback:
                FallbackBackend.udev_set_log_priority(_udev, _priority);
                break;

        }
    }

    /// <summary>
    /// Utf8String wrappers fall back to default(Utf8String). Callers convert with an explicit
    /// (String) cast, as the ancestor search does.
    /// </summary>
    public static Utf8String udev_device_get_devpath(IntPtr _device) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.udev_device_get_devpath(_device);

            case BackendKind.Secondary:
                return SecondaryBackend.udev_device_get_devpath(_device);

            case BackendKind.Fallback:
                return FallbackBackend.udev_device_get_devpath(_device);

        }
        return default(Utf8String);
    }

    public static Utf8String udev_device_get_driver(IntPtr _device) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.udev_device_get_driver(_device);

            case BackendKind.Secondary:
                return SecondaryBackend.udev_device_get_driver(_device);

            case BackendKind.Fallback:
                return FallbackBackend.udev_device_get_driver(_device);

        }
        return default(Utf8String);
    }

    /// <summary>
    /// Stores an opaque pointer on the context that udev_get_userdata returns later. Nothing here
    /// reads or frees it.
    /// </summary>
    public static void udev_set_userdata(IntPtr _udev, IntPtr _userdata) {
        switch(mode) {
            case BackendKind.Primary:
                PrimaryBackend.udev_set_userdata(_udev, _userdata);
                break;

            case BackendKind.Secondary:
                SecondaryBackend.udev_set_userdata(_udev, _userdata);
                break;

            case BackendKind.Fallback:
                FallbackBackend.udev_set_userdata(_udev, _userdata);
                break;

        }
    }

    /// <summary>
    /// Returns the context a device was created from, so code holding only a device can reach the
    /// udev_new context.
    /// </summary>
    public static IntPtr udev_device_get_udev(IntPtr _device) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.udev_device_get_udev(_device);

            case BackendKind.Secondary:
                return SecondaryBackend.udev_device_get_udev(_device);

            case BackendKind.Fallback:
                return FallbackBackend.udev_device_get_udev(_device);

        }
        return IntPtr.Zero;
    }

    /// <summary>
    /// Releases an enumerator obtained from udev_enumerate_new. The list entries it handed out
    /// belong to it and should not be walked after this call.
    /// </summary>
    public static void udev_enumerate_unref(IntPtr _enumerate) {
        switch(mode) {
            case BackendKind.Primary:
                PrimaryBackend.udev_enumerate_unref(_enumerate);
                break;

            case BackendKind.Secondary:
                SecondaryBackend.udev_enumerate_unref(_enumerate);
                break;

            case BackendKind.Fallback:
                FallbackBackend.udev_enumerate_unref(_enumerate);
                break;

        }
    }

    /// <summary>
    /// Adds a reference that needs its own matching udev_enumerate_unref.
    /// </summary>
    public static IntPtr udev_enumerate_ref(IntPtr _enumerate) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.udev_enumerate_ref(_enumerate);

            case BackendKind.Secondary:
                return SecondaryBackend.udev_enumerate_ref(_enumerate);

            case BackendKind.Fallback:
                return FallbackBackend.udev_enumerate_ref(_enumerate);

        }
        return IntPtr.Zero;
    }

    /// <summary>
    /// An enumerator collects filters through the udev_enumerate_add_* wrappers and is then filled
    /// by udev_enumerate_scan_devices or udev_enumerate_scan_subsystems, so the filters have to be
    /// added before the scan.
    /// </summary>
    public static IntPtr udev_enumerate_new(IntPtr _udev) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.udev_enumerate_new(_udev);

            case BackendKind.Secondary:
                return SecondaryBackend.udev_enumerate_new(_udev);

            case BackendKind.Fallback:
                return FallbackBackend.udev_enumerate_new(_udev);

        }
        return IntPtr.Zero;
    }

    /// <summary>
    /// The match and nomatch filters below follow the same pattern. Each returns the backend's
    /// status, or -1 when mode is Unset, so any negative result means the filter was not applied.
    /// </summary>
    public static Int32 udev_enumerate_add_match_subsystem(IntPtr _enumerate, String _subsystem) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.udev_enumerate_add_match_subsystem(_enumerate, _subsystem);

            case BackendKind.Secondary:
                return SecondaryBackend.udev_enumerate_add_match_subsystem(_enumerate, _subsystem);

            case BackendKind.Fallback:
                return FallbackBackend.udev_enumerate_add_match_subsystem(_enumerate, _subsystem);

        }
        return -1;
    }

    public static Int32 udev_enumerate_add_nomatch_subsystem(IntPtr _enumerate, String _subsystem) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.udev_enumerate_add_nomatch_subsystem(_enumerate, _subsystem);

            case BackendKind.Secondary:
                return SecondaryBackend.udev_enumerate_add_nomatch_subsystem(_enumerate, _subsystem);

            case BackendKind.Fallback:
                return FallbackBackend.udev_enumerate_add_nomatch_subsystem(_enumerate, _subsystem);

        }
        return -1;
    }

    /// <summary>
    /// Removes from the scan the devices whose sysattr has the given value. It is the inverse of
    /// udev_enumerate_add_match_sysattr below.
    /// </summary>
    public static Int32 udev_enumerate_add_nomatch_sysattr(IntPtr _enumerate, String _sysattr, String _value) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.udev_enumerate_add_nomatch_sysattr(_enumerate, _sysattr, _value);

            case BackendKind.Secondary:
                return SecondaryBackend.udev_enumerate_add_nomatch_sysattr(_enumerate, _sysattr, _value);

            case BackendKind.Fallback:
                return FallbackBackend.udev_enumerate_add_nomatch_sysattr(_enumerate, _sysattr, _value);

        }
        return -1;
    }

    public static Int32 udev_enumerate_add_match_property(IntPtr _enumerate, String _property, String _value) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.udev_enumerate_add_match_property(_enumerate, _property, _value);

            case BackendKind.Secondary:
                return SecondaryBackend.udev_enumerate_add_match_property(_enumerate, _property, _value);

            case BackendKind.Fallback:
                return FallbackBackend.udev_enumerate_add_match_property(_enumerate, _property, _value);

        }
        return -1;
    }

    public static Int32 udev_enumerate_add_match_sysattr(IntPtr _enumerate, String _sysattr, String _value) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.udev_enumerate_add_match_sysattr(_enumerate, _sysattr, _value);

            case BackendKind.Secondary:
                return SecondaryBackend.udev_enumerate_add_match_sysattr(_enumerate, _sysattr, _value);

            case BackendKind.Fallback:
                return FallbackBackend.udev_enumerate_add_match_sysattr(_enumerate, _sysattr, _value);

        }
        return -1;
    }

    public static Int32 udev_enumerate_add_match_tag(IntPtr _enumerate, String _tag) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.udev_enumerate_add_match_tag(_enumerate, _tag);

            case BackendKind.Secondary:
                return SecondaryBackend.udev_enumerate_add_match_tag(_enumerate, _tag);

            case BackendKind.Fallback:
                return FallbackBackend.udev_enumerate_add_match_tag(_enumerate, _tag);

        }
        return -1;
    }

    /// <summary>
    /// Takes a device pointer rather than a string, so the parent must be a live device handle
    /// while the enumerator uses it.
    /// </summary>
    public static Int32 udev_enumerate_add_match_parent(IntPtr _enumerate, IntPtr _parent) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.udev_enumerate_add_match_parent(_enumerate, _parent);

            case BackendKind.Secondary:
                return SecondaryBackend.udev_enumerate_add_match_parent(_enumerate, _parent);

            case BackendKind.Fallback:
                return FallbackBackend.udev_enumerate_add_match_parent(_enumerate, _parent);

        }
        return -1;
    }

    /// <summary>
    /// Restricts the scan to devices that udev has already finished setting up.
    /// </summary>
    public static Int32 udev_enumerate_add_match_is_initialized(IntPtr _enumerate) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.udev_enumerate_add_match_is_initialized(_enumerate);

            case BackendKind.Secondary:
                return SecondaryBackend.udev_enumerate_add_match_is_initialized(_enumerate);

            case BackendKind.Fallback:
                return FallbackBackend.udev_enumerate_add_match_is_initialized(_enumerate);

        }
        return -1;
    }

    public static Int32 udev_enumerate_add_match_sysname(IntPtr _enumerate, String _sysname) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.udev_enumerate_add_match_sysname(_enumerate, _sysname);

            case BackendKind.Secondary:
                return SecondaryBackend.udev_enumerate_add_match_sysname(_enumerate, _sysname);

            case BackendKind.Fallback:
                return FallbackBackend.udev_enumerate_add_match_sysname(_enumerate, _sysname);

        }
        return -1;
    }

    /// <summary>
    /// Adds one device by its sys path directly to the results instead of filtering the scan.
    /// </summary>
    public static Int32 udev_enumerate_add_syspath(IntPtr _enumerate, String _syspath) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.udev_enumerate_add_syspath(_enumerate, _syspath);

            case BackendKind.Secondary:
                return SecondaryBackend.udev_enumerate_add_syspath(_enumerate, _syspath);

            case BackendKind.Fallback:
                return FallbackBackend.udev_enumerate_add_syspath(_enumerate, _syspath);

        }
        return -1;
    }

    /// <summary>
    /// Fills the enumerator using the filters added so far. Its list is read afterwards through
    /// udev_enumerate_get_list_entry.
    /// </summary>
    public static Int32 udev_enumerate_scan_devices(IntPtr _enumerate) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.udev_enumerate_scan_devices(_enumerate);

            case BackendKind.Secondary:
                return SecondaryBackend.udev_enumerate_scan_devices(_enumerate);

            case BackendKind.Fallback:
                return FallbackBackend.udev_enumerate_scan_devices(_enumerate);

        }
        return -1;
    }

    public static Int32 udev_enumerate_scan_subsystems(IntPtr _enumerate) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.udev_enumerate_scan_subsystems(_enumerate);

            case BackendKind.Secondary:
                return SecondaryBackend.udev_enumerate_scan_subsystems(_enumerate);

            case BackendKind.Fallback:
                return FallbackBackend.udev_enumerate_scan_subsystems(_enumerate);

        }
        return -1;
    }

    /// <summary>
    /// Returns the first entry of the result list, or IntPtr.Zero when it is empty or mode is
    /// Unset. Iteration continues with udev_list_entry_get_next until it returns IntPtr.Zero.
    /// </summary>
    public static IntPtr udev_enumerate_get_list_entry(IntPtr _enumerate) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.udev_enumerate_get_list_entry(_enumerate);

            case BackendKind.Secondary:
                return SecondaryBackend.udev_enumerate_get_list_entry(_enumerate);

            case BackendKind.Fallback:
                return FallbackBackend.udev_enumerate_get_list_entry(_enumerate);

        }
        return IntPtr.Zero;
    }

    /// <summary>
    /// Pairs with the udev_device_new_from_* wrappers and udev_device_ref. Devices reached through
    /// udev_device_get_parent are not passed here by the ancestor search.
    /// </summary>
    public static void udev_device_unref(IntPtr _device) {
        switch(mode) {
            case BackendKind.Primary:
                PrimaryBackend.udev_device_unref(_device);
                break;

            case BackendKind.Secondary:
                SecondaryBackend.udev_device_unref(_device);
                break;

            case BackendKind.Fallback:
                FallbackBackend.udev_device_unref(_device);
                break;

        }
    }

    /// <summary>
    /// A typical source of syspath strings is udev_list_entry_get_name on an enumerator entry, so
    /// scan results become device handles here.
    /// </summary>
    public static IntPtr udev_device_new_from_syspath(IntPtr _udev, String _syspath) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.udev_device_new_from_syspath(_udev, _syspath);

            case BackendKind.Secondary:
                return SecondaryBackend.udev_device_new_from_syspath(_udev, _syspath);

            case BackendKind.Fallback:
                return FallbackBackend.udev_device_new_from_syspath(_udev, _syspath);

        }
        return IntPtr.Zero;
    }

    /// <summary>
    /// The Char selects the device kind, 'c' for character or 'b' for block in libudev terms, and
    /// the device number travels as an IntPtr.
    /// </summary>
    public static IntPtr udev_device_new_from_devnum(IntPtr _udev, Char _type, IntPtr _devnum) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.udev_device_new_from_devnum(_udev, _type, _devnum);

            case BackendKind.Secondary:
                return SecondaryBackend.udev_device_new_from_devnum(_udev, _type, _devnum);

            case BackendKind.Fallback:
                return FallbackBackend.udev_device_new_from_devnum(_udev, _type, _devnum);

        }
        return IntPtr.Zero;
    }

    /// <summary>
    /// Looks a device up by subsystem and sysname instead of by path or number.
    /// </summary>
    public static IntPtr udev_device_new_from_subsystem_sysname(IntPtr _udev, String _subsystem, String _sysname) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.udev_device_new_from_subsystem_sysname(_udev, _subsystem, _sysname);

            case BackendKind.Secondary:
                return SecondaryBackend.udev_device_new_from_subsystem_sysname(_udev, _subsystem, _sysname);

            case BackendKind.Fallback:
                return FallbackBackend.udev_device_new_from_subsystem_sysname(_udev, _subsystem, _sysname);

        }
        return IntPtr.Zero;
    }

    /// <summary>
    /// The ancestor search calls this repeatedly. A zero result ends its walk, which is also what
    /// happens at once when mode is Unset.
    /// </summary>
    public static IntPtr udev_device_get_parent(IntPtr _device) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.udev_device_get_parent(_device);

            case BackendKind.Secondary:
                return SecondaryBackend.udev_device_get_parent(_device);

            case BackendKind.Fallback:
                return FallbackBackend.udev_device_get_parent(_device);

        }
        return IntPtr.Zero;
    }

    /// <summary>
    /// Public entry point for the ancestor search. All of the logic is in the private helper.
    /// </summary>
    public static IntPtr udev_device_get_parent_with_subsystem_devtype(IntPtr _device, String _subsystem, String _devType) {
        // Unlike the other wrappers, it does not switch on mode; the helper reaches the backend
        // only through the dispatched udev_device_get_parent, udev_device_get_subsystem and
        // udev_device_get_devtype.
        return FindParentWithSubsystemDevtype(_device, _subsystem, _devType);
    }

    /// <summary>
    /// Walks up the parents of _device and returns the first one whose subsystem equals _subsystem.
    /// When _devType is not empty, the parent's devtype must also equal _devType. Both comparisons
    /// ignore case. The device passed in is only the starting point and is never tested itself. It
    /// returns IntPtr.Zero when nothing matches, when the start is IntPtr.Zero, or when no backend
    /// was found, because udev_device_get_parent then returns IntPtr.Zero.
    /// </summary>
    private static IntPtr FindParentWithSubsystemDevtype(IntPtr _device, String _subsystem, String _devType) {
        // result changes only right before a break, so the value returned is either IntPtr.Zero or
        // the parent that matched.
        IntPtr result = IntPtr.Zero;
        // The zero check comes before the subsystem check, so a zero device with a blank subsystem
        // returns IntPtr.Zero instead of throwing.
        if(_device == IntPtr.Zero)
            return IntPtr.Zero;
        if(String.IsNullOrEmpty(_subsystem)) {
            // This throw sits outside both try blocks, so a null or empty _subsystem reaches the
            // caller as an exception. It is the only input this method rejects by throwing.
            throw new ArgumentNullException("subsystem cannot be blank.");
        }

        try {
            // Example: with _subsystem "usb" and _devType "usb_device", take a chain of parents A
            // (subsystem "hid"), then B ("usb", devtype "usb_interface"), then C ("USB", devtype
            // "usb_device"). A fails the subsystem test, B matches the subsystem but fails the
            // devtype test, and C matches both ignoring case, so C is returned.
            IntPtr walk = _device;

            // The assignment advances first, so the first device tested is the parent of _device.
            // The loop ends when the backend returns IntPtr.Zero for the next parent.
            while((walk = udev_device_get_parent(walk)) != IntPtr.Zero) {
                // The per-parent catch lets a failing read or conversion on one parent skip only
                // that parent, and the walk continues with the next one.
                try {
                    String subsystemString = (String)udev_device_get_subsystem(walk);

                    // Parents without a subsystem are skipped rather than compared.
                    if(String.IsNullOrEmpty(subsystemString)) {
                        continue;
                    }

                    // Equals is called on _subsystem, which is non-empty here, and
                    // OrdinalIgnoreCase compares character codes without culture rules, so "USB"
                    // and "usb" match.
                    if(_subsystem.Equals(subsystemString, StringComparison.OrdinalIgnoreCase)) {
                        // An empty _devType means any devtype is accepted once the subsystem
                        // matches.
                        if(String.IsNullOrEmpty(_devType)) {
                            result = walk;
                            // break leaves the while loop, so no further parent is fetched after a
                            // match.
                            break;
                        } else {
                            // The devtype is read only for parents whose subsystem already matched,
                            // so parents in other subsystems never pay for the second native call.
                            String devicetypeString = (String)udev_device_get_devtype(walk);
                            // Equals is called on _devType, which is known to be non-empty here,
                            // so a null devtype from the parent simply fails the match.
                            if(_devType.Equals(devicetypeString, StringComparison.OrdinalIgnoreCase)) {
                                result = walk;
                                break;
                            }
                        }
                    }

                } catch { }
            }
        } catch { }
        // The pointer comes straight from udev_device_get_parent and no reference is taken or
        // released for any parent visited, so the caller receives it as the backend returned it.
        return result;
    }

    /// <summary>
    /// Used by the ancestor search for each parent. Like the other string getters, it falls back to
    /// default(Utf8String) when mode is Unset.
    /// </summary>
    public static Utf8String udev_device_get_subsystem(IntPtr _device) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.udev_device_get_subsystem(_device);

            case BackendKind.Secondary:
                return SecondaryBackend.udev_device_get_subsystem(_device);

            case BackendKind.Fallback:
                return FallbackBackend.udev_device_get_subsystem(_device);

        }
        return default(Utf8String);
    }

    /// <summary>
    /// Read by the ancestor search only after a subsystem match and only when a devtype was
    /// requested.
    /// </summary>
    public static Utf8String udev_device_get_devtype(IntPtr _device) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.udev_device_get_devtype(_device);

            case BackendKind.Secondary:
                return SecondaryBackend.udev_device_get_devtype(_device);

            case BackendKind.Fallback:
                return FallbackBackend.udev_device_get_devtype(_device);

        }
        return default(Utf8String);
    }

    /// <summary>
    /// The sys path returned here is the form udev_device_new_from_syspath accepts.
    /// </summary>
    public static Utf8String udev_device_get_syspath(IntPtr _device) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.udev_device_get_syspath(_device);

            case BackendKind.Secondary:
                return SecondaryBackend.udev_device_get_syspath(_device);

            case BackendKind.Fallback:
                return FallbackBackend.udev_device_get_syspath(_device);

        }
        return default(Utf8String);
    }

    public static Utf8String udev_device_get_sysname(IntPtr _device) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.udev_device_get_sysname(_device);

            case BackendKind.Secondary:
                return SecondaryBackend.udev_device_get_sysname(_device);

            case BackendKind.Fallback:
                return FallbackBackend.udev_device_get_sysname(_device);

        }
        return default(Utf8String);
    }

    public static Utf8String udev_device_get_sysnum(IntPtr _device) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.udev_device_get_sysnum(_device);

            case BackendKind.Secondary:
                return SecondaryBackend.udev_device_get_sysnum(_device);

            case BackendKind.Fallback:
                return FallbackBackend.udev_device_get_sysnum(_device);

        }
        return default(Utf8String);
    }

    /// <summary>
    /// Gives the device's node path, which is the kind of path opened for evdev reads and ioctls.
    /// </summary>
    public static Utf8String udev_device_get_devnode(IntPtr _device) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.udev_device_get_devnode(_device);

            case BackendKind.Secondary:
                return SecondaryBackend.udev_device_get_devnode(_device);

            case BackendKind.Fallback:
                return FallbackBackend.udev_device_get_devnode(_device);

        }
        return default(Utf8String);
    }

    /// <summary>
    /// Returns -1 when mode is Unset, a value that is neither true nor false for an is-initialized
    /// flag.
    /// </summary>
    public static Int32 udev_device_get_is_initialized(IntPtr _device) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.udev_device_get_is_initialized(_device);

            case BackendKind.Secondary:
                return SecondaryBackend.udev_device_get_is_initialized(_device);

            case BackendKind.Fallback:
                return FallbackBackend.udev_device_get_is_initialized(_device);

        }
        return -1;
    }

    /// <summary>
    /// The list wrappers each return a first entry or IntPtr.Zero, walked with
    /// udev_list_entry_get_next, with names and values read through udev_list_entry_get_name and
    /// udev_list_entry_get_value.
    /// </summary>
    public static IntPtr udev_device_get_devlinks_list_entry(IntPtr _device) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.udev_device_get_devlinks_list_entry(_device);

            case BackendKind.Secondary:
                return SecondaryBackend.udev_device_get_devlinks_list_entry(_device);

            case BackendKind.Fallback:
                return FallbackBackend.udev_device_get_devlinks_list_entry(_device);

        }
        return IntPtr.Zero;
    }

    public static IntPtr udev_device_get_properties_list_entry(IntPtr _device) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.udev_device_get_properties_list_entry(_device);

            case BackendKind.Secondary:
                return SecondaryBackend.udev_device_get_properties_list_entry(_device);

            case BackendKind.Fallback:
                return FallbackBackend.udev_device_get_properties_list_entry(_device);

        }
        return IntPtr.Zero;
    }

    public static IntPtr udev_device_get_tags_list_entry(IntPtr _device) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.udev_device_get_tags_list_entry(_device);

            case BackendKind.Secondary:
                return SecondaryBackend.udev_device_get_tags_list_entry(_device);

            case BackendKind.Fallback:
                return FallbackBackend.udev_device_get_tags_list_entry(_device);

        }
        return IntPtr.Zero;
    }

    /// <summary>
    /// Looks up one property by key. The result comes back as a Utf8String and is converted by the
    /// caller.
    /// </summary>
    public static Utf8String udev_device_get_property_value(IntPtr _device, String _key) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.udev_device_get_property_value(_device, _key);

            case BackendKind.Secondary:
                return SecondaryBackend.udev_device_get_property_value(_device, _key);

            case BackendKind.Fallback:
                return FallbackBackend.udev_device_get_property_value(_device, _key);

        }
        return default(Utf8String);
    }

    /// <summary>
    /// Most useful on devices from udev_monitor_receive_device, where it tells which kind of event
    /// produced the device.
    /// </summary>
    public static Utf8String udev_device_get_action(IntPtr _device) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.udev_device_get_action(_device);

            case BackendKind.Secondary:
                return SecondaryBackend.udev_device_get_action(_device);

            case BackendKind.Fallback:
                return FallbackBackend.udev_device_get_action(_device);

        }
        return default(Utf8String);
    }

    /// <summary>
    /// Reads one sysfs attribute of the device. The setter below takes raw pointers instead of
    /// strings.
    /// </summary>
    public static Utf8String udev_device_get_sysattr_value(IntPtr _device, String _sysattr) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.udev_device_get_sysattr_value(_device, _sysattr);

            case BackendKind.Secondary:
                return SecondaryBackend.udev_device_get_sysattr_value(_device, _sysattr);

            case BackendKind.Fallback:
                return FallbackBackend.udev_device_get_sysattr_value(_device, _sysattr);

        }
        return default(Utf8String);
    }

    public static IntPtr udev_device_get_sysattr_list_entry(IntPtr _device) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.udev_device_get_sysattr_list_entry(_device);

            case BackendKind.Secondary:
                return SecondaryBackend.udev_device_get_sysattr_list_entry(_device);

            case BackendKind.Fallback:
                return FallbackBackend.udev_device_get_sysattr_list_entry(_device);

        }
        return IntPtr.Zero;
    }

    public static IntPtr udev_device_get_current_tags_list_entry(IntPtr _device) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.udev_device_get_current_tags_list_entry(_device);

            case BackendKind.Secondary:
                return SecondaryBackend.udev_device_get_current_tags_list_entry(_device);

            case BackendKind.Fallback:
                return FallbackBackend.udev_device_get_current_tags_list_entry(_device);

        }
        return IntPtr.Zero;
    }

    /// <summary>
    /// Each extra reference taken here needs its own udev_device_unref.
    /// </summary>
    public static IntPtr udev_device_ref(IntPtr _device) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.udev_device_ref(_device);

            case BackendKind.Secondary:
                return SecondaryBackend.udev_device_ref(_device);

            case BackendKind.Fallback:
                return FallbackBackend.udev_device_ref(_device);

        }
        return IntPtr.Zero;
    }

    /// <summary>
    /// Returning IntPtr.Zero marks the end of the list, and it is also the result for every call
    /// when mode is Unset.
    /// </summary>
    public static IntPtr udev_list_entry_get_next(IntPtr _entry) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.udev_list_entry_get_next(_entry);

            case BackendKind.Secondary:
                return SecondaryBackend.udev_list_entry_get_next(_entry);

            case BackendKind.Fallback:
                return FallbackBackend.udev_list_entry_get_next(_entry);

        }
        return IntPtr.Zero;
    }

    /// <summary>
    /// Searches from the given entry for one with a matching name and returns it, or IntPtr.Zero.
    /// </summary>
    public static IntPtr udev_list_entry_get_by_name(IntPtr _entry, String _name) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.udev_list_entry_get_by_name(_entry, _name);

            case BackendKind.Secondary:
                return SecondaryBackend.udev_list_entry_get_by_name(_entry, _name);

            case BackendKind.Fallback:
                return FallbackBackend.udev_list_entry_get_by_name(_entry, _name);

        }
        return IntPtr.Zero;
    }

    public static Utf8String udev_list_entry_get_name(IntPtr _entry) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.udev_list_entry_get_name(_entry);

            case BackendKind.Secondary:
                return SecondaryBackend.udev_list_entry_get_name(_entry);

            case BackendKind.Fallback:
                return FallbackBackend.udev_list_entry_get_name(_entry);

        }
        return default(Utf8String);
    }

    public static Utf8String udev_list_entry_get_value(IntPtr _entry) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.udev_list_entry_get_value(_entry);

            case BackendKind.Secondary:
                return SecondaryBackend.udev_list_entry_get_value(_entry);

            case BackendKind.Fallback:
                return FallbackBackend.udev_list_entry_get_value(_entry);

        }
        return default(Utf8String);
    }

    /// <summary>
    /// The monitor wrappers follow the same pattern, with IntPtr.Zero or -1 as their fallback
    /// values.
    /// </summary>
    public static IntPtr udev_monitor_ref(IntPtr _monitor) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.udev_monitor_ref(_monitor);

            case BackendKind.Secondary:
                return SecondaryBackend.udev_monitor_ref(_monitor);

            case BackendKind.Fallback:
                return FallbackBackend.udev_monitor_ref(_monitor);

        }
        return IntPtr.Zero;
    }

    public static void udev_monitor_unref(IntPtr _monitor) {
        switch(mode) {
            case BackendKind.Primary:
                PrimaryBackend.udev_monitor_unref(_monitor);
                break;

            case BackendKind.Secondary:
                SecondaryBackend.udev_monitor_unref(_monitor);
                break;

            case BackendKind.Fallback:
                FallbackBackend.udev_monitor_unref(_monitor);
                break;

        }
    }

    public static IntPtr udev_monitor_get_udev(IntPtr _monitor) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.udev_monitor_get_udev(_monitor);

            case BackendKind.Secondary:
                return SecondaryBackend.udev_monitor_get_udev(_monitor);

            case BackendKind.Fallback:
                return FallbackBackend.udev_monitor_get_udev(_monitor);

        }
        return IntPtr.Zero;
    }

    /// <summary>
    /// The name picks the event source, such as "udev" for processed events or "kernel" for raw
    /// ones. A zero result means no monitor was created.
    /// </summary>
    public static IntPtr udev_monitor_new_from_netlink(IntPtr _udev, String _name) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.udev_monitor_new_from_netlink(_udev, _name);

            case BackendKind.Secondary:
                return SecondaryBackend.udev_monitor_new_from_netlink(_udev, _name);

            case BackendKind.Fallback:
                return FallbackBackend.udev_monitor_new_from_netlink(_udev, _name);

        }
        return IntPtr.Zero;
    }

    public static IntPtr udev_device_new_from_device_id(IntPtr _udev, String _id) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.udev_device_new_from_device_id(_udev, _id);

            case BackendKind.Secondary:
                return SecondaryBackend.udev_device_new_from_device_id(_udev, _id);

            case BackendKind.Fallback:
                return FallbackBackend.udev_device_new_from_device_id(_udev, _id);

        }
        return IntPtr.Zero;
    }

    /// <summary>
    /// Filters added with udev_monitor_filter_add_* should be in place before this call, or applied
    /// afterwards with udev_monitor_filter_update.
    /// </summary>
    public static Int32 udev_monitor_enable_receiving(IntPtr _monitor) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.udev_monitor_enable_receiving(_monitor);

            case BackendKind.Secondary:
                return SecondaryBackend.udev_monitor_enable_receiving(_monitor);

            case BackendKind.Fallback:
                return FallbackBackend.udev_monitor_enable_receiving(_monitor);

        }
        return -1;
    }

    public static Int32 udev_monitor_set_receive_buffer_size(IntPtr _monitor, Int32 _size) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.udev_monitor_set_receive_buffer_size(_monitor, _size);

            case BackendKind.Secondary:
                return SecondaryBackend.udev_monitor_set_receive_buffer_size(_monitor, _size);

            case BackendKind.Fallback:
                return FallbackBackend.udev_monitor_set_receive_buffer_size(_monitor, _size);

        }
        return -1;
    }

    /// <summary>
    /// The descriptor can be polled for readiness before udev_monitor_receive_device is called. The
    /// -1 fallback is also an invalid descriptor value.
    /// </summary>
    public static Int32 udev_monitor_get_fd(IntPtr _monitor) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.udev_monitor_get_fd(_monitor);

            case BackendKind.Secondary:
                return SecondaryBackend.udev_monitor_get_fd(_monitor);

            case BackendKind.Fallback:
                return FallbackBackend.udev_monitor_get_fd(_monitor);

        }
        return -1;
    }

    /// <summary>
    /// Each device returned carries its own reference, which is released with udev_device_unref.
    /// </summary>
    public static IntPtr udev_monitor_receive_device(IntPtr _monitor) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.udev_monitor_receive_device(_monitor);

            case BackendKind.Secondary:
                return SecondaryBackend.udev_monitor_receive_device(_monitor);

            case BackendKind.Fallback:
                return FallbackBackend.udev_monitor_receive_device(_monitor);

        }
        return IntPtr.Zero;
    }

    /// <summary>
    /// Passes _devtype through unchanged; it is the monitor counterpart of the enumerator's
    /// subsystem filter.
    /// </summary>
    public static Int32 udev_monitor_filter_add_match_subsystem_devtype(IntPtr _monitor, String _subsystem, String _devtype) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.udev_monitor_filter_add_match_subsystem_devtype(_monitor, _subsystem, _devtype);

            case BackendKind.Secondary:
                return SecondaryBackend.udev_monitor_filter_add_match_subsystem_devtype(_monitor, _subsystem, _devtype);

            case BackendKind.Fallback:
                return FallbackBackend.udev_monitor_filter_add_match_subsystem_devtype(_monitor, _subsystem, _devtype);

        }
        return -1;
    }

    public static Int32 udev_monitor_filter_add_match_tag(IntPtr _monitor, String _tag) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.udev_monitor_filter_add_match_tag(_monitor, _tag);

            case BackendKind.Secondary:
                return SecondaryBackend.udev_monitor_filter_add_match_tag(_monitor, _tag);

            case BackendKind.Fallback:
                return FallbackBackend.udev_monitor_filter_add_match_tag(_monitor, _tag);

        }
        return -1;
    }

    public static Int32 udev_device_get_seqnum(IntPtr _device) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.udev_device_get_seqnum(_device);

            case BackendKind.Secondary:
                return SecondaryBackend.udev_device_get_seqnum(_device);

            case BackendKind.Fallback:
                return FallbackBackend.udev_device_get_seqnum(_device);

        }
        return -1;
    }

    public static Int32 udev_device_get_usec_since_initialized(IntPtr _device) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.udev_device_get_usec_since_initialized(_device);

            case BackendKind.Secondary:
                return SecondaryBackend.udev_device_get_usec_since_initialized(_device);

            case BackendKind.Fallback:
                return FallbackBackend.udev_device_get_usec_since_initialized(_device);

        }
        return -1;
    }

    /// <summary>
    /// Applies filters added after receiving was enabled. When mode is Unset, nothing happens.
    /// </summary>
    public static void udev_monitor_filter_update(IntPtr _monitor) {
        switch(mode) {
            case BackendKind.Primary:
                PrimaryBackend.udev_monitor_filter_update(_monitor);
                break;

            case BackendKind.Secondary:
                SecondaryBackend.udev_monitor_filter_update(_monitor);
                break;

            case BackendKind.Fallback:
                FallbackBackend.udev_monitor_filter_update(_monitor);
                break;

        }
    }

    /// <summary>
    /// Drops every filter on the monitor and returns the backend's status, or -1 when mode is
    /// Unset.
    /// </summary>
    public static Int32 udev_monitor_filter_remove(IntPtr _monitor) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.udev_monitor_filter_remove(_monitor);

            case BackendKind.Secondary:
                return SecondaryBackend.udev_monitor_filter_remove(_monitor);

            case BackendKind.Fallback:
                return FallbackBackend.udev_monitor_filter_remove(_monitor);

        }
        return -1;
    }

    /// <summary>
    /// Unlike the string-taking wrappers, this one takes IntPtr arguments, so the caller must build
    /// the native strings and free them; this method does neither.
    /// </summary>
    public static Int32 udev_device_set_sysattr_value(IntPtr _device, IntPtr _sysattr, IntPtr _value) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.udev_device_set_sysattr_value(_device, _sysattr, _value);

            case BackendKind.Secondary:
                return SecondaryBackend.udev_device_set_sysattr_value(_device, _sysattr, _value);

            case BackendKind.Fallback:
                return FallbackBackend.udev_device_set_sysattr_value(_device, _sysattr, _value);

        }
        return -1;
    }

    public static IntPtr udev_get_userdata(IntPtr _udev) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.udev_get_userdata(_udev);

            case BackendKind.Secondary:
                return SecondaryBackend.udev_get_userdata(_udev);

            case BackendKind.Fallback:
                return FallbackBackend.udev_get_userdata(_udev);

        }
        return IntPtr.Zero;
    }

    /// <summary>
    /// The caller supplies the output buffer and its length as pointers. This wrapper allocates and
    /// frees nothing.
    /// </summary>
    public static Int32 udev_util_encode_string(String _string, IntPtr _encoded, IntPtr _length) {
        switch(mode) {
            case BackendKind.Primary:
                return PrimaryBackend.udev_util_encode_string(_string, _encoded, _length);

            case BackendKind.Secondary:
                return SecondaryBackend.udev_util_encode_string(_string, _encoded, _length);

            case BackendKind.Fallback:
                return FallbackBackend.udev_util_encode_string(_string, _encoded, _length);

        }
        return -1;
    }

	/// <summary>
	/// Unset is the first member, so it is also the enum's default value. The order of the other
	/// members plays no part in which backend the static constructor prefers.
	/// </summary>
	private enum BackendKind {
		Unset,
		Primary,
		Secondary,
		Fallback
	}

}
