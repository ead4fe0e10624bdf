// Stand-in for UnityEngine's GameObject, Component, Behaviour, MonoBehaviour and Transform, written from this
// project's calls. A GameObject whose root is marked isPrefab is an asset: no messages, not found by Find.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class GameObject : Object
    {
        [NonSerialized] internal List<Component> components = new List<Component>();
        [NonSerialized] private bool prefab;
        [SerializeField] private bool active = true;
        public int layer;
        public string tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            Loop.gameObjects.Add(this);
            AddComponent<Transform>();
        }

        public Transform transform => components[0] as Transform;
        public GameObject gameObject => this;
        /// <summary>Marks a root object as a prefab or asset (host only).</summary>
        public bool isPrefab { get => transform.parent ? transform.root.gameObject.prefab : prefab; set => prefab = value; }
        internal bool inScene => this && !isPrefab;
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (active == value) return;
            var subtree = transform.GetComponentsInChildren<Transform>(true).Select(t => t.gameObject).ToList();
            var before = subtree.Select(g => g.activeInHierarchy).ToList();
            active = value;
            for (int i = 0; i < subtree.Count; i++)
            {
                if (before[i] == subtree[i].activeInHierarchy) continue;
                foreach (var c in subtree[i].components.ToList())
                    if (value) Loop.Activate(c); else if (c is Behaviour b && b && b.awoken && b.enabled) Loop.Send(c, "OnDisable");
            }
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            // This stub adds only the first type a RequireComponent names. Unity also adds the
            // second and third types when they are given.
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (!GetComponent(r.m_Type0)) AddComponent(r.m_Type0);
            var c = (Component)Activator.CreateInstance(type, true);
            Serializer.FillNulls(c);
            Attach(c);
            Loop.Activate(c);
            return c;
        }

        internal void Attach(Component c)
        {
            c.owner = this;
            components.Add(c);
            Loop.components.Add(c);
        }

        public Component GetComponent(Type type) => components.FirstOrDefault(c => c && type.IsInstanceOfType(c));
        public T GetComponent<T>() => components.Where(c => c).OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.Where(c => c).OfType<T>().ToArray();
        public T GetComponentInChildren<T>() => transform.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => transform.GetComponentsInChildren<T>(includeInactive);

        public void SendMessage(string methodName) => SendMessage(methodName, null);
        public void SendMessage(string methodName, object value)
        {
            foreach (var c in components.ToList())
                if (c is MonoBehaviour) Loop.Send(c, methodName, value == null ? null : new[] { value });
        }

        /// <summary>
        /// This stub compares only the name. Unity's GameObject.Find also treats a name containing
        /// '/' as a path through the hierarchy.
        /// </summary>
        public static GameObject Find(string name)
            => name == null ? null : Loop.gameObjects.FirstOrDefault(g => g.inScene && g.activeInHierarchy && g.name == name);

        /// <summary>
        /// A tag that no object uses gives null in this stub. Unity throws when the tag is not
        /// defined in the project.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag)
            => Loop.gameObjects.FirstOrDefault(g => g.inScene && g.activeInHierarchy && g.tag == tag);
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject owner;
        [NonSerialized] internal bool awoken, started;

        public GameObject gameObject => owner;
        public Transform transform => owner.transform;
        public string tag { get => owner.tag; set => owner.tag = value; }
        public override string name { get => owner.name; set => owner.name = value; }

        public Component GetComponent(Type type) => owner.GetComponent(type);
        public T GetComponent<T>() => owner.GetComponent<T>();
        public T[] GetComponents<T>() => owner.GetComponents<T>();
        public T GetComponentInChildren<T>() => owner.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => owner.GetComponentsInChildren<T>(includeInactive);

        public T GetComponentInParent<T>()
        {
            for (var t = transform; t; t = t.parent)
            {
                var c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }

        public void SendMessage(string methodName) => owner.SendMessage(methodName);
        public void SendMessage(string methodName, object value) => owner.SendMessage(methodName, value);
    }

    public class Behaviour : Component
    {
        [SerializeField] private bool m_Enabled = true;
        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (awoken && owner.activeInHierarchy) Loop.Send(this, value ? "OnEnable" : "OnDisable");
            }
        }
        public bool isActiveAndEnabled => enabled && owner.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) => Loop.StartCoroutine(this, routine);
    }

    public class Transform : Component
    {
        [SerializeField] private Vector3 m_LocalPosition;
        [SerializeField] private Quaternion m_LocalRotation = Quaternion.identity;
        [NonSerialized] private Transform parentTransform;
        [NonSerialized] internal List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get => m_LocalPosition; set => m_LocalPosition = value; }
        public Quaternion localRotation { get => m_LocalRotation; set => m_LocalRotation = value; }
        /// <summary>
        /// This stub has no scale, so world position and rotation come only from the parents'
        /// positions and rotations. Unity also applies each parent's scale.
        /// </summary>
        public Vector3 position
        {
            get => parentTransform ? parentTransform.position + parentTransform.rotation * m_LocalPosition : m_LocalPosition;
            set => m_LocalPosition = parentTransform ? Quaternion.Inverse(parentTransform.rotation) * (value - parentTransform.position) : value;
        }
        public Quaternion rotation
        {
            get => parentTransform ? parentTransform.rotation * m_LocalRotation : m_LocalRotation;
            set => m_LocalRotation = parentTransform ? Quaternion.Inverse(parentTransform.rotation) * value : value;
        }
        public Vector3 forward => rotation * Vector3.forward;
        public Transform root => parentTransform ? parentTransform.root : this;

        public Transform parent { get => parentTransform; set => SetParent(value); }

        public void SetParent(Transform newParent) => SetParent(newParent, true);
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 p = position; Quaternion r = rotation;
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
            if (worldPositionStays) { position = p; rotation = r; }
        }

        public Transform Find(string n)
        {
            Transform t = this;
            foreach (var part in n.Split('/'))
                if ((t = t.children.FirstOrDefault(c => c && c.name == part)) == null) return null;
            return t;
        }

        public Vector3 InverseTransformDirection(Vector3 direction) => Quaternion.Inverse(rotation) * direction;

        public new T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();
        public new T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Collect(this, includeInactive, list);
            return list.ToArray();
        }

        private static void Collect<T>(Transform t, bool includeInactive, List<T> list)
        {
            if (!includeInactive && !t.gameObject.activeInHierarchy) return;
            list.AddRange(t.gameObject.GetComponents<T>());
            foreach (var c in t.children.ToList()) Collect(c, includeInactive, list);
        }
    }
}
