/*
 * Tracks joystick-like Linux input devices through udev. The constructor creates a udev context,
 * opens a netlink monitor filtered to the "input" subsystem, enumerates the devices already
 * present, and starts a background thread. That thread polls the monitor every 250 ms and queues a
 * key for each device event it receives. The owning thread calls DrainEventQueue, which empties
 * that queue and, if anything arrived, re-enumerates every device, reuses existing device objects
 * that still match, disposes the rest and raises DevicesChanged. The event queue and the device
 * list are each guarded by a lock on the collection itself, and Dispose stops the thread before
 * releasing the udev handles.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Rewired;
using Rewired.Utils.Classes.Data;

internal class InputDeviceMonitor : IDisposable
{
    /// <summary>
    /// Sleep between polls, so an event can wait up to this long plus one select call before it is
    /// queued.
    /// </summary>
    private const int PollIntervalMs = 250;

    /// <summary>
    /// The first test IsJoystick applies: the value must parse as an integer greater than zero.
    /// </summary>
    private const string JoystickPropertyName = "ID_INPUT_JOYSTICK";

    private Thread monitorThread;

    /// <summary>
    /// Volatile so that the monitor thread sees the flag StopMonitorThread sets from another
    /// thread.
    /// </summary>
    private volatile bool stopRequested;

    private volatile IntPtr udevHandle;

    private volatile int monitorFd;

    private volatile IntPtr monitorHandle;

    /// <summary>
    /// Filled by the monitor thread while it holds this queue's lock; DrainEventQueue moves its
    /// contents into processingEvents under the same lock.
    /// </summary>
    private volatile Queue<DeviceEventKey> pendingEvents;

    private volatile Queue<DeviceEventKey> processingEvents;

    /// <summary>
    /// Guarded by lock(devices); its contents are replaced in place and the field is never
    /// reassigned, so the lock object stays the same instance.
    /// </summary>
    private volatile List<InputDeviceBase> devices;

    /// <summary>
    /// Native buffers reused by every select call; they are created in InitializeMonitor.
    /// </summary>
    private NativeBuffer fdSet;

    private NativeBuffer timeout;

    private bool disposed;

    /// <summary>
    /// Raised from RefreshDevices, so it fires on the thread that calls DrainEventQueue, not on the
    /// monitor thread.
    /// </summary>
    public event Action DevicesChanged;

    public InputDeviceMonitor()
    {
        // The collections exist before udev is touched, so GetDevices, GetJoysticks and
        // DrainEventQueue still work when the early return below is taken.
        pendingEvents = new Queue<DeviceEventKey>();
        processingEvents = new Queue<DeviceEventKey>();
        devices = new List<InputDeviceBase>();
        try
        {
            udevHandle = UdevDispatcher.udev_new();
            if (udevHandle == IntPtr.Zero)
            {
                // With no udev context, no monitor or thread is created: GetDevices returns an
                // empty array and DrainEventQueue never finds events.
                return;
            }
        }
        catch (Exception exception)
        {
            throw exception;
        }
        // The monitor starts receiving before the initial scan, so a device that appears during
        // enumeration still leaves an event in the monitor socket.
        InitializeMonitor(udevHandle);
        EnumerateDevices(udevHandle);
        monitorThread = new Thread(MonitorThreadLoop);
        monitorThread.Start();
        // Spins until the new thread reports itself alive, so the constructor returns only once
        // polling has started.
        while (!monitorThread.IsAlive)
        {
        }
    }

    /// <summary>
    /// The individual events are discarded; any number of them leads to a single full
    /// re-enumeration. For example, three add or remove events queued since the last call produce
    /// one RefreshDevices call. The lock is held only while events are moved, so the monitor thread
    /// is blocked briefly.
    /// </summary>
    public void DrainEventQueue()
    {
        lock (pendingEvents)
        {
            while (pendingEvents.Count > 0)
            {
                processingEvents.Enqueue(pendingEvents.Dequeue());
            }
        }
        bool hasEvents = false;
        while (processingEvents.Count > 0)
        {
            processingEvents.Dequeue();
            hasEvents = true;
        }
        if (hasEvents)
        {
            RefreshDevices();
        }
    }

    /// <summary>
    /// Returns a snapshot copied under the lock, so callers can iterate it while a refresh rebuilds
    /// the list.
    /// </summary>
    public InputDeviceBase[] GetDevices()
    {
        InputDeviceBase[] result;
        lock (devices)
        {
            result = devices.ToArray();
        }
        return result;
    }

    /// <summary>
    /// Only entries whose runtime type is InputDevice are returned; other InputDeviceBase kinds are
    /// skipped. The list is new on each call.
    /// </summary>
    public List<InputDevice> GetJoysticks()
    {
        List<InputDevice> list = new List<InputDevice>();
        lock (devices)
        {
            for (int i = 0; i < devices.Count; i++)
            {
                if (devices[i] is InputDevice)
                {
                    list.Add(devices[i] as InputDevice);
                }
            }
        }
        return list;
    }

    /// <summary>
    /// The "udev" netlink source delivers events after udev rules have run. A null devtype matches
    /// every devtype in the input subsystem. The fd read here is what the monitor thread passes to
    /// select.
    /// </summary>
    private void InitializeMonitor(IntPtr udev)
    {
        fdSet = LinuxInputNative.CreateFdSet();
        timeout = new NativeBuffer(InputNativeLimits.EventLimits.TimevalSize);
        monitorHandle = UdevDispatcher.udev_monitor_new_from_netlink(udev, "udev");
        UdevDispatcher.udev_monitor_filter_add_match_subsystem_devtype(monitorHandle, "input", null);
        UdevDispatcher.udev_monitor_enable_receiving(monitorHandle);
        monitorFd = UdevDispatcher.udev_monitor_get_fd(monitorHandle);
    }

    /// <summary>
    /// Scans the input subsystem's event* nodes and keeps each one whose parent inputN node passes
    /// IsJoystick and is not blacklisted. An exception ends the scan early, but the entries
    /// gathered up to that point still go to UpdateDevices.
    /// </summary>
    private void EnumerateDevices(IntPtr udev)
    {
        DeviceBlacklist.Initialize();
        IntPtr enumerator = IntPtr.Zero;
        List<JoystickEntry> list = new List<JoystickEntry>();
        try
        {
            enumerator = UdevDispatcher.udev_enumerate_new(udev);
            UdevDispatcher.udev_enumerate_add_match_subsystem(enumerator, "input");
            UdevDispatcher.udev_enumerate_add_match_sysname(enumerator, "event*");
            UdevDispatcher.udev_enumerate_scan_devices(enumerator);
            IntPtr entry = UdevDispatcher.udev_enumerate_get_list_entry(enumerator);
            while (entry != IntPtr.Zero)
            {
                string path = UdevDispatcher.udev_list_entry_get_name(entry);
                IntPtr device = UdevDispatcher.udev_device_new_from_syspath(udev, path);
                if (device != IntPtr.Zero)
                {
                    IntPtr parent = UdevDispatcher.udev_device_get_parent(device);
                    // The parent must be the inputN node; for example, event5 under input12
                    // qualifies.
                    if (parent != IntPtr.Zero && UdevDispatcher.udev_device_get_sysname(parent).ToString().StartsWith("input") && IsJoystick(parent))
                    {
                        JoystickEntry info = new JoystickEntry();
                        // A Bluetooth "link" ancestor marks a wireless connection, and its address
                        // is read from it below.
                        IntPtr bluetooth = UdevDispatcher.udev_device_get_parent_with_subsystem_devtype(device, "bluetooth", "link");
                        info.IsBluetooth = (bluetooth != IntPtr.Zero);
                        info.ParentSysPath = UdevDispatcher.udev_device_get_syspath(parent);
                        info.Name = Rewired.Utils.StringTools.SanitizeDeviceString(UdevDispatcher.udev_device_get_sysattr_value(parent, "name"));
                        try
                        {
                            // The sysattr is parsed as hexadecimal, so "045e" becomes 1118. A
                            // parse failure is swallowed and leaves the field as it was.
                            info.VendorId = Convert.ToInt32(UdevDispatcher.udev_device_get_sysattr_value(parent, "id/vendor"), 16);
                        }
                        catch
                        {
                        }
                        try
                        {
                            info.ProductId = Convert.ToInt32(UdevDispatcher.udev_device_get_sysattr_value(parent, "id/product"), 16);
                        }
                        catch
                        {
                        }
                        // Ids are truncated to 16 bits for the blacklist lookup; blacklisted
                        // devices never reach the list.
                        if (!DeviceBlacklist.IsBlacklisted((ushort)info.VendorId, (ushort)info.ProductId))
                        {
                            list.Add(info);
                            info.BusType = UdevDispatcher.udev_device_get_sysattr_value(parent, "id/bustype");
                            info.Version = UdevDispatcher.udev_device_get_sysattr_value(parent, "id/version");
                            if (info.IsBluetooth)
                            {
                                info.BluetoothAddress = UdevDispatcher.udev_device_get_sysattr_value(bluetooth, "address");
                                // Bluetooth devices, and devices with no USB ancestor below, use
                                // the sanitized kernel name as Product.
                                info.Product = info.Name;
                            }
                            else
                            {
                                IntPtr usb = UdevDispatcher.udev_device_get_parent_with_subsystem_devtype(device, "usb", "usb_device");
                                if (usb != IntPtr.Zero)
                                {
                                    info.Manufacturer = Rewired.Utils.StringTools.SanitizeDeviceString(UdevDispatcher.udev_device_get_sysattr_value(usb, "manufacturer"));
                                    info.Product = Rewired.Utils.StringTools.SanitizeDeviceString(UdevDispatcher.udev_device_get_sysattr_value(usb, "product"));
                                    info.SerialNumber = Rewired.Utils.StringTools.SanitizeDeviceString(UdevDispatcher.udev_device_get_sysattr_value(usb, "serial"));
                                }
                                else
                                {
                                    info.Product = info.Name;
                                }
                            }
                            info.Capabilities.AbsCapabilities = UdevDispatcher.udev_device_get_sysattr_value(parent, "capabilities/abs");
                            info.Capabilities.EvCapabilities = UdevDispatcher.udev_device_get_sysattr_value(parent, "capabilities/ev");
                            info.Capabilities.FfCapabilities = UdevDispatcher.udev_device_get_sysattr_value(parent, "capabilities/ff");
                            info.Capabilities.KeyCapabilities = UdevDispatcher.udev_device_get_sysattr_value(parent, "capabilities/key");
                            info.Capabilities.LedCapabilities = UdevDispatcher.udev_device_get_sysattr_value(parent, "capabilities/led");
                            info.Capabilities.MscCapabilities = UdevDispatcher.udev_device_get_sysattr_value(parent, "capabilities/msc");
                            info.Capabilities.RelCapabilities = UdevDispatcher.udev_device_get_sysattr_value(parent, "capabilities/rel");
                            info.Capabilities.SndCapabilities = UdevDispatcher.udev_device_get_sysattr_value(parent, "capabilities/snd");
                            info.Capabilities.SwCapabilities = UdevDispatcher.udev_device_get_sysattr_value(parent, "capabilities/sw");
                            // Paths and names from here on come from the event node itself rather
                            // than its parent, so SysPath, DevNode and IdentitySuffix describe the
                            // evdev device.
                            info.SysPath = UdevDispatcher.udev_device_get_syspath(device);
                            info.IdentitySuffix = UdevDispatcher.udev_device_get_sysname(device);
                            info.SysNum = UdevDispatcher.udev_device_get_sysnum(device);
                            info.DevNode = UdevDispatcher.udev_device_get_devnode(device);
                            info.IdentityName = UdevDispatcher.udev_device_get_devnode(device);
                            info.DevType = UdevDispatcher.udev_device_get_devtype(device);
                            // Set only when udev reports exactly 1, meaning its rules have
                            // finished with the device.
                            info.IsInitialized = (UdevDispatcher.udev_device_get_is_initialized(device) == 1);
                            info.InitializeIdentity();
                        }
                    }
                    // Each device created from a syspath is released here whether or not it
                    // qualified. Parent handles from get_parent belong to the child in libudev and
                    // are not released separately.
                    UdevDispatcher.udev_device_unref(device);
                }
                entry = UdevDispatcher.udev_list_entry_get_next(entry);
            }
        }
        catch
        {
        }
        finally
        {
            // The enumerator is released even when the scan threw.
            if (enumerator != IntPtr.Zero)
            {
                UdevDispatcher.udev_enumerate_unref(enumerator);
            }
        }
        UpdateDevices(list);
    }

    /// <summary>
    /// Rebuilds the list under its lock: an existing device that matches a new entry is kept as the
    /// same object, an unmatched entry gets a new ManagedDevice, and an invalid new device is
    /// disposed. Old devices that match nothing are disposed and dropped from the list.
    /// </summary>
    private void UpdateDevices(List<JoystickEntry> infos)
    {
        List<InputDeviceBase> list = new List<InputDeviceBase>();
        lock (devices)
        {
            int i = 0;
            while (i < infos.Count)
            {
                JoystickEntry info = infos[i];
                if (info != null)
                {
                    // The first existing DeviceMatcher that matches wins. If two entries match the
                    // same object, that object is added twice.
                    DeviceMatcher matcher = FindMatchingDevice(devices, info);
                    if (matcher != null)
                    {
                        list.Add(matcher);
                    }
                    else
                    {
                        ManagedDevice managedDevice = new ManagedDevice(info);
                        if (managedDevice.IsReady)
                        {
                            list.Add(managedDevice);
                        }
                        else
                        {
                            managedDevice.Dispose();
                        }
                    }
                }
                i++;
            }
            // Old devices that were not carried into the new list are disposed here, before the
            // list is replaced.
            for (int j = 0; j < devices.Count; j++)
            {
                if (!list.Contains(devices[j]))
                {
                    devices[j].Dispose();
                }
            }
            // Cleared and refilled rather than reassigned, so the object other threads lock on
            // stays the same.
            devices.Clear();
            for (int j = 0; j < list.Count; j++)
            {
                devices.Add(list[j]);
            }
        }
    }

    private void RefreshDevices()
    {
        // DevicesChanged fires after every re-enumeration, even when the resulting list is
        // unchanged.
        EnumerateDevices(udevHandle);
        if (DevicesChanged != null)
        {
            DevicesChanged();
        }
    }

    /// <summary>
    /// Only entries that are DeviceMatcher instances can be reused; other InputDeviceBase types
    /// never match.
    /// </summary>
    private DeviceMatcher FindMatchingDevice(List<InputDeviceBase> existingDevices, JoystickEntry info)
    {
        if ((existingDevices != null) && (info != null))
        {
            for (int i = 0; i < existingDevices.Count; i++)
            {
                DeviceMatcher result = (existingDevices[i] as DeviceMatcher);
                if ((result != null) && result.Matches(info))
                {
                    return result;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Applies three tests in order: the udev joystick property, a jsN child with a dev attribute
    /// for N from 0 to 31, then the special-device table for the vendor and product ids. Unparsable
    /// ids give false.
    /// </summary>
    private static bool IsJoystick(IntPtr device)
    {
        if (HasJoystickProperty(device))
        {
            return true;
        }
        for (int i = 0; i < 32; i++)
        {
            // For example, "js0/dev" reads as a major:minor pair such as "13:0" when a legacy
            // joystick node exists.
            string path = UdevDispatcher.udev_device_get_sysattr_value(device, "js" + i + "/dev");
            if (!string.IsNullOrEmpty(path))
            {
                return true;
            }
        }
        try
        {
            ushort vendorId = (ushort)Convert.ToInt32(UdevDispatcher.udev_device_get_sysattr_value(device, "id/vendor"), 16);
            ushort productId = (ushort)Convert.ToInt32(UdevDispatcher.udev_device_get_sysattr_value(device, "id/product"), 16);
            if (ManagedDevice.IsSupportedSpecialDevice(vendorId, productId))
            {
                return true;
            }
        }
        catch
        {
        }
        return false;
    }

    private static bool HasJoystickProperty(IntPtr device)
    {
        string s = UdevDispatcher.udev_device_get_property_value(device, JoystickPropertyName);
        if (string.IsNullOrEmpty(s))
        {
            return false;
        }
        int value;
        // "1" passes; "0", an empty value or non-numeric text fail.
        if (!int.TryParse(s, out value))
        {
            return false;
        }
        return value > 0;
    }

    /// <summary>
    /// Walks the device's property list, logging each name and value. The entries belong to the
    /// device, so nothing is freed.
    /// </summary>
    private static void LogProperties(IntPtr device)
    {
        IntPtr entry = UdevDispatcher.udev_device_get_properties_list_entry(device);
        while (entry != IntPtr.Zero)
        {
            string name = UdevDispatcher.udev_list_entry_get_name(entry);
            string value = UdevDispatcher.udev_list_entry_get_value(entry);
            Logger.Log("Property Name = " + name + " Value = " + value);
            entry = UdevDispatcher.udev_list_entry_get_next(entry);
        }
    }

    /// <summary>
    /// Walks the device's tag list and logs each tag name.
    /// </summary>
    private static void LogTags(IntPtr device)
    {
        IntPtr entry = UdevDispatcher.udev_device_get_tags_list_entry(device);
        while (entry != IntPtr.Zero)
        {
            string name = UdevDispatcher.udev_list_entry_get_name(entry);
            Logger.Log("Tag Name = " + name);
            entry = UdevDispatcher.udev_list_entry_get_next(entry);
        }
    }

    /// <summary>
    /// Logs the name of each sysattr the device exposes, without reading its value.
    /// </summary>
    private static void LogSysattrs(IntPtr device)
    {
        IntPtr entry = UdevDispatcher.udev_device_get_sysattr_list_entry(device);
        while (entry != IntPtr.Zero)
        {
            string name = UdevDispatcher.udev_list_entry_get_name(entry);
            Logger.Log("Sysattr = " + name);
            entry = UdevDispatcher.udev_list_entry_get_next(entry);
        }
    }

    /// <summary>
    /// Logs each devlink path of the device.
    /// </summary>
    private static void LogDevlinks(IntPtr device)
    {
        IntPtr entry = UdevDispatcher.udev_device_get_devlinks_list_entry(device);
        while (entry != IntPtr.Zero)
        {
            string name = UdevDispatcher.udev_list_entry_get_name(entry);
            Logger.Log("Devlink = " + name);
            entry = UdevDispatcher.udev_list_entry_get_next(entry);
        }
    }

    private void HandleEvent(DeviceEventKey deviceEvent)
    {
    }

    /// <summary>
    /// stopRequested is checked only between iterations, so stopping can take one poll plus up to
    /// 250 ms.
    /// </summary>
    private void MonitorThreadLoop()
    {
        while (!stopRequested)
        {
            PollMonitor(monitorFd, monitorHandle);
            Thread.Sleep(PollIntervalMs);
        }
    }

    /// <summary>
    /// Holds the pendingEvents lock for the whole batch, so DrainEventQueue waits while events are
    /// read. Each ready event is read in one pass. The loop ends when select fails, when the fd is
    /// no longer ready after select has rewritten the set, or when no device is received.
    /// </summary>
    private void PollMonitor(int fd, IntPtr monitor)
    {
        lock (pendingEvents)
        {
            LinuxInputNative.FdZero(fdSet);
            LinuxInputNative.FdSet(fd, fdSet);
            while (LinuxInputNative.Select(fd + 1, (IntPtr)fdSet, IntPtr.Zero, IntPtr.Zero, (IntPtr)timeout) >= 0)
            {
                if (!LinuxInputNative.FdIsSet(fd, fdSet))
                {
                    break;
                }
                IntPtr device = UdevDispatcher.udev_monitor_receive_device(monitor);
                if (device == IntPtr.Zero)
                {
                    break;
                }
                // Devnode, subsystem, devtype and action are copied into the key before the device
                // handle is released below.
                DeviceEventKey deviceEvent = new DeviceEventKey(UdevDispatcher.udev_device_get_devnode(device), UdevDispatcher.udev_device_get_subsystem(device), UdevDispatcher.udev_device_get_devtype(device), UdevDispatcher.udev_device_get_action(device));
                pendingEvents.Enqueue(deviceEvent);
                UdevDispatcher.udev_device_unref(device);
            }
        }
    }

    /// <summary>
    /// waitForExit spins until the thread's loop has returned; without it, the method only raises
    /// the flag.
    /// </summary>
    private void StopMonitorThread(bool waitForExit)
    {
        if (monitorThread == null)
        {
            return;
        }
        stopRequested = true;
        if (waitForExit)
        {
            while (monitorThread.IsAlive)
            {
            }
        }
    }

    public void Dispose()
    {
        // The finalizer is suppressed because an explicit Dispose has already released everything.
        ReleaseResources(true);
        GC.SuppressFinalize(this);
    }

    ~InputDeviceMonitor()
    {
        ReleaseResources(false);
    }

    /// <summary>
    /// Managed devices are disposed only on an explicit Dispose; the finalizer path still stops the
    /// thread and releases the monitor and udev handles.
    /// </summary>
    protected virtual void ReleaseResources(bool disposing)
    {
        if (!disposed)
        {
            if (disposing)
            {
                for (int i = 0; i < devices.Count; i++)
                {
                    if (devices[i] != null)
                    {
                        devices[i].Dispose();
                    }
                }
                devices.Clear();
            }
            // The thread is stopped before the monitor is released, so PollMonitor cannot use a
            // freed monitor handle.
            StopMonitorThread(true);
            if (monitorHandle != IntPtr.Zero)
            {
                UdevDispatcher.udev_monitor_unref(monitorHandle);
            }
            if (udevHandle != IntPtr.Zero)
            {
                UdevDispatcher.udev_unref(udevHandle);
            }
            // Set last, so a second call does nothing.
            disposed = true;
        }
    }
}
