// Stand-in for Rewired's internal API that a platform input backend implements and calls:
// the platform input manager base, input sources, joystick bridging, hardware maps, button loop
// state, native buffers and the small tools the backend uses.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Rewired.Config;
using Rewired.Data;
using Rewired.Data.Mapping;
using Rewired.Interfaces;

namespace Rewired {
    public enum UpdateLoopType { Update, FixedUpdate, OnGUI }
    public enum InputSource { Unity = 0, Linux = 7 }
    public enum Platform { Unknown, Linux }
    public enum ControlDeviceType { Unspecified, Joystick, Gamepad, Wheel, HOTAS }
    public enum AxisRange { Full, Positive, Negative }
    public enum AxisDirection { Horizontal, Vertical }
    public enum Pole { Positive, Negative }
    public enum HatType { FourWay, EightWay }
    public enum HatDirection { Up, UpRight, Right, DownRight, Down, DownLeft, Left, UpLeft }

    [AttributeUsage(AttributeTargets.All)]
    public class CustomObfuscationAttribute : Attribute {
        public bool rename = true;
    }

    public static class Logger {
        /// <summary>
        /// Messages go to the process console here, while Rewired logs through Unity's Debug log.
        /// </summary>
        public static void Log(string message) { Console.WriteLine(message); }
        public static void LogError(string message) { Console.Error.WriteLine(message); }
    }

    /// <summary>A USB product and vendor id pair.</summary>
    public struct PidVid {
        public readonly ushort productId, vendorId;
        public PidVid(ushort productId, ushort vendorId) { this.productId = productId; this.vendorId = vendorId; }
        public Guid ToProductGuid() { return new Guid(vendorId << 16 | productId, 0, 0, new byte[8]); }
    }

    /// <summary>Identity and counts of a joystick as the platform backend reports it.</summary>
    public class BridgedControllerHWInfo {
        public InputSource inputManagerSource, inputSource;
        public ControlDeviceType deviceType;
        public string hardwareIdentifier, hw_bluetoothDeviceName, hw_productName, hw_systemDeviceName;
        public int hardwareAxisCount, hardwareButtonCount, hardwareHatCount, hw_productId, hw_localVibrationMotorCount;
        public PidVid hw_pidVid;
        public bool hw_isBluetoothDevice, hw_supportsVibration;
        public Guid hw_deviceGuid;
    }

    public class BridgedController : BridgedControllerHWInfo {
        public HardwareJoystickMap_InputManager.GameMap gameHardwareMap;
        public IInputManagerJoystick sourceJoystick;
        public string instanceName, productName;
        public int axisCount, buttonCount;
        public UnknownControllerHat[] unknownControllerHats;
        public Guid controllerTypeGuid;
        public Controller.Extension controllerExtension;
    }

    public class UnknownControllerHat {
        public readonly HatButtons buttons;
        public UnknownControllerHat(HatButtons buttons) { this.buttons = buttons; }
        public class HatButtons {
            public readonly int[] buttonIds;
            public HatButtons(int[] buttonIds) { this.buttonIds = buttonIds; }
        }
    }

    public class ControllerDisconnectedEventArgs {
        public readonly int controllerId;
        public ControllerDisconnectedEventArgs(int controllerId) { this.controllerId = controllerId; }
    }

    public class UpdateControllerInfoEventArgs {
        public readonly IInputManagerJoystickPublic joystick;
        public UpdateControllerInfoEventArgs(IInputManagerJoystickPublic joystick) { this.joystick = joystick; }
    }

    /// <summary>The values of one joystick, filled by the platform backend's update delegate.</summary>
    public class ControllerDataUpdater {
        public readonly int axisCount, buttonCount;
        public readonly float[] axisValues;
        public readonly bool[] buttonValues;
        public bool hasReceivedInput;
        public ControllerDataUpdater(int axisCount, int buttonCount) {
            this.axisCount = axisCount; this.buttonCount = buttonCount;
            axisValues = new float[axisCount]; buttonValues = new bool[buttonCount];
        }
    }

    /// <summary>
    /// Base of a platform's input manager: Rewired creates it, asks it for hardware maps through
    /// the function it hands in, updates it each frame and reads joysticks through its delegate.
    /// </summary>
    public abstract class PlatformInputManager {
        protected Action<BridgedController> _DeviceConnectedEvent;
        protected Action<ControllerDisconnectedEventArgs> _DeviceDisconnectedEvent;
        protected Action<UpdateControllerInfoEventArgs> _UpdateControllerInfoEvent;
        protected Action _SystemDeviceConnectedEvent, _SystemDeviceDisconnectedEvent;
        public event Action<BridgedController> DeviceConnectedEvent { add { _DeviceConnectedEvent += value; } remove { _DeviceConnectedEvent -= value; } }
        public event Action<ControllerDisconnectedEventArgs> DeviceDisconnectedEvent { add { _DeviceDisconnectedEvent += value; } remove { _DeviceDisconnectedEvent -= value; } }
        public abstract int deviceCount { get; }
        public abstract PlatformInputManager primaryInputManager { get; }
        public abstract IInputSource inputSource { get; }
        public abstract InputSource inputSourceType { get; }
        public abstract void Initialize();
        public abstract void Update(UpdateLoopType updateLoop);
        public abstract void OnDestroy();
        public abstract Action<int, ControllerDataUpdater> GetInputDataUpdateDelegate();
        public abstract void UpdateControllerData(int inputManagerId, ControllerDataUpdater data);
        public abstract void SystemDeviceConnected();
        public abstract void SystemDeviceDisconnected();
        public abstract void SetUnityJoystickId(int joystickId, int unityJoystickId);
        public abstract IUnifiedMouseSource GetUnifiedMouseSource();
        public abstract IUnifiedKeyboardSource GetUnifiedKeyboardSource();
    }

    /// <summary>Pressed state of a set of buttons, kept separately for each update loop.</summary>
    public class ButtonLoopSet {
        private readonly ButtonLoop[] loops = new ButtonLoop[3];
        public ButtonLoop Current { get; private set; }
        public ButtonLoopSet(UpdateLoopSetting updateLoops, int buttonCount) {
            for (int i = 0; i < loops.Length; i++) loops[i] = new ButtonLoop(buttonCount);
            Current = loops[0];
        }
        public void SetUpdateLoop(UpdateLoopType updateLoop) { Current = loops[(int)updateLoop]; }
        public void SetValue(int index, bool value, double time) {
            foreach (ButtonLoop loop in loops) {
                loop.effectiveValue[index] = value;
                loop.wasTrueThisFrame[index] |= value;
            }
        }
        public class ButtonLoop {
            public readonly bool[] effectiveValue, wasTrueThisFrame;
            public ButtonLoop(int count) { effectiveValue = new bool[count]; wasTrueThisFrame = new bool[count]; }
            public void ClearWasTrueThisFrame() { Array.Clear(wasTrueThisFrame, 0, wasTrueThisFrame.Length); }
        }
    }
}

namespace Rewired.Config {
    [Flags] public enum UpdateLoopSetting { None = 0, Update = 1, FixedUpdate = 2, OnGUI = 4 }
}

namespace Rewired.Data {
    public class ConfigVars {
        public UpdateLoopSetting updateLoop = UpdateLoopSetting.Update;
        public bool force4WayHatsOnUnknownControllers;
    }
}

namespace Rewired.Interfaces {
    public interface IUnifiedMouseSource { }
    public interface IUnifiedKeyboardSource { }

    public interface IInputSource : IDisposable {
        event Action DeviceChangedEvent;
        void SystemDeviceConnected();
        void SystemDeviceDisconnected();
        void Update();
        void UpdateDevices(UpdateLoopType updateLoop);
        void UpdateFinished();
        IList<T> GetJoysticks<T>() where T : class;
    }

    public interface IInputManagerJoystickPublic {
        int rewiredId { get; }
        string name { get; }
        long? systemId { get; }
        Guid instanceGuid { get; }
    }

    public interface IInputManagerJoystick : IInputManagerJoystickPublic {
        int inputManagerId { get; set; }
        void SetVibration(float amount, int motorIndex);
        void StopVibration();
    }
}

namespace Rewired.Internal {
    /// <summary>
    /// Runs the platform input manager found in the loaded assemblies for ReInput.
    /// </summary>
    public class PlatformInputManagerHost {
        private readonly PlatformInputManager manager;
        private readonly Action<int, ControllerDataUpdater> readJoystick;
        private int nextJoystickId;
        public readonly List<Joystick> joysticks = new List<Joystick>();
        public event Action<Joystick> Connected;
        public event Action<Joystick> Disconnected;

        public PlatformInputManagerHost(ConfigVars configVars) {
            Type type = null;
            foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                foreach (Type t in SafeTypes(assembly))
                    if (!t.IsAbstract && typeof(PlatformInputManager).IsAssignableFrom(t)) type = t;
            if (type == null) return;
            Func<BridgedControllerHWInfo, HardwareJoystickMap_InputManager> getMap = HardwareJoystickMap_InputManager.CreateGeneric;
            Func<int> getNewJoystickId = () => nextJoystickId++;
            manager = (PlatformInputManager)Activator.CreateInstance(type, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null,
                new object[] { configVars, getMap, getNewJoystickId, true, false, false, false }, null);
            manager.DeviceConnectedEvent += OnConnected;
            manager.DeviceDisconnectedEvent += OnDisconnected;
            manager.Initialize();
            readJoystick = manager.GetInputDataUpdateDelegate();
        }

        private static Type[] SafeTypes(System.Reflection.Assembly assembly) {
            try { return assembly.GetTypes(); } catch (System.Reflection.ReflectionTypeLoadException e) { return Array.FindAll(e.Types, t => t != null); }
        }

        public void Update() {
            if (manager == null) return;
            manager.Update(UpdateLoopType.Update);
            foreach (Joystick joystick in joysticks) {
                Array.Copy(joystick.data.buttonValues, joystick.previousButtons, joystick.previousButtons.Length);
                readJoystick(joystick.source.inputManagerId, joystick.data);
            }
        }

        public void Destroy() {
            if (manager != null) manager.OnDestroy();
        }

        private void OnConnected(BridgedController controller) {
            Joystick joystick = new Joystick(controller);
            joysticks.Add(joystick);
            readJoystick?.Invoke(controller.sourceJoystick.inputManagerId, joystick.data);
            Connected?.Invoke(joystick);
        }

        private void OnDisconnected(ControllerDisconnectedEventArgs args) {
            Joystick joystick = joysticks.Find(j => j.id == args.controllerId);
            if (joystick == null) return;
            joysticks.Remove(joystick);
            Disconnected?.Invoke(joystick);
        }
    }
}

namespace Rewired.Data.Mapping {
    public enum InputPlatform { Unknown, Linux }
    public enum HardwareElementSourceTypeWithHat { None, Button, Axis, Hat }

    public class HardwareJoystickMap {
        public class Platform {
            public InputPlatform platform;
        }

        public class Platform_Linux_Base : Platform {
            public Axis[] Axes_orig;
            public Button[] Buttons_orig;

            public class Axis {
                public HardwareElementSourceTypeWithHat sourceType;
                public int sourceButton, sourceHat, sourceAxis;
                public Pole buttonAxisContribution;
                public AxisDirection sourceHatDirection;
                public AxisRange sourceHatRange;
                public bool invert;
            }

            public class Button {
                public HardwareElementSourceTypeWithHat sourceType;
                public bool ignoreIfButtonsActive, requireMultipleButtons;
                public int[] ignoreIfButtonsActiveButtons = new int[0], requiredButtons = new int[0];
                public int sourceButton, sourceHat, sourceAxis;
                public HatDirection sourceHatDirection;
                public HatType sourceHatType;
                public float axisDeadZone;
                public Pole sourceAxisPole;
            }
        }
    }

    /// <summary>
    /// The hardware map a platform manager reads its device through. Rewired has no map for the
    /// virtual devices, so it answers every request with the generic unknown-controller map.
    /// </summary>
    public class HardwareJoystickMap_InputManager {
        public const int HatButtonStart = 128, UnknownControllerHats = 2;
        public HardwareJoystickMap.Platform map;
        public string controllerName;
        public bool useSystemName, isUnknownController;
        public int axisCount, buttonCount;
        public Identifier hardwareMapIdentifier = new Identifier();

        public class Identifier { public Guid guid; }
        public class GameMap { public string controllerName; public int axisCount, buttonCount; }

        public GameMap ToGameHardwareControllerMap() {
            return new GameMap { controllerName = controllerName, axisCount = axisCount, buttonCount = buttonCount };
        }

        /// <summary>
        /// Device axes first, then a horizontal and a vertical axis per hat; device buttons from 0,
        /// and eight direction buttons per hat from 128 for the first two hats.
        /// </summary>
        public static HardwareJoystickMap_InputManager CreateGeneric(BridgedControllerHWInfo info) {
            var axes = new List<HardwareJoystickMap.Platform_Linux_Base.Axis>();
            for (int i = 0; i < info.hardwareAxisCount; i++)
                axes.Add(new HardwareJoystickMap.Platform_Linux_Base.Axis { sourceType = HardwareElementSourceTypeWithHat.Axis, sourceAxis = i });
            for (int h = 0; h < info.hardwareHatCount; h++)
                foreach (AxisDirection direction in new[] { AxisDirection.Horizontal, AxisDirection.Vertical })
                    axes.Add(new HardwareJoystickMap.Platform_Linux_Base.Axis { sourceType = HardwareElementSourceTypeWithHat.Hat, sourceHat = h, sourceHatDirection = direction });
            var buttons = new HardwareJoystickMap.Platform_Linux_Base.Button[HatButtonStart + UnknownControllerHats * 8];
            for (int i = 0; i < buttons.Length; i++) {
                var button = buttons[i] = new HardwareJoystickMap.Platform_Linux_Base.Button();
                if (i < info.hardwareButtonCount && i < HatButtonStart) {
                    button.sourceType = HardwareElementSourceTypeWithHat.Button;
                    button.sourceButton = i;
                } else if (i >= HatButtonStart && (i - HatButtonStart) / 8 < info.hardwareHatCount) {
                    button.sourceType = HardwareElementSourceTypeWithHat.Hat;
                    button.sourceHat = (i - HatButtonStart) / 8;
                    button.sourceHatDirection = (HatDirection)((i - HatButtonStart) % 8);
                    button.sourceHatType = HatType.EightWay;
                }
            }
            return new HardwareJoystickMap_InputManager {
                map = new HardwareJoystickMap.Platform_Linux_Base { platform = InputPlatform.Linux, Axes_orig = axes.ToArray(), Buttons_orig = buttons },
                controllerName = "Unknown Controller", isUnknownController = true,
                axisCount = axes.Count, buttonCount = buttons.Length
            };
        }
    }
}

namespace Rewired.Utils {
    public static class MathTools {
        public static float ValueInNewRange(float value, float oldMin, float oldMax, float newMin, float newMax) {
            if (oldMax == oldMin) return newMin;
            return (value - oldMin) / (oldMax - oldMin) * (newMax - newMin) + newMin;
        }
        public static int Min(int a, int b) { return Math.Min(a, b); }
        public static float Abs(float value) { return Math.Abs(value); }
        public static float Clamp01(float value) { return Math.Clamp(value, 0f, 1f); }
    }

    public static class MiscTools {
        public static Guid CreateGuidHashSHA1(string text) {
            byte[] hash = SHA1.HashData(Encoding.UTF8.GetBytes(text ?? string.Empty));
            return new Guid(hash.AsSpan(0, 16));
        }
    }

    public static class StringTools {
        /// <summary>Drops control characters and surrounding blanks from a name the device reports.</summary>
        public static string SanitizeDeviceString(string text) {
            return text == null ? null : Regex.Replace(text, @"\p{C}", string.Empty).Trim();
        }
    }

    public static class SystemInfo {
        public static bool is64Bit { get { return IntPtr.Size == 8; } }
    }

    public static class InputTools {
        public static string FormatHardwareIdentifierString(string text) {
            return Regex.Replace(text ?? string.Empty, @"\s+", string.Empty);
        }

        /// <summary>When 4-way hats are forced on unknown controllers, diagonals never fire.</summary>
        public static bool HandleForced4WayHatsOnUnknownControllers(int direction, ref HatType type) {
            if (!ReInput.UserData.ConfigVars.force4WayHatsOnUnknownControllers) return true;
            type = HatType.FourWay;
            return direction % 2 == 0;
        }
    }
}

namespace Rewired.Utils.Classes.Data {
    /// <summary>A zeroed block of unmanaged memory, freed when collected.</summary>
    public class NativeBuffer {
        private readonly IntPtr pointer;
        public readonly int Length;
        public NativeBuffer(int length) {
            Length = length;
            pointer = Marshal.AllocHGlobal(length);
            for (int i = 0; i < length; i++) Marshal.WriteByte(pointer, i, 0);
        }
        ~NativeBuffer() { Marshal.FreeHGlobal(pointer); }
        public byte this[int index] {
            get { return Marshal.ReadByte(pointer, index); }
            set { Marshal.WriteByte(pointer, index, value); }
        }
        public void Write(ushort value, int offset) { Marshal.WriteInt16(pointer, offset, (short)value); }
        public void Write(short value, int offset) { Marshal.WriteInt16(pointer, offset, value); }
        public void Write(int value, int offset) { Marshal.WriteInt32(pointer, offset, value); }
        public ushort ReadUShort(int offset) { return (ushort)Marshal.ReadInt16(pointer, offset); }
        public short ReadShort(int offset) { return Marshal.ReadInt16(pointer, offset); }
        public static implicit operator IntPtr(NativeBuffer buffer) { return buffer == null ? IntPtr.Zero : buffer.pointer; }
    }
}

namespace Rewired.HID {
    /// <summary>
    /// Devices that report relative axes but are read as absolute ones. The one listed here is a
    /// six-axis controller whose relative counts stay within +-350 and stop when it is let go.
    /// </summary>
    public static class SpecialDevices {
        private const ushort SixAxisVendor = 0x046d, SixAxisProduct = 0xc626;
        private static bool IsSixAxis(ushort vendorId, ushort productId) { return vendorId == SixAxisVendor && productId == SixAxisProduct; }
        public static bool IsSupportedSpecialDevice(ushort vendorId, ushort productId, string name) { return IsSixAxis(vendorId, productId); }
        public static bool RequiresRelativeToAbsoluteAxisConversion(ushort vendorId, ushort productId, string name) { return IsSixAxis(vendorId, productId); }
        public static float GetRelativeToAbsoluteAxisEventTimeout(ushort vendorId, ushort productId, string name) { return 0.1f; }
        public static void GetRelativeAxisRanges(ushort vendorId, ushort productId, out int min, out int max, out int zero) { min = -350; max = 350; zero = 0; }
    }
}

namespace Rewired.HID.Drivers {
    public class HIDDeviceDriver { }
}
