// Stand-in for Unity's UnityEngine.Transform (not the engine): parent/child and real position math.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform parentRef;
        internal readonly List<Transform> children = new List<Transform>();
        internal Vector3 localPositionValue;
        internal Quaternion localRotationValue = Quaternion.identity;
        internal Vector3 localScaleValue = Vector3.one;

        /// <summary>
        /// Setting parent on a RectTransform makes Unity log a warning that advises SetParent with
        /// worldPositionStays false; this setter logs no warning.
        /// </summary>
        public Transform parent { get => parentRef; set => SetParent(value, true); }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public Vector3 localPosition { get => localPositionValue; set => localPositionValue = value; }
        public Quaternion localRotation { get => localRotationValue; set => localRotationValue = value; }
        public Vector3 localScale { get => localScaleValue; set => localScaleValue = value; }

        public Vector3 position
        {
            get => parentRef is null ? localPositionValue : parentRef.TransformPoint(localPositionValue);
            set => localPositionValue = parentRef is null ? value : parentRef.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parentRef is null ? localRotationValue : parentRef.rotation * localRotationValue;
            set => localRotationValue = parentRef is null ? value : Quaternion.Inverse(parentRef.rotation) * value;
        }

        /// <summary>The scales multiplied up the parent chain (rotation skew is left out, as in Unity's approximation).</summary>
        public Vector3 lossyScale
        {
            get
            {
                Vector3 s = localScaleValue;
                for (Transform p = parentRef; !(p is null); p = p.parentRef) s = Mul(s, p.localScaleValue);
                return s;
            }
        }

        public Vector3 TransformPoint(Vector3 point)
        {
            for (Transform t = this; !(t is null); t = t.parentRef)
                point = t.localRotationValue * Mul(point, t.localScaleValue) + t.localPositionValue;
            return point;
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            if (!(parentRef is null)) point = parentRef.InverseTransformPoint(point);
            return Div(Quaternion.Inverse(localRotationValue) * (point - localPositionValue), localScaleValue);
        }

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }

        public void Rotate(Vector3 eulers, Space relativeTo = Space.Self)
        {
            Quaternion turn = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self) localRotationValue = localRotationValue * turn;
            else rotation = turn * rotation;
        }

        public void Rotate(float xAngle, float yAngle, float zAngle) => Rotate(new Vector3(xAngle, yAngle, zAngle));

        public void LookAt(Transform target) => LookAt(target.position);

        public void LookAt(Vector3 worldPosition)
        {
            Vector3 forward = worldPosition - position;
            if (forward != Vector3.zero) rotation = Quaternion.LookRotation(forward);
        }

        public bool IsChildOf(Transform parent)
        {
            for (Transform t = this; !(t is null); t = t.parentRef)
                if (ReferenceEquals(t, parent)) return true;
            return false;
        }

        public void SetParent(Transform parent) => SetParent(parent, true);

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (ReferenceEquals(parent, parentRef)) return;
            if (!(parent is null) && parent.IsChildOf(this))
            {
                Debug.LogError("Cannot make '" + name + "' a child of its own descendant '" + parent.name + "'.");
                return;
            }
            Vector3 worldPosition = position, worldScale = lossyScale;
            Quaternion worldRotation = rotation;
            Link(parent);
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
                localScaleValue = parent is null ? worldScale : Div(worldScale, parent.lossyScale);
            }
            PlayerLoopRunner.Refresh(owner);
        }

        /// <summary>Moves this under parent (null: a scene root) without messages or keeping the world pose.</summary>
        internal void Link(Transform parent)
        {
            List<GameObject> roots = PlayerLoopRunner.roots;
            if (parentRef is null)
            {
                int index = roots.LastIndexOf(owner);
                if (index >= 0) roots.RemoveAt(index);
            }
            else parentRef.children.Remove(this);
            parentRef = parent;
            if (parent is null) roots.Add(owner);
            else parent.children.Add(this);
        }

        /// <summary>Takes the place of the transform a GameObject had (a RectTransform replacing a Transform).</summary>
        internal void TakeOver(Transform old)
        {
            localPositionValue = old.localPositionValue;
            localRotationValue = old.localRotationValue;
            localScaleValue = old.localScaleValue;
            parentRef = old.parentRef;
            if (!(parentRef is null)) parentRef.children[parentRef.children.IndexOf(old)] = this;
            children.AddRange(old.children);
            foreach (Transform child in children) child.parentRef = this;
            old.destroyed = true;
        }

        public int GetSiblingIndex() => parentRef is null ? PlayerLoopRunner.roots.IndexOf(owner) : parentRef.children.IndexOf(this);

        public void SetSiblingIndex(int index)
        {
            if (parentRef is null) Move(PlayerLoopRunner.roots, owner, index);
            else Move(parentRef.children, this, index);
        }

        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        static void Move<T>(List<T> list, T item, int index)
        {
            list.Remove(item);
            list.Insert(Math.Clamp(index, 0, list.Count), item);
        }

        /// <summary>Goes over a copy of the children, so the loop body may reparent or destroy them.</summary>
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        static Vector3 Mul(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        static Vector3 Div(Vector3 a, Vector3 b) => new Vector3(b.x == 0f ? 0f : a.x / b.x, b.y == 0f ? 0f : a.y / b.y, b.z == 0f ? 0f : a.z / b.z);
    }
}
