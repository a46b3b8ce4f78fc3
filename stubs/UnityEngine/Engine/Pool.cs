// Stand-in for Unity's UnityEngine.Pool (not the engine): ObjectPool<T> pooling through the caller's callbacks.
using System;
using System.Collections.Generic;

namespace UnityEngine.Pool
{
    public interface IObjectPool<T> where T : class
    {
        int CountInactive { get; }
        /// <summary>
        /// Unity's IObjectPool and ObjectPool also offer Get(out T), which returns a PooledObject
        /// that gives the element back when disposed; this stub has only the plain Get.
        /// </summary>
        T Get();
        void Release(T element);
        void Clear();
    }

    public class ObjectPool<T> : IObjectPool<T>, IDisposable where T : class
    {
        private readonly List<T> inactive;
        private readonly Func<T> createFunc;
        private readonly Action<T> actionOnGet, actionOnRelease, actionOnDestroy;
        private readonly bool collectionCheck;
        private readonly int maxSize;

        public int CountAll { get; private set; }
        public int CountActive => CountAll - CountInactive;
        public int CountInactive => inactive.Count;

        public ObjectPool(Func<T> createFunc, Action<T> actionOnGet = null, Action<T> actionOnRelease = null,
            Action<T> actionOnDestroy = null, bool collectionCheck = true, int defaultCapacity = 10, int maxSize = 10000)
        {
            if (maxSize <= 0) throw new ArgumentException("Max Size must be greater than 0", nameof(maxSize));
            this.createFunc = createFunc ?? throw new ArgumentNullException(nameof(createFunc));
            this.actionOnGet = actionOnGet;
            this.actionOnRelease = actionOnRelease;
            this.actionOnDestroy = actionOnDestroy;
            this.collectionCheck = collectionCheck;
            this.maxSize = maxSize;
            inactive = new List<T>(defaultCapacity);
        }

        public T Get()
        {
            T element;
            if (inactive.Count == 0)
            {
                element = createFunc();
                CountAll++;
            }
            else
            {
                element = inactive[inactive.Count - 1];
                inactive.RemoveAt(inactive.Count - 1);
            }
            actionOnGet?.Invoke(element);
            return element;
        }

        public void Release(T element)
        {
            if (collectionCheck && inactive.Count > 0 && inactive.Contains(element))
                throw new InvalidOperationException("Trying to release an object that has already been released to the pool.");
            actionOnRelease?.Invoke(element);
            if (inactive.Count < maxSize)
            {
                inactive.Add(element);
            }
            else
            {
                CountAll--;
                actionOnDestroy?.Invoke(element);
            }
        }

        public void Clear()
        {
            if (actionOnDestroy != null)
            {
                foreach (T element in inactive) actionOnDestroy(element);
            }
            inactive.Clear();
            CountAll = 0;
        }

        public void Dispose() => Clear();
    }
}
