// Stand-in for Unity: the engine core the player drives. It keeps the live objects, runs the
// MonoBehaviour messages (found by reflection, any visibility) and one frame in Unity's order.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.SceneManagement;

[assembly: InternalsVisibleTo("Player")]

namespace UnityEngine
{
    internal static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();        // live, creation order
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(Object o, float due)> doomed = new List<(Object, float)>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        internal static bool quit, reload;
        static Mesh cube;

        // Forgets everything from an earlier run: objects, time, input, GUI, log, scene, settings.
        internal static void Reset()
        {
            objects.Clear(); behaviours.Clear(); coroutines.Clear(); doomed.Clear();
            quit = reload = false; cube = null;
            Time.Reset(); InputSystem.Keyboard.Reset(); GUI.Reset(); GUI.ResetState(); Event.current.type = EventType.Layout; Debug.Reset(); SceneManager.Reset();
            RenderSettings.Reset(); Shader.Reset(); RenderTexture.active = null;
            Application.runInBackground = false;
            // Unity seeds Random differently at each start; here every run starts from seed 0, so
            // random sequences repeat from run to run.
            Random.InitState(0);
        }

        static MethodInfo Message(Type type, string name)
        {
            if (messages.TryGetValue((type, name), out var m)) return m;
            for (var t = type; m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            return messages[(type, name)] = m;
        }

        // Sends a message; an exception is logged, as Unity does, and the frame goes on.
        internal static void Send(MonoBehaviour b, string name)
        {
            var m = Message(b.GetType(), name);
            if (m == null) return;
            try
            {
                // Any message whose method returns an IEnumerator is started as a coroutine here,
                // while Unity runs only some messages, such as Start, as coroutines and reports an
                // error for others such as Update.
                if (m.Invoke(b, BindingFlags.DoNotWrapExceptions, null, null, null) is IEnumerator e) b.StartCoroutine(e);
            }
            catch (Exception e) { Debug.LogException(e); }
        }

        internal static void Wake(MonoBehaviour b)
        {
            if (!b.awoken) { b.awoken = true; Send(b, "Awake"); }
            if (b.enabled && !b.running && !b.destroyed && b.gameObject.activeInHierarchy) { b.running = true; Send(b, "OnEnable"); }
        }

        static void Sleep(MonoBehaviour b)
        {
            if (b.running) { b.running = false; Send(b, "OnDisable"); }
        }

        internal static void EnabledChanged(MonoBehaviour b)
        {
            if (!b.awoken || !b.gameObject.activeInHierarchy) return;
            if (b.enabled) Wake(b); else Sleep(b);
        }

        static void Tree(GameObject g, List<GameObject> list, bool all)
        {
            list.Add(g);
            foreach (var c in g.transform.children) if (all || c.gameObject.activeSelf) Tree(c.gameObject, list, all);
        }

        // g's part of the hierarchy became active (on) or inactive.
        internal static void Activation(GameObject g, bool on)
        {
            var list = new List<GameObject>();
            Tree(g, list, false);
            foreach (var o in list)
                foreach (var b in o.components.OfType<MonoBehaviour>().ToArray())
                    if (on) Wake(b);
                    else { Sleep(b); StopCoroutines(b); }
        }

        static void StopCoroutines(MonoBehaviour b) { foreach (var c in coroutines) if (c.owner == b) c.done = true; }

        internal static void ScheduleDestroy(Object o, float t) => doomed.Add((o, Time.time + t));

        internal static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            if (o is GameObject g)
            {
                var list = new List<GameObject>();
                Tree(g, list, true);
                var bs = list.SelectMany(x => x.components.OfType<MonoBehaviour>()).ToArray();
                foreach (var b in bs) Sleep(b);
                foreach (var b in bs) { StopCoroutines(b); if (b.awoken) Send(b, "OnDestroy"); }
                g.transform.Detach();
                foreach (var x in list) { x.destroyed = true; foreach (var c in x.components) c.destroyed = true; }
                objects.RemoveAll(x => x.destroyed);
                behaviours.RemoveAll(b => b.destroyed);
            }
            else if (o is Transform) Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            else if (o is Component c)
            {
                if (c is MonoBehaviour b) { Sleep(b); StopCoroutines(b); if (b.awoken) Send(b, "OnDestroy"); behaviours.Remove(b); }
                c.gameObject.components.Remove(c);
                c.destroyed = true;
            }
            else o.destroyed = true;
        }

        internal static void KeepOnLoad(Object o)
        {
            var g = o as GameObject ?? (o as Component)?.gameObject;
            if (g == null) return;
            if (g.transform.parent != null) { Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects."); return; }
            g.keep = true;
        }

        // Active objects only, as Unity.
        internal static IEnumerable<Object> Find(Type type)
        {
            foreach (var g in objects.ToArray())
            {
                if (g.destroyed || !g.activeInHierarchy) continue;
                if (type.IsInstanceOfType(g)) yield return g;
                else foreach (var c in g.components) if (type.IsInstanceOfType(c)) yield return c;
            }
        }

        // The scene load: the scene holds no saved objects, so loading it only tells sceneLoaded.
        internal static void LoadScene()
        {
            foreach (var g in objects.ToArray()) if (!g.destroyed && !g.keep && g.transform.parent == null) DestroyNow(g);
            SceneManager.Loaded();
        }

        // One frame: Start for new components, Update, coroutines, LateUpdate, OnGUI (Layout, Repaint),
        // then the pending Destroys and scene load.
        internal static void Frame()
        {
            // No FixedUpdate is sent, unlike Unity, which calls it on its fixed timestep before
            // Update.
            Time.Step();
            InputSystem.Keyboard.Frame();
            for (bool more = true; more;)
            {
                more = false;
                foreach (var b in behaviours.ToArray())
                    if (b.running && !b.started && !b.destroyed) { b.started = more = true; Send(b, "Start"); }
            }
            Each("Update");
            foreach (var c in coroutines.ToArray()) c.Resume();
            Each("LateUpdate");
            GUI.Reset();
            Event.current.type = EventType.Layout; Each("OnGUI");
            Event.current.type = EventType.Repaint; Each("OnGUI");
            coroutines.RemoveAll(c => c.done);
            var due = doomed.Where(d => d.due <= Time.time).ToList();
            doomed.RemoveAll(d => d.due <= Time.time);
            foreach (var d in due) DestroyNow(d.o);
            if (reload) { reload = false; LoadScene(); }
        }

        static void Each(string name)
        {
            foreach (var b in behaviours.ToArray()) if (b.running && b.started && !b.destroyed) Send(b, name);
        }

        // Application quit: OnApplicationQuit, then every object is destroyed.
        internal static void Shutdown()
        {
            Each("OnApplicationQuit");
            foreach (var g in objects.ToArray()) if (!g.destroyed && g.transform.parent == null) DestroyNow(g);
        }

        // The cube of GameObject.CreatePrimitive: 1 m, centred, four corners per face.
        internal static Mesh Cube()
        {
            if (cube) return cube;
            var v = new List<Vector3>(); var t = new List<int>();
            foreach (var n in new[] { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back })
            {
                Vector3 a = Vector3.Cross(n, Mathf.Abs(n.y) > 0.5f ? Vector3.forward : Vector3.up), b = Vector3.Cross(n, a);
                int i = v.Count;
                foreach (var (x, y) in new[] { (-1, -1), (-1, 1), (1, 1), (1, -1) }) v.Add((n + a * x + b * y) * 0.5f);
                t.AddRange(new[] { i, i + 2, i + 1, i, i + 3, i + 2 });
            }
            cube = new Mesh { name = "Cube" };
            // Only vertices, triangles, normals and bounds are set, so this cube has no UVs,
            // unlike Unity's built-in cube.
            cube.SetVertices(v); cube.SetTriangles(t, 0); cube.RecalculateNormals(); cube.RecalculateBounds();
            return cube;
        }
    }
}
