// Plain stand-in for the Unity engine, written from the calls that the game's scripts make; not Unity's code.
// Objects, game objects, components and transforms; Instantiate, Destroy and the Find calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal string objectName = "";
        internal bool destroyed;

        public string name
        {
            get { return this is Component c ? c.gameObject.objectName : objectName; }
            set { if (this is Component c) c.gameObject.objectName = value; else objectName = value; }
        }

        internal static bool Alive(Object o) { return (object)o != null && !o.destroyed; }

        // A destroyed object counts as null, as in Unity.
        public static implicit operator bool(Object o) { return Alive(o); }
        public static bool operator ==(Object a, Object b)
        {
            if ((object)a == null || (object)b == null) return !Alive(a) && !Alive(b);
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object o) { return ReferenceEquals(this, o); }
        public override int GetHashCode() { return base.GetHashCode(); }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            // The original is cast to GameObject, so passing a component throws
            // InvalidCastException in this stub. Unity instead clones the component's whole game
            // object and returns the copied component.
            return Clone((GameObject)original, position, rotation, null);
        }

        // Takes effect at the end of the frame.
        public static void Destroy(Object o)
        {
            if (Alive(o)) Host.doomed.Add(o);
        }

        public static T FindObjectOfType<T>() where T : Component
        {
            return Host.Components.OfType<T>().FirstOrDefault();
        }

        // Clones the whole subtree with every component; references inside the subtree point at the clones.
        internal static GameObject Clone(GameObject original, Vector3 position, Quaternion rotation, Action<GameObject> beforeAwake)
        {
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var copy = CopyTree(original, null, map);
            foreach (var pair in map)
                if (pair.Key is Component c) CopyFields(c, (Component)pair.Value, map);
            copy.name = original.name + "(Clone)";
            // The clone is always made active here. In Unity, a clone of an inactive object stays
            // inactive.
            copy.activeSelf = true;
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            beforeAwake?.Invoke(copy);
            Host.Awake(copy);
            return copy;
        }

        static GameObject CopyTree(GameObject original, Transform parent, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(original.name, original.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
            copy.tag = original.tag;
            copy.layer = original.layer;
            copy.activeSelf = original.activeSelf;
            map[original] = copy;
            map[original.transform] = copy.transform;
            if (parent != null) copy.transform.Attach(parent);
            foreach (var component in original.components.Where(c => !(c is Transform)))
                map[component] = copy.AddComponent(component.GetType());
            foreach (var child in original.transform.children.ToList())
                CopyTree(child.gameObject, copy.transform, map);
            return copy;
        }

        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            // Only public instance fields are copied in this stub. Unity also copies private
            // fields marked SerializeField.
            foreach (var field in from.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
                field.SetValue(to, Map(field.GetValue(from), map));
            if (from is Transform t) ((Transform)to).localEulerAngles = t.localEulerAngles;
        }

        static object Map(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o && map.TryGetValue(o, out var copy)) return copy;
            if (value is Array array)
            {
                var result = (Array)array.Clone();
                for (int i = 0; i < array.Length; i++) result.SetValue(Map(array.GetValue(i), map), i);
                return result;
            }
            return value;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        public string tag = "Untagged";
        public int layer;
        public bool activeSelf { get; internal set; } = true;
        public Transform transform { get; }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = Array.IndexOf(components, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform();
            transform.gameObject = this;
            this.components.Add(transform);
            Host.objects.Add(this);
            foreach (var type in components.Where(t => t != typeof(RectTransform))) AddComponent(type);
        }

        public bool activeInHierarchy
        {
            get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value) { activeSelf = value; }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        internal Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            // Unity's serializer never leaves a public string field null.
            foreach (var field in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
                if (field.FieldType == typeof(string) && field.GetValue(component) == null) field.SetValue(component, "");
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() where T : Component { return components.OfType<T>().FirstOrDefault(); }

        public bool CompareTag(string tag) { return this.tag == tag; }

        public static GameObject Find(string name) { return Host.Live().FirstOrDefault(g => g.name == name); }

        public static GameObject FindGameObjectWithTag(string tag) { return Host.Live().FirstOrDefault(g => g.tag == tag); }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public string tag { get { return gameObject.tag; } set { gameObject.tag = value; } }
        public T GetComponent<T>() where T : Component { return gameObject.GetComponent<T>(); }
        public bool CompareTag(string tag) { return gameObject.CompareTag(tag); }
    }

    public class MonoBehaviour : Component
    {
        internal bool awoken, started;

        public void StartCoroutine(IEnumerator routine) { Host.StartCoroutine(this, routine); }
    }

    public class Transform : Component
    {
        Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        Vector3 euler;
        public Vector3 localPosition;
        public Vector3 localScale = new Vector3(1, 1, 1);
        /// <summary>
        /// This rotation is kept apart from localEulerAngles, so setting one leaves the other
        /// unchanged. In Unity, both describe the same rotation.
        /// </summary>
        public Quaternion rotation = Quaternion.identity;

        // No parent rotation or scale: the world position is the parent's plus the local one.
        public Vector3 position
        {
            get { return parentTransform == null ? localPosition : parentTransform.position + localPosition; }
            set { localPosition = parentTransform == null ? value : value - parentTransform.position; }
        }

        public Vector3 localEulerAngles
        {
            get { return euler; }
            set { euler = new Vector3(Wrap(value.x), Wrap(value.y), Wrap(value.z)); }
        }

        static float Wrap(float angle) { return (angle % 360 + 360) % 360; }

        // Setting it keeps the world position.
        public Transform parent
        {
            get { return parentTransform; }
            set { var world = position; Attach(value); position = world; }
        }

        internal void Attach(Transform parent)
        {
            parentTransform?.children.Remove(this);
            parentTransform = parent;
            parent?.children.Add(this);
        }

        public int childCount { get { return children.Count; } }

        public Transform GetChild(int index) { return children[index]; }

        public Transform Find(string path)
        {
            Transform found = this;
            foreach (var part in path.Split('/'))
            {
                found = found.children.FirstOrDefault(c => c.name == part);
                if (found == null) return null;
            }
            return found;
        }

        /// <summary>
        /// The move is along world axes in this stub. Unity's Translate with these arguments moves
        /// along the object's own rotated axes.
        /// </summary>
        public void Translate(float x, float y, float z) { position += new Vector3(x, y, z); }

        public void Rotate(float x, float y, float z) { localEulerAngles += new Vector3(x, y, z); }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
    }
}
