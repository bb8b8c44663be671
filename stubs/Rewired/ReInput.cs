// Stand-in for Rewired's public API: ReInput, controllers and joysticks. Initialization creates
// the platform input manager found in the loaded assemblies; each update runs it and reads every
// connected joystick's values through its update delegate.
using System;
using System.Collections.Generic;
using Rewired.Data;
using Rewired.Internal;

namespace Rewired {
    public enum ControllerType { Keyboard, Mouse, Joystick, Custom }

    public class ControllerStatusChangedEventArgs : EventArgs {
        public readonly string name;
        public readonly int controllerId;
        public readonly ControllerType controllerType;
        public ControllerStatusChangedEventArgs(string name, int controllerId, ControllerType controllerType) {
            this.name = name; this.controllerId = controllerId; this.controllerType = controllerType;
        }
    }

    public class Controller {
        public int id { get; protected set; }
        public string name { get; protected set; }
        public ControllerType type { get; protected set; }
        public class Extension { }
    }

    /// <summary>A connected joystick and the values its platform backend last reported.</summary>
    public class Joystick : Controller {
        internal readonly Interfaces.IInputManagerJoystick source;
        internal readonly ControllerDataUpdater data;
        internal bool[] previousButtons;
        public readonly int hardwareAxisCount, hardwareButtonCount, hardwareHatCount, vendorId, productId;
        public readonly bool supportsVibration;

        internal Joystick(BridgedController controller) {
            source = controller.sourceJoystick;
            id = source.rewiredId;
            name = source.name;
            type = ControllerType.Joystick;
            data = new ControllerDataUpdater(controller.axisCount, controller.buttonCount);
            previousButtons = new bool[controller.buttonCount];
            hardwareAxisCount = controller.hardwareAxisCount;
            hardwareButtonCount = controller.hardwareButtonCount;
            hardwareHatCount = controller.hardwareHatCount;
            vendorId = controller.hw_pidVid.vendorId;
            productId = controller.hw_pidVid.productId;
            supportsVibration = controller.hw_supportsVibration;
        }

        public long? systemId { get { return source.systemId; } }
        public int axisCount { get { return data.axisCount; } }
        public int buttonCount { get { return data.buttonCount; } }
        public float GetAxis(int index) { return data.axisValues[index]; }
        public bool GetButton(int index) { return data.buttonValues[index]; }
        public bool GetButtonDown(int index) { return data.buttonValues[index] && !previousButtons[index]; }
        public void SetVibration(int motorIndex, float motorLevel) { source.SetVibration(motorLevel, motorIndex); }
        public void StopVibration() { source.StopVibration(); }
    }

    public class ReInputTime {
        public float unscaledTime { get { return UnityEngine.Time.unscaledTime; } }
    }

    public class ControllerHelper {
        internal List<Joystick> joysticks = new List<Joystick>();
        public IList<Joystick> Joysticks { get { return joysticks.AsReadOnly(); } }
        public int joystickCount { get { return joysticks.Count; } }
    }

    public static class ReInput {
        private static PlatformInputManagerHost host;
        public static UserData UserData { get; private set; } = new UserData();
        public static ReInputTime time { get; } = new ReInputTime();
        public static double realTime { get { return UnityEngine.Time.realtimeSinceStartup; } }
        /// <summary>
        /// Always reports Linux in this stub, whatever the machine; Rewired reports the platform it
        /// is actually running on.
        /// </summary>
        public static Platform currentPlatform { get { return Platform.Linux; } }
        public static ControllerHelper controllers { get; private set; } = new ControllerHelper();
        public static PlayerHelper players { get; private set; }
        public static event Action<ControllerStatusChangedEventArgs> ControllerConnectedEvent;
        public static event Action<ControllerStatusChangedEventArgs> ControllerDisconnectedEvent;

        public static void Initialize(UserData userData) {
            Shutdown();
            UserData = userData;
            players = new PlayerHelper(userData);
            host = new PlatformInputManagerHost(userData.ConfigVars);
            controllers = new ControllerHelper { joysticks = host.joysticks };
            host.Connected += joystick => ControllerConnectedEvent?.Invoke(new ControllerStatusChangedEventArgs(joystick.name, joystick.id, ControllerType.Joystick));
            host.Disconnected += joystick => ControllerDisconnectedEvent?.Invoke(new ControllerStatusChangedEventArgs(joystick.name, joystick.id, ControllerType.Joystick));
        }

        public static void Update() {
            if (host != null) host.Update();
        }

        /// <summary>Destroys the platform input manager and forgets every listener.</summary>
        public static void Shutdown() {
            if (host != null) host.Destroy();
            host = null;
            ControllerConnectedEvent = null;
            ControllerDisconnectedEvent = null;
        }
    }
}

namespace Rewired.Data {
    public partial class UserData {
        public ConfigVars ConfigVars = new ConfigVars();
    }
}
