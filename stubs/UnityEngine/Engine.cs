// Stand-in for the Unity player loop: object registry, activation (Awake/OnEnable/OnDisable), messages by
// reflection, coroutines, deferred destroys, Instantiate, scene loading and the frame order of STANDIN.md.
// The public Host class is the small surface the example host and the tests drive it through.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_owner;
        internal IEnumerator m_routine;
        internal object m_wait;
        internal int m_frame;
        internal float m_until;
        internal bool m_done;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal int m_scene;
        public bool allowSceneActivation = true;
        public float progress { get; internal set; }
        public bool isDone { get; internal set; }
    }

    internal static class Engine
    {
        static readonly List<GameObject> s_objects = new List<GameObject>();
        static readonly List<KeyValuePair<Object, float>> s_destroys = new List<KeyValuePair<Object, float>>();
        static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        static readonly Dictionary<string, MethodInfo> s_methods = new Dictionary<string, MethodInfo>();
        internal static readonly Dictionary<int, Action> s_scenes = new Dictionary<int, Action>();
        internal static readonly List<AsyncOperation> s_loads = new List<AsyncOperation>();
        internal static int s_pendingScene = -1;
        internal static bool s_prefabMode, s_deferred, s_cloning, s_quit;
        internal static int s_frame;

        internal static IEnumerable<GameObject> LiveObjects() { return s_objects.ToArray().Where(g => !g.m_destroyed); }

        internal static void Register(GameObject go)
        {
            if (s_prefabMode) { go.m_isPrefab = true; return; }
            s_objects.Add(go);
        }

        static bool Running(GameObject go) { return !go.m_isPrefab && !go.m_destroyed && !s_deferred && !s_cloning; }

        internal static void OnComponentAdded(Component c)
        {
            if (Running(c.gameObject) && c.gameObject.m_live) Wake(c);
        }

        static void Wake(Component c)
        {
            var b = c as Behaviour;
            if (b == null) return;
            if (!b.m_awoken)
            {
                b.m_awoken = true;
                if (b is MonoBehaviour) Call(b, "Awake", false, null);
            }
            Sync(b);
        }

        /// <summary>Calls OnEnable or OnDisable when a behaviour's live state (enabled on an active object) changes.</summary>
        internal static void Sync(Behaviour b)
        {
            if (!b.m_awoken) return;
            bool live = !b.m_dying && b.m_Enabled && b.gameObject.m_live;
            if (live == b.m_isLive) return;
            b.m_isLive = live;
            if (b is MonoBehaviour) Call(b, live ? "OnEnable" : "OnDisable", false, null);
        }

        /// <summary>Brings a subtree's Awake/OnEnable/OnDisable in line with activeInHierarchy, parents first.</summary>
        internal static void UpdateActivation(GameObject go, bool recursive)
        {
            if (!Running(go)) return;
            bool now = go.activeInHierarchy;
            if (now != go.m_live)
            {
                go.m_live = now;
                foreach (var c in go.m_components.ToArray())
                {
                    if (now) Wake(c);
                    else if (c is Behaviour b) Sync(b);
                }
                if (!now) foreach (var co in s_coroutines) if (co.m_owner.gameObject == go) co.m_done = true;
            }
            if (recursive)
                foreach (var child in go.transform.m_children.ToArray()) UpdateActivation(child.gameObject, true);
        }

        internal static MethodInfo FindMethod(Type type, string name, bool withArg)
        {
            string key = type.FullName + ":" + name + ":" + withArg;
            MethodInfo found;
            if (s_methods.TryGetValue(key, out found)) return found;
            for (var t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
            {
                var ms = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(m => m.Name == name && m.GetParameters().Length <= 1).OrderBy(m => m.GetParameters().Length == (withArg ? 1 : 0) ? 0 : 1);
                found = ms.FirstOrDefault();
            }
            s_methods[key] = found;
            return found;
        }

        internal static bool Call(Component c, string name, bool withArg, object arg)
        {
            var m = FindMethod(c.GetType(), name, withArg);
            if (m == null) return false;
            var ps = m.GetParameters();
            object[] args = new object[0];
            if (ps.Length == 1)
            {
                object v = withArg ? arg : null;
                if (v == null && ps[0].ParameterType.IsValueType) v = Activator.CreateInstance(ps[0].ParameterType);
                args = new[] { v };
            }
            try { m.Invoke(c, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            catch (ArgumentException e) { Debug.LogException(e); }
            return true;
        }

        internal static void SendMessage(GameObject go, string name, bool withArg, object arg, SendMessageOptions options)
        {
            bool received = false;
            foreach (var c in go.m_components.ToArray())
                if (c is MonoBehaviour && !c.m_destroyed) received |= Call(c, name, withArg, arg);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + name + " has no receiver!");
        }

        static void Broadcast(string name, Func<MonoBehaviour, bool> filter, bool withArg = false, object arg = null)
        {
            foreach (var go in LiveObjects().ToArray())
            {
                if (!go.m_live) continue;
                foreach (var c in go.m_components.ToArray())
                    if (c is MonoBehaviour mb && !mb.m_destroyed && mb.m_isLive && filter(mb)) Call(mb, name, withArg, arg);
            }
        }

        // ---- coroutines

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { m_owner = owner, m_routine = routine };
            s_coroutines.Add(co);
            Step(co);
            return co;
        }

        static void Step(Coroutine co)
        {
            bool more;
            try { more = co.m_routine.MoveNext(); }
            catch (Exception e) { Debug.LogException(e); more = false; }
            if (!more) { co.m_done = true; return; }
            co.m_wait = co.m_routine.Current;
            co.m_frame = s_frame + 1;
            if (co.m_wait is WaitForSeconds w) co.m_until = Time.time + w.m_Seconds;
        }

        static bool Ready(Coroutine co)
        {
            if (co.m_wait is WaitForSeconds) return Time.time >= co.m_until - 1e-4f;
            if (co.m_wait is AsyncOperation op) return op.isDone;
            if (co.m_wait is Coroutine inner) return inner.m_done;
            return s_frame >= co.m_frame;
        }

        static void RunCoroutines()
        {
            foreach (var co in s_coroutines.ToArray())
            {
                if (co.m_owner.m_destroyed) co.m_done = true;
                if (!co.m_done && Ready(co)) Step(co);
            }
            s_coroutines.RemoveAll(c => c.m_done);
        }

        // ---- destroy

        internal static void ScheduleDestroy(Object obj, float t)
        {
            if (obj is GameObject g && g.m_isPrefab || obj is Component c && c.gameObject.m_isPrefab) { DestroyNow(obj); return; }
            s_destroys.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.m_destroyed) return;
            if (obj is GameObject go)
            {
                foreach (var child in go.transform.m_children.ToArray()) DestroyNow(child.gameObject);
                foreach (var c in go.m_components.ToArray()) DestroyComponent(c);
                go.m_destroyed = true;
                go.m_live = false;
                if (go.transform.m_parent != null) go.transform.m_parent.m_children.Remove(go.transform);
                s_objects.Remove(go);
            }
            else if (obj is Component c)
            {
                DestroyComponent(c);
                c.gameObject.m_components.Remove(c);
            }
            else obj.m_destroyed = true;
        }

        /// <summary>OnDisable and OnDestroy run while the component still counts as alive, as in Unity.</summary>
        static void DestroyComponent(Component c)
        {
            if (c.m_destroyed || c.m_dying) return;
            c.m_dying = true;
            if (c is Behaviour b && b.m_awoken)
            {
                Sync(b);
                if (b is MonoBehaviour) Call(b, "OnDestroy", false, null);
            }
            c.m_destroyed = true;
        }

        // ---- instantiate

        internal static Object Instantiate(Object original, Vector3? position, Quaternion? rotation)
        {
            var srcGo = original as GameObject ?? (original as Component)?.gameObject;
            // An object that is neither a GameObject nor a component comes back uncopied, whereas
            // Unity's Instantiate also clones other objects, such as ScriptableObjects.
            if (srcGo == null) return original;
            var map = new Dictionary<Object, Object>();
            var created = new List<GameObject>();
            s_cloning = true;
            GameObject copy;
            try { copy = CloneTree(srcGo, map, created); }
            finally { s_cloning = false; }
            foreach (var pair in map.ToArray())
                if (pair.Key is Component sc) Serializer.CopyFields(sc, (Component)pair.Value, map);
            copy.name = srcGo.name + "(Clone)";
            if (position.HasValue) copy.transform.position = position.Value;
            if (rotation.HasValue) copy.transform.rotation = rotation.Value;
            if (!s_prefabMode)
                foreach (var go in created) UpdateActivation(go, false);
            return map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map, List<GameObject> created)
        {
            var dst = new GameObject(src.name, src.transform is RectTransform ? new[] { typeof(RectTransform) } : new Type[0]);
            created.Add(dst);
            dst.tag = src.tag;
            dst.layer = src.layer;
            dst.m_activeSelf = src.m_activeSelf;
            map[src] = dst;
            map[src.transform] = dst.transform;
            foreach (var c in src.m_components)
            {
                if (c is Transform) continue;
                var nc = (Component)Activator.CreateInstance(c.GetType(), true);
                nc.m_gameObject = dst;
                dst.m_components.Add(nc);
                map[c] = nc;
            }
            foreach (var child in src.transform.m_children)
            {
                var cc = CloneTree(child.gameObject, map, created);
                cc.transform.m_parent = dst.transform;
                dst.transform.m_children.Add(cc.transform);
            }
            return dst;
        }

        // ---- frame

        internal static void Frame()
        {
            s_frame++;
            Time.time += Time.deltaTime;
            foreach (var go in LiveObjects().ToArray())
                foreach (var c in go.m_components.ToArray())
                    if (c is MonoBehaviour mb && mb.m_isLive && !mb.m_started && !mb.m_destroyed)
                    {
                        mb.m_started = true;
                        Call(mb, "Start", false, null);
                    }
            // FixedUpdate runs exactly once per frame in this stub, whereas Unity runs it on a
            // fixed timestep, zero or several times per frame.
            Broadcast("FixedUpdate", Started);
            Physics.SendContacts();
            Broadcast("Update", Started);
            RunCoroutines();
            foreach (var agent in Live<NavMeshAgent>()) agent.Move();
            foreach (var anim in Live<Animator>()) anim.Step();
            Broadcast("LateUpdate", Started);
            // OnGUI is called once per frame in this stub, while Unity calls it once per GUI
            // event, usually several times a frame.
            Broadcast("OnGUI", Started);
            foreach (var d in s_destroys.ToArray())
                if (d.Value <= Time.time + 1e-4f) { s_destroys.Remove(d); DestroyNow(d.Key); }
            SceneLoads();
            Input.EndFrame();
        }

        static bool Started(MonoBehaviour mb) { return mb.m_started; }

        internal static List<T> Live<T>() where T : Behaviour
        {
            return LiveObjects().Where(g => g.m_live).SelectMany(g => g.m_components.OfType<T>()).Where(b => b.m_isLive).ToList();
        }

        static void SceneLoads()
        {
            foreach (var op in s_loads.ToArray())
            {
                // Progress rises by a fixed 0.3 per frame up to 0.9. A load with activation
                // allowed goes 0.3, 0.6 and 0.9 over three frames and activates on the fourth;
                // Unity's progress tracks the real load instead.
                if (op.progress < 0.9f) { op.progress = Math.Min(0.9f, op.progress + 0.3f); continue; }
                if (!op.allowSceneActivation) continue;
                s_loads.Remove(op);
                LoadScene(op.m_scene);
                op.progress = 1f;
                op.isDone = true;
            }
            if (s_pendingScene >= 0)
            {
                int i = s_pendingScene;
                s_pendingScene = -1;
                LoadScene(i);
            }
        }

        internal static void LoadScene(int index)
        {
            foreach (var go in LiveObjects().Where(g => g.transform.parent == null && !g.m_keep).ToArray()) DestroyNow(go);
            int first = s_objects.Count;
            s_deferred = true;
            try { s_scenes[index](); }
            finally { s_deferred = false; }
            foreach (var go in s_objects.Skip(first).ToArray()) UpdateActivation(go, false);
            Broadcast("OnLevelWasLoaded", mb => true, true, index);
        }

        internal static void Reset()
        {
            foreach (var go in LiveObjects().Where(g => g.transform.parent == null).ToArray()) DestroyNow(go);
            s_objects.Clear();
            s_destroys.Clear();
            s_coroutines.Clear();
            s_loads.Clear();
            s_pendingScene = -1;
            s_quit = false;
            Time.time = 0f;
            // Time advances by deltaTime, which this code sets only here, to 0.02; Unity's
            // deltaTime changes with each real frame.
            Time.deltaTime = 0.02f;
            Physics.Reset();
            Input.Reset();
        }
    }

    /// <summary>
    /// Host surface (not part of Unity): what the example host and the tests use to play the editor's and the
    /// player's part.
    /// </summary>
    public static class Host
    {
        public static void RegisterScene(int index, Action build) { Engine.s_scenes[index] = build; }
        /// <summary>Loads a registered scene at once, as the player does with scene 0 at start.</summary>
        public static void LoadScene(int index) { Engine.LoadScene(index); }
        public static void Frames(int n) { for (int i = 0; i < n && !Engine.s_quit; i++) Engine.Frame(); }
        public static bool QuitRequested { get { return Engine.s_quit; } }
        /// <summary>Objects made inside build are prefabs: outside the loop and Find; their copies are live.</summary>
        public static GameObject Prefab(Func<GameObject> build)
        {
            bool old = Engine.s_prefabMode;
            Engine.s_prefabMode = true;
            try { return build(); }
            finally { Engine.s_prefabMode = old; }
        }
        /// <summary>Destroys every object (OnDestroy included) and resets time and input.</summary>
        public static void Reset() { Engine.Reset(); }
        /// <summary>As the player quits: OnApplicationQuit, every object destroyed (OnDisable, OnDestroy), PlayerPrefs saved.</summary>
        public static void Quit()
        {
            foreach (var go in Engine.LiveObjects().ToArray())
                foreach (var c in go.m_components.ToArray())
                    if (c is MonoBehaviour mb && mb.m_awoken) Engine.Call(mb, "OnApplicationQuit", false, null);
            foreach (var go in Engine.LiveObjects().Where(g => g.transform.parent == null).ToArray()) Engine.DestroyNow(go);
            PlayerPrefs.Save();
        }
        public static void PressKey(KeyCode key) { Input.s_keysDown.Add(key); }
        public static void SetButton(string name, bool held) { Input.SetButton(name, held); }
        public static void SetAxis(string name, float value) { Input.s_axes[name] = value; }
    }
}
