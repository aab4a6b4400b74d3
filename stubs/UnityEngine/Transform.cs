// Stand-in for UnityEngine.Transform: a real parent/child hierarchy with local and world position, rotation and scale.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space { World, Self }

    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform _parent;
        Vector3 lpos = Vector3.zero;
        Quaternion lrot = Quaternion.identity;
        Vector3 lscale = Vector3.one;

        internal Transform() { }

        internal void copylocal(Transform src) { lpos = src.lpos; lrot = src.lrot; lscale = src.lscale; }
        internal void takechildren(Transform src)
        {
            _parent = src._parent;
            if (_parent != null) { int i = _parent.children.IndexOf(src); _parent.children[i] = this; }
            foreach (Transform c in src.children) { c._parent = this; children.Add(c); }
            src.children.Clear();
        }
        internal void setparentraw(Transform p)
        {
            if (_parent != null) _parent.children.Remove(this);
            _parent = p;
            if (p != null) p.children.Add(this);
        }

        internal Transform parentraw => _parent;
        // a scene placeholder sits in containers of the scene: its parents are made on request
        public Transform parent
        {
            get { if (_parent == null && gameObject != null && gameObject.sceneobject) Engine.placeholderparent(this); return _parent; }
            set => SetParent(value, true);
        }
        public int childCount => children.Count;
        public bool hasChanged { get; set; }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            gameObject.sceneobject = false;
            if (p == _parent) return;
            for (Transform t = p; t != null; t = t._parent) if (t == this) return;
            Vector3 wp = position; Quaternion wr = rotation; Vector3 ws = lossyScale;
            bool wasactive = gameObject.activeInHierarchy;
            setparentraw(p);
            if (worldPositionStays)
            {
                position = wp; rotation = wr;
                Vector3 ps = p != null ? p.lossyScale : Vector3.one;
                lscale = new Vector3(ps.x != 0 ? ws.x / ps.x : ws.x, ps.y != 0 ? ws.y / ps.y : ws.y, ps.z != 0 ? ws.z / ps.z : ws.z);
            }
            bool nowactive = gameObject.activeInHierarchy;
            if (wasactive != nowactive) Engine.activechanged(gameObject, nowactive);
        }

        public Transform GetChild(int index)
        {
            if (index >= 0 && index < children.Count) return children[index];
            if (gameObject.placeholder && index >= 0)
            {
                while (children.Count <= index) Engine.placeholderchild(this, "child" + children.Count);
                return children[index];
            }
            throw new UnityException("Transform child out of bounds");
        }
        public Transform Find(string n)
        {
            Transform cur = this;
            foreach (string part in n.Split('/'))
            {
                Transform found = null;
                foreach (Transform c in cur.children) if (c.gameObject.name == part) { found = c; break; }
                if (found == null)
                {
                    if (!cur.gameObject.placeholder) return null;
                    found = Engine.placeholderchild(cur, part);
                }
                cur = found;
            }
            return cur;
        }
        public void SetSiblingIndex(int index)
        {
            if (_parent == null) return;
            _parent.children.Remove(this);
            _parent.children.Insert(Mathf.Clamp(index, 0, _parent.children.Count), this);
        }
        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        public Vector3 localPosition { get => lpos; set { lpos = value; hasChanged = true; } }
        public Quaternion localRotation { get => lrot; set { lrot = Quaternion.Normalize(value); hasChanged = true; } }
        public Vector3 localScale { get => lscale; set { lscale = value; hasChanged = true; } }
        public Vector3 localEulerAngles { get => lrot.eulerAngles; set => localRotation = Quaternion.Euler(value); }
        public Vector3 position
        {
            get => _parent == null ? lpos : _parent.TransformPoint(lpos);
            set { lpos = _parent == null ? value : _parent.InverseTransformPoint(value); hasChanged = true; }
        }
        public Quaternion rotation
        {
            get => _parent == null ? lrot : _parent.rotation * lrot;
            set { lrot = Quaternion.Normalize(_parent == null ? value : Quaternion.Inverse(_parent.rotation) * value); hasChanged = true; }
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 lossyScale => _parent == null ? lscale : Vector3.Scale(_parent.lossyScale, lscale);
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 right { get => rotation * Vector3.right; set => rotation = Quaternion.FromToRotation(Vector3.right, value); }
        public Vector3 up { get => rotation * Vector3.up; set => rotation = Quaternion.FromToRotation(Vector3.up, value); }

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 r = lrot * Vector3.Scale(lscale, p) + lpos;
            return _parent == null ? r : _parent.TransformPoint(r);
        }
        public Vector3 TransformPoint(float x, float y, float z) => TransformPoint(new Vector3(x, y, z));
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 local = _parent == null ? p : _parent.InverseTransformPoint(p);
            Vector3 r = Quaternion.Inverse(lrot) * (local - lpos);
            return new Vector3(lscale.x != 0 ? r.x / lscale.x : 0, lscale.y != 0 ? r.y / lscale.y : 0, lscale.z != 0 ? r.z / lscale.z : 0);
        }
        public Vector3 TransformDirection(Vector3 d) => rotation * d;
        public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;
        public Vector3 TransformVector(Vector3 v)
        {
            Vector3 r = lrot * Vector3.Scale(lscale, v);
            return _parent == null ? r : _parent.TransformVector(r);
        }
        public Vector3 InverseTransformVector(Vector3 v)
        {
            Vector3 r = Quaternion.Inverse(lrot) * (_parent == null ? v : _parent.InverseTransformVector(v));
            return new Vector3(lscale.x != 0 ? r.x / lscale.x : 0, lscale.y != 0 ? r.y / lscale.y : 0, lscale.z != 0 ? r.z / lscale.z : 0);
        }

        public void Translate(Vector3 translation) => Translate(translation, Space.Self);
        public void Translate(Vector3 translation, Space relativeTo) { position += relativeTo == Space.World ? translation : TransformDirection(translation); }
        public void Translate(float x, float y, float z, Space relativeTo = Space.Self) => Translate(new Vector3(x, y, z), relativeTo);
        public void Rotate(Vector3 eulers, Space relativeTo = Space.Self)
        {
            Quaternion q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self) localRotation = lrot * q;
            else rotation = q * rotation;
        }
        public void Rotate(float x, float y, float z, Space relativeTo = Space.Self) => Rotate(new Vector3(x, y, z), relativeTo);
        public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self)
        {
            if (relativeTo == Space.Self) localRotation = lrot * Quaternion.AngleAxis(angle, axis);
            else rotation = Quaternion.AngleAxis(angle, axis) * rotation;
        }
        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }
        public void LookAt(Transform target) => LookAt(target.position, Vector3.up);
        public void LookAt(Transform target, Vector3 worldUp) => LookAt(target.position, worldUp);
        public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);
        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            Vector3 d = worldPosition - position;
            if (d.sqrMagnitude > 0f) rotation = Quaternion.LookRotation(d, worldUp);
        }
    }
}
