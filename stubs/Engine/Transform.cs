// Stand-in of the Unity engine: Transform hierarchy, RectTransform and RectTransformUtility (screen-space overlay canvas).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform parentT;
        internal readonly List<Transform> children = new();
        internal Vector3 lp;
        internal Quaternion lr = Quaternion.identity;
        internal Vector3 ls = Vector3.one;

        internal virtual Vector3 LocalPos { get => lp; set => lp = value; }
        internal virtual void CopyLocal(Transform s) { lp = s.LocalPos; lr = s.lr; ls = s.ls; }

        public Vector3 localPosition { get => LocalPos; set => LocalPos = value; }
        public Quaternion localRotation { get => lr; set => lr = value; }
        public Vector3 localScale { get => ls; set => ls = value; }
        public Vector3 localEulerAngles { get => lr.eulerAngles; set => lr = Quaternion.Euler(value); }

        public Quaternion rotation
        {
            get => parentT is null ? lr : parentT.rotation * lr;
            set => lr = parentT is null ? value : Quaternion.Inverse(parentT.rotation) * value;
        }
        internal Vector3 lossyScale => parentT is null ? ls : Vector3.Scale(parentT.lossyScale, ls);
        public Vector3 position
        {
            get => parentT is null ? LocalPos : parentT.TransformPoint(LocalPos);
            set => LocalPos = parentT is null ? value : parentT.InverseTransformPoint(value);
        }

        internal Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);
        internal Vector3 InverseTransformPoint(Vector3 p)
        {
            var d = Quaternion.Inverse(rotation) * (p - position);
            var s = lossyScale;
            return new Vector3(s.x == 0 ? 0 : d.x / s.x, s.y == 0 ? 0 : d.y / s.y, s.z == 0 ? 0 : d.z / s.z);
        }
        public void Translate(Vector3 translation) => position += rotation * translation;

        public Transform parent { get => parentT; set => SetParent(value, true); }
        internal Transform root { get { var t = this; while (t.parentT is not null) t = t.parentT; return t; } }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == parentT) return;
            for (var t = p; t is not null; t = t.parentT)
                if (t == this) { Debug.LogError("Cannot make a transform its own ancestor."); return; }
            bool was = go.Live;
            Vector3 wp = position, wscale = lossyScale;
            Quaternion wr = rotation;
            Attach(p);
            if (worldPositionStays)
            {
                position = wp;
                rotation = wr;
                var ps = p is null ? Vector3.one : p.lossyScale;
                ls = new Vector3(ps.x == 0 ? 0 : wscale.x / ps.x, ps.y == 0 ? 0 : wscale.y / ps.y, ps.z == 0 ? 0 : wscale.z / ps.z);
            }
            if (was && !go.Live) Engine.Deactivate(go);
            else if (!was && go.Live) Engine.Activate(go);
        }

        // Re-links without touching local values or lifecycle.
        internal void Attach(Transform p)
        {
            parentT?.children.Remove(this);
            parentT = p;
            p?.children.Add(this);
        }

        // Children by name or "A/B" path, inactive ones too.
        public Transform Find(string n)
        {
            var t = this;
            foreach (var part in n.Split('/'))
            {
                if (part.Length == 0) continue;
                Transform next = null;
                foreach (var c in t.children) if (c.go.name == part && !c.destroyed) { next = c; break; }
                if (next is null) return null;
                t = next;
            }
            return t;
        }

        public IEnumerator GetEnumerator()
        {
            for (int i = 0; i < children.Count; i++) yield return children[i];
        }
    }

    public class RectTransform : Transform
    {
        Vector2 _anchorMin = new(0.5f, 0.5f), _anchorMax = new(0.5f, 0.5f), _pivot = new(0.5f, 0.5f);
        Vector2 _anchoredPosition, _sizeDelta = new(100, 100);
        float _z;

        public Vector2 anchorMin { get => _anchorMin; set => _anchorMin = value; }
        public Vector2 anchorMax { get => _anchorMax; set => _anchorMax = value; }
        public Vector2 pivot { get => _pivot; set => _pivot = value; }
        public Vector2 anchoredPosition { get => _anchoredPosition; set => _anchoredPosition = value; }
        public Vector2 sizeDelta { get => _sizeDelta; set => _sizeDelta = value; }

        public Rect rect
        {
            get
            {
                // A RectTransform whose parent is not a RectTransform takes its size from
                // sizeDelta alone, whereas Unity sizes a root canvas from the screen.
                var ps = parentT is RectTransform p ? p.rect.size : Vector2.zero;
                float w = ps.x * (_anchorMax.x - _anchorMin.x) + _sizeDelta.x, h = ps.y * (_anchorMax.y - _anchorMin.y) + _sizeDelta.y;
                return new Rect(-_pivot.x * w, -_pivot.y * h, w, h);
            }
        }

        // The point of the parent's rect that anchoredPosition is measured from.
        Vector2 AnchorRef()
        {
            if (parentT is not RectTransform p) return Vector2.zero;
            var r = p.rect;
            return new Vector2(r.x + r.width * Mathf.Lerp(_anchorMin.x, _anchorMax.x, _pivot.x),
                               r.y + r.height * Mathf.Lerp(_anchorMin.y, _anchorMax.y, _pivot.y));
        }

        internal override Vector3 LocalPos
        {
            get { var a = _anchoredPosition + AnchorRef(); return new Vector3(a.x, a.y, _z); }
            set { _anchoredPosition = (Vector2)value - AnchorRef(); _z = value.z; }
        }

        internal override void CopyLocal(Transform s)
        {
            base.CopyLocal(s);
            if (s is not RectTransform r) { LocalPos = s.LocalPos; return; }
            _anchorMin = r._anchorMin; _anchorMax = r._anchorMax; _pivot = r._pivot;
            _anchoredPosition = r._anchoredPosition; _sizeDelta = r._sizeDelta; _z = r._z;
        }
    }

    /// <summary>
    /// Empty here: nothing renders or projects through this camera, unlike Unity's.
    /// </summary>
    public class Camera : Behaviour { }

    // A screen-space overlay canvas: a screen point is a world point.
    public static class RectTransformUtility
    {
        /// <summary>
        /// cam is ignored and true is always returned, as the point is only inverse-transformed;
        /// Unity maps the point through the camera for camera-space canvases and returns false when
        /// it cannot reach the rectangle's plane.
        /// </summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = rect.InverseTransformPoint(screenPoint);
            return true;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) =>
            rect is not null && rect.rect.Contains((Vector2)rect.InverseTransformPoint(screenPoint));
    }
}
