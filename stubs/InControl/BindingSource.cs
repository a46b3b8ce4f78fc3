// Stand-in for InControl's BindingSource and its key, mouse and device kinds: what an action is bound to, compared by value.
using System;

namespace InControl
{
    public abstract class BindingSource : IEquatable<BindingSource>
    {
        public abstract string Name { get; }

        public abstract string DeviceName { get; }

        public abstract BindingSourceType BindingSourceType { get; }

        public abstract InputDeviceClass DeviceClass { get; }

        public virtual InputDeviceStyle DeviceStyle => InputDeviceStyle.Unknown;

        /// <summary>0 when not held, up to 1 when fully held.</summary>
        public abstract float GetValue(InputDevice device);

        public bool GetState(InputDevice device) => GetValue(device) > 0f;

        public abstract bool Equals(BindingSource other);

        /// <summary>"Key:Shift,R", "Mouse:LeftButton" or "Device:Action1".</summary>
        internal abstract string Save();

        /// <summary>
        /// The real InControl saves and loads binding sources through a binary writer and reader;
        /// this text form, and null for an unknown kind or name, exist only in this stub.
        /// </summary>
        internal static BindingSource Load(string text)
        {
            int colon = text.IndexOf(':');
            if (colon < 0)
            {
                return null;
            }
            string kind = text.Substring(0, colon);
            string data = text.Substring(colon + 1);
            if (kind == "Key" && KeyCombo.TryLoad(data, out KeyCombo combo))
            {
                return new KeyBindingSource(combo);
            }
            if (kind == "Mouse" && Enum.TryParse(data, out Mouse mouse))
            {
                return new MouseBindingSource(mouse);
            }
            if (kind == "Device" && Enum.TryParse(data, out InputControlType control))
            {
                return new DeviceBindingSource(control);
            }
            return null;
        }

        public override bool Equals(object obj) => Equals(obj as BindingSource);

        public abstract override int GetHashCode();

        public override string ToString() => DeviceName + " " + Name;

        public static bool operator ==(BindingSource a, BindingSource b) => ReferenceEquals(a, b) || (a is not null && a.Equals(b));

        public static bool operator !=(BindingSource a, BindingSource b) => !(a == b);
    }

    public class KeyBindingSource : BindingSource
    {
        public KeyCombo Control { get; set; }

        public KeyBindingSource(KeyCombo keyCombo)
        {
            Control = keyCombo;
        }

        public KeyBindingSource(params Key[] keys) : this(new KeyCombo(keys))
        {
        }

        public override string Name => Control.ToString();

        public override string DeviceName => "Keyboard";

        public override BindingSourceType BindingSourceType => BindingSourceType.KeyBindingSource;

        public override InputDeviceClass DeviceClass => InputDeviceClass.Keyboard;

        public override float GetValue(InputDevice device) => Control.IsPressed ? 1f : 0f;

        public override bool Equals(BindingSource other) => other is KeyBindingSource key && key.Control == Control;

        public override int GetHashCode() => Control.GetHashCode();

        internal override string Save() => "Key:" + Control.Save();
    }

    public class MouseBindingSource : BindingSource
    {
        public Mouse Control { get; }

        public MouseBindingSource(Mouse mouseControl)
        {
            Control = mouseControl;
        }

        public override string Name => DisplayName.Words(Control.ToString());

        public override string DeviceName => "Mouse";

        public override BindingSourceType BindingSourceType => BindingSourceType.MouseBindingSource;

        public override InputDeviceClass DeviceClass => InputDeviceClass.Mouse;

        public override float GetValue(InputDevice device) => InputManager.MouseValue(Control);

        public override bool Equals(BindingSource other) => other is MouseBindingSource mouse && mouse.Control == Control;

        public override int GetHashCode() => 1000 + (int)Control;

        internal override string Save() => "Mouse:" + Control;
    }

    public class DeviceBindingSource : BindingSource
    {
        public InputControlType Control { get; }

        public DeviceBindingSource(InputControlType control)
        {
            Control = control;
        }

        public override string Name => DisplayName.Words(Control.ToString());

        public override string DeviceName => "Controller";

        public override BindingSourceType BindingSourceType => BindingSourceType.DeviceBindingSource;

        public override InputDeviceClass DeviceClass => InputDeviceClass.Controller;

        public override InputDeviceStyle DeviceStyle => InputManager.ActiveDevice.DeviceStyle;

        public override float GetValue(InputDevice device) => device == null ? 0f : device.GetControlValue(Control);

        public override bool Equals(BindingSource other) => other is DeviceBindingSource source && source.Control == Control;

        public override int GetHashCode() => 2000 + (int)Control;

        internal override string Save() => "Device:" + Control;
    }
}
