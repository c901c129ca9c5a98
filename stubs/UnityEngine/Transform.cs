// Stands in for UnityEngine.Transform: the parent/child hierarchy with local and world position, rotation and scale.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space { World, Self }

    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> Children = new List<Transform>();
        Transform parentRaw;
        Vector3 localPositionRaw = Vector3.zero;
        Quaternion localRotationRaw = Quaternion.identity;
        Vector3 localScaleRaw = Vector3.one;

        public bool hasChanged { get; set; }
        public Transform parent { get { return parentRaw; } set { SetParent(value, true); } }
        public Transform root { get { Transform t = this; while (t.parentRaw != null) t = t.parentRaw; return t; } }
        public int childCount { get { return Children.Count; } }
        public Transform GetChild(int index) { return Children[index]; }
        /// <summary>
        /// Enumerates a copy of the child list, so children added, removed or reparented during a
        /// foreach don't change the loop; Unity's enumerator reads the live children by index,
        /// where such changes can skip or repeat a child.
        /// </summary>
        public IEnumerator GetEnumerator() { return Children.ToArray().GetEnumerator(); }

        public Vector3 localPosition { get { return localPositionRaw; } set { localPositionRaw = value; hasChanged = true; } }
        public Quaternion localRotation { get { return localRotationRaw; } set { localRotationRaw = value; hasChanged = true; } }
        public Vector3 localScale { get { return localScaleRaw; } set { localScaleRaw = value; hasChanged = true; } }
        public Vector3 localEulerAngles { get { return localRotationRaw.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                var m = Matrix4x4.TRS(localPositionRaw, localRotationRaw, localScaleRaw);
                return parentRaw == null ? m : parentRaw.localToWorldMatrix * m;
            }
        }
        public Matrix4x4 worldToLocalMatrix { get { return localToWorldMatrix.inverse; } }

        public Vector3 position
        {
            get { return parentRaw == null ? localPositionRaw : parentRaw.localToWorldMatrix.MultiplyPoint3x4(localPositionRaw); }
            set { localPosition = parentRaw == null ? value : parentRaw.worldToLocalMatrix.MultiplyPoint3x4(value); }
        }
        public Quaternion rotation
        {
            get { return parentRaw == null ? localRotationRaw : parentRaw.rotation * localRotationRaw; }
            set { localRotation = parentRaw == null ? value : Quaternion.Inverse(parentRaw.rotation) * value; }
        }
        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
        /// <summary>
        /// Multiplies scales axis by axis and ignores rotation, while Unity derives lossyScale from
        /// the world matrix: a child rotated 90 degrees about z under a parent scaled (2, 1, 1)
        /// reports (1, 2, 1) in Unity but (2, 1, 1) here.
        /// </summary>
        public Vector3 lossyScale { get { return parentRaw == null ? localScaleRaw : Vector3.Scale(parentRaw.lossyScale, localScaleRaw); } }

        public Vector3 right { get { return rotation * Vector3.right; } set { rotation = Quaternion.FromToRotation(Vector3.right, value); } }
        public Vector3 up { get { return rotation * Vector3.up; } set { rotation = Quaternion.FromToRotation(Vector3.up, value); } }
        public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation) { this.rotation = rotation; this.position = position; }
        public void SetLocalPositionAndRotation(Vector3 localPosition, Quaternion localRotation) { this.localPosition = localPosition; this.localRotation = localRotation; }
        public void GetLocalPositionAndRotation(out Vector3 localPosition, out Quaternion localRotation) { localPosition = localPositionRaw; localRotation = localRotationRaw; }
        public void GetPositionAndRotation(out Vector3 position, out Quaternion rotation) { position = this.position; rotation = this.rotation; }

        public Vector3 TransformPoint(Vector3 position) { return localToWorldMatrix.MultiplyPoint3x4(position); }
        public Vector3 TransformPoint(float x, float y, float z) { return TransformPoint(new Vector3(x, y, z)); }
        public Vector3 InverseTransformPoint(Vector3 position) { return worldToLocalMatrix.MultiplyPoint3x4(position); }
        public Vector3 InverseTransformPoint(float x, float y, float z) { return InverseTransformPoint(new Vector3(x, y, z)); }
        public Vector3 TransformDirection(Vector3 direction) { return rotation * direction; }
        public Vector3 TransformDirection(float x, float y, float z) { return TransformDirection(new Vector3(x, y, z)); }
        public Vector3 InverseTransformDirection(Vector3 direction) { return Quaternion.Inverse(rotation) * direction; }
        public Vector3 InverseTransformDirection(float x, float y, float z) { return InverseTransformDirection(new Vector3(x, y, z)); }
        public Vector3 TransformVector(Vector3 vector) { return localToWorldMatrix.MultiplyVector(vector); }
        public Vector3 InverseTransformVector(Vector3 vector) { return worldToLocalMatrix.MultiplyVector(vector); }

        public void Translate(Vector3 translation) { Translate(translation, Space.Self); }
        public void Translate(Vector3 translation, Space relativeTo) { position += relativeTo == Space.World ? translation : TransformDirection(translation); }
        public void Translate(float x, float y, float z, Space relativeTo = Space.Self) { Translate(new Vector3(x, y, z), relativeTo); }
        public void Translate(Vector3 translation, Transform relativeTo) { position += relativeTo != null ? relativeTo.TransformDirection(translation) : translation; }
        public void Rotate(Vector3 eulers, Space relativeTo = Space.Self)
        {
            Quaternion q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self) localRotation = localRotationRaw * q;
            else rotation = q * rotation;
        }
        public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo = Space.Self) { Rotate(new Vector3(xAngle, yAngle, zAngle), relativeTo); }
        public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self)
        {
            if (relativeTo == Space.Self) localRotation = localRotationRaw * Quaternion.AngleAxis(angle, axis);
            else rotation = Quaternion.AngleAxis(angle, axis) * rotation;
        }
        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }
        public void LookAt(Transform target) { if (target != null) LookAt(target.position, Vector3.up); }
        public void LookAt(Transform target, Vector3 worldUp) { if (target != null) LookAt(target.position, worldUp); }
        public void LookAt(Vector3 worldPosition) { LookAt(worldPosition, Vector3.up); }
        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            Vector3 dir = worldPosition - position;
            if (dir.sqrMagnitude > 0f) rotation = Quaternion.LookRotation(dir, worldUp);
        }

        public void SetParent(Transform p) { SetParent(p, true); }
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == parentRaw) return;
            for (Transform t = p; t != null; t = t.parentRaw) if (t == this) return;
            Vector3 pos = position; Quaternion rot = rotation; Vector3 scale = lossyScale;
            var before = gameObject.Snapshot();
            SetParentRaw(p);
            if (worldPositionStays)
            {
                rotation = rot;
                position = pos;
                Vector3 ps = p != null ? p.lossyScale : Vector3.one;
                localScale = new Vector3(ps.x != 0 ? scale.x / ps.x : scale.x, ps.y != 0 ? scale.y / ps.y : scale.y, ps.z != 0 ? scale.z / ps.z : scale.z);
            }
            EngineLoop.ApplyActivation(before, gameObject.Snapshot());
        }
        internal void SetParentRaw(Transform p)
        {
            if (parentRaw != null) parentRaw.Children.Remove(this);
            parentRaw = p;
            if (p != null)
            {
                p.Children.Add(this);
                gameObject.sceneRaw = p.gameObject.scene;
            }
            hasChanged = true;
        }
        internal void MoveInto(Transform replacement)
        {
            replacement.localPositionRaw = localPositionRaw;
            replacement.localRotationRaw = localRotationRaw;
            replacement.localScaleRaw = localScaleRaw;
            replacement.hasChanged = true;
            if (parentRaw != null)
            {
                parentRaw.Children[parentRaw.Children.IndexOf(this)] = replacement;
                replacement.parentRaw = parentRaw;
                parentRaw = null;
            }
            foreach (var c in Children) c.parentRaw = replacement;
            replacement.Children.AddRange(Children);
            Children.Clear();
        }
        public void DetachChildren() { foreach (var c in Children.ToArray()) c.SetParent(null, true); }

        public Transform Find(string n)
        {
            Transform current = this;
            foreach (string part in n.Split('/'))
            {
                if (part.Length == 0) continue;
                Transform next = null;
                foreach (var c in current.Children) if (c.name == part) { next = c; break; }
                if (next == null) return null;
                current = next;
            }
            return current;
        }
        public Transform FindChild(string n) { return Find(n); }
        public bool IsChildOf(Transform p)
        {
            for (Transform t = this; t != null; t = t.parentRaw) if (t == p) return true;
            return false;
        }
        public int GetSiblingIndex() { return parentRaw != null ? parentRaw.Children.IndexOf(this) : EngineLoop.RootIndex(this); }
        public void SetSiblingIndex(int index)
        {
            // A root transform is left where it is here, even though GetSiblingIndex reports a
            // root index; Unity reorders root objects among the scene's roots.
            if (parentRaw == null) return;
            parentRaw.Children.Remove(this);
            parentRaw.Children.Insert(Mathf.Clamp(index, 0, parentRaw.Children.Count), this);
        }
        public void SetAsFirstSibling() { SetSiblingIndex(0); }
        public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }
    }
}
