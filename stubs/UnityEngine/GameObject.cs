// Stand-in for Unity's UnityEngine.GameObject, Transform and RectTransform (hierarchy, components, activation; no layout maths).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfFlag = true;
        internal bool keep;
        readonly RectTransform rectTransform;

        public GameObject(string name)
        {
            this.name = name;
            Player.objects.Add(this);
            // Every object gets a RectTransform here; Unity gives a plain Transform to objects
            // made with new GameObject.
            rectTransform = (RectTransform)AddRaw(typeof(RectTransform));
        }

        public Transform transform { get { return rectTransform; } }
        public bool activeSelf { get { return activeSelfFlag; } }
        public bool activeInHierarchy { get { return activeSelfFlag && (rectTransform.parentT == null || rectTransform.parentT.go.activeInHierarchy); } }

        public void SetActive(bool value)
        {
            if (activeSelfFlag == value)
                return;
            bool before = activeInHierarchy;
            activeSelfFlag = value;
            if (before != activeInHierarchy)
                Player.RefreshTree(this);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (req.m_Type0 != null && GetComponent(req.m_Type0) == null)
                    AddComponent(req.m_Type0);
            Component c = AddRaw(type);
            Player.Refresh(c);
            return c;
        }

        internal Component AddRaw(Type type)
        {
            Component c = (Component)Activator.CreateInstance(type, true);
            c.go = this;
            components.Add(c);
            Player.components.Add(c);
            return c;
        }

        Component GetComponent(Type type)
        {
            foreach (Component c in components)
                if (!c.destroyed && type.IsInstanceOfType(c))
                    return c;
            return null;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
                if (!c.destroyed && c is T t)
                    return t;
            return default(T);
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            List<T> found = new List<T>();
            Collect(this, includeInactive, found, true);
            return found.Count > 0 ? found[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> found = new List<T>();
            Collect(this, includeInactive, found, false);
            return found.ToArray();
        }

        static void Collect<T>(GameObject go, bool includeInactive, List<T> found, bool firstOnly)
        {
            if (!includeInactive && !go.activeInHierarchy)
                return;
            foreach (Component c in go.components)
            {
                if (!c.destroyed && c is T t)
                {
                    found.Add(t);
                    if (firstOnly)
                        return;
                }
            }
            foreach (Transform child in go.rectTransform.children)
            {
                Collect(child.go, includeInactive, found, firstOnly);
                if (firstOnly && found.Count > 0)
                    return;
            }
        }
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform parentT;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 position;
        public Vector3 localScale = Vector3.one;

        public Transform root
        {
            get
            {
                Transform t = this;
                while (t.parentT != null)
                    t = t.parentT;
                return t;
            }
        }

        public int childCount { get { return children.Count; } }

        public Transform GetChild(int index) { return children[index]; }

        public void SetParent(Transform p) { SetParent(p, true); }

        /// <summary>
        /// worldPositionStays is ignored and position never changes; Unity adjusts the local
        /// transform to keep the world position.
        /// </summary>
        public void SetParent(Transform p, bool worldPositionStays)
        {
            for (Transform t = p; t != null; t = t.parentT)
                if (t == this)
                    throw new InvalidOperationException("SetParent: '" + name + "' cannot be its own ancestor");
            bool before = go.activeInHierarchy;
            if (parentT != null)
                parentT.children.Remove(this);
            parentT = p;
            if (p != null)
                p.children.Add(this);
            if (before != go.activeInHierarchy)
                Player.RefreshTree(go);
        }

        /// <summary>
        /// Only subtracts the position; Unity also undoes rotation and scale.
        /// </summary>
        public Vector3 InverseTransformPoint(Vector3 p) { return p - position; }

        public Vector3 InverseTransformPoint(float x, float y, float z) { return InverseTransformPoint(new Vector3(x, y, z)); }

        public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 offsetMax;

        public Rect rect { get { return new Rect(-sizeDelta.x / 2, -sizeDelta.y / 2, sizeDelta.x, sizeDelta.y); } }

        /// <summary>
        /// Assumes a centred pivot and no rotation or scale, which Unity applies.
        /// </summary>
        public void GetWorldCorners(Vector3[] corners)
        {
            float hw = sizeDelta.x / 2, hh = sizeDelta.y / 2;
            corners[0] = new Vector3(position.x - hw, position.y - hh, position.z);
            corners[1] = new Vector3(position.x - hw, position.y + hh, position.z);
            corners[2] = new Vector3(position.x + hw, position.y + hh, position.z);
            corners[3] = new Vector3(position.x + hw, position.y - hh, position.z);
        }
    }
}
