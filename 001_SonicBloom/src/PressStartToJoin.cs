using System.Collections.Generic;
using Rewired;
using UnityEngine;

/// <summary>
/// Assigns controllers to Rewired players when someone presses JoinGame. Every controller without
/// an owner sits with the system player.
/// </summary>
public class PressStartToJoin : MonoBehaviour {
    // tihs is a singleton class
    private static bool created = false;

    [SerializeField] private int rewiredPlayerIdCounter;
    [SerializeField] private List<int> assignedJoysticks;

    public int maxPlayers = 4;

    private void Awake() {
        // Only the first instance lives on across scene loads. Later copies destroy themselves,
        // but the rest of Awake still runs for them.
        if (!created) {
            DontDestroyOnLoad(gameObject);
            created = true;
        } else {
            Destroy(gameObject);
        }

        assignedJoysticks = new List<int>();

        ReInput.ControllerConnectedEvent += OnControllerConnected;
    }

    private void Start() {           
        AssignAllJoysticksToSystemPlayer(true);
    }

    private void OnDestroy() {
        ReInput.ControllerConnectedEvent -= OnControllerConnected;
    }

    /// <summary>
    ///  When the controller is connected, attach it to the system player
    /// </summary>
    /// <param name="args"></param>
    private void OnControllerConnected(ControllerStatusChangedEventArgs args) {
        if (args.controllerType != ControllerType.Joystick) return;
        // A joystick that is already owned by a player stays with that player on reconnect,
        // instead of going back to the system player.
        if (assignedJoysticks.Contains(args.controllerId)) return;
        ReInput.players.GetSystemPlayer().controllers.AddController<Joystick>(args.controllerId, true);
    }

    private void AssignAllJoysticksToSystemPlayer(bool removeFromOtherPlayers) {
        foreach (Joystick j in ReInput.controllers.Joysticks) {
            ReInput.players.GetSystemPlayer().controllers.AddController<Joystick>(j.id, removeFromOtherPlayers);
        }

        AssignKeyboardAndMouseToPlayer(ReInput.players.GetSystemPlayer());
    }

    private void Update() {
        if (ReInput.players.GetSystemPlayer().GetButtonDown("JoinGame")) {
            AssignNextPlayer();
        }
    }

    /// <summary>
    ///  Tries to gets the next available joystick from the system player,
    ///  then assigns it to the next available rewired player
    /// </summary>
    private void AssignNextPlayer() {
        // The counter is the player count, and each join takes the lowest free id, so ids run from
        // 0 to maxPlayers - 1.
        if (rewiredPlayerIdCounter >= maxPlayers) {
            Debug.Log("Max player limit already reached!");
            return;
        }

        int newPlayerId = GetNextGamePlayerId();

        Player newPlayer = ReInput.players.GetPlayer(newPlayerId);
        Player systemPlayer = ReInput.players.GetSystemPlayer();
        var joinGameCurrentInputSources = systemPlayer.GetCurrentInputSources("JoinGame");

        int joystickCount = ReInput.controllers.joystickCount;
        int systemPlayerJoystickCount = ReInput.players.GetPlayerIds(false).Length;

        // Only the first input source that pressed JoinGame is used. Any source that is not
        // keyboard, mouse or joystick throws.
        foreach (var inputSource in joinGameCurrentInputSources) {
            if (inputSource.controllerType == ControllerType.Keyboard || inputSource.controllerType == ControllerType.Mouse) {
                // assign keyboard and mouse to new player
                AssignKeyboardAndMouseToPlayer(newPlayer);

                // take keyboard/mouse away from system player
                ReInput.players.GetSystemPlayer().controllers.maps.SetMapsEnabled(false, ControllerType.Keyboard, "Assignment");
                ReInput.players.GetSystemPlayer().controllers.maps.SetMapsEnabled(false, ControllerType.Mouse, "Assignment");

                newPlayer.isPlaying = true;
                break;
            }
            if (inputSource.controllerType == ControllerType.Joystick) {
                AssignJoystickToPlayer(newPlayer, inputSource.controller as Joystick);
                newPlayer.isPlaying = true;
                break;
            }
            throw new System.NotImplementedException();
        }

        // Enable all keyboard maps and mouse map for the new player
        newPlayer.controllers.maps.SetMapsEnabled(true, "Default"); // enable all maps in "Default" category
        newPlayer.controllers.maps.SetMapsEnabled(true, "UI"); // enable all maps in "UI" category
    }

    /// <summary>
    /// Assigns keyboard and mouse to a player
    /// </summary>
    /// <param name="player"></param>
    private void AssignKeyboardAndMouseToPlayer(Player player) {
        player.controllers.hasMouse = true;
        player.controllers.hasKeyboard = true;
        player.controllers.maps.LoadMap(ControllerType.Keyboard, 0, "Default", "Default", true);
        player.controllers.maps.LoadMap(ControllerType.Keyboard, 0, "Default", "Default", true);
        player.controllers.maps.LoadMap(ControllerType.Keyboard, 0, "UI", "Default", true);
        player.controllers.maps.LoadMap(ControllerType.Mouse, 0, "Default", "Default", true);

        // don't allow auto-assignment of a joystick as it will pull from the system player.
        player.controllers.excludeFromControllerAutoAssignment = true;

        Debug.Log("Assigned Keyboard/Mouse to Player " + player.name);
    }

    /// <summary>
    /// Assigns joystick to player.
    /// </summary>
    /// <param name="player"></param>
    /// <param name="joystick"></param>
    private void AssignJoystickToPlayer(Player player, Joystick joystick) {
        player.controllers.AddController(joystick, true);
        assignedJoysticks.Add(joystick.id);

        Debug.Log("Assigned " + joystick.name + " to Player " + player.name);
    }

    /// <summary>
    ///  Clears all controllers from non-system players.
    /// </summary>
    public void ClearAllControllers() {
        foreach (Player player in ReInput.players.Players) player.controllers.hasKeyboard = player.controllers.hasMouse = false;
        AssignAllJoysticksToSystemPlayer(true);
        ReInput.players.GetSystemPlayer().controllers.maps.SetMapsEnabled(true, ControllerType.Keyboard, "Assignment");
        ReInput.players.GetSystemPlayer().controllers.maps.SetMapsEnabled(true, ControllerType.Mouse, "Assignment");
        assignedJoysticks = new List<int>();
        rewiredPlayerIdCounter = 0;
    }

    public void RemovePlayer(int playerId) {
        Player p = ReInput.players.GetPlayer(playerId);
        // Index 0 is read each time because AddController moves that joystick to the system
        // player.
        while (p.controllers.joystickCount > 0) {
            var joy = p.controllers.Joysticks[0];
            ReInput.players.GetSystemPlayer().controllers.AddController<Joystick>(joy.id, true);
            assignedJoysticks.Remove(joy.id);
        }

        if (p.controllers.hasKeyboard) {
            p.controllers.hasKeyboard = false;
            p.controllers.hasMouse = false;
        }

        ReInput.players.GetSystemPlayer().controllers.maps.SetMapsEnabled(true, ControllerType.Keyboard, "Assignment");
        ReInput.players.GetSystemPlayer().controllers.maps.SetMapsEnabled(true, ControllerType.Mouse, "Assignment");

        // The counter goes back to the number of players still holding a controller.
        rewiredPlayerIdCounter = System.Linq.Enumerable.Count(ReInput.players.Players, HoldsController);
        p.isPlaying = false;
    }

    /// <summary>
    /// Gets the next available player id. To make it simple, another counter is used to track the number of players.
    /// After the initial maxPlayerCount is reached, no more players can be added.
    /// </summary>
    /// <returns></returns>
    private int GetNextGamePlayerId() {
        // Players still holding a controller keep their ids, so a join takes the lowest free one.
        int id = 0;
        while (HoldsController(ReInput.players.GetPlayer(id))) id++;
        rewiredPlayerIdCounter++;
        return id;
    }

    private static bool HoldsController(Player player) {
        return player.controllers.joystickCount > 0 || player.controllers.hasKeyboard;
    }
}
