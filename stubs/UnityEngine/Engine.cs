// Stand-in for the Unity engine: the frame driver (Engine itself is NOT a Unity API).
// The host program and the tests call RunFrame to play one frame (Start, Update, due Destroys, input edges)
// and Reset to start a fresh scene.
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        private struct PendingDestroy
        {
            public Object target;
            public double due;
        }

        // Destroy(obj, t) fires at the end of the first frame whose time reaches the due time, within this slack.
        private const double DueSlack = 1e-5;

        private static readonly List<GameObject> objects = new List<GameObject>();
        private static readonly List<PendingDestroy> pending = new List<PendingDestroy>();
        private static readonly Dictionary<System.Type, MethodInfo[]> messageCache = new Dictionary<System.Type, MethodInfo[]>();
        private static double clock;

        internal static List<GameObject> Objects
        {
            get { return objects; }
        }

        public static void RunFrame(float deltaTime)
        {
            clock += deltaTime;
            Time.time = (float)clock;
            Time.deltaTime = deltaTime;
            Time.frameCount = Time.frameCount + 1;

            List<MonoBehaviour> snapshot = new List<MonoBehaviour>();
            foreach (GameObject g in objects)
            {
                if (!g.activeInHierarchy)
                {
                    continue;
                }
                foreach (Component c in g.components)
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if ((object)mb != null && !mb.destroyed)
                    {
                        snapshot.Add(mb);
                    }
                }
            }

            foreach (MonoBehaviour mb in snapshot)
            {
                // The frame loop gives Awake only to behaviours that are enabled. Unity calls
                // Awake on an active object's script even when that script is disabled. AwakeTree
                // does not check enabled either.
                if (!mb.started && Eligible(mb))
                {
                    if (!mb.awoken)
                    {
                        RunAwake(mb);
                        if (!Eligible(mb))
                        {
                            continue;
                        }
                    }
                    mb.started = true;
                    Bind(mb);
                    if (mb.startCall != null)
                    {
                        mb.startCall();
                    }
                }
            }
            foreach (MonoBehaviour mb in snapshot)
            {
                if (mb.started && Eligible(mb))
                {
                    Bind(mb);
                    if (mb.updateCall != null)
                    {
                        mb.updateCall();
                    }
                }
            }

            List<Object> due = new List<Object>();
            for (int i = pending.Count - 1; i >= 0; i--)
            {
                if (pending[i].due <= clock + DueSlack)
                {
                    due.Add(pending[i].target);
                    pending.RemoveAt(i);
                }
            }
            for (int i = due.Count - 1; i >= 0; i--)
            {
                DestroyNow(due[i]);
            }

            Input.EndFrame();
        }

        public static void Reset()
        {
            foreach (GameObject g in objects)
            {
                g.destroyed = true;
                foreach (Component c in g.components)
                {
                    c.destroyed = true;
                }
            }
            objects.Clear();
            pending.Clear();
            clock = 0.0;
            Time.time = 0f;
            Time.deltaTime = 0f;
            Time.frameCount = 0;
            Input.Reset();
        }

        private static bool Eligible(MonoBehaviour mb)
        {
            GameObject g = mb.owner;
            return !mb.destroyed && mb.enabled && (object)g != null && !g.destroyed && g.activeInHierarchy;
        }

        internal static void Register(GameObject g)
        {
            objects.Add(g);
        }

        internal static void ScheduleDestroy(Object target, float delay)
        {
            PendingDestroy p = new PendingDestroy();
            p.target = target;
            p.due = clock + System.Math.Max(0f, delay);
            pending.Add(p);
        }

        private static void DestroyNow(Object target)
        {
            if (target.destroyed)
            {
                return;
            }
            GameObject g = target as GameObject;
            if ((object)g != null)
            {
                g.transform.AttachQuiet(null);
                DestroyTree(g);
                return;
            }
            if (target is Transform)
            {
                return; // Unity refuses to destroy a Transform on its own
            }
            Component c = target as Component;
            if ((object)c != null)
            {
                c.destroyed = true;
                if ((object)c.owner != null)
                {
                    c.owner.components.Remove(c);
                }
                return;
            }
            target.destroyed = true;
        }

        private static void DestroyTree(GameObject g)
        {
            g.destroyed = true;
            objects.Remove(g);
            foreach (Component c in g.components)
            {
                c.destroyed = true;
            }
            foreach (Transform child in g.transform.childList)
            {
                DestroyTree(child.owner);
            }
        }

        // Runs Awake on every behaviour in the subtree that is active in hierarchy and has not been awoken yet.
        internal static void AwakeTree(GameObject root)
        {
            List<MonoBehaviour> list = new List<MonoBehaviour>();
            CollectUnawoken(root, list);
            foreach (MonoBehaviour mb in list)
            {
                GameObject g = mb.owner;
                if (!mb.awoken && !mb.destroyed && !g.destroyed && g.activeInHierarchy)
                {
                    RunAwake(mb);
                }
            }
        }

        private static void CollectUnawoken(GameObject g, List<MonoBehaviour> list)
        {
            if (g.destroyed || !g.activeSelf)
            {
                return;
            }
            foreach (Component c in g.components)
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if ((object)mb != null && !mb.awoken && !mb.destroyed)
                {
                    list.Add(mb);
                }
            }
            foreach (Transform child in g.transform.childList)
            {
                CollectUnawoken(child.owner, list);
            }
        }

        internal static void RunAwake(MonoBehaviour mb)
        {
            mb.awoken = true;
            Bind(mb);
            if (mb.awakeCall != null)
            {
                mb.awakeCall();
            }
        }

        // Finds Awake, Start and Update (any access, no parameters) along the class chain and binds them once.
        private static void Bind(MonoBehaviour mb)
        {
            if (mb.messagesBound)
            {
                return;
            }
            mb.messagesBound = true;
            MethodInfo[] methods = FindMessages(mb.GetType());
            mb.awakeCall = MakeCall(mb, methods[0]);
            mb.startCall = MakeCall(mb, methods[1]);
            mb.updateCall = MakeCall(mb, methods[2]);
        }

        private static MethodInfo[] FindMessages(System.Type type)
        {
            MethodInfo[] found;
            if (messageCache.TryGetValue(type, out found))
            {
                return found;
            }
            // Only these three messages are ever sent, unlike Unity, which also calls LateUpdate,
            // FixedUpdate, OnEnable, OnDisable and OnDestroy.
            string[] names = { "Awake", "Start", "Update" };
            found = new MethodInfo[names.Length];
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (int i = 0; i < names.Length; i++)
            {
                for (System.Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    MethodInfo m = t.GetMethod(names[i], flags, null, System.Type.EmptyTypes, null);
                    if (m != null && !m.IsAbstract && !m.ContainsGenericParameters)
                    {
                        found[i] = m;
                        break;
                    }
                }
            }
            messageCache[type] = found;
            return found;
        }

        private static System.Action MakeCall(MonoBehaviour target, MethodInfo method)
        {
            if (method == null)
            {
                return null;
            }
            if (method.ReturnType == typeof(void))
            {
                return (System.Action)System.Delegate.CreateDelegate(typeof(System.Action), target, method);
            }
            // A message with a return value (e.g. a coroutine Start) is called once; its result is ignored.
            return () =>
            {
                try
                {
                    method.Invoke(target, null);
                }
                catch (TargetInvocationException e)
                {
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
            };
        }
    }
}
