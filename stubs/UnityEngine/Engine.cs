// A plain stand-in for the Unity engine: the scene's objects and components, and the host's part
// (frames, coroutines, key presses, filling serialized fields) that the example and tests drive.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    [System.AttributeUsage(System.AttributeTargets.Field)]
    public sealed class SerializeField : System.Attribute
    {
    }

    public class Object
    {
        public string name { get; set; }

        /// <summary>Clones the object with its components and their serialized fields into the scene.</summary>
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            var copy = new GameObject(original.name + "(Clone)") { tag = original.tag, layer = original.layer };
            copy.transform.position = position;
            copy.transform.localScale = original.transform.localScale;
            foreach (var component in original.components)
            {
                var type = component.GetType();
                var clone = (Component)System.Activator.CreateInstance(type);
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                             .Where(f => f.IsPublic || f.IsDefined(typeof(SerializeField))))
                {
                    field.SetValue(clone, field.GetValue(component));
                }
                copy.Add(clone);
            }
            return copy;
        }

        /// <summary>The object leaves the scene at the end of the frame.</summary>
        public static void Destroy(Object obj)
        {
            Host.destroyed.Add(obj);
        }

        public static T FindObjectOfType<T>()
        {
            return Host.Active().SelectMany(go => go.components).OfType<T>().FirstOrDefault();
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        /// <summary>A new GameObject is in the scene, as in Unity.</summary>
        public GameObject(string name)
        {
            this.name = name;
            Host.scene.Add(this);
        }

        public Transform transform { get; } = new Transform();
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public bool activeSelf { get; private set; } = true;

        public void SetActive(bool value)
        {
            activeSelf = value;
        }

        public T AddComponent<T>() where T : Component, new()
        {
            return (T)Add(new T());
        }

        internal Component Add(Component component)
        {
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public bool CompareTag(string value)
        {
            return tag == value;
        }

        public static GameObject Find(string name)
        {
            return Host.Active().FirstOrDefault(go => go.name == name);
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            return Host.Active().Where(go => go.tag == tag).ToArray();
        }
    }

    public class Transform
    {
        private Vector3 upAxis = new Vector3(0, 1, 0);

        public Vector3 position;
        public Vector3 localScale = new Vector3(1, 1, 1);

        /// <summary>The direction the object's local Y axis points in.</summary>
        public Vector3 up
        {
            get => upAxis;
            set => upAxis = value.normalized;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        /// <summary>Runs the routine up to its first yield, then on in later frames.</summary>
        public void StartCoroutine(IEnumerator routine)
        {
            Host.Resume(routine, this);
        }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    /// <summary>The host's part of the engine: the scene, its frames and the player's keys.</summary>
    public static class Host
    {
        internal static readonly List<GameObject> scene = new List<GameObject>();
        internal static readonly List<Object> destroyed = new List<Object>();
        internal static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();
        private static readonly List<(IEnumerator routine, MonoBehaviour owner, float resumeAt)> routines =
            new List<(IEnumerator, MonoBehaviour, float)>();
        private static float time;

        internal static IEnumerable<GameObject> Active() => scene.Where(go => go.activeSelf).ToList();

        /// <summary>Empties the scene, as loading a new one does.</summary>
        public static void Clear()
        {
            scene.Clear();
            destroyed.Clear();
            pressed.Clear();
            routines.Clear();
            time = 0;
        }

        /// <summary>An asset to instantiate from: a GameObject that is not in the scene.</summary>
        public static GameObject Prefab(string name)
        {
            var prefab = new GameObject(name);
            scene.Remove(prefab);
            return prefab;
        }

        /// <summary>Fills fields, private ones too, as Unity does when it loads a scene or prefab.</summary>
        public static void Set(object target, params (string field, object value)[] fields)
        {
            foreach (var (field, value) in fields)
            {
                target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .SetValue(target, value);
            }
        }

        /// <summary>The key counts as pressed down during the next frame.</summary>
        public static void Press(KeyCode key)
        {
            pressed.Add(key);
        }

        /// <summary>Runs one frame: Start then Update on each active behaviour, then the coroutines due.</summary>
        public static void Frame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            time += deltaTime;
            foreach (var go in scene.ToList())
            {
                foreach (var behaviour in go.components.OfType<MonoBehaviour>().ToList())
                {
                    if (!go.activeSelf || !behaviour.enabled) continue;
                    if (!behaviour.started)
                    {
                        behaviour.started = true;
                        Call(behaviour, "Start");
                    }
                    Call(behaviour, "Update");
                }
            }
            foreach (var due in routines.Where(r => r.resumeAt <= time).ToList())
            {
                routines.Remove(due);
                Resume(due.routine, due.owner);
            }
            pressed.Clear();
            scene.RemoveAll(destroyed.Contains);
            destroyed.Clear();
        }

        internal static void Resume(IEnumerator routine, MonoBehaviour owner)
        {
            // As in Unity, a coroutine stops with its object.
            if (owner.gameObject.activeSelf && scene.Contains(owner.gameObject) && routine.MoveNext())
            {
                routines.Add((routine, owner, time + ((routine.Current as WaitForSeconds)?.seconds ?? 0)));
            }
        }

        private static void Call(MonoBehaviour behaviour, string method)
        {
            behaviour.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?.Invoke(behaviour, null);
        }
    }
}
