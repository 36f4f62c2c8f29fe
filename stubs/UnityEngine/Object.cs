// Stand-in for the Unity engine: Object, GameObject, Component, Behaviour, MonoBehaviour and cloning.
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private string objectName = "";
        internal bool destroyed;

        public string name
        {
            get { return GetName(); }
            set { SetName(value); }
        }

        internal virtual string GetName()
        {
            return objectName;
        }

        internal virtual void SetName(string value)
        {
            objectName = value;
        }

        public static GameObject Instantiate(GameObject original)
        {
            if (IsNull(original))
            {
                throw new System.ArgumentException("The Object you want to instantiate is null.");
            }
            Transform t = original.transform;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            return Cloner.Clone(original, t.position, t.rotation, map);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            GameObject source = original as GameObject;
            if ((object)source == null && original is Component)
            {
                source = ((Component)(Object)original).gameObject;
            }
            if (IsNull(original) || IsNull(source))
            {
                throw new System.ArgumentException("The Object you want to instantiate is null.");
            }
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            Cloner.Clone(source, position, rotation, map);
            return (T)map[original];
        }

        public static void Destroy(Object obj)
        {
            Destroy(obj, 0f);
        }

        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj))
            {
                return;
            }
            Engine.ScheduleDestroy(obj, t);
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (GameObject g in Engine.Objects)
            {
                if (g.destroyed || !g.activeInHierarchy)
                {
                    continue;
                }
                if (g is T)
                {
                    return (T)(Object)g;
                }
                foreach (Component c in g.components)
                {
                    if (!c.destroyed && c is T)
                    {
                        return (T)(Object)c;
                    }
                }
            }
            return null;
        }

        internal static bool IsNull(Object o)
        {
            return (object)o == null || o.destroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = IsNull(a);
            bool bNull = IsNull(b);
            if (aNull || bNull)
            {
                return aNull && bNull;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            if (other == null)
            {
                return destroyed;
            }
            Object o = other as Object;
            return (object)o != null && this == o;
        }

        public override int GetHashCode()
        {
            return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        private readonly Transform ownTransform;
        private bool active = true;
        private string tagValue = "Untagged";
        private int layerValue;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            ownTransform = new Transform();
            ownTransform.owner = this;
            components.Add(ownTransform);
            Engine.Register(this);
        }

        public Transform transform
        {
            get { return ownTransform; }
        }

        /// <summary>The first active object with this name, or null.</summary>
        public static GameObject Find(string name)
        {
            // Matches only the exact whole name. In Unity, a name containing a slash is also
            // treated as a path down the hierarchy.
            foreach (GameObject g in Engine.Objects)
            {
                if (g.name == name && g.activeInHierarchy)
                {
                    return g;
                }
            }
            return null;
        }

        public string tag
        {
            get { return tagValue; }
            // Any string is stored as the tag. Unity throws when the tag is not defined in the
            // project's tag list.
            set { tagValue = value; }
        }

        public int layer
        {
            get { return layerValue; }
            // Any integer is stored. Unity accepts only layers 0 to 31 and reports an error
            // otherwise.
            set { layerValue = value; }
        }

        public bool activeSelf
        {
            get { return active; }
        }

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = ownTransform; (object)t != null; t = t.parentLink)
                {
                    GameObject g = t.owner;
                    if (g.destroyed || !g.active)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (destroyed)
            {
                return;
            }
            active = value;
            if (value && activeInHierarchy)
            {
                Engine.AwakeTree(this);
            }
        }

        // Sets the flag without running Awake; used while a clone is being filled.
        internal void SetActiveQuiet(bool value)
        {
            active = value;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
            {
                if (!c.destroyed && c is T)
                {
                    return (T)(object)c;
                }
            }
            return default(T);
        }

        public T GetComponentInChildren<T>()
        {
            T found = GetComponent<T>();
            if ((object)found != null)
            {
                return found;
            }
            return FindInActiveChildren<T>(ownTransform);
        }

        private static T FindInActiveChildren<T>(Transform t)
        {
            foreach (Transform child in t.childList)
            {
                GameObject g = child.owner;
                if (!g.activeInHierarchy)
                {
                    continue;
                }
                T found = g.GetComponent<T>();
                if ((object)found != null)
                {
                    return found;
                }
                found = FindInActiveChildren<T>(child);
                if ((object)found != null)
                {
                    return found;
                }
            }
            return default(T);
        }

        internal T GetComponentInParentImpl<T>()
        {
            for (Transform t = ownTransform; (object)t != null; t = t.parentLink)
            {
                T found = t.owner.GetComponent<T>();
                if ((object)found != null)
                {
                    return found;
                }
            }
            return default(T);
        }

        internal T[] GetComponentsInChildrenImpl<T>()
        {
            List<T> result = new List<T>();
            if (activeInHierarchy)
            {
                CollectActive(ownTransform, result);
            }
            return result.ToArray();
        }

        private static void CollectActive<T>(Transform t, List<T> result)
        {
            foreach (Component c in t.owner.components)
            {
                if (!c.destroyed && c is T)
                {
                    result.Add((T)(object)c);
                }
            }
            foreach (Transform child in t.childList)
            {
                if (child.owner.activeInHierarchy)
                {
                    CollectActive(child, result);
                }
            }
        }

        public T AddComponent<T>() where T : Component, new()
        {
            if (typeof(T) == typeof(Transform))
            {
                return (T)(Component)ownTransform;
            }
            T c = new T();
            c.owner = this;
            components.Add(c);
            MonoBehaviour mb = c as MonoBehaviour;
            if ((object)mb != null && !destroyed && activeInHierarchy)
            {
                Engine.RunAwake(mb);
            }
            return c;
        }
    }

    public class Component : Object
    {
        internal GameObject owner;

        public GameObject gameObject
        {
            get { return owner; }
        }

        public Transform transform
        {
            get { return (object)owner == null ? null : owner.transform; }
        }

        public string tag
        {
            get { return owner.tag; }
            set { owner.tag = value; }
        }

        internal override string GetName()
        {
            return (object)owner == null ? base.GetName() : owner.name;
        }

        internal override void SetName(string value)
        {
            if ((object)owner == null)
            {
                base.SetName(value);
            }
            else
            {
                owner.name = value;
            }
        }

        public T GetComponent<T>()
        {
            return owner.GetComponent<T>();
        }

        public T GetComponentInChildren<T>()
        {
            return owner.GetComponentInChildren<T>();
        }

        public T GetComponentInParent<T>()
        {
            return owner.GetComponentInParentImpl<T>();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return owner.GetComponentsInChildrenImpl<T>();
        }
    }

    public class Behaviour : Component
    {
        private bool isEnabled = true;

        public bool enabled
        {
            get { return isEnabled; }
            // Only stores the flag. Unity also calls OnEnable or OnDisable on the behaviour when
            // the value changes.
            set { isEnabled = value; }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;
        internal bool messagesBound;
        internal System.Action awakeCall;
        internal System.Action startCall;
        internal System.Action updateCall;
    }

    // Copies a GameObject hierarchy the way Instantiate does.
    internal static class Cloner
    {
        public static GameObject Clone(GameObject source, Vector3 position, Quaternion rotation, Dictionary<Object, Object> map)
        {
            List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
            GameObject root = CloneTree(source, null, map, pairs);
            root.name = source.name + "(Clone)";
            root.transform.localPosition = position;
            root.transform.localRotation = rotation;
            foreach (KeyValuePair<Component, Component> pair in pairs)
            {
                CopyFields(pair.Key, pair.Value, map);
            }
            if (root.activeInHierarchy)
            {
                Engine.AwakeTree(root);
            }
            return root;
        }

        private static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            GameObject g = new GameObject(source.name);
            g.SetActiveQuiet(source.activeSelf);
            g.tag = source.tag;
            g.layer = source.layer;
            Transform st = source.transform;
            Transform t = g.transform;
            t.AttachQuiet(parent);
            t.localPosition = st.localPosition;
            t.localRotation = st.localRotation;
            t.localScale = st.localScale;
            map[source] = g;
            map[st] = t;
            foreach (Component c in source.components)
            {
                if (c.destroyed || c is Transform)
                {
                    continue;
                }
                Component copy = (Component)System.Activator.CreateInstance(c.GetType(), true);
                copy.owner = g;
                g.components.Add(copy);
                map[c] = copy;
                pairs.Add(new KeyValuePair<Component, Component>(c, copy));
            }
            foreach (Transform child in new List<Transform>(st.childList))
            {
                if (!child.owner.destroyed)
                {
                    CloneTree(child.owner, t, map, pairs);
                }
            }
            return g;
        }

        private static bool IsEngineBase(System.Type t)
        {
            return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour);
        }

        private static void CopyFields(Component source, Component target, Dictionary<Object, Object> map)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (System.Type t = source.GetType(); t != null && !IsEngineBase(t); t = t.BaseType)
            {
                // Every instance field not marked NonSerialized is copied, private ones included.
                // Values that are not engine objects, arrays or lists are shared with the source
                // by reference. Unity's Instantiate copies only fields it serializes, which are
                // public ones or those marked SerializeField, and gives the clone its own copy of
                // serializable class values. Unity leaves all other fields at the values the new
                // instance is constructed with.
                foreach (FieldInfo f in t.GetFields(flags))
                {
                    if (f.IsNotSerialized)
                    {
                        continue;
                    }
                    f.SetValue(target, Remap(f.GetValue(source), map));
                }
            }
            Behaviour sb = source as Behaviour;
            if ((object)sb != null)
            {
                ((Behaviour)target).enabled = sb.enabled;
            }
            Animator animator = target as Animator;
            if ((object)animator != null)
            {
                animator.Unshare();
            }
        }

        private static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value == null)
            {
                return null;
            }
            Object o = value as Object;
            if ((object)o != null)
            {
                Object mapped;
                return map.TryGetValue(o, out mapped) ? mapped : o;
            }
            System.Array array = value as System.Array;
            if (array != null)
            {
                if (array.Rank != 1)
                {
                    return array.Clone();
                }
                System.Array copy = System.Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    copy.SetValue(Remap(array.GetValue(i), map), i);
                }
                return copy;
            }
            System.Type type = value.GetType();
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList source = (IList)value;
                IList copy = (IList)System.Activator.CreateInstance(type, source.Count);
                foreach (object item in source)
                {
                    copy.Add(Remap(item, map));
                }
                return copy;
            }
            return value;
        }
    }
}
