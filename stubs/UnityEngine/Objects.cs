// Stand-in for the Unity engine's object model (UnityEngine.Object, GameObject, Component, Transform).
// Objects live in one scene list with instance ids; no rendering, no scenes, no frames.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public class Object
    {
        private static int lastInstanceId;
        private readonly int instanceId = Interlocked.Increment(ref lastInstanceId);
        private bool destroyed;

        public string name { get; set; }

        public int GetInstanceID()
        {
            return instanceId;
        }

        /// <summary>
        /// Takes the object out of the scene at once (Unity waits for the end of the frame);
        /// from then on it compares equal to null.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj == null) return;
            obj.destroyed = true;
            if (obj is GameObject go)
            {
                GameObject.Scene.Remove(go);
                foreach (Component c in go.Components.ToArray()) Destroy(c);
                foreach (Transform child in go.transform.Children.ToArray()) Destroy(child.gameObject);
            }
            else if (obj is Component component)
            {
                component.gameObject.Components.Remove(component);
            }
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return GameObject.Scene.ToArray().SelectMany(go => go.Components.OfType<T>()).ToArray();
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return FindObjectsOfType<T>().FirstOrDefault();
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = (object)a == null || a.destroyed;
            bool bNull = (object)b == null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            return other is Object o && this == o;
        }

        public override int GetHashCode()
        {
            return instanceId;
        }
    }

    public class ScriptableObject : Object
    {
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> Scene = new List<GameObject>();
        internal readonly List<Component> Components = new List<Component>();

        public GameObject(string name = "New Game Object")
        {
            this.name = name;
            transform = Attach(new Transform());
            Scene.Add(this);
        }

        public Transform transform { get; }

        /// <summary>
        /// Runs the new component's Awake, as Unity does.
        /// </summary>
        public T AddComponent<T>() where T : Component
        {
            // Only Awake runs here; Unity also calls OnEnable, and calls Start before the first
            // frame update, while in this stub Start runs only when something sends it.
            T component = Attach((T)Activator.CreateInstance(typeof(T), true));
            Invoke(component, "Awake");
            return component;
        }

        /// <summary>
        /// Calls the named method, public or not, on every component that has it.
        /// </summary>
        public void SendMessage(string methodName)
        {
            // A method name that no component has is skipped silently; Unity's SendMessage by
            // default logs an error when no receiver is found.
            foreach (Component c in Components.ToArray()) Invoke(c, methodName);
        }

        public T GetComponent<T>()
        {
            return Components.OfType<T>().FirstOrDefault();
        }

        public Component GetComponent(string type)
        {
            return Components.FirstOrDefault(c => c.GetType().Name == type);
        }

        public T GetComponentInChildren<T>()
        {
            T found = GetComponent<T>();
            for (int i = 0; found == null && i < transform.childCount; i++)
            {
                found = transform.GetChild(i).gameObject.GetComponentInChildren<T>();
            }
            return found;
        }

        public T GetComponentInParent<T>()
        {
            T found = GetComponent<T>();
            return found == null && transform.parent != null ? transform.parent.gameObject.GetComponentInParent<T>() : found;
        }

        private T Attach<T>(T component) where T : Component
        {
            component.gameObject = this;
            Components.Add(component);
            return component;
        }

        private static void Invoke(Component component, string methodName)
        {
            MethodInfo method = component.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            method?.Invoke(component, null);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public Component GetComponent(string type) => gameObject.GetComponent(type);

        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();

        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public class Transform : Component
    {
        internal readonly List<Transform> Children = new List<Transform>();
        private Transform parentTransform;

        public Vector2 position { get; set; }

        public int childCount => Children.Count;

        public Transform parent
        {
            get => parentTransform;
            set
            {
                parentTransform?.Children.Remove(this);
                parentTransform = value;
                value?.Children.Add(this);
            }
        }

        public Transform GetChild(int index)
        {
            return Children[index];
        }
    }
}
