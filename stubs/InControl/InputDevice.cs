// Stand-in for InControl's InputDevice and its sticks: a device's class, style and control values (no device is attached here).
using System.Collections.Generic;

namespace InControl
{
    public class InputDevice
    {
        /// <summary>The active device when none is attached.</summary>
        public static readonly InputDevice Null = new InputDevice("None");

        /// <summary>Control values the device's driver reports, 0 to 1.</summary>
        internal readonly Dictionary<InputControlType, float> controlValues = new Dictionary<InputControlType, float>();

        public InputDevice(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public InputDeviceClass DeviceClass { get; set; } = InputDeviceClass.Unknown;

        public InputDeviceStyle DeviceStyle { get; set; } = InputDeviceStyle.Unknown;

        public TwoAxisInputControl LeftStick { get; } = new TwoAxisInputControl();

        public TwoAxisInputControl RightStick { get; } = new TwoAxisInputControl();

        /// <summary>A stick direction below its stick's LowerDeadZone reads 0.</summary>
        public float GetControlValue(InputControlType control)
        {
            controlValues.TryGetValue(control, out float value);
            TwoAxisInputControl stick = null;
            if (control >= InputControlType.LeftStickUp && control <= InputControlType.LeftStickRight)
            {
                stick = LeftStick;
            }
            else if (control >= InputControlType.RightStickUp && control <= InputControlType.RightStickRight)
            {
                stick = RightStick;
            }
            return stick != null && value < stick.LowerDeadZone ? 0f : value;
        }
    }

    public class TwoAxisInputControl
    {
        public float LowerDeadZone = 0.2f;
    }
}
