// Stand-in for InControl's BindingListenOptions: what listening for a new binding accepts, and the callbacks it makes.
using System;

namespace InControl
{
    public class BindingListenOptions
    {
        public bool IncludeControllers = true;
        public bool IncludeKeys = true;
        public bool IncludeMouseButtons;
        public bool IncludeMouseScrollWheel;

        /// <summary>0 means no limit; otherwise the oldest bindings make room for the new one.</summary>
        public uint MaxAllowedBindings;

        /// <summary>When false, a binding that another action of the set has is not taken.</summary>
        public bool AllowDuplicateBindingsPerSet;

        /// <summary>Returning false turns the found binding down.</summary>
        public Func<PlayerAction, BindingSource, bool> OnBindingFound;

        public Action<PlayerAction, BindingSource> OnBindingAdded;
    }
}
