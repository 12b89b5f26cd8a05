// Stand-in for Rewired's controller maps: bindings of actions to keys and elements, kept and saved as XML (no commas: the game joins maps with commas).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Rewired
{
    public enum AxisRange { Full, Positive, Negative }
    public enum KeyboardKeyCode { None }
    public enum ModifierKey { None }
    [Flags]
    public enum ModifierKeyFlags { None = 0 }

    public class ControllerMap
    {
        private static int nextElementMapId;
        protected readonly List<ActionElementMap> elementMaps = new List<ActionElementMap>();

        internal static ControllerMap Create(ControllerType controllerType, int controllerId, int categoryId, int layoutId)
        {
            ControllerMap map = controllerType == ControllerType.Joystick ? new JoystickMap() : new ControllerMap();
            map.controllerType = controllerType;
            map.controllerId = controllerId;
            map.categoryId = categoryId;
            map.layoutId = layoutId;
            return map;
        }

        public ControllerType controllerType { get; private set; }
        internal int controllerId { get; private set; }
        internal int categoryId { get; private set; }
        internal int layoutId { get; private set; }
        internal bool enabled { get; set; } = true;
        public Guid hardwareGuid { get; private set; } = Guid.Empty;
        public int elementMapCount => elementMaps.Count;
        public IList<ActionElementMap> AllMaps => elementMaps.AsReadOnly();
        public IList<ActionElementMap> ButtonMaps => elementMaps.Where(e => e.elementType == ControllerElementType.Button).ToList();

        public IEnumerable<ActionElementMap> ElementMapsWithAction(int actionId) => elementMaps.Where(e => e.actionId == actionId).ToList();
        public IEnumerable<ActionElementMap> ButtonMapsWithAction(int actionId) => ButtonMaps.Where(e => e.actionId == actionId).ToList();

        public bool ContainsAction(string actionName)
        {
            InputAction action = ReInput.mapping.GetAction(actionName);
            return action != null && elementMaps.Any(e => e.actionId == action.id);
        }

        public bool DeleteElementMap(int elementMapId) => elementMaps.RemoveAll(e => e.id == elementMapId) > 0;

        public bool DeleteElementMapsWithAction(int actionId) => elementMaps.RemoveAll(e => e.actionId == actionId) > 0;

        // A key binding (keyboard maps).
        public bool CreateElementMap(int actionId, Pole axisContribution, KeyboardKeyCode keyCode, ModifierKeyFlags modifierKeyFlags)
        {
            if (ReInput.mapping.GetAction(actionId) == null)
            {
                return false;
            }
            // The modifier flags are ignored, so the binding keeps no modifier keys; Rewired
            // stores up to three on the element map.
            elementMaps.Add(new ActionElementMap(nextElementMapId++, actionId, ControllerElementType.Button, (int)keyCode, keyCode.ToString(), axisContribution, AxisRange.Full, false, keyCode));
            return true;
        }

        // An element binding (joystick maps): a button or an axis, with its range.
        public bool CreateElementMap(int actionId, Pole axisContribution, int elementIdentifierId, ControllerElementType elementType, AxisRange axisRange, bool invert)
        {
            if (ReInput.mapping.GetAction(actionId) == null)
            {
                return false;
            }
            elementMaps.Add(new ActionElementMap(nextElementMapId++, actionId, elementType, elementIdentifierId, elementType + " " + elementIdentifierId, axisContribution, axisRange, invert, KeyboardKeyCode.None));
            return true;
        }

        // Actions are saved by name: their ids are given in the order the names are first used.
        public string ToXmlString()
        {
            var root = new XElement("ControllerMap",
                new XAttribute("hardwareName", ReInput.controllers.GetController(controllerType, controllerId)?.name ?? controllerType.ToString()),
                new XAttribute("categoryId", categoryId),
                new XAttribute("layoutId", layoutId),
                new XElement("hardwareGuid", hardwareGuid.ToString()));
            foreach (ActionElementMap e in elementMaps)
            {
                root.Add(new XElement("ActionElementMap",
                    new XAttribute("action", ReInput.mapping.GetAction(e.actionId)?.name ?? ""),
                    new XAttribute("elementType", e.elementType),
                    new XAttribute("elementIdentifierId", e.elementIdentifierId),
                    new XAttribute("elementIdentifierName", e.elementIdentifierName),
                    new XAttribute("axisContribution", e.axisContribution),
                    new XAttribute("axisRange", e.axisRange),
                    new XAttribute("invert", e.invert),
                    new XAttribute("keyboardKeyCode", e.keyboardKeyCode)));
            }
            // The XML is this stub's own small shape, which only FromXml reads back; it does not
            // follow Rewired's own controller-map XML format.
            return root.ToString(SaveOptions.DisableFormatting).Replace(",", "&#44;");
        }

        internal static ControllerMap FromXml(ControllerType controllerType, int controllerId, string xml)
        {
            XElement root;
            try
            {
                root = XElement.Parse(xml);
            }
            catch (System.Xml.XmlException)
            {
                return null;
            }
            ControllerMap map = Create(controllerType, controllerId, (int?)root.Attribute("categoryId") ?? 0, (int?)root.Attribute("layoutId") ?? 0);
            if (Guid.TryParse((string)root.Element("hardwareGuid"), out Guid guid))
            {
                map.hardwareGuid = guid;
            }
            foreach (XElement e in root.Elements("ActionElementMap"))
            {
                // An action name that is not yet known is created here as a button action; Rewired
                // does not add actions at run time, and only those set up in its Input Manager
                // exist.
                InputAction action = ReInput.mapping.Declare((string)e.Attribute("action"), InputActionType.ButtonInput);
                if (action == null)
                {
                    continue;
                }
                map.elementMaps.Add(new ActionElementMap(nextElementMapId++, action.id,
                    Enum.Parse<ControllerElementType>((string)e.Attribute("elementType")),
                    (int)e.Attribute("elementIdentifierId"),
                    (string)e.Attribute("elementIdentifierName"),
                    Enum.Parse<Pole>((string)e.Attribute("axisContribution")),
                    Enum.Parse<AxisRange>((string)e.Attribute("axisRange")),
                    (bool)e.Attribute("invert"),
                    Enum.Parse<KeyboardKeyCode>((string)e.Attribute("keyboardKeyCode"))));
            }
            return map;
        }
    }

    public class JoystickMap : ControllerMap
    {
        public IList<ActionElementMap> AxisMaps => elementMaps.Where(e => e.elementType == ControllerElementType.Axis).ToList();

        public IEnumerable<ActionElementMap> AxisMapsWithAction(int actionId) => AxisMaps.Where(e => e.actionId == actionId).ToList();
    }

    public class ActionElementMap
    {
        internal ActionElementMap(int id, int actionId, ControllerElementType elementType, int elementIdentifierId, string elementIdentifierName,
            Pole axisContribution, AxisRange axisRange, bool invert, KeyboardKeyCode keyboardKeyCode)
        {
            this.id = id;
            this.actionId = actionId;
            this.elementType = elementType;
            this.elementIdentifierId = elementIdentifierId;
            this.elementIdentifierName = elementIdentifierName;
            this.axisContribution = axisContribution;
            this.axisRange = axisRange;
            this.invert = invert;
            this.keyboardKeyCode = keyboardKeyCode;
        }

        public int id { get; }
        public int actionId { get; }
        public ControllerElementType elementType { get; }
        public int elementIdentifierId { get; }
        public string elementIdentifierName { get; }
        public Pole axisContribution { get; }
        public AxisRange axisRange { get; }
        public bool invert { get; }
        public KeyboardKeyCode keyboardKeyCode { get; }
        /// <summary>
        /// All three modifier keys are always None, since bindings here keep none; in Rewired, they
        /// hold the modifiers set on a keyboard binding.
        /// </summary>
        public ModifierKey modifierKey1 => ModifierKey.None;
        public ModifierKey modifierKey2 => ModifierKey.None;
        public ModifierKey modifierKey3 => ModifierKey.None;
    }
}
