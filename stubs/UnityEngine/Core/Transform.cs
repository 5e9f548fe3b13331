// Stand-in for the Unity engine: Transform (hierarchy, local and world position, rotation and scale).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        private Vector3 m_localPosition = new Vector3(0f, 0f, 0f);
        private Quaternion m_localRotation = Quaternion.identity;
        private Vector3 m_localScale = new Vector3(1f, 1f, 1f);
        private Transform m_parent;
        private readonly List<Transform> m_children = new List<Transform>();

        protected Transform()
        {
        }

        // ---- hierarchy ----

        public Transform parent
        {
            get { return m_parent; }
            set { SetParent(value, true); }
        }

        public Transform root
        {
            get
            {
                Transform t = this;
                while (t.m_parent != null)
                {
                    t = t.m_parent;
                }
                return t;
            }
        }

        public int childCount
        {
            get { return m_children.Count; }
        }

        public Transform GetChild(int index)
        {
            if (index < 0 || index >= m_children.Count)
            {
                throw new UnityException("Transform child out of bounds");
            }
            return m_children[index];
        }

        internal Transform[] ChildrenSnapshot()
        {
            return m_children.ToArray();
        }

        public void SetParent(Transform parent)
        {
            SetParent(parent, true);
        }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (ReferenceEquals(parent, m_parent))
            {
                return;
            }
            if (parent != null && (parent == this || parent.IsChildOf(this)))
            {
                Debug.LogError("Cannot make a transform a child of itself or of its own children.");
                return;
            }
            bool wasActive = gameObject.activeInHierarchy;
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Vector3 worldScale = lossyScale;
            int oldSceneHandle = gameObject.scene.handle;

            if (m_parent != null)
            {
                m_parent.m_children.Remove(this);
            }
            m_parent = parent;
            if (parent != null)
            {
                parent.m_children.Add(this);
            }
            else
            {
                gameObject.m_sceneHandle = oldSceneHandle;
            }

            if (worldPositionStays)
            {
                rotation = worldRotation;
                position = worldPosition;
                Vector3 parentScale = parent != null ? parent.lossyScale : new Vector3(1f, 1f, 1f);
                m_localScale = new Vector3(SafeDivide(worldScale.x, parentScale.x), SafeDivide(worldScale.y, parentScale.y), SafeDivide(worldScale.z, parentScale.z));
            }

            bool isActive = gameObject.activeInHierarchy;
            if (wasActive != isActive)
            {
                gameObject.PropagateActivation(isActive);
            }
        }

        // Taken out of its parent without any activation message (the object is being destroyed).
        internal void DetachFromParent()
        {
            if (m_parent != null)
            {
                int sceneHandle = gameObject.scene.handle;
                m_parent.m_children.Remove(this);
                m_parent = null;
                gameObject.m_sceneHandle = sceneHandle;
            }
        }

        public bool IsChildOf(Transform parent)
        {
            for (Transform t = this; t != null; t = t.m_parent)
            {
                if (ReferenceEquals(t, parent))
                {
                    return true;
                }
            }
            return false;
        }

        public void SetSiblingIndex(int index)
        {
            // A root object keeps its place in this stub, unlike Unity, which also reorders root
            // objects within their scene.
            if (m_parent == null)
            {
                return;
            }
            List<Transform> siblings = m_parent.m_children;
            siblings.Remove(this);
            if (index < 0)
            {
                index = 0;
            }
            if (index > siblings.Count)
            {
                index = siblings.Count;
            }
            siblings.Insert(index, this);
        }

        public void SetAsLastSibling()
        {
            SetSiblingIndex(int.MaxValue);
        }

        // A child by name, or a path of names separated by '/', inactive children included.
        public Transform Find(string name)
        {
            if (name == null)
            {
                return null;
            }
            Transform current = this;
            foreach (string part in name.Split('/'))
            {
                if (part.Length == 0)
                {
                    continue;
                }
                Transform next = null;
                if (part == "..")
                {
                    next = current.m_parent;
                }
                else
                {
                    foreach (Transform child in current.m_children)
                    {
                        if (child.gameObject.name == part)
                        {
                            next = child;
                            break;
                        }
                    }
                }
                if (next == null)
                {
                    return null;
                }
                current = next;
            }
            return current;
        }

        public Transform FindChild(string name)
        {
            return Find(name);
        }

        public IEnumerator GetEnumerator()
        {
            return new ChildEnumerator(this);
        }

        // Walks the children by index, as the engine's enumerator does.
        private sealed class ChildEnumerator : IEnumerator
        {
            private readonly Transform m_outer;
            private int m_currentIndex = -1;

            public ChildEnumerator(Transform outer)
            {
                m_outer = outer;
            }

            public object Current
            {
                get { return m_outer.GetChild(m_currentIndex); }
            }

            public bool MoveNext()
            {
                int childCount = m_outer.childCount;
                return ++m_currentIndex < childCount;
            }

            public void Reset()
            {
                m_currentIndex = -1;
            }
        }

        // ---- local values ----

        public Vector3 localPosition
        {
            get { return m_localPosition; }
            set { m_localPosition = value; }
        }

        public Quaternion localRotation
        {
            get { return m_localRotation; }
            set { m_localRotation = Quaternion.Normalize(value); }
        }

        public Vector3 localScale
        {
            get { return m_localScale; }
            set { m_localScale = value; }
        }

        public Vector3 localEulerAngles
        {
            get { return m_localRotation.eulerAngles; }
            set { localRotation = Quaternion.Euler(value); }
        }

        // ---- world values ----

        public Vector3 position
        {
            get { return m_parent == null ? m_localPosition : m_parent.TransformPoint(m_localPosition); }
            set { localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation; }
            set { localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value; }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        public Vector3 lossyScale
        {
            get { return m_parent == null ? m_localScale : Vector3.Scale(m_parent.lossyScale, m_localScale); }
        }

        public Vector3 forward
        {
            get { return rotation * new Vector3(0f, 0f, 1f); }
            set { rotation = Quaternion.LookRotation(value); }
        }

        public Vector3 right
        {
            get { return rotation * new Vector3(1f, 0f, 0f); }
            set { rotation = Quaternion.FromToRotation(new Vector3(1f, 0f, 0f), value); }
        }

        public Vector3 up
        {
            get { return rotation * new Vector3(0f, 1f, 0f); }
            set { rotation = Quaternion.FromToRotation(new Vector3(0f, 1f, 0f), value); }
        }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                Matrix4x4 local = Matrix4x4.TRS(m_localPosition, m_localRotation, m_localScale);
                return m_parent == null ? local : m_parent.localToWorldMatrix * local;
            }
        }

        public Matrix4x4 worldToLocalMatrix
        {
            get
            {
                Matrix4x4 inverseLocal =
                    Matrix4x4.TRS(new Vector3(0f, 0f, 0f), Quaternion.identity, new Vector3(SafeDivide(1f, m_localScale.x), SafeDivide(1f, m_localScale.y), SafeDivide(1f, m_localScale.z)))
                    * Matrix4x4.TRS(new Vector3(0f, 0f, 0f), Quaternion.Inverse(m_localRotation), new Vector3(1f, 1f, 1f))
                    * Matrix4x4.TRS(-m_localPosition, Quaternion.identity, new Vector3(1f, 1f, 1f));
                return m_parent == null ? inverseLocal : inverseLocal * m_parent.worldToLocalMatrix;
            }
        }

        // ---- conversions ----

        public Vector3 TransformPoint(Vector3 position)
        {
            Vector3 inParent = m_localPosition + m_localRotation * Vector3.Scale(m_localScale, position);
            return m_parent == null ? inParent : m_parent.TransformPoint(inParent);
        }

        public Vector3 InverseTransformPoint(Vector3 position)
        {
            Vector3 inParent = m_parent == null ? position : m_parent.InverseTransformPoint(position);
            Vector3 unrotated = Quaternion.Inverse(m_localRotation) * (inParent - m_localPosition);
            return new Vector3(SafeDivide(unrotated.x, m_localScale.x), SafeDivide(unrotated.y, m_localScale.y), SafeDivide(unrotated.z, m_localScale.z));
        }

        public Vector3 TransformDirection(Vector3 direction)
        {
            return rotation * direction;
        }

        // ---- moves ----

        // Moves along the object's own axes.
        public void Translate(Vector3 translation)
        {
            position = position + TransformDirection(translation);
        }

        // Rotations about the object's own axes.
        public void Rotate(Vector3 eulerAngles)
        {
            localRotation = m_localRotation * Quaternion.Euler(eulerAngles);
        }

        public void Rotate(float xAngle, float yAngle, float zAngle)
        {
            Rotate(new Vector3(xAngle, yAngle, zAngle));
        }

        public void Rotate(Vector3 axis, float angle)
        {
            localRotation = m_localRotation * Quaternion.AngleAxis(angle, axis);
        }

        public void LookAt(Vector3 worldPosition)
        {
            LookAt(worldPosition, new Vector3(0f, 1f, 0f));
        }

        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            Vector3 direction = worldPosition - position;
            if (direction.sqrMagnitude < 1e-12f)
            {
                return;
            }
            rotation = Quaternion.LookRotation(direction, worldUp);
        }

        // ---- engine side ----

        // AddComponent of a Transform subtype (RectTransform) replaces the plain Transform in place.
        internal void TakeOver(Transform old)
        {
            m_localPosition = old.m_localPosition;
            m_localRotation = old.m_localRotation;
            m_localScale = old.m_localScale;
            m_parent = old.m_parent;
            if (m_parent != null)
            {
                int index = m_parent.m_children.IndexOf(old);
                m_parent.m_children[index] = this;
            }
            foreach (Transform child in old.m_children)
            {
                child.m_parent = this;
                m_children.Add(child);
            }
            old.m_children.Clear();
            old.m_parent = null;
        }

        private static float SafeDivide(float a, float b)
        {
            return b == 0f ? 0f : a / b;
        }
    }
}
