/*
 * Drives the Rewired joystick backend against virtual evdev devices and checks discovery, input
 * mapping, resync after dropped events, hot plug and rumble. The constructor installs VirtualInput
 * into the assembly that holds JoystickInputManager, clears its devices and zeroes both Unity
 * clocks. A test adds device specs, mostly built by Gamepad and then altered, and only then
 * initializes ReInput so discovery finds them. Frames advances the clocks and updates Rewired, and
 * FramesUntil also sleeps so events from the monitor thread can arrive. Dispose shuts ReInput
 * down, and parallel test runs are disabled because all of this state is static.
 */
using System.Collections.Generic;
using System.Threading;
using LinuxInputDevice;
using Rewired;
using Rewired.Data;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The Linux joystick backend as Rewired runs it, on virtual evdev devices.
/// </summary>
public class LinuxBackendTests : System.IDisposable {
    /// <summary>
    /// Linux evdev event codes for the keys and axes the virtual devices declare. The two hat codes
    /// have the range -1..1 and count as one hardware hat rather than as two axes.
    /// </summary>
    const int BtnSouth = 304, BtnEast = 305, BtnStart = 315, AbsX = 0, AbsY = 1, AbsRx = 3, AbsRy = 4, AbsHat0X = 16, AbsHat0Y = 17, RelX = 0, RelWheel = 8;
    /// <summary>
    /// Connect and disconnect events collected by the handlers that Start attaches. Hot-plug tests
    /// count them to know when a change has been taken in.
    /// </summary>
    readonly List<ControllerStatusChangedEventArgs> connected = new List<ControllerStatusChangedEventArgs>();
    readonly List<ControllerStatusChangedEventArgs> disconnected = new List<ControllerStatusChangedEventArgs>();

    /// <summary>
    /// Each test must start from a reset VirtualInput and from clocks at zero, because Frames only
    /// ever adds to the clocks.
    /// </summary>
    public LinuxBackendTests() {
        VirtualInput.Install(typeof(JoystickInputManager).Assembly);
        VirtualInput.Reset();
        UnityEngine.Time.unscaledTime = 0f;
        UnityEngine.Time.realtimeSinceStartup = 0f;
    }

    /// <summary>
    /// Shuts Rewired down and removes the virtual devices, so the next test, which never runs in
    /// parallel with this one, finds no controllers.
    /// </summary>
    public void Dispose() {
        ReInput.Shutdown();
        VirtualInput.Reset();
    }

    /// <summary>
    /// Builds a pad with three buttons, four stick axes, a hat pair and a relative wheel. With
    /// rumble set to false it builds the same pad without force feedback, which the vibration test
    /// uses as the device that cannot rumble.
    /// </summary>
    internal static VirtualDeviceSpec Gamepad(bool rumble = true) {
        return new VirtualDeviceSpec {
            Name = "Test Pad", Vendor = 0x045e, Product = 0x028e,
            UsbManufacturer = "Maker", UsbProduct = "Pad", UsbSerial = "42",
            Keys = new[] { BtnSouth, BtnEast, BtnStart },
            Axes = new[] {
                new AbsAxis(AbsX, -32768, 32767), new AbsAxis(AbsY, -32768, 32767),
                new AbsAxis(AbsRx, -32768, 32767), new AbsAxis(AbsRy, -32768, 32767),
                new AbsAxis(AbsHat0X, -1, 1), new AbsAxis(AbsHat0Y, -1, 1)
            },
            RelAxes = new[] { RelWheel },
            Rumble = rumble
        };
    }

    /// <summary>
    /// ReInput is initialized after the devices are added so discovery sees them. The handlers are
    /// attached afterwards, so the lists hold only changes that happen after initialization.
    /// </summary>
    void Start() {
        ReInput.Initialize(new UserData());
        ReInput.ControllerConnectedEvent += connected.Add;
        ReInput.ControllerDisconnectedEvent += disconnected.Add;
    }

    /// <summary>
    /// Every frame adds 1/60 s to both the unscaled and the realtime clock before ReInput.Update.
    /// Timed behaviour therefore steps in fixed amounts; for example 70 frames come to about 1.17
    /// s, which gets past the one-second hat mute.
    /// </summary>
    static void Frames(int count) {
        for (int i = 0; i < count; i++) {
            UnityEngine.Time.unscaledTime += 1f / 60f;
            UnityEngine.Time.realtimeSinceStartup += 1f / 60f;
            ReInput.Update();
        }
    }

    /// <summary>Runs frames in real time until the monitor thread's udev events are taken in.</summary>
    static void FramesUntil(System.Func<bool> condition) {
        // Polls at most 300 times with a 10 ms sleep each time, roughly three seconds of wall
        // time. The final assert fails the test if the condition never becomes true.
        for (int i = 0; i < 300 && !condition(); i++) {
            Thread.Sleep(10);
            Frames(1);
        }
        Assert.True(condition());
    }

    /// <summary>
    /// Asserts that there is exactly one joystick and returns it.
    /// </summary>
    static Joystick Only() {
        Assert.Single(ReInput.controllers.Joysticks);
        return ReInput.controllers.Joysticks[0];
    }

    /// <summary>
    /// One pad that supports rumble must come out as joystick id 0, system id 0, with its name,
    /// vendor and product taken from the spec.
    /// </summary>
    [Fact]
    public void DiscoveryFindsTheGamepadWithItsCountsNameAndIds() {
        VirtualInput.Add(Gamepad());
        ReInput.Initialize(new UserData());
        Joystick pad = Only();
        Assert.Equal("Test Pad", pad.name);
        Assert.Equal(0, pad.id);
        Assert.Equal(0L, pad.systemId);
        Assert.Equal(0x045e, pad.vendorId);
        Assert.Equal(0x028e, pad.productId);
        // The four stick axes plus the relative wheel make five hardware axes, and the two hat
        // codes make one hat.
        Assert.Equal(5, pad.hardwareAxisCount);
        Assert.Equal(3, pad.hardwareButtonCount);
        Assert.Equal(1, pad.hardwareHatCount);
        Assert.True(pad.supportsVibration);
        // The generic map adds a horizontal and a vertical axis for the hat.
        Assert.Equal(7, pad.axisCount);
    }

    /// <summary>
    /// Only the device with a js node and the device with the recognized vendor/product pair are
    /// expected, in the order they were added. The plain device has neither, and the locked one
    /// cannot be opened.
    /// </summary>
    [Fact]
    public void DiscoveryAcceptsJsNodesAndKnownIdsAndLeavesOutOthersAndUnopenableNodes() {
        // Clearing JoystickProperty shows that a js node alone is enough for the device to be
        // accepted.
        VirtualDeviceSpec js = Gamepad(); js.JoystickProperty = false; js.JsNode = true; js.Name = "Js";
        // This device has no joystick property, stick axes or gamepad buttons, so only its ids can
        // get it accepted.
        VirtualDeviceSpec known = new VirtualDeviceSpec { Name = "Known", JoystickProperty = false, Vendor = 0x046d, Product = 0xc626, RelAxes = new[] { RelX }, Keys = new[] { 256 } };
        VirtualDeviceSpec plain = Gamepad(); plain.JoystickProperty = false; plain.Name = "Plain";
        VirtualDeviceSpec locked = Gamepad(); locked.Unopenable = true; locked.Name = "Locked";
        foreach (VirtualDeviceSpec spec in new[] { js, known, plain, locked }) VirtualInput.Add(spec);
        Start();
        Assert.Equal(new[] { "Js", "Known" }, new List<Joystick>(ReInput.controllers.Joysticks).ConvertAll(j => j.name));
    }

    [Fact]
    public void InputReachesRewiredThroughTheHardwareMap() {
        int dev = VirtualInput.Add(Gamepad());
        Start();
        Frames(70); // hats ignore input for their first second
        Joystick pad = Only();
        // All six events are queued before one frame, so a single update must take in the whole
        // batch.
        VirtualInput.Key(dev, BtnEast, true);
        VirtualInput.Abs(dev, AbsX, 32767);
        VirtualInput.Abs(dev, AbsY, -32768);
        VirtualInput.Abs(dev, AbsHat0X, 1);
        VirtualInput.Abs(dev, AbsHat0Y, -1);
        VirtualInput.Rel(dev, RelWheel, 3);
        Frames(1);
        Assert.False(pad.GetButton(0));
        Assert.True(pad.GetButton(1));
        // Full scale +32767 reads exactly 1 and -32768 reads exactly -1, while Rx, which was never
        // moved, reads 0.
        Assert.Equal(1f, pad.GetAxis(0));
        Assert.Equal(-1f, pad.GetAxis(1));
        Assert.Equal(0f, pad.GetAxis(2));
        Assert.Equal(3f, pad.GetAxis(4)); // an ordinary relative axis reports its raw count
        Assert.Equal(1f, pad.GetAxis(5)); // hat right
        Assert.Equal(1f, pad.GetAxis(6)); // hat up
        // The up-right hat position is reported as the single button 129, while its neighbours 128
        // and 130 stay off.
        Assert.Equal(new[] { false, true, false }, new[] { pad.GetButton(128), pad.GetButton(129), pad.GetButton(130) });
        // Returning the stick and releasing the key bring both back to rest on the very next
        // frame.
        VirtualInput.Abs(dev, AbsX, 0);
        VirtualInput.Key(dev, BtnEast, false);
        Frames(1);
        Assert.Equal(0f, pad.GetAxis(0));
        Assert.False(pad.GetButton(1));
    }

    [Fact]
    public void DroppedEventsReReadTheWholeState() {
        int dev = VirtualInput.Add(Gamepad());
        Start();
        Frames(70);
        // With the last argument false, these changes are not seen after a frame, as the next
        // assert shows.
        VirtualInput.Key(dev, BtnStart, true, false);
        VirtualInput.Abs(dev, AbsRx, -32768, false);
        VirtualInput.Abs(dev, AbsHat0Y, 1, false);
        Frames(1);
        Assert.False(Only().GetButton(2));
        // Only the dropped-events report makes the backend re-read the whole device state: the
        // start button, Rx at -1 and the hat at down.
        VirtualInput.Dropped(dev);
        Frames(1);
        Assert.True(Only().GetButton(2));
        Assert.Equal(-1f, Only().GetAxis(2));
        Assert.True(Only().GetButton(128 + 4)); // hat down
    }

    [Fact]
    public void AnAbsoluteAndARelativeAxisMayShareTheirCode() {
        // Relative X and absolute X both use code 0. They must land on separate axes: absolute X
        // on axis 0, and relative X, which replaces the wheel, on axis 4.
        VirtualDeviceSpec spec = Gamepad(); spec.RelAxes = new[] { RelX };
        int dev = VirtualInput.Add(spec);
        Start();
        VirtualInput.Abs(dev, AbsX, 32767);
        VirtualInput.Rel(dev, RelX, 2);
        Frames(1);
        Assert.Equal(1f, Only().GetAxis(0));
        Assert.Equal(2f, Only().GetAxis(4));
    }

    [Fact]
    public void SpecialDeviceRelativeAxesAreScaledAndReturnToRestAfterTheirTimeout() {
        // This device uses the vendor/product pair that discovery also accepts. Its relative X is
        // scaled rather than raw: 175 counts read 0.5, so 350 counts would be full scale.
        int dev = VirtualInput.Add(new VirtualDeviceSpec { Name = "Six Axis", Vendor = 0x046d, Product = 0xc626, RelAxes = new[] { RelX }, Keys = new[] { 256 } });
        Start();
        VirtualInput.Rel(dev, RelX, 175);
        Frames(1);
        Assert.Equal(0.5f, Only().GetAxis(0));
        // With no new motion, ten frames (about 0.17 s) are enough for the axis to go back to 0.
        Frames(10);
        Assert.Equal(0f, Only().GetAxis(0));
    }

    [Fact]
    public void HotPlugGivesConnectAndDisconnectAndTheSameIdsBack() {
        // The second pad is removed and then re-added from the same spec. It must get back the
        // Rewired id and systemId it had before.
        VirtualInput.Add(Gamepad());
        int dev = VirtualInput.Add(Gamepad(false));
        Start();
        Assert.Equal(2, ReInput.controllers.joystickCount);
        Joystick second = ReInput.controllers.Joysticks[1];
        VirtualInput.Remove(dev);
        // The disconnect event names the removed joystick, and one joystick is left.
        FramesUntil(() => disconnected.Count == 1);
        Assert.Equal(second.id, disconnected[0].controllerId);
        Assert.Equal(1, ReInput.controllers.joystickCount);
        VirtualInput.Add(Gamepad(false));
        FramesUntil(() => connected.Count == 1);
        Joystick back = ReInput.controllers.Joysticks[1];
        Assert.Equal(second.id, back.id);
        Assert.Equal(second.systemId, back.systemId);
        Assert.Equal(ControllerType.Joystick, connected[0].controllerType);
    }

    [Fact]
    public void VibrationUploadsAndPlaysARumbleEffectOnlyWhereSupported() {
        int pad = VirtualInput.Add(Gamepad());
        int plain = VirtualInput.Add(Gamepad(false));
        Start();
        // Sets motor 0 to half on both joysticks. The pad without rumble must receive no upload at
        // all.
        foreach (Joystick joystick in ReInput.controllers.Joysticks) joystick.SetVibration(0, 0.5f);
        Frames(1);
        RumbleState rumble = VirtualInput.Rumble(pad);
        Assert.Equal(1, rumble.Uploads);
        Assert.Equal(0x50, rumble.Type);
        // Motor 0 drives the strong magnitude, and 0.5 gives 32767, which is half of 65535
        // truncated. The weak magnitude stays 0.
        Assert.Equal(32767, rumble.Strong);
        Assert.Equal(0, rumble.Weak);
        Assert.True(rumble.Playing);
        Assert.Equal(0, VirtualInput.Rumble(plain).Uploads);
        // Stopping causes a second upload with the strong magnitude at 0, so the upload count
        // reaches 2.
        ReInput.controllers.Joysticks[0].StopVibration();
        Frames(1);
        Assert.Equal(0, VirtualInput.Rumble(pad).Strong);
        Assert.Equal(2, VirtualInput.Rumble(pad).Uploads);
    }
}
