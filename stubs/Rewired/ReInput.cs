// Stand-in for Rewired's ReInput and Player: one player, a keyboard and a mouse that the Device hook drives; actions are the game's (Rewired/Actions) and any other name read.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rewired
{
    public enum ControllerType { Keyboard, Mouse, Joystick, Custom }
    public enum InputActionType { Axis, ButtonInput }

    public static class ReInput
    {
        public static PlayerHelper players { get; } = new PlayerHelper();
        public static ControllerHelper controllers { get; } = new ControllerHelper();
        public static MappingHelper mapping { get; } = new MappingHelper();

        // Controllers never connect or disconnect here: the stand-in's devices are always there.
        public static event Action<ControllerStatusChangedEventArgs> ControllerConnectedEvent;
        public static event Action<ControllerStatusChangedEventArgs> ControllerDisconnectedEvent;
        public static event Action<ControllerStatusChangedEventArgs> ControllerPreDisconnectEvent;

        public class PlayerHelper
        {
            private readonly Dictionary<int, Player> byId = new Dictionary<int, Player>();

            public Player GetPlayer(int playerId)
            {
                // Any id gets a player, made on first request and then kept; in Rewired, only the
                // players set up in its Input Manager exist.
                if (!byId.TryGetValue(playerId, out Player player))
                {
                    player = new Player(playerId);
                    byId[playerId] = player;
                }
                return player;
            }
        }

        public class ControllerHelper
        {
            public Controller Keyboard { get; } = new Controller(0, ControllerType.Keyboard, "Keyboard");
            public Controller Mouse { get; } = new Controller(0, ControllerType.Mouse, "Mouse");
            /// <summary>
            /// Only the keyboard and the mouse are ever listed, in a new list on each read; Rewired
            /// also lists the joysticks that are connected.
            /// </summary>
            public IList<Controller> Controllers => new List<Controller> { Keyboard, Mouse };
            public PollingHelper polling { get; } = new PollingHelper();

            internal Controller GetController(ControllerType type, int controllerId)
            {
                return Controllers.FirstOrDefault(c => c.type == type && c.id == controllerId);
            }
        }

        // The devices press actions, not keys or elements, so polling for a new binding finds nothing.
        public class PollingHelper
        {
            public ControllerPollingInfo PollControllerForFirstElement(ControllerType controllerType, int controllerId)
            {
                return new ControllerPollingInfo(false, controllerId);
            }
        }

        // No Input Manager data: an action exists once something names it (the device or a read); all are user-assignable, in category "Default".
        public class MappingHelper
        {
            private List<InputAction> actions;
            private readonly List<InputLayout> layouts = new List<InputLayout> { new InputLayout(0, "Default") };
            private const string DefaultCategory = "Default";

            public IList<InputAction> Actions => Configured.AsReadOnly();

            public InputAction GetAction(string actionName) => Configured.FirstOrDefault(a => a.name == actionName);
            internal InputAction GetAction(int actionId) => Configured.FirstOrDefault(a => a.id == actionId);

            // The game's actions, as its input manager data sets them up: the text asset Rewired/Actions, one action a
            // line, "<name> <Axis|ButtonInput> [<positive name> <negative name>]". Others are added when first read.
            private List<InputAction> Configured
            {
                get
                {
                    if (actions != null)
                    {
                        return actions;
                    }
                    actions = new List<InputAction>();
                    UnityEngine.TextAsset data = UnityEngine.Resources.Load<UnityEngine.TextAsset>("Rewired/Actions");
                    foreach (string line in (data != null ? data.text : "").Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0))
                    {
                        string[] parts = line.Split(' ');
                        actions.Add(new InputAction(actions.Count, parts[0], (InputActionType)Enum.Parse(typeof(InputActionType), parts[1]),
                            parts.Length > 3 ? parts[2] : null, parts.Length > 3 ? parts[3] : null));
                    }
                    return actions;
                }
            }

            public IEnumerable<InputAction> UserAssignableActionsInCategory(int categoryId, bool sort = false)
            {
                return Sorted(Configured.Where(a => a.categoryId == categoryId && a.userAssignable), sort);
            }

            public IEnumerable<InputAction> UserAssignableActionsInCategory(string categoryName, bool sort = false)
            {
                return categoryName == DefaultCategory ? UserAssignableActionsInCategory(0, sort) : Enumerable.Empty<InputAction>();
            }

            private static IEnumerable<InputAction> Sorted(IEnumerable<InputAction> list, bool sort) => (sort ? list.OrderBy(a => a.name) : list).ToList();

            /// <summary>
            /// The one Default layout is returned for every controller type; in Rewired, each
            /// controller type has the layouts set up for it.
            /// </summary>
            public IEnumerable<InputLayout> MapLayouts(ControllerType controllerType) => layouts;

            // A fresh copy of the default map for the controller; the stand-in has no default bindings, so it is empty.
            public ControllerMap GetControllerMapInstance(Controller controller, string categoryName, string layoutName)
            {
                InputLayout layout = layouts.FirstOrDefault(l => l.name == layoutName);
                if (controller == null || categoryName != DefaultCategory || layout == null)
                {
                    return null;
                }
                return ControllerMap.Create(controller.type, controller.id, 0, layout.id);
            }

            internal InputAction Declare(string actionName, InputActionType type)
            {
                if (actionName == null)
                {
                    return null;
                }
                InputAction action = GetAction(actionName);
                if (action == null)
                {
                    action = new InputAction(actions.Count, actionName, type, null, null);
                    actions.Add(action);
                }
                return action;
            }
        }
    }

    public class InputAction
    {
        internal InputAction(int id, string name, InputActionType type, string positiveName, string negativeName)
        {
            this.id = id;
            this.name = name;
            this.type = type;
            positiveDescriptiveName = positiveName ?? name + " +";
            negativeDescriptiveName = negativeName ?? name + " -";
        }

        public int id { get; }
        public string name { get; }
        public InputActionType type { get; }
        internal int categoryId => 0;
        internal bool userAssignable => true;
        /// <summary>
        /// The descriptive name is the action's own name; in Rewired, it is a separate text from
        /// the Input Manager and can differ.
        /// </summary>
        public string descriptiveName => name;
        public string positiveDescriptiveName { get; }
        public string negativeDescriptiveName { get; }
    }

    public class InputLayout
    {
        internal InputLayout(int id, string name)
        {
            this.id = id;
            this.name = name;
        }

        internal int id { get; }
        public string name { get; }
    }

    public struct InputActionSourceData
    {
        public InputActionSourceData(Controller controller)
        {
            this.controller = controller;
        }

        internal Controller controller { get; }
        public ControllerType controllerType => controller.type;
    }

    public class Player
    {
        internal Player(int id)
        {
            this.id = id;
            controllers = new ControllerHelper(this);
        }

        public int id { get; }
        public ControllerHelper controllers { get; }

        public bool GetButton(string actionName) => Read(actionName, InputActionType.ButtonInput) && Device.IsActive(actionName, false);
        public bool GetButtonDown(string actionName) => GetButton(actionName) && !Device.IsActive(actionName, true);
        public bool GetButtonUp(string actionName) => Read(actionName, InputActionType.ButtonInput) && !Device.IsActive(actionName, false) && Device.IsActive(actionName, true);
        public float GetAxis(string actionName) => Read(actionName, InputActionType.Axis) ? Device.Value(actionName, false) : 0f;
        public float GetAxisDelta(string actionName) => GetAxis(actionName) - Device.Value(actionName, true);

        // The keyboard is the source of whatever the device holds this frame.
        public IList<InputActionSourceData> GetCurrentInputSources(string actionName)
        {
            var sources = new List<InputActionSourceData>();
            if (Read(actionName, InputActionType.Axis) && Device.IsActive(actionName, false))
            {
                sources.Add(new InputActionSourceData(ReInput.controllers.Keyboard));
            }
            return sources;
        }

        /// <summary>
        /// Reading declares the action, so any name reads as one, giving false or zero until the
        /// device holds it; Rewired knows only the actions in its Input Manager and reports an
        /// error for any other name.
        /// </summary>
        private bool Read(string actionName, InputActionType type) => ReInput.mapping.Declare(actionName, type) != null;

        public class ControllerHelper
        {
            private readonly List<Controller> assigned = new List<Controller>();

            internal ControllerHelper(Player player)
            {
                maps = new MapHelper(this);
                // Each new player is given the keyboard and the mouse, each with an empty map in
                // category 0, layout 0; in Rewired, which players get them follows the Input
                // Manager's settings.
                AddController(ReInput.controllers.Keyboard, false);
                AddController(ReInput.controllers.Mouse, false);
            }

            public MapHelper maps { get; }
            public IList<Joystick> Joysticks => assigned.OfType<Joystick>().ToList();
            internal IEnumerable<Controller> Assigned => assigned;

            /// <summary>
            /// removeFromOtherPlayers is ignored, so one controller can be assigned to several
            /// players at once; in Rewired, true takes it from every other player.
            /// </summary>
            public void AddController(Controller controller, bool removeFromOtherPlayers)
            {
                if (controller != null && !assigned.Contains(controller))
                {
                    assigned.Add(controller);
                    maps.LoadMap(controller.type, controller.id, 0, 0);
                }
            }

            public class MapHelper
            {
                private readonly ControllerHelper owner;
                private readonly List<ControllerMap> all = new List<ControllerMap>();
                private readonly InputBehavior behavior = new InputBehavior(0);

                internal MapHelper(ControllerHelper owner)
                {
                    this.owner = owner;
                }

                /// <summary>
                /// Only behavior 0 exists here, and other ids give null; Rewired has the behaviors
                /// set up in its Input Manager.
                /// </summary>
                public InputBehavior GetInputBehavior(int inputBehaviorId) => inputBehaviorId == behavior.id ? behavior : null;

                public IEnumerable<ControllerMap> GetAllMaps(ControllerType controllerType) => all.Where(m => m.controllerType == controllerType).ToList();

                public IEnumerable<T> GetMaps<T>(int controllerId) where T : ControllerMap => all.OfType<T>().Where(m => m.controllerId == controllerId).ToList();

                public IEnumerable<ActionElementMap> ElementMapsWithAction(string actionName, bool skipDisabledMaps) => WithAction(actionName, skipDisabledMaps, null);
                public IEnumerable<ActionElementMap> ButtonMapsWithAction(string actionName, bool skipDisabledMaps) => WithAction(actionName, skipDisabledMaps, ControllerElementType.Button);
                public IEnumerable<ActionElementMap> AxisMapsWithAction(string actionName, bool skipDisabledMaps) => WithAction(actionName, skipDisabledMaps, ControllerElementType.Axis);

                // Replaces the map of that category and layout with the default one (empty: the stand-in has no default bindings).
                public void LoadMap(ControllerType controllerType, int controllerId, int categoryId, int layoutId)
                {
                    Replace(ControllerMap.Create(controllerType, controllerId, categoryId, layoutId));
                }

                public void LoadDefaultMaps(ControllerType controllerType)
                {
                    all.RemoveAll(m => m.controllerType == controllerType);
                    foreach (Controller controller in owner.Assigned.Where(c => c.type == controllerType))
                    {
                        LoadMap(controllerType, controller.id, 0, 0);
                    }
                }

                /// <summary>
                /// userAssignableOnly is ignored, so every map of that controller is removed;
                /// Rewired with true keeps the maps not marked user-assignable.
                /// </summary>
                public void ClearMapsForController(ControllerType controllerType, int controllerId, bool userAssignableOnly)
                {
                    all.RemoveAll(m => m.controllerType == controllerType && m.controllerId == controllerId);
                }

                public void SetMapsEnabled(bool state, Controller controller, int categoryId, int layoutId)
                {
                    foreach (ControllerMap map in all.Where(m => m.controllerType == controller.type && m.controllerId == controller.id && m.categoryId == categoryId && m.layoutId == layoutId))
                    {
                        map.enabled = state;
                    }
                }

                public bool AddMapFromXml(ControllerType controllerType, int controllerId, string xml)
                {
                    ControllerMap map = ControllerMap.FromXml(controllerType, controllerId, xml);
                    if (map == null)
                    {
                        return false;
                    }
                    Replace(map);
                    return true;
                }

                private void Replace(ControllerMap map)
                {
                    all.RemoveAll(m => m.controllerType == map.controllerType && m.controllerId == map.controllerId && m.categoryId == map.categoryId && m.layoutId == map.layoutId);
                    all.Add(map);
                }

                private IEnumerable<ActionElementMap> WithAction(string actionName, bool skipDisabledMaps, ControllerElementType? elementType)
                {
                    InputAction action = ReInput.mapping.GetAction(actionName);
                    if (action == null)
                    {
                        return Enumerable.Empty<ActionElementMap>();
                    }
                    return all.Where(m => m.enabled || !skipDisabledMaps)
                        .SelectMany(m => m.ElementMapsWithAction(action.id))
                        .Where(e => elementType == null || e.elementType == elementType)
                        .ToList();
                }
            }
        }
    }

    public class InputBehavior
    {
        internal InputBehavior(int id)
        {
            this.id = id;
        }

        public int id { get; }
        public float digitalAxisSensitivity { get; set; } = 1f;
        public float digitalAxisGravity { get; set; } = 2f;
        public float buttonDeadZone { get; set; }
        public float joystickAxisSensitivity { get; set; } = 1f;
    }
}
