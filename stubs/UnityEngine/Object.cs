// A stand-in for Unity's engine: objects, components, transforms and behaviours, kept in memory.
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

        public static GameObject Instantiate (GameObject original, Vector3 position, Quaternion rotation, Transform parent) {
            var clones = new Dictionary<object, object> ();
            GameObject clone = Copy (original, parent, clones);
            clone.name = original.name + "(Clone)";
            clone.transform.position = position;
            clone.transform.rotation = rotation;
            foreach (Component component in clones.Values.OfType<Component> ()) {
                for (Type type = component.GetType (); type != typeof (Object); type = type.BaseType) {
                    foreach (FieldInfo field in type.GetFields (BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                        object value = field.GetValue (component);
                        if (value is Events.UnityEvent) {
                            field.SetValue (component, new Events.UnityEvent ());
                        } else if (value != null && clones.ContainsKey (value)) {
                            field.SetValue (component, clones[value]);
                        }
                    }
                }
            }
            return clone;
        }

        static GameObject Copy (GameObject original, Transform parent, Dictionary<object, object> clones) {
            var clone = new GameObject (original.name) { tag = original.tag };
            clone.SetActive (original.activeSelf);
            clone.transform.parent = parent;
            clone.transform.localPosition = original.transform.localPosition;
            clone.transform.localRotation = original.transform.localRotation;
            clones[original] = clone;
            clones[original.transform] = clone.transform;
            foreach (Component component in original.components.Skip (1)) {
                clones[component] = clone.Attach ((Component) component.MemberwiseClone ());
            }
            foreach (Transform child in original.transform.children.ToArray ()) {
                Copy (child.gameObject, clone.transform, clones);
            }
            return clone;
        }

        /// <summary>
        /// Removes the object at once and throws unless given a GameObject. Unity also destroys
        /// components and delays destruction until after the current Update loop.
        /// </summary>
        public static void Destroy (Object obj) {
            var gameObject = (GameObject) obj;
            gameObject.transform.parent = null;
            foreach (Transform child in gameObject.transform.children.ToArray ()) {
                Destroy (child.gameObject);
            }
            GameObject.all.Remove (gameObject);
            Physics.colliders.RemoveAll (c => c.gameObject == gameObject);
            MonoBehaviour.all.RemoveAll (b => b.gameObject == gameObject);
        }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject> ();
        internal readonly List<Component> components = new List<Component> ();
        public readonly Transform transform;
        public string tag = "Untagged";
        bool active = true;

        public GameObject (string name) {
            this.name = name;
            transform = Attach (new Transform ());
            all.Add (this);
        }

        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Only sets the flag; Unity also calls OnEnable or OnDisable on the object's behaviours.
        /// </summary>
        public void SetActive (bool value) {
            active = value;
        }

        public T GetComponent<T> () {
            return components.OfType<T> ().FirstOrDefault ();
        }

        public T AddComponent<T> () where T : Component, new () {
            return Attach (new T ());
        }

        internal T Attach<T> (T component) where T : Component {
            component.gameObject = this;
            components.Add (component);
            if (component is BoxCollider box) {
                Physics.colliders.Add (box);
            }
            // Awake is never called here; Unity calls it when the component is added.
            if (component is MonoBehaviour behaviour) {
                behaviour.started = false;
                MonoBehaviour.all.Add (behaviour);
            }
            return component;
        }

        public static GameObject Find (string name) {
            return all.Find (o => o.name == name && o.activeInHierarchy);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public Transform transform => gameObject.transform;

        public T GetComponent<T> () {
            return gameObject.GetComponent<T> ();
        }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform> ();
        Transform parentTransform;
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;

        public Transform parent {
            get => parentTransform;
            // Keeps the local position and rotation, so the world ones change; Unity's parent
            // setter keeps the world ones.
            set {
                parentTransform?.children.Remove (this);
                parentTransform = value;
                value?.children.Add (this);
            }
        }

        public Vector3 position {
            get => parent == null ? localPosition : parent.position + parent.rotation * localPosition;
            set => localPosition = parent == null ? value : Quaternion.Inverse (parent.rotation) * (value - parent.position);
        }

        public Quaternion rotation {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : Quaternion.Inverse (parent.rotation) * value;
        }

        public Vector3 localEulerAngles {
            set => localRotation = Quaternion.Euler (value);
        }

        public Vector3 TransformDirection (Vector3 direction) {
            return rotation * direction;
        }
    }

    public class MonoBehaviour : Component
    {
        internal static readonly List<MonoBehaviour> all = new List<MonoBehaviour> ();
        static readonly List<(MonoBehaviour owner, IEnumerator routine, float due)> coroutines = new List<(MonoBehaviour, IEnumerator, float)> ();
        internal bool started;

        public static void print (object message) {
            Console.WriteLine (message);
        }

        public void StartCoroutine (string methodName) {
            Step (this, (IEnumerator) Call (methodName));
        }

        static void Step (MonoBehaviour owner, IEnumerator routine) {
            if (routine.MoveNext ()) {
                coroutines.Add ((owner, routine, Time.time + ((routine.Current as WaitForSeconds)?.seconds ?? 0)));
            }
        }

        object Call (string methodName) {
            MethodInfo method = GetType ().GetMethod (methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            return method?.Invoke (this, null);
        }

        // The host's hook: one frame, as the engine runs it.
        internal static void Frame () {
            MonoBehaviour[] behaviours = all.Where (b => b.gameObject.activeInHierarchy).ToArray ();
            foreach (MonoBehaviour behaviour in behaviours.Where (b => !b.started)) {
                behaviour.started = true;
                behaviour.Call ("Start");
            }
            foreach (MonoBehaviour behaviour in behaviours.Where (all.Contains)) {
                behaviour.Call ("Update");
            }
            var due = coroutines.Where (c => c.due < Time.time).ToArray ();
            coroutines.RemoveAll (c => c.due < Time.time || !all.Contains (c.owner));
            foreach (var coroutine in due.Where (c => all.Contains (c.owner))) {
                Step (coroutine.owner, coroutine.routine);
            }
            Time.time += Time.deltaTime;
        }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds (float seconds) {
            this.seconds = seconds;
        }
    }
}
