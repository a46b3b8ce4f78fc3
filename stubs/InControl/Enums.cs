// Stand-in for InControl's enums (Key, Mouse, InputControlType, device class and style, binding source type) and their display names.
using System.Text;

namespace InControl
{
    public enum Key
    {
        None,
        Shift, Alt, Command, Control,
        LeftShift, LeftAlt, LeftCommand, LeftControl,
        RightShift, RightAlt, RightCommand, RightControl,
        Escape,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        Key0, Key1, Key2, Key3, Key4, Key5, Key6, Key7, Key8, Key9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Backquote, Minus, Backspace, Tab, LeftBracket, RightBracket, Backslash, Semicolon, Quote,
        Return, Comma, Period, Slash, Space, CapsLock,
        Insert, Delete, Home, End, PageUp, PageDown,
        LeftArrow, RightArrow, UpArrow, DownArrow,
        Pad0, Pad1, Pad2, Pad3, Pad4, Pad5, Pad6, Pad7, Pad8, Pad9,
        PadDivide, PadMultiply, PadMinus, PadPlus, PadEnter, PadPeriod
    }

    public enum Mouse
    {
        None, LeftButton, RightButton, MiddleButton, NegativeScrollWheel, PositiveScrollWheel
    }

    /// <summary>Stick directions sit together so InputDevice can find the stick a control belongs to.</summary>
    public enum InputControlType
    {
        None,
        LeftStickUp, LeftStickDown, LeftStickLeft, LeftStickRight,
        RightStickUp, RightStickDown, RightStickLeft, RightStickRight,
        LeftStickButton, RightStickButton,
        DPadUp, DPadDown, DPadLeft, DPadRight,
        LeftTrigger, RightTrigger, LeftBumper, RightBumper,
        Action1, Action2, Action3, Action4,
        Back, Start, Select, View, Menu, Plus
    }

    public enum InputDeviceClass { Unknown, Controller, Keyboard, Mouse }

    public enum InputDeviceStyle { Unknown, Generic, XboxOne, PlayStation4, NintendoSwitch, Steam }

    public enum BindingSourceType { None, DeviceBindingSource, KeyBindingSource, MouseBindingSource }

    internal static class DisplayName
    {
        /// <summary>Key0..Key9 give the digit, punctuation its symbol, the rest the name split into words ("PageUp" is "Page Up").</summary>
        public static string Of(Key key)
        {
            switch (key)
            {
                case Key.Backquote: return "`";
                case Key.Minus: return "-";
                case Key.LeftBracket: return "[";
                case Key.RightBracket: return "]";
                case Key.Backslash: return "\\";
                case Key.Semicolon: return ";";
                case Key.Quote: return "'";
                case Key.Comma: return ",";
                case Key.Period: return ".";
                case Key.Slash: return "/";
            }
            string name = key.ToString();
            if (name.Length == 4 && name.StartsWith("Key"))
            {
                return name.Substring(3);
            }
            return name.StartsWith("Pad") ? "Num " + Words(name.Substring(3)) : Words(name);
        }

        /// <summary>A space before each capital that follows a small letter: "PositiveScrollWheel" is "Positive Scroll Wheel".</summary>
        public static string Words(string name)
        {
            var sb = new StringBuilder(name.Length + 4);
            for (int i = 0; i < name.Length; i++)
            {
                if (i > 0 && char.IsUpper(name[i]) && char.IsLower(name[i - 1]))
                {
                    sb.Append(' ');
                }
                sb.Append(name[i]);
            }
            return sb.ToString();
        }
    }
}
