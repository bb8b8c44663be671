// Stand-in for Rewired's players, maps and actions: players, their controllers and map
// categories come from the game's Rewired configuration (a plain JSON data file); buttons of the
// enabled maps are read from joysticks and from the engine stand-in's keyboard input.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Rewired.Data;
using UnityEngine;

namespace Rewired {
    /// <summary>Rewired's scene object: initializes ReInput from its data file and updates it first.</summary>
    [DefaultExecutionOrder(-10000)]
    public class InputManager : MonoBehaviour {
        public string dataFile;
        void Awake() { ReInput.Initialize(UserData.Load(dataFile)); }
        void Update() { ReInput.Update(); }
        void OnDestroy() { ReInput.Shutdown(); }
    }

    public class InputActionSourceData {
        public ControllerType controllerType { get; internal set; }
        public Controller controller { get; internal set; }
    }

    public class Player {
        public readonly int id;
        public readonly string name;
        public bool isPlaying;
        public readonly ControllerHelper controllers;

        internal Player(int id, UserData.PlayerData data) {
            this.id = id;
            name = data.name;
            isPlaying = data.startPlaying;
            controllers = new ControllerHelper { hasKeyboard = data.hasKeyboard, hasMouse = data.hasMouse };
            foreach (UserData.PlayerMap map in data.maps) controllers.maps.LoadMap(map.controller, 0, map.category, "Default", map.enabled);
        }

        /// <summary>
        /// Any bound source pressed this frame counts here, so pressing a second bound key while
        /// another bound key is held still gives true. In Rewired, GetButtonDown is true only on
        /// the frame the action as a whole goes from released to pressed.
        /// </summary>
        public bool GetButtonDown(string action) { return Sources(action, true).Any(); }
        public bool GetButton(string action) { return Sources(action, false).Any(); }
        public IList<InputActionSourceData> GetCurrentInputSources(string action) { return Sources(action, false).ToList(); }

        private IEnumerable<InputActionSourceData> Sources(string action, bool pressedThisFrame) {
            foreach (ControllerHelper.MapHelper.Map map in controllers.maps.maps) {
                if (!map.enabled || !ReInput.UserData.maps.TryGetValue(map.controller + "/" + map.category, out UserData.MapData data)) continue;
                foreach (KeyValuePair<string, string> binding in data.buttons) {
                    if (binding.Value != action) continue;
                    // Only keyboard and joystick maps give input here and mouse maps are skipped,
                    // unlike Rewired, which also reads actions bound on mouse maps.
                    if (map.controller == ControllerType.Keyboard && controllers.hasKeyboard) {
                        KeyCode key = (KeyCode)Enum.Parse(typeof(KeyCode), binding.Key);
                        if (pressedThisFrame ? Input.GetKeyDown(key) : Input.GetKey(key))
                            yield return new InputActionSourceData { controllerType = ControllerType.Keyboard };
                    } else if (map.controller == ControllerType.Joystick) {
                        int button = int.Parse(binding.Key);
                        foreach (Joystick joystick in controllers.Joysticks)
                            if (pressedThisFrame ? joystick.GetButtonDown(button) : joystick.GetButton(button))
                                yield return new InputActionSourceData { controllerType = ControllerType.Joystick, controller = joystick };
                    }
                }
            }
        }

        public class ControllerHelper {
            private readonly List<int> joystickIds = new List<int>();
            public readonly MapHelper maps = new MapHelper();
            public bool hasKeyboard, hasMouse, excludeFromControllerAutoAssignment;

            internal ControllerHelper() { }

            /// <summary>Joysticks are held by id, so one that reconnects is back with its player.</summary>
            public IList<Joystick> Joysticks { get { return ReInput.controllers.joysticks.FindAll(j => joystickIds.Contains(j.id)).AsReadOnly(); } }
            public int joystickCount { get { return Joysticks.Count; } }

            public void AddController<T>(int controllerId, bool removeFromOtherPlayers) where T : Controller {
                if (removeFromOtherPlayers)
                    foreach (Player other in ReInput.players.AllPlayers) other.controllers.joystickIds.Remove(controllerId);
                if (!joystickIds.Contains(controllerId)) joystickIds.Add(controllerId);
            }

            public void AddController(Joystick joystick, bool removeFromOtherPlayers) { AddController<Joystick>(joystick.id, removeFromOtherPlayers); }

            public class MapHelper {
                public class Map { public ControllerType controller; public string category; public bool enabled; }
                internal readonly List<Map> maps = new List<Map>();

                /// <summary>
                /// The controller id and layout are ignored, so one map per controller type and
                /// category serves all of the player's joysticks. Rewired loads the map for the
                /// controller with that id and the named layout.
                /// </summary>
                public void LoadMap(ControllerType controllerType, int controllerId, string category, string layout, bool startEnabled) {
                    Map map = maps.Find(m => m.controller == controllerType && m.category == category);
                    if (map == null) maps.Add(map = new Map { controller = controllerType, category = category });
                    map.enabled = startEnabled;
                }

                public void SetMapsEnabled(bool state, ControllerType controllerType, string category) {
                    foreach (Map map in maps) if (map.controller == controllerType && map.category == category) map.enabled = state;
                }

                public void SetMapsEnabled(bool state, string category) {
                    foreach (Map map in maps) if (map.category == category) map.enabled = state;
                }
            }
        }
    }

    public class PlayerHelper {
        private readonly List<Player> players = new List<Player>();
        private readonly Player system;

        internal PlayerHelper(UserData data) {
            foreach (UserData.PlayerData player in data.players) {
                // The system player gets id -1 and the others get ids from 0 in file order, while
                // Rewired gives the system player its own fixed id.
                if (player.system) system = new Player(-1, player);
                else players.Add(new Player(players.Count, player));
            }
        }

        internal IEnumerable<Player> AllPlayers { get { return players.Append(system); } }
        public IList<Player> Players { get { return players.AsReadOnly(); } }
        public Player GetPlayer(int playerId) { return players[playerId]; }
        public Player GetSystemPlayer() { return system; }
        public int[] GetPlayerIds(bool includeSystemPlayer) {
            return AllPlayers.Where(p => includeSystemPlayer || p != system).Select(p => p.id).ToArray();
        }
    }
}

namespace Rewired.Data {
    public partial class UserData {
        public class PlayerMap { public ControllerType controller { get; set; } public string category { get; set; } public bool enabled { get; set; } }
        public class PlayerData { public string name { get; set; } public bool system { get; set; } public bool startPlaying { get; set; } public bool hasKeyboard { get; set; } public bool hasMouse { get; set; } public List<PlayerMap> maps { get; set; } = new List<PlayerMap>(); }
        public class MapData { public ControllerType controller { get; set; } public string category { get; set; } public Dictionary<string, string> buttons { get; set; } = new Dictionary<string, string>(); }

        public List<string> actions = new List<string>();
        public List<PlayerData> players = new List<PlayerData>();
        public Dictionary<string, MapData> maps = new Dictionary<string, MapData>();

        /// <summary>Reads the configuration: its actions, its players with their maps, and the maps' button bindings.</summary>
        public static UserData Load(string path) {
            var options = new JsonSerializerOptions { Converters = { new System.Text.Json.Serialization.JsonStringEnumConverter() } };
            var file = JsonSerializer.Deserialize<File>(System.IO.File.ReadAllText(path), options);
            var data = new UserData { actions = file.actions, players = file.players };
            foreach (MapData map in file.maps) data.maps[map.controller + "/" + map.category] = map;
            return data;
        }

        private class File {
            public List<string> actions { get; set; }
            public List<PlayerData> players { get; set; }
            public List<MapData> maps { get; set; }
        }
    }
}
