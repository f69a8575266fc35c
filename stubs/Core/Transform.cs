// Stand-in for Unity (stubs/): Transform, the place of an object (local TRS under its parent) and its children.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Vector3 localPositionField;
        internal Quaternion localRotationField = Quaternion.identity;
        internal Vector3 localScaleField = Vector3.one;
        internal Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        public bool hasChanged { get; set; } = true;

        protected void MarkChanged()
        {
            hasChanged = true;
            foreach (Transform c in children) c.MarkChanged();
        }

        public virtual Vector3 localPosition
        {
            get => localPositionField;
            set { localPositionField = value; MarkChanged(); }
        }

        public virtual Vector3 position
        {
            get => parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition);
            set => localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value);
        }

        public Quaternion localRotation
        {
            get => localRotationField;
            set { localRotationField = value; MarkChanged(); }
        }

        public Quaternion rotation
        {
            get => parentTransform == null ? localRotationField : parentTransform.rotation * localRotationField;
            set => localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
        }

        public Vector3 localScale
        {
            get => localScaleField;
            set { localScaleField = value; MarkChanged(); }
        }

        /// <summary>
        /// Scales are multiplied axis by axis and rotation is ignored, so under a rotated parent
        /// with non-uniform scale this differs from Unity's lossyScale, which takes that rotation
        /// into account.
        /// </summary>
        public Vector3 lossyScale => parentTransform == null ? localScaleField : Vector3.Scale(parentTransform.lossyScale, localScaleField);

        public Vector3 forward => rotation * Vector3.forward;

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 local = localRotationField * Vector3.Scale(localScaleField, p) + localPosition;
            return parentTransform == null ? local : parentTransform.TransformPoint(local);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 inParent = parentTransform == null ? p : parentTransform.InverseTransformPoint(p);
            Vector3 v = Quaternion.Inverse(localRotationField) * (inParent - localPosition);
            return new Vector3(Div(v.x, localScaleField.x), Div(v.y, localScaleField.y), Div(v.z, localScaleField.z));
        }

        public Vector3 TransformVector(Vector3 v) => TransformPoint(v) - TransformPoint(Vector3.zero);

        static float Div(float a, float b) => b == 0f ? 0f : a / b;

        // ---- hierarchy ----

        public Transform parent
        {
            get => parentTransform;
            set => SetParent(value, true);
        }

        public Transform root
        {
            get
            {
                Transform t = this;
                while (t.parentTransform != null) t = t.parentTransform;
                return t;
            }
        }

        public int childCount => children.Count;

        public Transform GetChild(int index) => children[index];

        public void SetParent(Transform parent) => SetParent(parent, true);

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            if (newParent == this || (newParent != null && newParent.IsChildOf(this)))
            {
                Debug.LogError("SetParent: cannot parent a transform under itself");
                return;
            }
            if (newParent is null == false && newParent.destroyed) newParent = null;
            Vector3 pos = position;
            Quaternion rot = rotation;
            Vector3 scale = lossyScale;
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                Vector3 ps = newParent == null ? Vector3.one : newParent.lossyScale;
                localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            MarkChanged();
            OnParentChanged();
            EngineHost.Refresh(gameObjectRef);
        }

        /// <summary>Hook for subclasses (RectTransform) when the parent changes.</summary>
        internal virtual void OnParentChanged() { }

        public bool IsChildOf(Transform parent)
        {
            for (Transform t = this; t != null; t = t.parentTransform)
                if (t == parent) return true;
            return false;
        }

        public Transform Find(string n)
        {
            Transform t = this;
            foreach (string part in n.Split('/'))
            {
                if (part.Length == 0) continue;
                Transform next = null;
                foreach (Transform c in t.children)
                    if (c.gameObjectRef.name == part) { next = c; break; }
                if (next == null) return null;
                t = next;
            }
            return t;
        }

        public void SetSiblingIndex(int index)
        {
            if (parentTransform == null) return;
            List<Transform> list = parentTransform.children;
            list.Remove(this);
            list.Insert(Math.Max(0, Math.Min(index, list.Count)), this);
            OnParentChanged();
        }

        public void SetAsFirstSibling() => SetSiblingIndex(0);

        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        public IEnumerator GetEnumerator()
        {
            for (int i = 0; i < children.Count; i++) yield return children[i];
        }
    }
}
