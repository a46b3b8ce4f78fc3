// Stand-in for InControl's InputManager and InControlManager: tick, active device, held keys; no device is attached here, so nothing is held.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace InControl
{
    public static class InputManager
    {
        private static readonly List<PlayerActionSet> playerActionSets = new List<PlayerActionSet>();
        private static readonly HashSet<Key> heldKeys = new HashSet<Key>();
        private static readonly Dictionary<Mouse, float> mouseValues = new Dictionary<Mouse, float>();

        public static InputDevice ActiveDevice { get; private set; } = InputDevice.Null;

        public static ulong CurrentTick { get; private set; }

        public static event Action<InputDevice> OnActiveDeviceChanged;

        internal static bool IsKeyHeld(Key key) => heldKeys.Contains(key);

        internal static float MouseValue(Mouse control) => mouseValues.TryGetValue(control, out float value) ? value : 0f;

        internal static void AttachPlayerActionSet(PlayerActionSet set) => playerActionSets.Add(set);

        internal static void DetachPlayerActionSet(PlayerActionSet set) => playerActionSets.Remove(set);

        /// <summary>Advances the tick and updates every action set.</summary>
        internal static void Update()
        {
            CurrentTick++;
            foreach (PlayerActionSet set in playerActionSets.ToArray())
            {
                set.Update(CurrentTick);
            }
        }

        /// <summary>The first held input of the kinds options include, as a binding; null when nothing is held.</summary>
        internal static BindingSource FindHeldBinding(BindingListenOptions options)
        {
            if (options.IncludeKeys && heldKeys.Count > 0)
            {
                return new KeyBindingSource(heldKeys.ToArray());
            }
            foreach (KeyValuePair<Mouse, float> pair in mouseValues)
            {
                bool isWheel = pair.Key == Mouse.NegativeScrollWheel || pair.Key == Mouse.PositiveScrollWheel;
                if (pair.Value > 0f && (isWheel ? options.IncludeMouseScrollWheel : options.IncludeMouseButtons))
                {
                    return new MouseBindingSource(pair.Key);
                }
            }
            if (options.IncludeControllers)
            {
                foreach (KeyValuePair<InputControlType, float> pair in ActiveDevice.controlValues)
                {
                    if (pair.Value > 0.5f)
                    {
                        return new DeviceBindingSource(pair.Key);
                    }
                }
            }
            return null;
        }
    }

    /// <summary>The scene object that ticks InputManager once a frame.</summary>
    public class InControlManager : MonoBehaviour
    {
        private void Update()
        {
            InputManager.Update();
        }
    }
}
