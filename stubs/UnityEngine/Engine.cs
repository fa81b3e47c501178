// Part of the Unity stand-in: the engine's world. It keeps the objects, runs the life cycle
// (Awake, OnEnable, Start, Update, OnDisable, OnDestroy), coroutines, messages, Instantiate's
// hierarchy clone with Unity's serialization rules, scene loading and the frame loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Engine
    {
        internal static readonly List<GameObject> s_objects = new List<GameObject>();
        static readonly List<Object> s_destroy_queue = new List<Object>();
        static readonly List<Coroutine> s_polled = new List<Coroutine>();
        static List<Coroutine> s_end_of_frame = new List<Coroutine>();
        static readonly Dictionary<MonoBehaviour, List<Coroutine>> s_coroutines = new Dictionary<MonoBehaviour, List<Coroutine>>();
        static readonly Dictionary<string, MethodInfo> s_methods = new Dictionary<string, MethodInfo>();
        internal static readonly Dictionary<string, Action> s_scenes = new Dictionary<string, Action>();
        internal static string s_pending_level;
        internal static int s_loading;
        const int MaxSerializationDepth = 7;

        internal static void Register(GameObject p_go) { s_objects.Add(p_go); }

        internal static void Clear()
        {
            foreach (GameObject go in s_objects.ToArray())
            {
                if (!go.m_destroyed && go.m_transform.m_parent == null) DestroyGameObject(go);
            }
            s_objects.Clear();
            s_destroy_queue.Clear();
            s_polled.Clear();
            s_end_of_frame.Clear();
            s_coroutines.Clear();
            s_scenes.Clear();
            s_pending_level = null;
            s_loading = 0;
        }

        // ---------------------------------------------------------------- hierarchy and life cycle

        internal static void ForEachInHierarchy(GameObject p_root, Action<GameObject> p_action)
        {
            p_action(p_root);
            foreach (Transform child in p_root.m_transform.m_children.ToArray())
            {
                ForEachInHierarchy(child.m_game_object, p_action);
            }
        }

        static bool IsLiveObject(GameObject p_go)
        {
            return !p_go.m_destroyed && p_go.activeInHierarchy && !p_go.IsAsset;
        }

        static bool IsLive(Component p_c)
        {
            if (p_c.m_destroyed || !IsLiveObject(p_c.m_game_object)) return false;
            Behaviour b = p_c as Behaviour;
            return b == null || b.m_enabled;
        }

        internal static void RefreshHierarchy(GameObject p_go)
        {
            ForEachInHierarchy(p_go, go =>
            {
                foreach (Component c in go.m_components.ToArray()) RefreshState(c);
            });
        }

        /// <summary>Brings a component's Awake / OnEnable / OnDisable in line with its object's state.</summary>
        internal static void RefreshState(Component p_c)
        {
            if (s_loading > 0 || p_c.m_destroyed) return;
            if (!p_c.m_awoken && IsLiveObject(p_c.m_game_object))
            {
                p_c.m_awoken = true;
                object ignored;
                TryInvoke(p_c, "Awake", null, out ignored);
            }
            bool live = IsLive(p_c) && p_c.m_awoken;
            if (live && !p_c.m_enabled_called)
            {
                p_c.m_enabled_called = true;
                p_c.EngineEnable();
                object ignored;
                TryInvoke(p_c, "OnEnable", null, out ignored);
            }
            else if (!live && p_c.m_enabled_called)
            {
                Disable(p_c);
                if (p_c.m_destroyed || !IsLiveObject(p_c.m_game_object)) StopCoroutines(p_c as MonoBehaviour);
            }
        }

        static void Disable(Component p_c)
        {
            p_c.m_enabled_called = false;
            object ignored;
            TryInvoke(p_c, "OnDisable", null, out ignored);
            p_c.EngineDisable();
        }

        internal static Component AddComponent(GameObject p_go, Type p_type)
        {
            if (Object.IsDead(p_go)) throw new MissingReferenceException("AddComponent on a destroyed GameObject");
            if (p_type == typeof(Transform)) return p_go.transform;
            List<Component> added = new List<Component>();
            Component result = AddWithoutCallbacks(p_go, p_type, added);
            foreach (Component c in added) RefreshState(c);
            return result;
        }

        static Component AddWithoutCallbacks(GameObject p_go, Type p_type, List<Component> p_added)
        {
            foreach (RequireComponent req in p_type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type required in new Type[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                {
                    if (required != null && p_go.GetComponent(required) == null) AddWithoutCallbacks(p_go, required, p_added);
                }
            }
            Component c = (Component)NewInstance(p_type);
            FillNulls(c, 0);
            c.m_game_object = p_go;
            p_go.m_components.Add(c);
            p_added.Add(c);
            return c;
        }

        // ---------------------------------------------------------------- messages

        /// <summary>Finds an engine message or SendMessage receiver by name, whatever its visibility,
        /// on the most derived class that declares it.</summary>
        static MethodInfo FindMethod(Type p_type, string p_name, Type p_arg_type)
        {
            string key = p_type.AssemblyQualifiedName + "|" + p_name + "|" + (p_arg_type == null ? "" : p_arg_type.FullName);
            MethodInfo found;
            if (s_methods.TryGetValue(key, out found)) return found;
            for (Type t = p_type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                MethodInfo no_arg = null, one_arg = null;
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != p_name || m.IsGenericMethodDefinition) continue;
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length == 0) no_arg = m;
                    else if (ps.Length == 1 && p_arg_type != null && ps[0].ParameterType.IsAssignableFrom(p_arg_type)) one_arg = m;
                }
                found = one_arg ?? no_arg;
                if (found != null) break;
            }
            s_methods[key] = found;
            return found;
        }

        internal static bool TryInvoke(Component p_c, string p_name, object p_arg, out object p_result)
        {
            p_result = null;
            MethodInfo m = FindMethod(p_c.GetType(), p_name, p_arg == null ? null : p_arg.GetType());
            if (m == null) return false;
            try
            {
                p_result = m.Invoke(p_c, m.GetParameters().Length == 0 ? null : new object[] { p_arg });
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
            return true;
        }

        internal static bool SendMessage(GameObject p_go, string p_name, object p_arg)
        {
            bool received = false;
            foreach (Component c in p_go.m_components.ToArray())
            {
                object ignored;
                if (!c.m_destroyed && c is MonoBehaviour && TryInvoke(c, p_name, p_arg, out ignored)) received = true;
            }
            return received;
        }

        // ---------------------------------------------------------------- coroutines

        internal static Coroutine StartCoroutine(MonoBehaviour p_owner, IEnumerator p_routine)
        {
            if (p_routine == null) return null;
            Coroutine co = new Coroutine { m_owner = p_owner, m_routine = p_routine };
            if (!IsLiveObject(p_owner.m_game_object))
            {
                Debug.LogError(string.Format("Coroutine couldn't be started because the the game object '{0}' is inactive!", p_owner.name));
                co.m_stopped = true;
                return co;
            }
            List<Coroutine> list;
            if (!s_coroutines.TryGetValue(p_owner, out list)) s_coroutines[p_owner] = list = new List<Coroutine>();
            list.Add(co);
            Resume(co);
            return co;
        }

        static void Resume(Coroutine p_co)
        {
            if (p_co.m_stopped || p_co.m_done) return;
            bool more;
            try
            {
                more = p_co.m_routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                more = false;
            }
            if (p_co.m_stopped) return;
            if (!more)
            {
                Finish(p_co);
                return;
            }
            object y = p_co.m_routine.Current;
            p_co.m_waiting_for = y;
            p_co.m_yield_frame = Time.frameCount;
            Coroutine nested = y as Coroutine;
            WaitForSeconds seconds = y as WaitForSeconds;
            if (y is WaitForEndOfFrame) s_end_of_frame.Add(p_co);
            else if (nested != null && !nested.m_done) nested.m_waiters.Add(p_co);
            else
            {
                if (seconds != null) p_co.m_resume_time = Time.time + seconds.m_seconds;
                s_polled.Add(p_co);
            }
        }

        static void Finish(Coroutine p_co)
        {
            p_co.m_done = true;
            List<Coroutine> list;
            if (s_coroutines.TryGetValue(p_co.m_owner, out list)) list.Remove(p_co);
            foreach (Coroutine waiter in p_co.m_waiters.ToArray()) Resume(waiter);
            p_co.m_waiters.Clear();
        }

        internal static void StopCoroutines(MonoBehaviour p_owner)
        {
            List<Coroutine> list;
            if (p_owner == null || !s_coroutines.TryGetValue(p_owner, out list)) return;
            foreach (Coroutine co in list) co.m_stopped = true;
            s_coroutines.Remove(p_owner);
        }

        static bool IsReady(Coroutine p_co)
        {
            if (Time.frameCount <= p_co.m_yield_frame) return false;
            object y = p_co.m_waiting_for;
            if (y is WaitForSeconds) return Time.time >= p_co.m_resume_time;
            if (y is WWW) return ((WWW)y).isDone;
            if (y is AsyncOperation) return ((AsyncOperation)y).isDone;
            return true;
        }

        static void PollCoroutines()
        {
            s_polled.RemoveAll(co => co.m_stopped || co.m_done);
            foreach (Coroutine co in s_polled.ToArray())
            {
                if (co.m_stopped || !IsReady(co)) continue;
                s_polled.Remove(co);
                Resume(co);
            }
        }

        static void RunEndOfFrame()
        {
            List<Coroutine> batch = s_end_of_frame;
            s_end_of_frame = new List<Coroutine>();
            foreach (Coroutine co in batch) Resume(co);
        }

        // ---------------------------------------------------------------- destruction

        internal static void DestroyLater(Object p_obj)
        {
            if (!Object.IsDead(p_obj)) s_destroy_queue.Add(p_obj);
        }

        static void ProcessDestroyQueue()
        {
            Object[] due = s_destroy_queue.ToArray();
            s_destroy_queue.Clear();
            foreach (Object obj in due) DestroyNow(obj);
        }

        internal static void DestroyNow(Object p_obj)
        {
            if (Object.IsDead(p_obj)) return;
            GameObject go = p_obj as GameObject;
            Component c = p_obj as Component;
            if (go != null) DestroyGameObject(go);
            else if (p_obj is Transform) Debug.LogError("Can't destroy Transform component. Destroy the GameObject instead.");
            else if (c != null) DestroyComponent(c);
            else p_obj.m_destroyed = true;
        }

        static void DestroyComponent(Component p_c)
        {
            if (p_c.m_enabled_called) Disable(p_c);
            object ignored;
            if (p_c.m_awoken) TryInvoke(p_c, "OnDestroy", null, out ignored);
            StopCoroutines(p_c as MonoBehaviour);
            p_c.m_destroyed = true;
            p_c.m_game_object.m_components.Remove(p_c);
        }

        static void DestroyGameObject(GameObject p_go)
        {
            List<GameObject> all = new List<GameObject>();
            ForEachInHierarchy(p_go, all.Add);
            foreach (GameObject go in all)
            {
                foreach (Component c in go.m_components.ToArray())
                {
                    if (c.m_enabled_called) Disable(c);
                }
            }
            foreach (GameObject go in all)
            {
                foreach (Component c in go.m_components.ToArray())
                {
                    object ignored;
                    if (c.m_awoken && !c.m_destroyed) TryInvoke(c, "OnDestroy", null, out ignored);
                    StopCoroutines(c as MonoBehaviour);
                    c.m_destroyed = true;
                }
            }
            Transform parent = p_go.m_transform.m_parent;
            if (parent != null) parent.m_children.Remove(p_go.m_transform);
            foreach (GameObject go in all)
            {
                go.m_destroyed = true;
                s_objects.Remove(go);
            }
        }

        // ---------------------------------------------------------------- finding

        internal static IEnumerable<Object> FindSceneObjects(Type p_type)
        {
            foreach (GameObject go in s_objects.ToArray())
            {
                if (!IsLiveObject(go)) continue;
                if (p_type.IsInstanceOfType(go)) yield return go;
                foreach (Component c in go.m_components.ToArray())
                {
                    if (!c.m_destroyed && p_type.IsInstanceOfType(c)) yield return c;
                }
            }
        }

        internal static IEnumerable<T> LiveComponents<T>() where T : Component
        {
            foreach (Object o in FindSceneObjects(typeof(T)))
            {
                T c = (T)o;
                if (IsLive(c)) yield return c;
            }
        }

        // ---------------------------------------------------------------- Instantiate and serialization

        internal static Object Clone(Object p_original, Vector3? p_position, Quaternion? p_rotation)
        {
            if (Object.IsDead(p_original)) throw new ArgumentException("The Object you want to instantiate is null.");
            Component comp = p_original as Component;
            GameObject source = comp != null ? comp.m_game_object : p_original as GameObject;
            if (source == null)
            {
                Object copy = (Object)NewInstance(p_original.GetType());
                CopySerializedFields(p_original, copy, new Dictionary<Object, Object>(), 0);
                copy.name = p_original.name + "(Clone)";
                return copy;
            }
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject clone = CloneTree(source, null, map);
            foreach (KeyValuePair<Object, Object> pair in new List<KeyValuePair<Object, Object>>(map))
            {
                if (pair.Key is Component) CopySerializedFields(pair.Key, pair.Value, map, 0);
            }
            clone.name = source.name + "(Clone)";
            if (p_position.HasValue) clone.transform.position = p_position.Value;
            if (p_rotation.HasValue) clone.transform.rotation = p_rotation.Value;
            RefreshHierarchy(clone);
            return map[p_original];
        }

        static GameObject CloneTree(GameObject p_source, Transform p_parent, Dictionary<Object, Object> p_map)
        {
            GameObject clone = new GameObject(p_source.name);
            clone.layer = p_source.layer;
            clone.tag = p_source.tag;
            clone.m_active_self = p_source.m_active_self;
            p_map[p_source] = clone;
            p_map[p_source.m_transform] = clone.m_transform;
            if (p_parent != null)
            {
                clone.m_transform.m_parent = p_parent;
                p_parent.m_children.Add(clone.m_transform);
            }
            foreach (Component c in p_source.m_components)
            {
                if (c is Transform || c.m_destroyed) continue;
                Component copy = (Component)NewInstance(c.GetType());
                copy.m_game_object = clone;
                clone.m_components.Add(copy);
                p_map[c] = copy;
            }
            foreach (Transform child in p_source.m_transform.m_children)
            {
                CloneTree(child.m_game_object, clone.m_transform, p_map);
            }
            return clone;
        }

        internal static object NewInstance(Type p_type)
        {
            ConstructorInfo ctor = p_type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            return ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(p_type);
        }

        static IEnumerable<FieldInfo> SerializedFields(Type p_type)
        {
            for (Type t = p_type; t != null && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || f.IsInitOnly) continue;
                    if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) continue;
                    if (IsSerializableType(f.FieldType)) yield return f;
                }
            }
        }

        static bool IsSerializableType(Type p_type)
        {
            if (p_type.IsPrimitive || p_type.IsEnum || p_type == typeof(string)) return true;
            if (typeof(Object).IsAssignableFrom(p_type)) return true;
            if (p_type.IsArray) return p_type.GetArrayRank() == 1 && IsSerializableType(p_type.GetElementType());
            if (p_type.IsGenericType) return p_type.GetGenericTypeDefinition() == typeof(List<>) && IsSerializableType(p_type.GetGenericArguments()[0]);
            if (p_type.Namespace == "UnityEngine" && p_type.IsValueType) return true;
            if (p_type.Namespace != null && p_type.Namespace.StartsWith("System")) return false;
            return !p_type.IsAbstract && !p_type.IsInterface && p_type.IsDefined(typeof(SerializableAttribute), false);
        }

        static bool IsPlainSerializableClass(Type p_type)
        {
            return p_type.IsClass && p_type != typeof(string) && !p_type.IsArray && !p_type.IsGenericType
                && !typeof(Object).IsAssignableFrom(p_type) && IsSerializableType(p_type);
        }

        static void CopySerializedFields(object p_source, object p_target, Dictionary<Object, Object> p_map, int p_depth)
        {
            foreach (FieldInfo f in SerializedFields(p_source.GetType()))
            {
                f.SetValue(p_target, CopyValue(f.GetValue(p_source), f.FieldType, p_map, p_depth));
            }
        }

        static object CopyValue(object p_value, Type p_type, Dictionary<Object, Object> p_map, int p_depth)
        {
            if (p_value == null) return DefaultValue(p_type, p_depth);
            Object unity_object = p_value as Object;
            if (unity_object != null)
            {
                Object mapped;
                return p_map.TryGetValue(unity_object, out mapped) ? mapped : unity_object;
            }
            if (p_type.IsValueType || p_type == typeof(string)) return p_value;
            if (p_type.IsArray)
            {
                Array source = (Array)p_value;
                Type element = p_type.GetElementType();
                Array copy = Array.CreateInstance(element, source.Length);
                for (int i = 0; i < source.Length; i++) copy.SetValue(CopyValue(source.GetValue(i), element, p_map, p_depth), i);
                return copy;
            }
            if (p_type.IsGenericType)
            {
                Type element = p_type.GetGenericArguments()[0];
                IList copy = (IList)Activator.CreateInstance(p_type);
                foreach (object item in (IList)p_value) copy.Add(CopyValue(item, element, p_map, p_depth));
                return copy;
            }
            if (p_depth >= MaxSerializationDepth) return null;
            object instance = NewInstance(p_value.GetType());
            CopySerializedFields(p_value, instance, p_map, p_depth + 1);
            return instance;
        }

        /// <summary>What Unity's serializer puts in a field left null: empty strings, lists and
        /// arrays, and new instances of serializable classes.</summary>
        static object DefaultValue(Type p_type, int p_depth)
        {
            if (p_type == typeof(string)) return string.Empty;
            if (p_type.IsArray) return Array.CreateInstance(p_type.GetElementType(), 0);
            if (p_type.IsGenericType) return Activator.CreateInstance(p_type);
            if (!IsPlainSerializableClass(p_type) || p_depth >= MaxSerializationDepth) return null;
            object instance = NewInstance(p_type);
            FillNulls(instance, p_depth + 1);
            return instance;
        }

        internal static void FillNulls(object p_obj, int p_depth)
        {
            foreach (FieldInfo f in SerializedFields(p_obj.GetType()))
            {
                if (!f.FieldType.IsValueType && f.GetValue(p_obj) == null) f.SetValue(p_obj, DefaultValue(f.FieldType, p_depth));
            }
        }

        // ---------------------------------------------------------------- scenes

        internal static void LoadLevelNow(string p_name)
        {
            Action builder;
            if (!s_scenes.TryGetValue(p_name, out builder))
            {
                Debug.LogError(string.Format("Level '{0}' couldn't be loaded because it has not been added to the build settings.", p_name));
                return;
            }
            foreach (GameObject go in s_objects.ToArray())
            {
                if (!go.m_destroyed && go.m_transform.m_parent == null && !go.m_is_asset && !go.m_dont_destroy_on_load) DestroyGameObject(go);
            }
            s_loading++;
            try
            {
                builder();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                s_loading--;
            }
            Application.s_loaded_level = p_name;
            foreach (GameObject go in s_objects.ToArray())
            {
                if (!go.m_destroyed && go.m_transform.m_parent == null) RefreshHierarchy(go);
            }
        }

        // ---------------------------------------------------------------- the frame

        static List<MonoBehaviour> LiveBehaviours()
        {
            return new List<MonoBehaviour>(LiveComponents<MonoBehaviour>());
        }

        static void RunStarts()
        {
            for (int round = 0; round < 16; round++)
            {
                List<Component> pending = new List<Component>();
                foreach (Component c in LiveComponents<Component>())
                {
                    if (c.m_enabled_called && !c.m_started) pending.Add(c);
                }
                if (pending.Count == 0) return;
                foreach (Component c in pending)
                {
                    if (c.m_started || !IsLive(c)) continue;
                    c.m_started = true;
                    c.EngineStart();
                    MonoBehaviour mb = c as MonoBehaviour;
                    object result;
                    if (mb != null && TryInvoke(mb, "Start", null, out result) && result is IEnumerator)
                    {
                        mb.StartCoroutine((IEnumerator)result);
                    }
                }
            }
        }

        static void RunMessage(string p_name)
        {
            foreach (MonoBehaviour mb in LiveBehaviours())
            {
                object ignored;
                if (mb.m_started && IsLive(mb)) TryInvoke(mb, p_name, null, out ignored);
            }
        }

        internal static IEnumerable<MonoBehaviour> GuiBehaviours()
        {
            foreach (MonoBehaviour mb in LiveBehaviours())
            {
                if (mb.m_started && FindMethod(mb.GetType(), "OnGUI", null) != null) yield return mb;
            }
        }

        internal static void Step()
        {
            Time.BeginFrame();
            Input.BeginFrame();
            RunStarts();
            // This frame step sends Update but neither FixedUpdate nor LateUpdate, both of which
            // Unity also calls on live scripts during its frames.
            RunMessage("Update");
            PollCoroutines();
            foreach (Component c in new List<Component>(LiveComponents<Component>())) c.EngineFrame();
            foreach (Camera cam in new List<Camera>(LiveComponents<Camera>()))
            {
                foreach (Component c in cam.m_game_object.m_components.ToArray())
                {
                    object ignored;
                    if (c is MonoBehaviour && IsLive(c)) TryInvoke(c, "OnPostRender", null, out ignored);
                }
            }
            GUI.RunFrame();
            RunEndOfFrame();
            ProcessDestroyQueue();
            if (s_pending_level != null)
            {
                string level = s_pending_level;
                s_pending_level = null;
                LoadLevelNow(level);
            }
        }
    }
}
