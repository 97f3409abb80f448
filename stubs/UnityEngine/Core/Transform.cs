// Stand-in for UnityEngine.Transform and RectTransform: hierarchy, local/world position, rotation and scale, UI rects.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Headless;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        [NonSerialized] internal Transform parentField;
        [NonSerialized] internal List<Transform> children = new List<Transform>();
        public Vector3 localPosition = Vector3.zero;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        internal void TakeOver(Transform old)
        {
            localPosition = old.localPosition; localRotation = old.localRotation; localScale = old.localScale;
            parentField = old.parentField; children = old.children;
            if (parentField != null) parentField.children[parentField.children.IndexOf(old)] = this;
            foreach (var c in children) c.parentField = this;
        }

        /// <summary>
        /// Setting this property gives no warning in this stub. For a RectTransform, Unity logs a
        /// warning suggesting SetParent instead.
        /// </summary>
        public Transform parent { get { return parentField; } set { SetParent(value); } }
        public Transform root { get { var t = this; while (t.parentField != null) t = t.parentField; return t; } }
        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }
        public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }
        public void SetAsLastSibling()
        {
            // For a root transform this stub does nothing. Unity moves a root object to the end of
            // its scene's root order.
            if (parentField == null) return;
            parentField.children.Remove(this);
            parentField.children.Add(this);
        }

        public Transform Find(string path)
        {
            Transform t = this;
            foreach (var part in path.Split('/'))
            {
                Transform next = null;
                foreach (var c in t.children) if (Alive(c) && c.name == part) { next = c; break; }
                if (next == null) return null;
                t = next;
            }
            return t;
        }

        public void SetParent(Transform p) { SetParent(p, true); }
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == parentField) return;
            Vector3 wp = position, ls = lossyScale;
            Quaternion wr = rotation;
            var oldScene = root.gameObject.sceneData;
            if (parentField != null) parentField.children.Remove(this);
            parentField = p;
            if (p != null) p.children.Add(this);
            else gameObject.sceneData = oldScene;
            if (worldPositionStays)
            {
                position = wp;
                rotation = wr;
                Vector3 ps = p != null ? p.lossyScale : Vector3.one;
                localScale = new Vector3(Div(ls.x, ps.x), Div(ls.y, ps.y), Div(ls.z, ps.z));
            }
            Engine.RefreshTree(gameObject);
        }

        static float Div(float a, float b) { return b == 0 ? 0 : a / b; }
        static Vector3 Mul(Vector3 a, Vector3 b) { return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z); }

        public Vector3 position
        {
            get { return parentField == null ? localPosition : parentField.TransformPoint(localPosition); }
            set { localPosition = parentField == null ? value : parentField.InverseTransformPoint(value); }
        }
        public Quaternion rotation
        {
            get { return parentField == null ? localRotation : parentField.rotation * localRotation; }
            set { localRotation = parentField == null ? value : Quaternion.Inverse(parentField.rotation) * value; }
        }
        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
        public Vector3 localEulerAngles { get { return localRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }
        public Vector3 lossyScale { get { return parentField == null ? localScale : Mul(parentField.lossyScale, localScale); } }

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 v = localRotation * Mul(localScale, p) + localPosition;
            return parentField == null ? v : parentField.TransformPoint(v);
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 v = parentField == null ? p : parentField.InverseTransformPoint(p);
            v = Quaternion.Inverse(localRotation) * (v - localPosition);
            return new Vector3(Div(v.x, localScale.x), Div(v.y, localScale.y), Div(v.z, localScale.z));
        }
    }

    public class RectTransform : Transform
    {
        public enum Axis { Horizontal, Vertical }
        Vector2 anchorMinField = new Vector2(0.5f, 0.5f), anchorMaxField = new Vector2(0.5f, 0.5f), pivotField = new Vector2(0.5f, 0.5f);
        Vector2 sizeDeltaField = new Vector2(100f, 100f);

        Rect ParentRect()
        {
            if (parentField is RectTransform p) return p.rect;
            return new Rect(-Screen.width / 2f, -Screen.height / 2f, Screen.width, Screen.height);
        }
        Vector2 AnchorReference()
        {
            Rect pr = ParentRect();
            return new Vector2(pr.x + pr.width * (anchorMinField.x + (anchorMaxField.x - anchorMinField.x) * pivotField.x),
                               pr.y + pr.height * (anchorMinField.y + (anchorMaxField.y - anchorMinField.y) * pivotField.y));
        }
        void Keep(Action change) { Vector2 ap = anchoredPosition; change(); anchoredPosition = ap; }

        public Vector2 anchoredPosition
        {
            get { Vector2 r = AnchorReference(); return new Vector2(localPosition.x - r.x, localPosition.y - r.y); }
            set { Vector2 r = AnchorReference(); localPosition = new Vector3(value.x + r.x, value.y + r.y, localPosition.z); }
        }
        public Vector2 anchorMin { get { return anchorMinField; } set { Keep(() => anchorMinField = value); } }
        public Vector2 anchorMax { get { return anchorMaxField; } set { Keep(() => anchorMaxField = value); } }
        public Vector2 pivot { get { return pivotField; } set { Keep(() => pivotField = value); } }
        public Vector2 sizeDelta { get { return sizeDeltaField; } set { sizeDeltaField = value; } }
        public Rect rect
        {
            get
            {
                Rect pr = ParentRect();
                float w = pr.width * (anchorMaxField.x - anchorMinField.x) + sizeDeltaField.x;
                float h = pr.height * (anchorMaxField.y - anchorMinField.y) + sizeDeltaField.y;
                return new Rect(-pivotField.x * w, -pivotField.y * h, w, h);
            }
        }
        public Vector2 offsetMin
        {
            get { return anchoredPosition - new Vector2(sizeDeltaField.x * pivotField.x, sizeDeltaField.y * pivotField.y); }
            set
            {
                Vector2 max = offsetMax;
                sizeDeltaField = max - value;
                anchoredPosition = value + new Vector2(sizeDeltaField.x * pivotField.x, sizeDeltaField.y * pivotField.y);
            }
        }
        public Vector2 offsetMax
        {
            get { return anchoredPosition + new Vector2(sizeDeltaField.x * (1 - pivotField.x), sizeDeltaField.y * (1 - pivotField.y)); }
            set
            {
                Vector2 min = offsetMin;
                sizeDeltaField = value - min;
                anchoredPosition = min + new Vector2(sizeDeltaField.x * pivotField.x, sizeDeltaField.y * pivotField.y);
            }
        }
        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            Rect pr = ParentRect();
            if (axis == Axis.Horizontal) sizeDeltaField.x = size - pr.width * (anchorMaxField.x - anchorMinField.x);
            else sizeDeltaField.y = size - pr.height * (anchorMaxField.y - anchorMinField.y);
        }
    }
}
