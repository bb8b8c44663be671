/*
 * Keeps a list of the joysticks reported by an input source, turns their raw axes, buttons and
 * hats into mapped values, and hands those values out by input manager id. The constructor builds
 * the source and subscribes to its device-change event, and Initialize creates the registry and
 * runs the first scan. Device events only raise a flag. The next Update rebuilds the controller
 * list from that flag, then pumps the source and refreshes each controller's cached values, which
 * UpdateControllerData copies out later. On each rebuild, ids are carried over from the previous
 * list, then from the registry, before fresh ones are handed out. Connect and disconnect events
 * are then raised by comparing hardware guids between the old and new lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Rewired;
using Rewired.Data;
using Rewired.Data.Mapping;
using Rewired.Interfaces;
using Rewired.Utils;

internal partial class JoystickInputManager : PlatformInputManager {
    /// <summary>
    /// Set to this instance in the constructor and returned by primaryInputManager.
    /// </summary>
    private PlatformInputManager _primaryInputManager;
    private IInputSource _inputSource;
    /// <summary>
    /// Replaced by a new list on every refresh and holds only non-null controllers, so its Count
    /// equals _joystickCount. After AssignIds it is sorted by inputManagerId.
    /// </summary>
    private List<JoystickController> _joysticks;
    private int _joystickCount;
    private JoystickRegistry _registry;
    /// <summary>
    /// Raised by device events and cleared in HandleDeviceChanges, so the list is rebuilt inside
    /// Update rather than inside the event callback.
    /// </summary>
    private bool _devicesChanged;

    private readonly bool _handleJoysticks;
    private readonly bool _handleUnifiedMouse;
    private readonly bool _handleUnifiedKeyboard;
    /// <summary>
    /// Looks up the hardware map for a controller's hardware info. It is passed to every
    /// JoystickController, which calls it in LoadHardwareMap.
    /// </summary>
    private readonly System.Func<BridgedControllerHWInfo, HardwareJoystickMap_InputManager> _getHardwareJoystickMap;
    /// <summary>
    /// Called only for controllers that got no ids from the previous list or the registry.
    /// </summary>
    private readonly System.Func<int> _getNewJoystickId;

    /// <summary>
    /// Built once, so GetInputDataUpdateDelegate returns the same delegate instance on every call.
    /// </summary>
    private Action<int, ControllerDataUpdater> _inputDataUpdateDelegate;

    public JoystickInputManager(ConfigVars configVars, Func<BridgedControllerHWInfo, HardwareJoystickMap_InputManager> getHardwareJoystickMap_InputManager, Func<int> getNewJoystickId, bool handleJoysticks, bool handleUnifiedMouse, bool handleUnifiedKeyboard, bool useCustomDrivers) {
        // If any step fails, OnDestroy releases what was built so far before the exception is
        // rethrown. OnDestroy checks _joysticks and _inputSource for null, which lets it run on a
        // half-built object.
        try {
            _getHardwareJoystickMap = getHardwareJoystickMap_InputManager;
            _getNewJoystickId = getNewJoystickId;
            _handleJoysticks = handleJoysticks;
            _handleUnifiedMouse = handleUnifiedMouse;
            _handleUnifiedKeyboard = handleUnifiedKeyboard;
            _primaryInputManager = this;
            _inputSource = new DeviceInputSource(configVars.updateLoop, handleJoysticks, handleUnifiedMouse, handleUnifiedKeyboard, useCustomDrivers);
            _inputDataUpdateDelegate = UpdateControllerData;
            // Subscribed last, so the handler only runs once every field is set.
            _inputSource.DeviceChangedEvent += new Action(OnDeviceChanged);
        } catch (Exception ex) {
            OnDestroy();
            throw ex;
        }
    }

    [CustomObfuscation(rename = false)]
    public override int deviceCount => _joystickCount;

    [CustomObfuscation(rename = false)]
    public override PlatformInputManager primaryInputManager => _primaryInputManager;

    [CustomObfuscation(rename = false)]
    public override IInputSource inputSource => _inputSource;

    [CustomObfuscation(rename = false)]
    public override InputSource inputSourceType => InputSource.Linux;

    [CustomObfuscation(rename = false)]
    public override void Initialize() {
        // When joysticks are not handled, _registry stays null. Every path that uses it
        // (RefreshJoysticks and HandleDeviceChanges) is reached only under this same flag.
        if (_handleJoysticks) {
            _registry = new JoystickRegistry();
            RefreshJoysticks();
        }
    }

    [CustomObfuscation(rename = false)]
    public override void Update(UpdateLoopType updateLoop) {
        // The source is pumped even when joysticks are not handled, so the unified mouse and
        // keyboard flags it was built with still get updates.
        _inputSource?.Update();
        if (_handleJoysticks) {
            // The list is rebuilt before the devices are pumped and read. That way the controllers
            // read in this pass are the current set. The order after that is fixed: the source
            // updates its devices, the controllers read them, then the source is told the pass is
            // done.
            if (_devicesChanged) {
                HandleDeviceChanges();
            }
            _inputSource?.UpdateDevices(updateLoop);
            UpdateJoysticks();
            _inputSource?.UpdateFinished();
        }
    }

    [CustomObfuscation(rename = false)]
    public override void OnDestroy() {
        // Unacquires each device that a controller still holds, skipping null entries, then
        // disposes the source.
        if (_joysticks != null) {
            int c = _joysticks.Count;
            for (int i = 0; i < c; i++) {
                if (_joysticks[i] == null) {
                    continue;
                }
                InputDevice joystick = _joysticks[i].device;
                if (joystick == null) {
                    continue;
                }
                joystick.Unacquire();
            }
        }
        _inputSource?.Dispose();
    }

    [CustomObfuscation(rename = false)]
    public override Action<int, ControllerDataUpdater> GetInputDataUpdateDelegate() {
        return _inputDataUpdateDelegate;
    }

    [CustomObfuscation(rename = false)]
    public override void UpdateControllerData(int inputManagerId, ControllerDataUpdater data) {
        // With joysticks not handled, the caller's data object is left untouched.
        if (!_handleJoysticks) {
            return;
        }
        // Linear search by inputManagerId. The first match fills the data and returns. An unknown
        // id leaves the data unchanged.
        for (int i = 0; i < _joystickCount; i++) {
            if (_joysticks[i].inputManagerId != inputManagerId) {
                continue;
            }
            _joysticks[i].FillData(data);
            return;
        }
    }

    [CustomObfuscation(rename = false)]
    public override void SystemDeviceConnected() {
        // Only raises the flag. The list is rescanned on the next Update, while the event below
        // fires at once.
        if (_handleJoysticks) {
            _devicesChanged = true;
        }
        _SystemDeviceConnectedEvent?.Invoke();
    }

    [CustomObfuscation(rename = false)]
    public override void SystemDeviceDisconnected() {
        if (_handleJoysticks) {
            _devicesChanged = true;
        }
        _SystemDeviceDisconnectedEvent?.Invoke();
    }

    [CustomObfuscation(rename = false)]
    public override void SetUnityJoystickId(int joystickId, int unityJoystickId) {
    }

    [CustomObfuscation(rename = false)]
    public override IUnifiedMouseSource GetUnifiedMouseSource() {
        return null;
    }

    [CustomObfuscation(rename = false)]
    public override IUnifiedKeyboardSource GetUnifiedKeyboardSource() {
        return null;
    }

    /// <summary>
    /// One per device found in a refresh. It caches mapped axis and button values, which Update
    /// refreshes and FillData copies out. It has two ids, both -1 until AssignIds sets them.
    /// rewiredId comes from _getNewJoystickId or is carried over. inputManagerId is the smallest
    /// slot number free in the list.
    /// </summary>
    private class JoystickController : IInputManagerJoystick, IInputManagerJoystickPublic {
        private int _rewiredId;
        private int _inputManagerId;
        public Guid controllerTypeGuid;
        public string mapControllerName;
        public InputDevice device;
        public ControllerKind controllerKind;
        public string instanceName;
        public string productName;
        public string systemDeviceName;
        public int productId;
        public int versionNumber;
        public Guid hardwareGuid;
        public PidVid pidVid;
        public Guid stableGuid;
        public int sortIndex;
        public int axisCount;
        public int buttonCount;
        public int hardwareAxisCount;
        public int hardwareButtonCount;
        public int hardwareHatCount;
        public bool isBluetooth;
        public bool supportsVibration;
        public int vibrationMotorCount;
        /// <summary>
        /// Sized in SetupFromHardware from the hardware map's axis and button counts, which define
        /// the signature that FillData checks.
        /// </summary>
        private float[] _axisValues;
        private bool[] _buttonValues;
        private HardwareJoystickMap_InputManager _hardwareMap;
        private Func<BridgedControllerHWInfo, HardwareJoystickMap_InputManager> _getHardwareJoystickMap;
        private bool _isUnknownController;
        /// <summary>
        /// Latches to true the first time the device reports changed input. CopyFrom carries it
        /// across refreshes.
        /// </summary>
        private bool _hasReceivedInput;
        private Controller.Extension _extension;

        [CustomObfuscation(rename = false)]
        public int rewiredId {
            get { return _rewiredId; }
            set { _rewiredId = value; }
        }

        [CustomObfuscation(rename = false)]
        public int inputManagerId {
            get { return _inputManagerId; }
            set { _inputManagerId = value; }
        }

        [CustomObfuscation(rename = false)]
        public string name {
            get {
                // A map name of "Unknown Controller" falls back to the device's product name.
                if (mapControllerName != "Unknown Controller") {
                    return mapControllerName;
                }
                return productName;
            }
        }

        [CustomObfuscation(rename = false)]
        public long? systemId {
            get {
                // Reports null while no inputManagerId has been assigned (the field is still -1).
                if (_inputManagerId < 0) {
                    return null;
                }
                return _inputManagerId;
            }
        }

        [CustomObfuscation(rename = false)]
        public int unityId {
            // Always 0, since SetUnityJoystickId on the owning manager stores nothing.
            get { return 0; }
        }

        [CustomObfuscation(rename = false)]
        public Guid instanceGuid {
            get { return hardwareGuid; }
        }

        [CustomObfuscation(rename = false)]
        public Guid persistentGuid {
            // Returns the same value as instanceGuid, the device's hardware guid. stableGuid is a
            // separate value, used only for identity matching.
            get { return instanceGuid; }
        }

        [CustomObfuscation(rename = false)]
        public Controller.Extension extension {
            get { return _extension; }
            set { _extension = value; }
        }

        [CustomObfuscation(rename = false)]
        public void SetVibration(float amount, int motorIndex) {
            device.SetVibration(motorIndex, amount, false);
        }

        [CustomObfuscation(rename = false)]
        public void StopVibration() {
            device.StopVibration();
        }

        /// <summary>
        /// Both ids start at -1, which is what AssignIds and the match passes test to find
        /// controllers that still need ids.
        /// </summary>
        public JoystickController(Func<BridgedControllerHWInfo, HardwareJoystickMap_InputManager> getHardwareJoystickMap_InputManager) {
            _getHardwareJoystickMap = getHardwareJoystickMap_InputManager;
            _inputManagerId = -1;
            _rewiredId = -1;
        }

        /// <summary>
        /// Needs device and the hardware fields already set, as RefreshJoysticks does. stableGuid
        /// hashes the system device name plus the product guid, so the same model under the same
        /// name hashes the same across reconnects even if its instance guid changes. The counts
        /// below are provisional, e.g. 10 buttons and 1 hat give 10 + 1*8 = 18 buttons.
        /// LoadHardwareMap then replaces them with the map's counts.
        /// </summary>
        public void SetupFromHardware() {
            stableGuid = MiscTools.CreateGuidHashSHA1(systemDeviceName + pidVid.ToProductGuid());
            axisCount = hardwareAxisCount;
            buttonCount = hardwareButtonCount + (hardwareHatCount * 8);
            LoadHardwareMap();
            controllerTypeGuid = _hardwareMap.hardwareMapIdentifier.guid;
            mapControllerName = _hardwareMap.controllerName;
            // An empty controller type guid marks the controller as unknown, which makes
            // CreateUnknownControllerHats return synthetic hats.
            _isUnknownController = controllerTypeGuid == Guid.Empty;
            _axisValues = new float[axisCount];
            _buttonValues = new bool[buttonCount];
            // Primes the cached values so they hold real readings before the first FillData.
            Update();
        }

        /// <summary>
        /// Carries ids, cached values and the input flag over from the previous controller for the
        /// same device, so its state continues across a refresh. Only the overlapping range is
        /// copied when sizes differ: 12 new buttons against 10 old copies the first 10 and leaves
        /// the rest false.
        /// </summary>
        public void CopyFrom(JoystickController c) {
            if (c == null) {
                return;
            }
            _inputManagerId = c._inputManagerId;
            _rewiredId = c._rewiredId;
            for (int i = 0; i < MathTools.Min(_buttonValues.Length, c._buttonValues.Length); i++) {
                _buttonValues[i] = c._buttonValues[i];
            }
            for (int i = 0; i < MathTools.Min(_axisValues.Length, c._axisValues.Length); i++) {
                _axisValues[i] = c._axisValues[i];
            }
            _hasReceivedInput = c._hasReceivedInput;
        }

        [CustomObfuscation(rename = false)]
        public void Update() {
            UpdateAxes();
            UpdateButtons();
            // The flag is only ever set here, never cleared.
            if (!_hasReceivedInput && device.HasChangedInput) {
                _hasReceivedInput = true;
            }
        }

        [CustomObfuscation(rename = false)]
        public void FillData(ControllerDataUpdater dataUpdater) {
            // The caller's data object must have the same axis and button counts as this
            // controller, otherwise it throws.
            if (axisCount != dataUpdater.axisCount || buttonCount != dataUpdater.buttonCount) {
                throw new Exception("This controller signature does not match the data object!");
            }
            for (int i = 0; i < axisCount; i++) {
                dataUpdater.axisValues[i] = _axisValues[i];
            }
            for (int i = 0; i < buttonCount; i++) {
                dataUpdater.buttonValues[i] = _buttonValues[i];
            }
            // Only raises the caller's flag, never lowers it, so input seen from any source stays
            // recorded.
            if (_hasReceivedInput && !dataUpdater.hasReceivedInput) {
                dataUpdater.hasReceivedInput = true;
            }
        }

        /// <summary>
        /// Scores how likely c is the same device: 2 is a strong match, 1 a weak match, 0 none. A
        /// shared rewiredId is strong before the counts are even compared. Otherwise axis, button
        /// and hat counts must all be equal. Then an equal hardware guid scores 2 and an equal
        /// stable guid scores 1.
        /// </summary>
        public int CompareIdentity(JoystickController c) {
            if (c._rewiredId == _rewiredId) {
                return 2;
            }
            if (hardwareAxisCount != c.hardwareAxisCount) {
                return 0;
            }
            if (hardwareButtonCount != c.hardwareButtonCount) {
                return 0;
            }
            if (hardwareHatCount != c.hardwareHatCount) {
                return 0;
            }
            if (c.hardwareGuid == hardwareGuid) {
                return 2;
            }
            if (c.stableGuid == stableGuid) {
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Used only for the map lookup in LoadHardwareMap, which runs before the map exists.
        /// ToBridgedController needs the map.
        /// </summary>
        private BridgedControllerHWInfo ToHardwareInfo() {
            BridgedControllerHWInfo bridgedControllerHWInfo = new BridgedControllerHWInfo();
            FillInfo(bridgedControllerHWInfo);
            return bridgedControllerHWInfo;
        }

        [CustomObfuscation(rename = false)]
        public BridgedController ToBridgedController() {
            BridgedController bridgedController = new BridgedController();
            FillInfo(bridgedController);
            return bridgedController;
        }

        [CustomObfuscation(rename = false)]
        public ControllerDisconnectedEventArgs ToControllerDisconnectedEventArgs() {
            return new ControllerDisconnectedEventArgs(_rewiredId);
        }

        /// <summary>
        /// Reads only Linux maps; for any other platform the cache keeps its old values. The map's
        /// i-th axis writes _axisValues[i], so the map's axis order defines the output order.
        /// </summary>
        private void UpdateAxes() {
            if (axisCount <= 0) {
                return;
            }
            InputPlatform platform = _hardwareMap.map.platform;
            if (platform != InputPlatform.Linux) {
                return;
            }
            HardwareJoystickMap.Platform_Linux_Base linuxMap = (HardwareJoystickMap.Platform_Linux_Base)_hardwareMap.map;
            HardwareJoystickMap.Platform_Linux_Base.Axis[] axes_orig = linuxMap.Axes_orig;
            if (axes_orig == null) {
                return;
            }
            for (int i = 0; i < axes_orig.Length; i++) {
                UpdateAxis(axes_orig[i], i);
            }
        }

        /// <summary>
        /// Same scheme as UpdateAxes: the map's i-th button writes _buttonValues[i].
        /// </summary>
        private void UpdateButtons() {
            if (buttonCount <= 0) {
                return;
            }
            InputPlatform platform = _hardwareMap.map.platform;
            if (platform != InputPlatform.Linux) {
                return;
            }
            HardwareJoystickMap.Platform_Linux_Base linuxMap = (HardwareJoystickMap.Platform_Linux_Base)_hardwareMap.map;
            HardwareJoystickMap.Platform_Linux_Base.Button[] buttons_orig = linuxMap.Buttons_orig;
            if (buttons_orig == null) {
                return;
            }
            for (int i = 0; i < buttons_orig.Length; i++) {
                UpdateButton(buttons_orig[i], i);
            }
        }

        private void UpdateAxis(HardwareJoystickMap.Platform_Linux_Base.Axis platformAxis, int axisIndex) {
            // Throws when the map lists more axes than this controller's axisCount.
            if (axisIndex >= axisCount) {
                throw new Exception("Number of axes in hardware map does not match number of axes found in controller!");
            }
            _axisValues[axisIndex] = GetMappedAxisValue(platformAxis);
        }

        private void UpdateButton(HardwareJoystickMap.Platform_Linux_Base.Button platformButton, int buttonIndex) {
            // Throws when the map lists more buttons than this controller's buttonCount.
            if (buttonIndex >= buttonCount) {
                throw new Exception("Number of buttons in hardware map does not match number of buttons found in controller!");
            }
            _buttonValues[buttonIndex] = GetMappedButtonValue(platformButton);
        }

        /// <summary>
        /// Handles three source kinds. A button gives +1 or -1 by its contribution pole when
        /// pressed, else 0. A hat gives its direction value, filtered by range and optionally
        /// inverted. An axis returns the raw reading. Any other kind, or an index outside the
        /// device's counts or the fixed caps, gives 0.
        /// </summary>
        private float GetMappedAxisValue(HardwareJoystickMap.Platform_Linux_Base.Axis platformAxis) {
            if (platformAxis.sourceType == HardwareElementSourceTypeWithHat.Button) {
                int sourceButton = platformAxis.sourceButton;
                if (sourceButton < 0 || sourceButton >= hardwareButtonCount || sourceButton >= 256) {
                    return 0f;
                }
                bool pressed = device.GetButtonValue(sourceButton);
                if (!pressed) {
                    return 0f;
                }
                return (platformAxis.buttonAxisContribution == Pole.Positive) ? 1f : (-1f);
            }
            if (platformAxis.sourceType == HardwareElementSourceTypeWithHat.Hat) {
                int sourceHat = platformAxis.sourceHat;
                if (sourceHat < 0 || sourceHat >= hardwareHatCount || sourceHat >= 4) {
                    return 0f;
                }
                int hatValue = device.GetHatValue(sourceHat);
                // A negative hat value means no direction is held, so the axis reads 0.
                if (hatValue < 0) {
                    return 0f;
                }
                float value;
                if (platformAxis.sourceHatDirection == AxisDirection.Horizontal) {
                    value = GetHatAxisValue(hatValue, AxisDirection.Horizontal);
                } else {
                    value = GetHatAxisValue(hatValue, AxisDirection.Vertical);
                }
                // A half-range mapping drops the other half. For example, a hat held down reads -1
                // vertically, so a Positive range returns 0, and a Negative range keeps it.
                if (platformAxis.sourceHatRange != Rewired.AxisRange.Full) {
                    if (platformAxis.sourceHatRange == Rewired.AxisRange.Positive) {
                        if (value < 0f) {
                            return 0f;
                        }
                    } else if (value > 0f) {
                        return 0f;
                    }
                }
                // Inversion is applied only in this hat branch. The button and axis branches
                // return unchanged values.
                if (platformAxis.invert) {
                    value *= -1f;
                }
                return value;
            }
            if (platformAxis.sourceType == HardwareElementSourceTypeWithHat.Axis) {
                int sourceAxis = platformAxis.sourceAxis;
                if (sourceAxis < 0 || sourceAxis >= hardwareAxisCount || sourceAxis >= 56) {
                    return 0f;
                }
                return device.GetAxisValue(sourceAxis);
            }
            return 0f;
        }

        /// <summary>
        /// Checks run in order: suppression first, then the multi-button combination, then the
        /// single source button. Hat sources test one of eight directions, and axis sources need
        /// the reading past the dead zone on the chosen side.
        /// </summary>
        private bool GetMappedButtonValue(HardwareJoystickMap.Platform_Linux_Base.Button platformButton) {
            if (platformButton.sourceType == HardwareElementSourceTypeWithHat.Button) {
                if (platformButton.ignoreIfButtonsActive) {
                    // The mapped button is forced off whenever any of the listed buttons is down.
                    for (int i = 0; i < platformButton.ignoreIfButtonsActiveButtons.Length; i++) {
                        if (device.GetButtonValue(platformButton.ignoreIfButtonsActiveButtons[i])) {
                            return false;
                        }
                    }
                }
                if (platformButton.requireMultipleButtons) {
                    // Only set inside the loop, so an empty required list returns false.
                    bool allPressed = false;
                    for (int i = 0; i < platformButton.requiredButtons.Length; i++) {
                        if (!device.GetButtonValue(platformButton.requiredButtons[i])) {
                            return false;
                        }
                        allPressed = true;
                    }
                    return allPressed;
                }
                int sourceButton = platformButton.sourceButton;
                if (sourceButton < 0 || sourceButton >= hardwareButtonCount || sourceButton >= 256) {
                    return false;
                }
                return device.GetButtonValue(sourceButton);
            }
            if (platformButton.sourceType == HardwareElementSourceTypeWithHat.Hat) {
                int sourceHat = platformButton.sourceHat;
                if (sourceHat < 0 || sourceHat >= hardwareHatCount || sourceHat >= 4) {
                    return false;
                }
                // The eight directions pass index 0 (Up) through 7 (UpLeft), going clockwise.
                // IsHatDirectionActive turns that index into a center value 4500 apart from its
                // neighbors.
                switch (platformButton.sourceHatDirection) {
                case HatDirection.Up:
                    return IsHatDirectionActive(device.GetHatValue(sourceHat), 0, platformButton.sourceHatType);
                case HatDirection.UpRight:
                    return IsHatDirectionActive(device.GetHatValue(sourceHat), 1, platformButton.sourceHatType);
                case HatDirection.Right:
                    return IsHatDirectionActive(device.GetHatValue(sourceHat), 2, platformButton.sourceHatType);
                case HatDirection.DownRight:
                    return IsHatDirectionActive(device.GetHatValue(sourceHat), 3, platformButton.sourceHatType);
                case HatDirection.Down:
                    return IsHatDirectionActive(device.GetHatValue(sourceHat), 4, platformButton.sourceHatType);
                case HatDirection.DownLeft:
                    return IsHatDirectionActive(device.GetHatValue(sourceHat), 5, platformButton.sourceHatType);
                case HatDirection.Left:
                    return IsHatDirectionActive(device.GetHatValue(sourceHat), 6, platformButton.sourceHatType);
                case HatDirection.UpLeft:
                    return IsHatDirectionActive(device.GetHatValue(sourceHat), 7, platformButton.sourceHatType);
                default:
                    return false;
                }
            }
            if (platformButton.sourceType == HardwareElementSourceTypeWithHat.Axis) {
                int sourceAxis = platformButton.sourceAxis;
                if (sourceAxis < 0 || sourceAxis >= hardwareAxisCount || sourceAxis >= 56) {
                    return false;
                }
                float axisValue = device.GetAxisValue(sourceAxis);
                // The dead zone is inclusive. With 0.2, a reading of 0.2 is off and 0.25 is on.
                if (MathTools.Abs(axisValue) <= platformButton.axisDeadZone) {
                    return false;
                }
                // The sign must match the pole. A reading of -0.5 is off for Positive and on for
                // Negative. Exactly 0 never reaches here, because the dead zone check returns
                // first.
                if (platformButton.sourceAxisPole == Pole.Positive) {
                    if (axisValue < 0f) {
                        return false;
                    }
                } else if (axisValue > 0f) {
                    return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Hat values form a full turn of 36000 units, and direction n centers on 4500*n. An
        /// eight-way hat must equal that center exactly. Any other type accepts values strictly
        /// within 9000 of the center. Four-way Right (center 9000) accepts 4500 through 13500 but
        /// not 0 or 18000. For Up, values above 27000 are shifted down by 36000, so 31500 becomes
        /// -4500 and counts as Up.
        /// </summary>
        private bool IsHatDirectionActive(int incomingHatValue, int testHat, HatType type) {
            if (incomingHatValue < 0) {
                return false;
            }
            // For unknown controllers, the helper may reject the direction outright or replace
            // type through its ref argument before the test below.
            if (_hardwareMap.isUnknownController && !InputTools.HandleForced4WayHatsOnUnknownControllers(testHat, ref type)) {
                return false;
            }
            int center = 4500 * testHat;
            if (type == HatType.EightWay && incomingHatValue != center) {
                return false;
            }
            int wrapAbove;
            int tolerance;
            if (type != HatType.EightWay) {
                wrapAbove = 27000;
                tolerance = 9000;
            } else {
                wrapAbove = 31500;
                tolerance = 4500;
            }
            if (testHat == 0 && incomingHatValue > wrapAbove) {
                incomingHatValue -= 36000;
            }
            if (incomingHatValue >= center + tolerance) {
                return false;
            }
            if (incomingHatValue <= center - tolerance) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Vertical gives +1 for the upper half (below 9000 or above 27000) and -1 for values
        /// strictly between 9000 and 27000. It gives 0 at exactly 9000 or 27000, pure right or
        /// left. Horizontal gives +1 for values strictly between 0 and 18000 and -1 above 18000. It
        /// gives 0 at 0 or 18000, pure up or down. Negative values, meaning nothing held, give 0.
        /// </summary>
        private float GetHatAxisValue(int currentHat, AxisDirection hatDirection) {
            if (currentHat < 0) {
                return 0f;
            }
            if (hatDirection == AxisDirection.Vertical) {
                if (currentHat > 27000 || currentHat < 9000) {
                    return 1f;
                }
                if (currentHat < 27000 && currentHat > 9000) {
                    return -1f;
                }
                return 0f;
            }
            if (currentHat > 0 && currentHat < 18000) {
                return 1f;
            }
            if (currentHat > 18000) {
                return -1f;
            }
            return 0f;
        }

        private ControlDeviceType ToControlDeviceType(ControllerKind deviceType) {
            if (deviceType == ControllerKind.Hotas) {
                return ControlDeviceType.HOTAS;
            }
            if (deviceType == ControllerKind.Joystick) {
                return ControlDeviceType.Joystick;
            }
            if (deviceType == ControllerKind.Wheel) {
                return ControlDeviceType.Wheel;
            }
            if (deviceType == ControllerKind.Gamepad) {
                return ControlDeviceType.Gamepad;
            }
            return ControlDeviceType.Unspecified;
        }

        /// <summary>
        /// Replaces the provisional counts with the map's counts. With useSystemName, the map's
        /// controllerName is overwritten on the returned map object. Whitespace runs collapse to
        /// one space and the ends are trimmed, so "  Pad   X " becomes "Pad X". A name left empty
        /// after trimming keeps the map's own name.
        /// </summary>
        private void LoadHardwareMap() {
            _hardwareMap = _getHardwareJoystickMap(ToHardwareInfo());
            if (_hardwareMap == null) {
                Logger.LogError("Default hardware map not found!");
                return;
            }
            if (_hardwareMap.useSystemName && !string.IsNullOrEmpty(systemDeviceName)) {
                string name = Regex.Replace(systemDeviceName, "\\s+", " ");
                name = name.Trim();
                if (!string.IsNullOrEmpty(name)) {
                    _hardwareMap.controllerName = name;
                }
            }
            axisCount = _hardwareMap.axisCount;
            buttonCount = _hardwareMap.buttonCount;
        }

        private string CreateHardwareIdentifier() {
            // The five parts are joined with no separator before formatting, so the identifier
            // changes if any of them changes.
            return InputTools.FormatHardwareIdentifierString(string.Format("{0}{1}{2}{3}{4}", ReInput.currentPlatform.ToString(), device.InputSource, productName, productId, pidVid.ToProductGuid()));
        }

        private void FillInfo(BridgedControllerHWInfo bridgedControllerHWInfo) {
            bridgedControllerHWInfo.inputManagerSource = InputSource.Linux;
            bridgedControllerHWInfo.inputSource = device.InputSource;
            bridgedControllerHWInfo.deviceType = ToControlDeviceType(controllerKind);
            bridgedControllerHWInfo.hardwareIdentifier = CreateHardwareIdentifier();
            bridgedControllerHWInfo.hardwareAxisCount = hardwareAxisCount;
            bridgedControllerHWInfo.hardwareButtonCount = hardwareButtonCount;
            bridgedControllerHWInfo.hardwareHatCount = hardwareHatCount;
            bridgedControllerHWInfo.hw_productId = productId;
            bridgedControllerHWInfo.hw_pidVid = pidVid;
            bridgedControllerHWInfo.hw_isBluetoothDevice = isBluetooth;
            // The system device name fills both the Bluetooth name and the system name fields.
            bridgedControllerHWInfo.hw_bluetoothDeviceName = systemDeviceName;
            bridgedControllerHWInfo.hw_productName = productName;
            bridgedControllerHWInfo.hw_systemDeviceName = systemDeviceName;
            bridgedControllerHWInfo.hw_supportsVibration = supportsVibration;
            bridgedControllerHWInfo.hw_localVibrationMotorCount = vibrationMotorCount;
            bridgedControllerHWInfo.hw_deviceGuid = hardwareGuid;
        }

        private void FillInfo(BridgedController bridgedController) {
            // The cast picks the base-type overload. Without it, this call would resolve to this
            // same method and recurse.
            FillInfo((BridgedControllerHWInfo)bridgedController);
            bridgedController.gameHardwareMap = _hardwareMap.ToGameHardwareControllerMap();
            bridgedController.sourceJoystick = this;
            bridgedController.instanceName = instanceName;
            bridgedController.productName = productName;
            bridgedController.axisCount = axisCount;
            bridgedController.buttonCount = buttonCount;
            bridgedController.unknownControllerHats = CreateUnknownControllerHats();
            bridgedController.controllerTypeGuid = controllerTypeGuid;
            bridgedController.controllerExtension = extension;
        }

        private void ClearValues() {
            for (int i = 0; i < axisCount; i++) {
                _axisValues[i] = 0f;
            }
            for (int j = 0; j < buttonCount; j++) {
                _buttonValues[j] = false;
            }
        }

        /// <summary>
        /// Only unknown controllers get synthetic hats: two of them, each backed by 8 consecutive
        /// button indices. Hat 0 uses buttons 128 to 135 and hat 1 uses 136 to 143.
        /// </summary>
        private UnknownControllerHat[] CreateUnknownControllerHats() {
            if (!_isUnknownController) {
                return null;
            }
            UnknownControllerHat[] hats = new UnknownControllerHat[2];
            for (int i = 0; i < 2; i++) {
                int firstButton = 128 + i * 8;
                UnknownControllerHat.HatButtons hatButtons = new UnknownControllerHat.HatButtons(new[] {
                    firstButton,
                    firstButton+1,
                    firstButton+2,
                    firstButton+3,
                    firstButton+4,
                    firstButton+5,
                    firstButton+6,
                    firstButton+7,
                });
                hats[i] = new UnknownControllerHat(hatButtons);
            }
            return hats;
        }

        /// <summary>
        /// Ascending order by inputManagerId, used for the final order of the list.
        /// </summary>
        public static int CompareByInputManagerId(JoystickController c, JoystickController d) {
            if (c._inputManagerId < d._inputManagerId) {
                return -1;
            }
            if (c._inputManagerId > d._inputManagerId) {
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Ascending order by the system joystick id stored in sortIndex.
        /// </summary>
        public static int CompareBySortIndex(JoystickController c, JoystickController d) {
            if (c.sortIndex < d.sortIndex) {
                return -1;
            }
            if (c.sortIndex > d.sortIndex) {
                return 1;
            }
            return 0;
        }
    }

    private void RefreshJoysticks() {
        RefreshJoysticks(GetSystemJoysticks());
    }

    /// <summary>
    /// Builds a fresh controller for each non-null device and assigns ids, keeping old ones where a
    /// match is found. It then raises an info event for each controller. Last come disconnect
    /// events for old guids now missing, then connect events for new guids. On the first call the
    /// previous list is null, so every controller is reported as connected and none as
    /// disconnected.
    /// </summary>
    private void RefreshJoysticks(IList<InputDevice> currentJoysticks) {
        List<JoystickController> previousJoysticks = _joysticks;
        int previousCount = _joystickCount;
        _joysticks = new List<JoystickController>();
        int count = currentJoysticks.Count;
        int added = 0;
        for (int i = 0; i < count; i++) {
            if (currentJoysticks[i] == null) {
                continue;
            }
            InputDevice joystick = currentJoysticks[i];
            JoystickController item = new JoystickController(_getHardwareJoystickMap);
            item.device = joystick;
            item.hardwareGuid = joystick.InstanceGuid;
            item.instanceName = joystick.ProductName;
            item.productName = joystick.ProductName;
            item.systemDeviceName = joystick.DeviceName;
            item.pidVid = joystick.VendorProductId;
            item.productId = joystick.ProductId;
            item.versionNumber = joystick.Version;
            item.controllerKind = joystick.Kind;
            item.sortIndex = joystick.JoystickId;
            item.hardwareAxisCount = joystick.AxisCount;
            item.hardwareButtonCount = joystick.ButtonCount;
            item.hardwareHatCount = joystick.HatCount;
            item.isBluetooth = joystick.IsBluetooth;
            item.supportsVibration = joystick.SupportsRumble;
            item.vibrationMotorCount = joystick.VibrationMotorCount;
            item.@extension = joystick.ControllerExtension;
            // Acquired before SetupFromHardware, whose final Update reads the device.
            joystick.Acquire();
            item.device = joystick;
            item.SetupFromHardware();
            _joysticks.Add(item);
            added++;
        }
        _joystickCount = added;
        // Reorders _joysticks, so the info events below follow inputManagerId order.
        AssignIds(previousCount, added, previousJoysticks, _joysticks);
        for (int k = 0; k < added; k++) {
            _UpdateControllerInfoEvent?.Invoke(new UpdateControllerInfoEventArgs(_joysticks[k]));
        }
        // Disconnects are raised before connects, so listeners see removals first.
        FireChangeEvents(previousJoysticks, _joysticks, false);
        FireChangeEvents(_joysticks, previousJoysticks, true);
    }

    private void UpdateJoysticks() {
        for (int i = 0; i < _joystickCount; i++) {
            _joysticks[i]?.Update();
        }
    }

    private bool IsDeviceAttached(InputDeviceBase c) {
        try {
            // Any exception from the device counts as detached.
            return c.IsAttached();
        } catch {
            return false;
        }
    }

    private IList<InputDevice> GetSystemJoysticks() {
        return _inputSource.GetJoysticks<InputDevice>();
    }

    /// <summary>
    /// Sorts by system order first, so matches and fresh ids follow that order. Then it runs these
    /// passes: strong matches to the previous list, weak matches to it, registry instance guids,
    /// registry stable guids, and fresh ids for whatever is left. Each pass touches only
    /// controllers still at -1. Example: pads A(0) and B(1) were present, A is unplugged and C is
    /// new. B keeps 1 from the previous list, and C gets the free slot 0.
    /// </summary>
    private void AssignIds(int previousCount, int newCount, List<JoystickController> previousList, List<JoystickController> newList) {
        if (newCount > 0) {
            newList.Sort(JoystickController.CompareBySortIndex);
        }
        bool hasBoth = previousCount > 0 && newCount > 0;
        if (hasBoth) {
            MatchPreviousJoysticks(newCount, newList, previousCount, previousList, JoystickRegistry.GuidMatchKind.InstanceGuid);
            MatchPreviousJoysticks(newCount, newList, previousCount, previousList, JoystickRegistry.GuidMatchKind.PersistentGuid);
        }
        MatchRegistryRecords(newCount, newList, JoystickRegistry.GuidMatchKind.InstanceGuid);
        MatchRegistryRecords(newCount, newList, JoystickRegistry.GuidMatchKind.PersistentGuid);
        for (int i = 0; i < newCount; i++) {
            JoystickController joystick = newList[i];
            if (joystick == null || joystick.inputManagerId >= 0) {
                continue;
            }
            joystick.inputManagerId = GetFreeInputManagerId(newList);
            joystick.rewiredId = _getNewJoystickId();
            _registry.AddOrUpdate(joystick);
        }
        newList.Sort(JoystickController.CompareByInputManagerId);
    }

    /// <summary>
    /// Clears the given id on every other entry, leaving the entry at skipIndex as its only holder.
    /// </summary>
    private void ResetInputManagerId(List<JoystickController> list, int skipIndex, int inputManagerId) {
        int count = list.Count;
        for (int i = 0; i < count; i++) {
            if (i == skipIndex || list[i] == null) {
                continue;
            }
            if (list[i].inputManagerId == inputManagerId) {
                list[i].inputManagerId = -1;
            }
        }
    }

    private bool IsInputManagerIdFree(List<JoystickController> list, int joystickId) {
        int count = list.Count;
        for (int i = 0; i < count; i++) {
            if (list[i] != null && list[i].inputManagerId == joystickId) {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Returns the smallest non-negative id no entry holds. Scanning up to Count inclusive always
    /// finds one, since Count entries can use at most Count ids. For used ids {0, 1, 3} it returns
    /// 2.
    /// </summary>
    private int GetFreeInputManagerId(List<JoystickController> list) {
        int i;
        for (i = 0; i <= list.Count; i++) {
            bool free = true;
            int count = list.Count;
            int j = 0;
            while (j < count) {
                if (list[j] != null && list[j].inputManagerId == i) {
                    free = false;
                    break;
                }
                j++;
            }
            if (free) {
                break;
            }
        }
        return i;
    }

    private bool ContainsRewiredId(List<JoystickController> list, int rewiredId) {
        if (list == null) {
            return false;
        }
        for (int i = 0; i < list.Count; i++) {
            if (list[i].rewiredId == rewiredId) {
                return true;
            }
        }
        return false;
    }

    private void MatchPreviousJoysticks(int newCount, List<JoystickController> newList, int previousCount, List<JoystickController> previousList, JoystickRegistry.GuidMatchKind mode) {
        // Instance mode accepts only strong matches (2). Persistent mode also accepts a
        // stable-guid match (1).
        int threshold = (mode != JoystickRegistry.GuidMatchKind.InstanceGuid) ? 1 : 2;
        for (int i = 0; i < newCount; i++) {
            JoystickController joystick = newList[i];
            if (joystick == null || joystick.inputManagerId >= 0) {
                continue;
            }
            for (int k = 0; k < previousCount; k++) {
                JoystickController previous = previousList[k];
                if (previous == null) {
                    continue;
                }
                // A previous controller whose rewiredId is already held in the new list is
                // skipped, so its ids are not given to a second controller.
                if (ContainsRewiredId(newList, previous.rewiredId)) {
                    continue;
                }
                if (joystick.CompareIdentity(previous) >= threshold) {
                    joystick.CopyFrom(previous);
                    _registry.AddOrUpdate(joystick);
                }
            }
        }
    }

    /// <summary>
    /// For each controller still without an id, takes the first registry record that matches by the
    /// given kind, has an assigned inputManagerId, and whose rewiredId is not held in the list. If
    /// that record's slot is taken now, it gets the smallest free slot instead, and the record is
    /// updated to it.
    /// </summary>
    private void MatchRegistryRecords(int count, List<JoystickController> list, JoystickRegistry.GuidMatchKind mode) {
        for (int i = 0; i < count; i++) {
            JoystickController joystick = list[i];
            if (joystick == null) {
                continue;
            }
            if (joystick.inputManagerId >= 0) {
                continue;
            }
            JoystickRegistry.JoystickRecord record = null;
            foreach (JoystickRegistry.JoystickRecord item in _registry.FindRecords(joystick, mode)) {
                if (ContainsRewiredId(list, item.rewiredId)) {
                    continue;
                }
                if (item.inputManagerId < 0) {
                    continue;
                }
                record = item;
                break;
            }
            if (record == null) {
                continue;
            }
            int id = record.inputManagerId;
            if (!IsInputManagerIdFree(list, id)) {
                id = GetFreeInputManagerId(list);
                record.inputManagerId = id;
            }
            joystick.inputManagerId = id;
            joystick.rewiredId = record.rewiredId;
            _registry.AddOrUpdate(joystick);
        }
    }

    /// <summary>
    /// Rebuilds only when the set of guids has changed. The flag is cleared either way, so a scan
    /// that finds no change waits for the next device event.
    /// </summary>
    private void HandleDeviceChanges() {
        IList<InputDevice> joysticks = GetSystemJoysticks();
        if (HasDeviceListChanged(joysticks)) {
            RefreshJoysticks(joysticks);
        }
        _devicesChanged = false;
    }

    /// <summary>
    /// Compares the two lists by guid in both directions: a device not yet tracked, or a tracked
    /// guid no longer reported. The same guids in a different order count as no change.
    /// </summary>
    private bool HasDeviceListChanged(IList<InputDevice> joysticks) {
        int count = joysticks.Count;
        for (int i = 0; i < count; i++) {
            if (joysticks[i] != null && !ContainsJoystick(joysticks[i].InstanceGuid)) {
                return true;
            }
        }
        int count2 = _joysticks.Count;
        for (int j = 0; j < count2; j++) {
            if (_joysticks[j] == null) {
                continue;
            }
            if (!ContainsDevice(joysticks, _joysticks[j].hardwareGuid)) {
                return true;
            }
        }
        return false;
    }

    private bool ContainsJoystick(Guid joystickGuid) {
        int count = _joysticks.Count;
        for (int i = 0; i < count; i++) {
            if (_joysticks[i] != null && _joysticks[i].hardwareGuid == joystickGuid) {
                return true;
            }
        }
        return false;
    }

    private bool ContainsDevice(IList<InputDevice> joysticks, Guid joystickGuid) {
        int count = joysticks.Count;
        for (int i = 0; i < count; i++) {
            if (joysticks[i] != null && joysticks[i].InstanceGuid == joystickGuid) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Raises an event for each controller in list whose hardware guid is absent from list2.
    /// connect chooses a connect event (true) or a disconnect event (false); a null list2 makes
    /// every entry count as new or gone.
    /// </summary>
    private void FireChangeEvents(List<JoystickController> list, List<JoystickController> list2, bool connect) {
        if (list == null) {
            return;
        }
        int count = list.Count;
        int count2 = ((list2 == null) ? 0 : list2.Count);
        for (int i = 0; i < count; i++) {
            JoystickController joystick = list[i];
            if (joystick == null) {
                continue;
            }
            bool found = false;
            if (list2 != null) {
                for (int j = 0; j < count2; j++) {
                    JoystickController other = list2[j];
                    if (other != null && joystick.hardwareGuid == other.hardwareGuid) {
                        found = true;
                        break;
                    }
                }
            }
            if (!found) {
                FireChangeEvent(joystick, connect);
            }
        }
    }

    /// <summary>
    /// A connect event carries the full bridged controller, including its map. A disconnect carries
    /// only the rewiredId.
    /// </summary>
    private void FireChangeEvent(JoystickController joystick, bool connect) {
        if (connect) {
            _DeviceConnectedEvent?.Invoke(joystick.ToBridgedController());
        } else {
            _DeviceDisconnectedEvent?.Invoke(joystick.ToControllerDisconnectedEventArgs());
        }
    }

    /// <summary>
    /// Sets the flag, then goes through SystemDeviceConnected. Any device change, removals
    /// included, therefore raises the connected event.
    /// </summary>
    private void OnDeviceChanged() {
        if (_handleJoysticks) {
            _devicesChanged = true;
        }
        SystemDeviceConnected();
    }
}
