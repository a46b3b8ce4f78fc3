// Stand-in for Unity's UnityEngine.MonoBehaviour (not the engine): coroutines and Invoke, run by PlayerLoopRunner.
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) => PlayerLoopRunner.StartCoroutine(this, routine, null);

        /// <summary>Starts the IEnumerator method of that name; only this form can be stopped by name.</summary>
        public Coroutine StartCoroutine(string methodName)
        {
            MethodInfo method = PlayerLoopRunner.FindMethod(GetType(), methodName);
            if (method == null || !typeof(IEnumerator).IsAssignableFrom(method.ReturnType))
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            return PlayerLoopRunner.StartCoroutine(this, (IEnumerator)method.Invoke(this, null), methodName);
        }

        public void StopCoroutine(Coroutine routine) => PlayerLoopRunner.StopCoroutines(this, c => c == routine);
        public void StopCoroutine(IEnumerator routine) => PlayerLoopRunner.StopCoroutines(this, c => c.routine == routine);
        public void StopCoroutine(string methodName) => PlayerLoopRunner.StopCoroutines(this, c => c.methodName == methodName);
        public void StopAllCoroutines() => PlayerLoopRunner.StopCoroutines(this, c => true);

        public void Invoke(string methodName, float time) => PlayerLoopRunner.AddInvoke(this, methodName, time, 0f);
        /// <summary>
        /// A negative repeatRate gives one call here, as Invoke does, while Unity throws a
        /// UnityException for any negative or near-zero rate other than zero.
        /// </summary>
        public void InvokeRepeating(string methodName, float time, float repeatRate) => PlayerLoopRunner.AddInvoke(this, methodName, time, repeatRate);
        public void CancelInvoke() => PlayerLoopRunner.CancelInvokes(this, null);
        public void CancelInvoke(string methodName) => PlayerLoopRunner.CancelInvokes(this, methodName);
        public bool IsInvoking() => PlayerLoopRunner.IsInvoking(this, null);
        public bool IsInvoking(string methodName) => PlayerLoopRunner.IsInvoking(this, methodName);
    }

    public class YieldInstruction { }

    /// <summary>A running coroutine: a stack of IEnumerators (a nested one runs before its caller goes on).</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly string methodName;
        internal readonly IEnumerator routine;
        internal readonly System.Collections.Generic.Stack<IEnumerator> stack = new System.Collections.Generic.Stack<IEnumerator>();
        internal object waitingOn;
        internal int yieldFrame;
        internal double yieldTime, yieldRealtime;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            this.owner = owner;
            this.routine = routine;
            this.methodName = methodName;
            stack.Push(routine);
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public sealed class WaitForSecondsRealtime : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSecondsRealtime(float time) => seconds = time;
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }
}
