// Stand-in for Unity's UnityEngine.Events (not the engine): UnityEvent and UnityAction, listeners called in the order added.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events;

public delegate void UnityAction();
public delegate void UnityAction<T0>(T0 arg0);
public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

[Serializable]
public abstract class UnityEventBase
{
    // Listeners added from code are not saved, so a clone starts with none, as in Unity.
    [NonSerialized] readonly List<Delegate> listeners = new();

    protected void Add(Delegate listener) { if (listener != null) listeners.Add(listener); }
    protected void Remove(Delegate listener) => listeners.Remove(listener);
    public void RemoveAllListeners() => listeners.Clear();

    /// <summary>A copy, so a listener may add or remove listeners while the event runs.</summary>
    protected Delegate[] Listeners() => listeners.ToArray();

    // Calls a scene or prefab sets up: a target and the name of a public method of it that takes no
    // argument. They are saved, so a clone keeps them, aimed at its own copy of the target.
    [Serializable]
    class PersistentCall
    {
        public Object target;
        public string methodName;
    }

    List<PersistentCall> persistentCalls = new();

    /// <summary>What the editor saves when a scene or prefab wires the event to a method.</summary>
    public void AddPersistentListener(Object target, string methodName) => persistentCalls.Add(new PersistentCall { target = target, methodName = methodName });

    /// <summary>The saved calls run before the listeners added from code, as in Unity.</summary>
    protected void InvokePersistentCalls()
    {
        foreach (PersistentCall call in persistentCalls.ToArray())
        {
            if (call.target != null)
                call.target.GetType().GetMethod(call.methodName, BindingFlags.Instance | BindingFlags.Public, null, Type.EmptyTypes, null)?.Invoke(call.target, null);
        }
    }
}

[Serializable]
public class UnityEvent : UnityEventBase
{
    public void AddListener(UnityAction call) => Add(call);
    public void RemoveListener(UnityAction call) => Remove(call);
    public void Invoke() { InvokePersistentCalls(); foreach (UnityAction call in Listeners()) call(); }
}

[Serializable]
public class UnityEvent<T0> : UnityEventBase
{
    public void AddListener(UnityAction<T0> call) => Add(call);
    public void RemoveListener(UnityAction<T0> call) => Remove(call);
    public void Invoke(T0 arg0) { InvokePersistentCalls(); foreach (UnityAction<T0> call in Listeners()) call(arg0); }
}

[Serializable]
public class UnityEvent<T0, T1> : UnityEventBase
{
    public void AddListener(UnityAction<T0, T1> call) => Add(call);
    public void RemoveListener(UnityAction<T0, T1> call) => Remove(call);
    public void Invoke(T0 arg0, T1 arg1) { InvokePersistentCalls(); foreach (UnityAction<T0, T1> call in Listeners()) call(arg0, arg1); }
}
