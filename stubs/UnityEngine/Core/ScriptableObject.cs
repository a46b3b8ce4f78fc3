// Stand-in for Unity's UnityEngine.ScriptableObject (not the engine): a data object outside any GameObject.
namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            var created = (T)System.Activator.CreateInstance(typeof(T), true);
            PlayerLoopRunner.onScriptableObjectCreated?.Invoke(created);
            PlayerLoopRunner.Send(created, "Awake");
            PlayerLoopRunner.Send(created, "OnEnable");
            return created;
        }
    }
}
