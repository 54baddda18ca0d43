// Stand-in for Unity (not Unity): objects, components and the messages the host sends them.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags { None = 0, HideAndDontSave = 61 }

    public enum FindObjectsInactive { Exclude, Include }

    public enum FindObjectsSortMode { None, InstanceID }

    public enum RuntimeInitializeLoadType { AfterSceneLoad, BeforeSceneLoad }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType = RuntimeInitializeLoadType.AfterSceneLoad)
        {
            LoadType = loadType;
        }

        public RuntimeInitializeLoadType LoadType { get; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
            this.header = header;
        }

        public readonly string header;
    }

    /// <summary>Base of everything the engine owns; a destroyed object compares equal to null, as in Unity.</summary>
    public class Object
    {
        private static int s_nextId;
        private int _id = ++s_nextId;

        public string name { get; set; } = string.Empty;

        public HideFlags hideFlags { get; set; }

        internal bool IsDestroyed { get; set; }

        public int GetInstanceID() => _id;

        public override string ToString() => name;

        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsDestroyed;

        public override int GetHashCode() => _id;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.IsDestroyed;
            bool bNull = b is null || b.IsDestroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => o != null;

        /// <summary>A copy that owns its own parts; types holding mutable parts override it.</summary>
        protected virtual Object CloneObject() => (Object)MemberwiseClone();

        public static T Instantiate<T>(T original) where T : Object
        {
            var copy = (T)original.CloneObject();
            copy._id = ++s_nextId;
            copy.name = original.name + "(Clone)";
            return copy;
        }

        /// <summary>
        /// Unity delays Destroy until the end of the current frame, but here it destroys at once,
        /// exactly like DestroyImmediate.
        /// </summary>
        public static void Destroy(Object obj) => DestroyImmediate(obj);

        public static void DestroyImmediate(Object obj)
        {
            if (obj is null || obj.IsDestroyed)
                return;
            obj.IsDestroyed = true;
            obj.OnDestroyed();
        }

        internal virtual void OnDestroyed()
        {
        }

        /// <summary>Nothing is ever inactive in the stand-in, so both FindObjectsInactive choices find the same objects.</summary>
        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object
        {
            // sortMode is ignored here, so results come in the creation order of game objects and
            // then their components, with no InstanceID sort.
            return GameObject.s_all.SelectMany(g => g.Components)
                .OfType<T>()
                .ToArray();
        }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> s_all = new List<GameObject>();
        internal readonly List<Component> Components = new List<Component>();

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            transform = new Transform { gameObject = this, name = name };
            Components.Add(transform);
            s_all.Add(this);
        }

        public Transform transform { get; }

        public int layer { get; set; }

        /// <summary>A part with a mesh named after the primitive, a renderer and a collider; no geometry is built.</summary>
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = type.ToString() };
            go.AddComponent<MeshRenderer>();
            go.AddComponent<Collider>();
            return go;
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this, name = name };
            Components.Add(component);
            if (component is MonoBehaviour behaviour)
                Host.Register(behaviour);
            return component;
        }

        public T GetComponent<T>() where T : Component => Components.OfType<T>().FirstOrDefault(c => c != null);

        public bool TryGetComponent<T>(out T component) where T : Component => (component = GetComponent<T>()) != null;

        internal override void OnDestroyed()
        {
            s_all.Remove(this);
            foreach (Component component in Components.ToArray())
                DestroyImmediate(component);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();

        internal override void OnDestroyed() => gameObject.Components.Remove(this);
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;

        public bool isActiveAndEnabled => enabled && !IsDestroyed;
    }

    /// <summary>Unity's messages (Awake, Start, Update, OnGUI, OnDestroy) are private methods found by name.</summary>
    public class MonoBehaviour : Behaviour
    {
        internal bool Started;

        internal override void OnDestroyed()
        {
            base.OnDestroyed();
            Host.Unregister(this);
            Host.Send(this, "OnDestroy");
        }
    }

    public class Transform : Component
    {
        public Transform parent { get; private set; }

        public Vector3 localPosition { get; set; }

        public Quaternion localRotation { get; set; } = Quaternion.identity;

        public Vector3 localScale { get; set; } = Vector3.one;

        public Vector3 position
        {
            // Unity scales a child's offset by the parent's whole lossy scale and divides it back
            // out when position is set. Here only the direct parent's localScale is applied on
            // read, and no scale is applied on write.
            get => parent == null ? localPosition : parent.position + parent.rotation * Vector3.Scale(parent.localScale, localPosition);
            set => localPosition = parent == null ? value : Quaternion.Inverse(parent.rotation) * (value - parent.position);
        }

        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            parent = newParent;
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
            }
        }

        public void LookAt(Vector3 worldPosition) => rotation = Quaternion.LookRotation(worldPosition - position);
    }
}
