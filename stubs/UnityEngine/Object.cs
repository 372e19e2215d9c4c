// Stand-in for the Unity engine (not Unity itself): objects, components and behaviours, with only
// the members that the scripts in src/ call. A host drives it through PlayerLoop.RunFrame().
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private bool m_destroyed;

        public string name { get; set; }

        // A destroyed object compares equal to null, as in the engine.
        private static bool IsNull(Object obj)
        {
            return ReferenceEquals(obj, null) || obj.m_destroyed;
        }

        public static implicit operator bool(Object obj)
        {
            return !IsNull(obj);
        }

        public static bool operator ==(Object x, Object y)
        {
            return IsNull(x) ? IsNull(y) : !IsNull(y) && ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !(x == y);
        }

        public override bool Equals(object other)
        {
            // Plain reference equality, unlike Unity, where Equals also treats a destroyed object
            // as equal to null, as == does.
            return ReferenceEquals(this, other);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        // Destruction happens at once here, not at the end of the frame.
        public static void Destroy(Object obj)
        {
            if (obj)
            {
                obj.m_destroyed = true;
                obj.OnDestroyed();
            }
        }

        protected virtual void OnDestroyed()
        {
        }

        // There are no scenes to load, so every object already outlives them.
        public static void DontDestroyOnLoad(Object target)
        {
        }
    }

    public sealed class GameObject : Object
    {
        private readonly List<Component> m_components = new List<Component>();

        public Transform transform { get; private set; }

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            transform.gameObject = this;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        // Required components come first; Awake runs before this returns.
        public Component AddComponent(Type componentType)
        {
            foreach (RequireComponent require in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (!m_components.Exists(require.m_Type0.IsInstanceOfType))
                    AddComponent(require.m_Type0);
            }
            Component component = (Component)Activator.CreateInstance(componentType, true);
            component.gameObject = this;
            m_components.Add(component);
            MonoBehaviour behaviour = component as MonoBehaviour;
            if (behaviour != null)
            {
                // This stub sends only Awake here and Update from PlayerLoop.RunFrame; Unity also
                // sends Start and OnEnable, which scripts never receive under this stub.
                PlayerLoop.s_behaviours.Add(behaviour);
                behaviour.SendMessage("Awake");
            }
            return component;
        }

        public T GetComponent<T>()
        {
            Component component = m_components.Find(c => c is T);
            return component == null ? default(T) : (T)(object)component;
        }

        internal void RemoveComponent(Component component)
        {
            m_components.Remove(component);
        }

        protected override void OnDestroyed()
        {
            foreach (Component component in m_components.ToArray())
                Destroy(component);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        protected override void OnDestroyed()
        {
            gameObject.RemoveComponent(this);
        }
    }

    public class Transform : Component
    {
        public Transform parent { get; private set; }

        public void SetParent(Transform parent)
        {
            this.parent = parent;
        }
    }

    public class MonoBehaviour : Component
    {
        // Calls the named message method, public or not, as the engine does; an exception is logged.
        internal void SendMessage(string methodName)
        {
            for (Type type = GetType(); type != null; type = type.BaseType)
            {
                MethodInfo method = type.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (method != null)
                {
                    try
                    {
                        method.Invoke(this, null);
                    }
                    catch (TargetInvocationException e)
                    {
                        Debug.LogError(e.InnerException);
                    }
                    return;
                }
            }
        }

        // Runs the routine up to its first yield before returning.
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine(this, routine);
            PlayerLoop.s_coroutines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null)
                routine.done = true;
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine coroutine in PlayerLoop.s_coroutines)
            {
                if (coroutine.owner == this)
                    coroutine.done = true;
            }
        }

        protected override void OnDestroyed()
        {
            base.OnDestroyed();
            StopAllCoroutines();
            // No OnDestroy message reaches the script in this stub, unlike Unity, which calls
            // OnDestroy on a destroyed behaviour that was active.
            PlayerLoop.s_behaviours.Remove(this);
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        /// <summary>
        /// Holds one type only; Unity's attribute also has constructors that take two or three
        /// types.
        /// </summary>
        public Type m_Type0;

        public RequireComponent(Type requiredComponent)
        {
            m_Type0 = requiredComponent;
        }
    }
}
