// Stand-in for Unity's scene objects: Object, GameObject, Transform, Component, MonoBehaviour, Camera, Canvas.
// A GameObject shown or hidden is printed; the console is the screen.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        private bool _destroyed;

        public static implicit operator bool(Object obj)
        {
            return obj != null && !obj._destroyed;
        }

        /// <summary>
        /// Destroy takes effect at once here and leaves the object's children in the frame list,
        /// whereas Unity defers Destroy until after the current Update loop and destroys the
        /// children with the object.
        /// </summary>
        public static void Destroy(Object obj)
        {
            obj._destroyed = true;
            GameObject.all.Remove(obj as GameObject);
        }

        /// <summary>The stand-in never unloads a scene, so every object already lives on.</summary>
        public static void DontDestroyOnLoad(Object target)
        {
        }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        private bool _active = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            all.Add(this);
        }

        public Transform transform { get; private set; }

        public bool activeInHierarchy
        {
            get { return _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        /// <summary>
        /// Unlike Unity, a change of state here calls no OnEnable or OnDisable on the components.
        /// </summary>
        public void SetActive(bool value)
        {
            if (_active != value)
            {
                _active = value;
                Console.WriteLine((value ? "[show] " : "[hide] ") + name);
            }
        }

        public T AddComponent<T>() where T : Component
        {
            T component = (T)Activator.CreateInstance(typeof(T), true);
            component.gameObject = this;
            components.Add(component);
            MonoBehaviour behaviour = component as MonoBehaviour;
            if (behaviour != null)
            {
                behaviour.Call("Awake");
            }
            return component;
        }

        public T GetComponent<T>() where T : Component
        {
            return components.OfType<T>().FirstOrDefault();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public T GetComponent<T>() where T : Component
        {
            return gameObject.GetComponent<T>();
        }
    }

    public class Transform : Component
    {
        public Transform parent { get; private set; }

        public void SetParent(Transform newParent)
        {
            parent = newParent;
        }
    }

    public class Behaviour : Component
    {
    }

    public class MonoBehaviour : Behaviour
    {
        private bool _started;
        private readonly List<IEnumerator> _coroutines = new List<IEnumerator>();

        /// <summary>Runs the routine up to its first yield, then one step a frame.</summary>
        public void StartCoroutine(IEnumerator routine)
        {
            // Yielded values are ignored, so each yield holds the routine for one frame only,
            // where Unity would wait for a yielded instruction or request.
            if (routine.MoveNext())
            {
                _coroutines.Add(routine);
            }
        }

        internal void Call(string method)
        {
            MethodInfo info = GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            try
            {
                if (info != null)
                {
                    info.Invoke(this, null);
                }
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }
        }

        internal void Frame()
        {
            if (!_started)
            {
                _started = true;
                Call("Start");
            }
            Call("Update");
            foreach (IEnumerator routine in _coroutines.ToArray())
            {
                if (!routine.MoveNext())
                {
                    _coroutines.Remove(routine);
                }
            }
        }
    }

    public enum CameraClearFlags
    {
        Skybox = 1,
        SolidColor = 2,
        Depth = 3,
        Nothing = 4
    }

    public class Camera : Behaviour
    {
        public CameraClearFlags clearFlags;
    }

    public class Canvas : Behaviour
    {
    }
}
