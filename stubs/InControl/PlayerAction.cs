// Stand-in for InControl's PlayerAction, PlayerOneAxisAction and PlayerTwoAxisAction: bindings, and a value read from them each tick.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace InControl
{
    public class PlayerAction
    {
        /// <summary>The bindings in force; the game reads this list directly.</summary>
        public readonly List<BindingSource> regularBindings = new List<BindingSource>();

        private readonly List<BindingSource> defaultBindings = new List<BindingSource>();

        private float lastValue;

        public PlayerAction(string name, PlayerActionSet owner)
        {
            Name = name;
            Owner = owner;
            Bindings = regularBindings.AsReadOnly();
            owner.AddPlayerAction(this);
        }

        public string Name { get; }

        public PlayerActionSet Owner { get; }

        public ReadOnlyCollection<BindingSource> Bindings { get; }

        /// <summary>The strongest binding's value at the last tick, 0 to 1.</summary>
        public float Value { get; private set; }

        public bool IsPressed => Value > 0f;

        public bool WasPressed => Value > 0f && lastValue <= 0f;

        public bool WasReleased => Value <= 0f && lastValue > 0f;

        public bool IsListeningForBinding => Owner.ListeningAction == this;

        public void AddDefaultBinding(params Key[] keys) => AddDefaultBinding(new KeyBindingSource(keys));

        public void AddDefaultBinding(KeyCombo keyCombo) => AddDefaultBinding(new KeyBindingSource(keyCombo));

        public void AddDefaultBinding(Mouse control) => AddDefaultBinding(new MouseBindingSource(control));

        public void AddDefaultBinding(InputControlType control) => AddDefaultBinding(new DeviceBindingSource(control));

        /// <summary>Kept for ResetBindings and bound now.</summary>
        public void AddDefaultBinding(BindingSource binding)
        {
            if (!defaultBindings.Contains(binding))
            {
                defaultBindings.Add(binding);
                AddBinding(binding);
            }
        }

        /// <summary>False when binding is null or already bound to this action.</summary>
        public bool AddBinding(BindingSource binding)
        {
            if (binding is null || HasBinding(binding))
            {
                return false;
            }
            regularBindings.Add(binding);
            return true;
        }

        public bool HasBinding(BindingSource binding) => binding is not null && regularBindings.Contains(binding);

        public void ClearBindings() => regularBindings.Clear();

        /// <summary>Back to the default bindings only.</summary>
        public void ResetBindings()
        {
            regularBindings.Clear();
            regularBindings.AddRange(defaultBindings);
        }

        /// <summary>The set's next found input becomes a binding of this action (see BindingListenOptions).</summary>
        public void ListenForBinding() => Owner.ListeningAction = this;

        public void StopListeningForBinding()
        {
            if (IsListeningForBinding)
            {
                Owner.ListeningAction = null;
            }
        }

        internal void ClearInputState()
        {
            Value = 0f;
            lastValue = 0f;
        }

        internal void Update(ulong tick, InputDevice device)
        {
            lastValue = Value;
            float value = 0f;
            foreach (BindingSource binding in regularBindings)
            {
                float bindingValue = Math.Clamp(binding.GetValue(device), 0f, 1f);
                if (bindingValue > 0f)
                {
                    Owner.NoteInput(binding, tick);
                }
                value = Math.Max(value, bindingValue);
            }
            Value = value;
        }

        /// <summary>
        /// Called while listening when input is found. A binding this action already has ends the listen; one
        /// another action has is passed over unless duplicates are allowed; otherwise it is added.
        /// </summary>
        internal void TakeFoundBinding(BindingSource binding, BindingListenOptions options)
        {
            if (options.OnBindingFound != null && !options.OnBindingFound(this, binding))
            {
                return;
            }
            if (HasBinding(binding))
            {
                StopListeningForBinding();
                return;
            }
            if (!options.AllowDuplicateBindingsPerSet && Owner.HasBinding(binding))
            {
                return;
            }
            StopListeningForBinding();
            while (options.MaxAllowedBindings > 0 && regularBindings.Count >= options.MaxAllowedBindings)
            {
                regularBindings.RemoveAt(0);
            }
            regularBindings.Add(binding);
            options.OnBindingAdded?.Invoke(this, binding);
        }
    }

    public class PlayerOneAxisAction
    {
        private readonly PlayerAction negativeAction;
        private readonly PlayerAction positiveAction;

        internal PlayerOneAxisAction(PlayerAction negativeAction, PlayerAction positiveAction)
        {
            this.negativeAction = negativeAction;
            this.positiveAction = positiveAction;
        }

        /// <summary>-1 to 1: the positive action's value less the negative one's.</summary>
        public float Value => positiveAction.Value - negativeAction.Value;
    }

    public class PlayerTwoAxisAction
    {
        private readonly PlayerAction negativeX;
        private readonly PlayerAction positiveX;
        private readonly PlayerAction negativeY;
        private readonly PlayerAction positiveY;

        internal PlayerTwoAxisAction(PlayerAction negativeX, PlayerAction positiveX, PlayerAction negativeY, PlayerAction positiveY)
        {
            this.negativeX = negativeX;
            this.positiveX = positiveX;
            this.negativeY = negativeY;
            this.positiveY = positiveY;
        }

        public float X => positiveX.Value - negativeX.Value;

        public float Y => positiveY.Value - negativeY.Value;

        public Vector2 Value => new Vector2(X, Y);

        public static implicit operator Vector2(PlayerTwoAxisAction action) => action.Value;
    }
}
