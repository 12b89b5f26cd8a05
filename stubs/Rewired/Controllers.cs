// Stand-in for Rewired's controllers: a keyboard and a mouse always connected; joysticks and their calibration hold what is set on them.
using System;
using System.Collections.Generic;

namespace Rewired
{
    public enum ControllerElementType { Axis, Button }
    public enum Pole { Positive, Negative }

    public class Controller
    {
        internal Controller(int id, ControllerType type, string name)
        {
            this.id = id;
            this.type = type;
            this.name = name;
        }

        public int id { get; }
        public ControllerType type { get; }
        public string name { get; }
        public string hardwareIdentifier => name;
        public Guid hardwareTypeGuid => Guid.Empty;
        /// <summary>
        /// Every controller reports itself connected here; in Rewired, a controller that has been
        /// unplugged reports false.
        /// </summary>
        public bool isConnected => true;
    }

    public class Joystick : Controller
    {
        internal Joystick(int id, string name) : base(id, ControllerType.Joystick, name) { }

        public CalibrationMap calibrationMap { get; } = new CalibrationMap();
    }

    public class CalibrationMap
    {
        public IList<AxisCalibration> Axes { get; } = new List<AxisCalibration>();
    }

    public class AxisCalibration
    {
        public float deadZone { get; set; }
    }

    public struct ControllerPollingInfo
    {
        internal ControllerPollingInfo(bool success, int controllerId)
        {
            this.success = success;
            this.controllerId = controllerId;
        }

        public bool success { get; }
        public int controllerId { get; }
        /// <summary>
        /// These element fields are fixed whatever the poll saw; in Rewired, they describe the
        /// element that was found.
        /// </summary>
        public ControllerElementType elementType => ControllerElementType.Button;
        public int elementIdentifierId => -1;
        public Pole axisPole => Pole.Positive;
        public KeyboardKeyCode keyboardKey => KeyboardKeyCode.None;
    }

    public class ControllerStatusChangedEventArgs : EventArgs
    {
        internal ControllerStatusChangedEventArgs(int controllerId, ControllerType controllerType)
        {
            this.controllerId = controllerId;
            this.controllerType = controllerType;
        }

        public int controllerId { get; }
        public ControllerType controllerType { get; }
    }
}
