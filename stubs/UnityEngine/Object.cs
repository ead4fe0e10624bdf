// Stand-in for UnityEngine's Object, ScriptableObject and Resources, written from this project's calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        [NonSerialized] private string objectName = "";
        [NonSerialized] internal bool destroyed;
        public virtual string name { get => objectName; set => objectName = value ?? ""; }

        public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && !o.destroyed;
        public static bool operator ==(Object a, Object b) => (!a && !b) || ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && !this;
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name;

        public static T Instantiate<T>(T original) where T : Object => Serializer.Clone(original, null, false);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Serializer.Clone(original, parent, false);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
            => Instantiate(original, position, rotation, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
            => Serializer.Clone(original, parent, true, position, rotation);

        /// <summary>Destroys at the end of the frame; OnDestroy is sent then.</summary>
        public static void Destroy(Object obj)
        {
            if (obj) Loop.pendingDestroys.Add(obj);
        }

        /// <summary>
        /// Does nothing here; in Unity it keeps the object alive when a new scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        /// <summary>
        /// Searches components only, so a GameObject or ScriptableObject type finds nothing, while
        /// Unity's FindObjectsOfType also returns those objects.
        /// </summary>
        public static T[] FindObjectsOfType<T>() where T : Object
            => Loop.components.Where(c => c && c.gameObject.activeInHierarchy && c.gameObject.inScene).OfType<T>().ToArray();
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            Serializer.FillNulls(so);
            Enable(so);
            return so;
        }

        /// <summary>Registers a new asset, or a copy of one, and sends it Awake and OnEnable.</summary>
        internal static void Enable(ScriptableObject so)
        {
            Loop.assets.Add(so);
            Loop.Send(so, "Awake");
            Loop.Send(so, "OnEnable");
        }
    }

    public static class Resources
    {
        /// <summary>The prefab or ScriptableObject of type T named <paramref name="path"/>.</summary>
        public static T Load<T>(string path) where T : Object
        {
            if (typeof(T) == typeof(GameObject))
                return Loop.gameObjects.FirstOrDefault(g => g && g.isPrefab && g.transform.parent == null && g.name == path) as T;
            return Loop.assets.OfType<T>().FirstOrDefault(a => a && a.name == path);
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public class RequireComponent : Attribute
    {
        public Type m_Type0;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }

    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class SerializeReference : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    [AttributeUsage(AttributeTargets.Field)] public class TextAreaAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)] public class MinAttribute : Attribute { public MinAttribute(float min) { } }
    [AttributeUsage(AttributeTargets.Class)] public class ExecuteAlways : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }
    [AttributeUsage(AttributeTargets.Class)] public class CreateAssetMenuAttribute : Attribute { public string menuName; }

    public class Texture2D : Object { }
    public class Material : Object { }
}
