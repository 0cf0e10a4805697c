// Stand-in for the Unity engine, not Unity itself: objects, components, transforms and the frame loop,
// with only the members that the game's scripts call and the few that the host program needs
// (PlayerLoop.RunFrame, SceneManager.Register, Screen.height, LayerMask.layers, GameObject.isPrefab).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        public string name;

        // A destroyed object reads as null, as in Unity.
        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => base.GetHashCode();
        private static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
        internal Object Clone() => (Object)MemberwiseClone();

        // Copies the object and its children with each component; fields that refer into the original's
        // hierarchy are pointed at the copy's own.
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            var map = new Dictionary<Object, Object>();
            GameObject source = original as GameObject ?? (original as Component).gameObject;
            GameObject copy = source.Copy(null, map);
            foreach (Component component in map.Values.OfType<Component>().Where(c => !(c is Transform)))
            {
                for (Type type = component.GetType(); type != typeof(Object); type = type.BaseType)
                {
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (field.GetValue(component) is Object value && map.TryGetValue(value, out Object mapped))
                        {
                            field.SetValue(component, mapped);
                        }
                    }
                }
            }
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            return (T)map[original];
        }

        // The object and its children leave at the end of the frame.
        public static void Destroy(GameObject obj) => PlayerLoop.doomed.Add(obj);

        // Components of the living, active objects of the scene.
        public static T[] FindObjectsOfType<T>() where T : Object =>
            PlayerLoop.objects.Where(g => g.inScene && g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToArray();
    }

    public class GameObject : Object
    {
        public string tag = "Untagged";
        public int layer;
        public bool isPrefab; // an asset outside the scene: no messages, not found
        private bool active = true;
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            PlayerLoop.objects.Add(this);
        }

        public Transform transform { get; }
        public bool activeSelf => active;
        internal bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        internal bool inScene => !transform.root.gameObject.isPrefab;

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        /// <summary>
        /// This only sets the flag; Unity also sends OnEnable or OnDisable to the object's scripts.
        /// </summary>
        public void SetActive(bool value) => active = value;
        public bool CompareTag(string value) => tag == value;
        public static GameObject FindGameObjectWithTag(string tag) => FindGameObjectsWithTag(tag).FirstOrDefault();

        /// <summary>
        /// A tag that is not defined gives an empty array here, unlike Unity, which throws for it.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) =>
            PlayerLoop.objects.Where(g => g.inScene && g.activeInHierarchy && g.tag == tag).ToArray();

        internal GameObject Copy(Transform parent, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(parent == null ? name + "(Clone)" : name) { tag = tag, layer = layer, active = active };
            map[this] = copy;
            map[transform] = copy.transform;
            copy.transform.SetParent(parent);
            copy.transform.localPosition = transform.localPosition;
            copy.transform.localScale = transform.localScale;
            copy.transform.localAngle = transform.localAngle;
            foreach (Component component in components.Where(c => !(c is Transform)))
            {
                // Every field is copied shallowly, so a list stays shared with the original, and a
                // script that has started keeps that mark and gets no Start. Unity copies only
                // serialized fields, gives the copy its own lists and calls Start on the clone.
                Component clone = (Component)component.Clone();
                copy.components.Add(clone);
                map[component] = clone;
            }
            for (int i = 0; i < transform.childCount; i++)
            {
                transform.GetChild(i).gameObject.Copy(copy.transform, map);
            }
            return copy;
        }

        internal void Remove()
        {
            while (transform.childCount > 0)
            {
                transform.GetChild(0).gameObject.Remove();
            }
            transform.SetParent(null);
            destroyed = true;
            components.ForEach(c => c.destroyed = true);
            PlayerLoop.objects.Remove(this);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public string tag => gameObject.tag;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    // Position, scale and a rotation about z, each kept relative to the parent.
    public class Transform : Component
    {
        public Vector3 localPosition;
        public Vector3 localScale = new Vector3(1f, 1f, 1f);
        internal float localAngle;
        private readonly List<Transform> children = new List<Transform>();

        public Transform parent { get; private set; }
        public int childCount => children.Count;
        internal Transform root => parent == null ? this : parent.root;
        public Transform GetChild(int index) => children[index];

        // Keeps the local values, as Unity's SetParent(parent, false).
        public void SetParent(Transform value)
        {
            // Unity's one-argument SetParent keeps the world position instead, so any call that
            // moves an object must set the position again afterwards.
            parent?.children.Remove(this);
            parent = value;
            parent?.children.Add(this);
        }

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.TransformPoint(localPosition);
            set => localPosition = parent == null ? value : parent.InverseTransformPoint(value);
        }

        private float angle => localAngle + (parent == null ? 0f : parent.angle);

        public Quaternion rotation
        {
            get => Quaternion.Euler(0f, 0f, angle);
            set => localAngle = value.angleZ - (parent == null ? 0f : parent.angle);
        }

        public Vector3 eulerAngles => new Vector3(0f, 0f, (angle % 360f + 360f) % 360f);

        internal Vector3 lossyScale
        {
            get
            {
                Vector3 s = parent == null ? new Vector3(1f, 1f, 1f) : parent.lossyScale;
                return new Vector3(s.x * localScale.x, s.y * localScale.y, s.z * localScale.z);
            }
        }

        // Moves in the object's own rotation, not its scale.
        public void Translate(Vector3 translation) => position += Rotate(translation, angle);

        internal Vector3 TransformPoint(Vector3 point)
        {
            Vector3 scaled = new Vector3(point.x * localScale.x, point.y * localScale.y, point.z * localScale.z);
            Vector3 local = localPosition + Rotate(scaled, localAngle);
            return parent == null ? local : parent.TransformPoint(local);
        }

        private Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 local = Rotate((parent == null ? point : parent.InverseTransformPoint(point)) - localPosition, -localAngle);
            return new Vector3(local.x / localScale.x, local.y / localScale.y, local.z / localScale.z);
        }

        private static Vector3 Rotate(Vector3 v, float degrees)
        {
            float cos = MathF.Cos(degrees * Mathf.Deg2Rad), sin = MathF.Sin(degrees * Mathf.Deg2Rad);
            return new Vector3(v.x * cos - v.y * sin, v.x * sin + v.y * cos, v.z);
        }
    }

    public class MonoBehaviour : Component
    {
        internal bool started;

        // Runs the routine at once up to its first yield.
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine { owner = this, routine = routine };
            PlayerLoop.coroutines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }
    }

    public class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal bool done;

        internal void Step() => done = !routine.MoveNext();
    }

    public class WaitForFixedUpdate
    {
    }

    public class WaitForSeconds
    {
        internal readonly float until;

        public WaitForSeconds(float seconds) => until = Time.time + seconds;
    }

    // The host's part of Unity's player loop: one call is one frame with a fixed step.
    public static class PlayerLoop
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly HashSet<GameObject> doomed = new HashSet<GameObject>();

        public static void RunFrame(IEnumerable<KeyCode> keys)
        {
            SceneManagement.SceneManager.LoadPending();
            Time.time += Time.deltaTime;
            Input.last = Input.held;
            Input.held = new HashSet<KeyCode>(keys);
            Broadcast("FixedUpdate");
            Physics2D.Step();
            Resume(wait => wait is WaitForFixedUpdate);
            Broadcast("Update");
            // Any other yielded value, such as a Coroutine, never resumes the routine, unlike
            // Unity, which waits for it.
            Resume(wait => wait == null || wait is WaitForSeconds seconds && Time.time >= seconds.until - 1e-4f);
            Broadcast("LateUpdate");
            // Destroy here takes only a GameObject; Unity's also takes components and a delay.
            foreach (GameObject obj in doomed)
            {
                obj.Remove();
            }
            doomed.Clear();
            coroutines.RemoveAll(c => c.done || c.owner == null);
            SceneManagement.SceneManager.LoadPending();
        }

        private static void Broadcast(string message)
        {
            foreach (MonoBehaviour behaviour in Object.FindObjectsOfType<MonoBehaviour>())
            {
                Send(behaviour, message);
            }
        }

        // Calls the script's method of that name, private or not; Start once before the first message.
        internal static void Send(MonoBehaviour behaviour, string message, params object[] args)
        {
            if (behaviour == null || !behaviour.gameObject.activeInHierarchy)
            {
                return;
            }
            // No Awake or OnEnable is ever sent, unlike Unity.
            if (!behaviour.started)
            {
                behaviour.started = true;
                Send(behaviour, "Start");
            }
            MethodInfo method = behaviour.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            try
            {
                method?.Invoke(behaviour, args);
            }
            catch (TargetInvocationException e)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }

        private static void Resume(Func<object, bool> ready)
        {
            foreach (Coroutine coroutine in coroutines.ToList())
            {
                // Routines run on while the owner's object is inactive; Unity stops them when it
                // is deactivated.
                if (!coroutine.done && coroutine.owner != null && ready(coroutine.routine.Current))
                {
                    coroutine.Step();
                }
            }
        }
    }

    public static class Time
    {
        /// <summary>
        /// This is always 0.02, one frame being one fixed step; Unity's deltaTime varies between
        /// frames.
        /// </summary>
        public static float deltaTime => 0.02f;
        public static float time { get; internal set; }
    }

    public enum KeyCode
    {
        UpArrow,
        RightArrow,
        LeftArrow,
        LeftControl,
        C,
        R,
        X,
        Z,
    }

    // Keys are fed by the host, one set a frame.
    public static class Input
    {
        internal static HashSet<KeyCode> held = new HashSet<KeyCode>();
        internal static HashSet<KeyCode> last = new HashSet<KeyCode>();

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => held.Contains(key) && !last.Contains(key);

        /// <summary>
        /// Only Horizontal is read, from the arrow keys alone, and any other name gives 0. Unity
        /// reads the project's axis settings and throws for an axis that is not set up.
        /// </summary>
        public static float GetAxisRaw(string axisName) =>
            axisName == "Horizontal" ? (GetKey(KeyCode.RightArrow) ? 1f : 0f) - (GetKey(KeyCode.LeftArrow) ? 1f : 0f) : 0f;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message);
    }

    public static class Screen
    {
        public static int height = 1080;
    }

    // No renderer here: nothing is drawn.
    public static class Gizmos
    {
        public static Color color;

        public static void DrawWireSphere(Vector3 center, float radius)
        {
        }
    }

    public class Camera : Component
    {
        public float orthographicSize = 5f;
    }

    public class Animator : Component
    {
        public readonly Dictionary<string, float> parameters = new Dictionary<string, float>();

        public void SetFloat(string name, float value) => parameters[name] = value;
        public void SetBool(string name, bool value) => parameters[name] = value ? 1f : 0f;
        /// <summary>
        /// A trigger stays set here, as nothing consumes it; Unity clears it when a transition uses
        /// it.
        /// </summary>
        public void SetTrigger(string name) => parameters[name] = 1f;
        public float GetFloat(string name) => parameters.TryGetValue(name, out float value) ? value : 0f;
        public bool GetBool(string name) => GetFloat(name) != 0f;
    }

    public class SpriteRenderer : Component
    {
        public Color color = Color.white;
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }

        public void Play() => isPlaying = true;
    }

    public class TrailRenderer : Component
    {
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name;
    }

    public static class SceneManager
    {
        /// <summary>
        /// LoadScene throws for a name missing here; Unity logs an error instead.
        /// </summary>
        private static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        private static string active;
        private static string pending;

        // The host registers each scene as the code that builds it.
        public static void Register(string name, Action builder) => builders[name] = builder;
        public static Scene GetActiveScene() => new Scene { name = active };

        // Loads at the end of the frame.
        public static void LoadScene(string name) => pending = builders.ContainsKey(name) ? name : throw new ArgumentException("Scene '" + name + "' is not registered");

        internal static void LoadPending()
        {
            if (pending == null)
            {
                return;
            }
            PlayerLoop.objects.ToList().ForEach(g => g.Remove());
            PlayerLoop.coroutines.Clear();
            PlayerLoop.doomed.Clear();
            Physics2D.contacts.Clear();
            active = pending;
            pending = null;
            builders[active]();
        }
    }
}

namespace UnityEngine.UI
{
    public class Slider : Component
    {
        private float current;
        public float maxValue = 1f;

        public float value
        {
            get => current;
            // The lower bound is always 0, and lowering maxValue does not clamp the stored value
            // again, unlike Unity's Slider.
            set => current = Math.Clamp(value, 0f, maxValue);
        }
    }
}
