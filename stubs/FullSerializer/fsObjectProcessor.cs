// Stand-in for FullSerializer's fsObjectProcessor and [fsObject] (not the library): hooks run around one type's (de)serialization.
using System;

namespace FullSerializer
{
    /// <summary>
    /// Subclasses override the hooks they need; a hook not overridden leaves the value as it is.
    /// </summary>
    public abstract class fsObjectProcessor
    {
        /// <summary>Which types a processor given to AddProcessor runs for; one named by [fsObject] is bound to its type instead.</summary>
        public virtual bool CanProcess(Type type) => false;

        public virtual void OnBeforeSerialize(Type storageType, object instance) { }

        public virtual void OnAfterSerialize(Type storageType, object instance, ref fsData data) { }

        public virtual void OnBeforeDeserialize(Type storageType, ref fsData data) { }

        public virtual void OnAfterDeserialize(Type storageType, object instance) { }
    }

    /// <summary>Names a processor (an fsObjectProcessor type) that runs for the marked type and its subclasses.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, Inherited = true)]
    public sealed class fsObjectAttribute : Attribute
    {
        public Type Processor;
    }
}
