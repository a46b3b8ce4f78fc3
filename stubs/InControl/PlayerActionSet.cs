// Stand-in for InControl's PlayerActionSet: a named group of actions, updated each tick, with binding listening and Save/Load to a string.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;

namespace InControl
{
    public abstract class PlayerActionSet
    {
        private readonly List<PlayerAction> actions = new List<PlayerAction>();

        protected PlayerActionSet()
        {
            Actions = actions.AsReadOnly();
            InputManager.AttachPlayerActionSet(this);
        }

        public ReadOnlyCollection<PlayerAction> Actions { get; }

        public BindingListenOptions ListenOptions { get; set; } = new BindingListenOptions();

        public InputDevice ActiveDevice => InputManager.ActiveDevice;

        /// <summary>The kind, device class and style of the last binding that gave input, and the tick it changed.</summary>
        public BindingSourceType LastInputType { get; private set; }

        public InputDeviceClass LastDeviceClass { get; set; }

        public InputDeviceStyle LastDeviceStyle { get; private set; }

        public ulong LastInputTypeChangedTick { get; set; }

        internal PlayerAction ListeningAction { get; set; }

        public bool IsListeningForBinding => ListeningAction != null;

        public PlayerAction CreatePlayerAction(string name) => new PlayerAction(name, this);

        public PlayerOneAxisAction CreateOneAxisPlayerAction(PlayerAction negativeAction, PlayerAction positiveAction)
        {
            return new PlayerOneAxisAction(negativeAction, positiveAction);
        }

        public PlayerTwoAxisAction CreateTwoAxisPlayerAction(PlayerAction negativeX, PlayerAction positiveX, PlayerAction negativeY, PlayerAction positiveY)
        {
            return new PlayerTwoAxisAction(negativeX, positiveX, negativeY, positiveY);
        }

        /// <summary>Every action back to its default bindings.</summary>
        public void Reset()
        {
            foreach (PlayerAction action in actions)
            {
                action.ResetBindings();
            }
        }

        public void ClearInputState()
        {
            foreach (PlayerAction action in actions)
            {
                action.ClearInputState();
            }
        }

        /// <summary>The set stops being updated.</summary>
        public void Destroy()
        {
            ListeningAction = null;
            InputManager.DetachPlayerActionSet(this);
        }

        /// <summary>One line per action: its name, then its bindings, tab-separated.</summary>
        public string Save()
        {
            // The data is written as plain text: one line per action, with its name and then its
            // bindings, tab-separated. InControl's own Save writes binary data and returns it as a
            // Base64 string, so strings from one are not readable by the other's Load.
            var sb = new StringBuilder();
            foreach (PlayerAction action in actions)
            {
                sb.Append(action.Name);
                foreach (BindingSource binding in action.Bindings)
                {
                    sb.Append('\t').Append(binding.Save());
                }
                sb.Append('\n');
            }
            return sb.ToString();
        }

        /// <summary>
        /// Each action named in data gets exactly the bindings listed for it; actions not named keep theirs.
        /// Bindings that can't be read are skipped.
        /// </summary>
        public void Load(string data)
        {
            if (string.IsNullOrEmpty(data))
            {
                return;
            }
            foreach (string line in data.Split('\n'))
            {
                string[] fields = line.Split('\t');
                PlayerAction action = actions.Find(a => a.Name == fields[0]);
                if (action == null)
                {
                    continue;
                }
                action.ClearBindings();
                foreach (string field in fields.Skip(1))
                {
                    action.AddBinding(BindingSource.Load(field));
                }
            }
        }

        internal void AddPlayerAction(PlayerAction action) => actions.Add(action);

        internal bool HasBinding(BindingSource binding) => actions.Any(a => a.HasBinding(binding));

        internal void NoteInput(BindingSource binding, ulong tick)
        {
            if (binding.BindingSourceType != LastInputType || binding.DeviceClass != LastDeviceClass)
            {
                LastInputType = binding.BindingSourceType;
                LastDeviceClass = binding.DeviceClass;
                LastDeviceStyle = binding.DeviceStyle;
                LastInputTypeChangedTick = tick;
            }
        }

        internal void Update(ulong tick)
        {
            foreach (PlayerAction action in actions)
            {
                action.Update(tick, ActiveDevice);
            }
            if (ListeningAction != null)
            {
                BindingSource found = InputManager.FindHeldBinding(ListenOptions);
                if (found != null)
                {
                    ListeningAction.TakeFoundBinding(found, ListenOptions);
                }
            }
        }
    }
}
