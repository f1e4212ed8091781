// Stand-in for Unity's player loop: object registry, script messages (Awake..OnDestroy), frame stepping, destroys and scene swaps.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static partial class EngineHost
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<MonoBehaviour> startQueue = new List<MonoBehaviour>();
        static readonly List<(Object obj, double due)> pendingDestroys = new List<(Object, double)>();
        static readonly Dictionary<int, (string name, Action build)> scenes = new Dictionary<int, (string, Action)>();
        static readonly Dictionary<(Type, string, int), MethodInfo> messageCache = new Dictionary<(Type, string, int), MethodInfo>();
        static readonly object[] noArgs = new object[0];
        static int pendingScene = -1;
        static string dataPath;

        public static bool QuitRequested { get; internal set; }
        public static event Action FrameStarting;
        public static event Action<float> AfterFixedStep;

        // Optional sink for every Debug.Log* line.
        public static TextWriter LogWriter { get; set; }

        public static string DataPath
        {
            get { return dataPath ??= Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GameStandIn"); }
            set { dataPath = value; }
        }

        public static void RegisterScene(int buildIndex, string name, Action build)
        {
            scenes[buildIndex] = (name, build);
        }

        public static void Reset()
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (mb.awoken && !mb.destroyed)
                {
                    Call(mb, "OnApplicationQuit");
                }
            }
            foreach (GameObject go in objects.ToArray())
            {
                if (!go.destroyed && go.transform.parent == null)
                {
                    DestroyNow(go);
                }
            }
            objects.Clear();
            behaviours.Clear();
            startQueue.Clear();
            pendingDestroys.Clear();
            coroutines.Clear();
            scenes.Clear();
            pendingScene = -1;
            SceneManager.active = new Scene(-1, null);
            QuitRequested = false;
            Time.Reset();
            Application.ResetEvents();
            PlayerPrefs.Unload();
        }

        public static void Run(float seconds)
        {
            int steps = (int)Math.Ceiling(seconds * 60f - 1e-3f);
            for (int i = 0; i < steps && !QuitRequested; i++)
            {
                Step(1f / 60f);
            }
        }

        public static void Step(float deltaTime)
        {
            Time.BeginFrame(deltaTime);
            FrameStarting?.Invoke();
            RunStarts();
            while (Time.NextFixedStep())
            {
                foreach (MonoBehaviour mb in behaviours.ToArray())
                {
                    if (mb.live && mb.started)
                    {
                        Call(mb, "FixedUpdate");
                    }
                }
                AfterFixedStep?.Invoke(Time.fixedDeltaTime);
                Time.EndFixedStep();
            }
            RunStarts();
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (mb.live && mb.started)
                {
                    Call(mb, "Update");
                }
            }
            ResumeCoroutines(false);
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (mb.live && mb.started)
                {
                    Call(mb, "LateUpdate");
                }
            }
            ResumeCoroutines(true);
            // Timed destroys fall due only here, after the end-of-frame coroutines have run; Unity
            // carries out destruction after the Update loop and before rendering, so ahead of
            // WaitForEndOfFrame.
            foreach (var entry in pendingDestroys.ToArray())
            {
                if (entry.due <= Time.timeDouble)
                {
                    pendingDestroys.Remove(entry);
                    if (!entry.obj.destroyed)
                    {
                        DestroyNow(entry.obj);
                    }
                }
            }
            if (pendingScene >= 0)
            {
                SwapScene();
            }
        }

        static void RunStarts()
        {
            while (startQueue.Count > 0)
            {
                MonoBehaviour[] due = startQueue.ToArray();
                startQueue.Clear();
                foreach (MonoBehaviour mb in due)
                {
                    if (mb.live && !mb.started)
                    {
                        mb.started = true;
                        Call(mb, "Start");
                    }
                }
            }
        }

        // Awake on first activation, then OnEnable when the behaviour is enabled.
        internal static void Wake(MonoBehaviour mb)
        {
            if (!mb.awoken)
            {
                mb.awoken = true;
                Call(mb, "Awake");
            }
            if (mb.enabledValue && !mb.live && !mb.destroyed && mb.gameObject.activeInHierarchy)
            {
                mb.live = true;
                if (!mb.started)
                {
                    startQueue.Add(mb);
                }
                Call(mb, "OnEnable");
            }
        }

        internal static void Disable(MonoBehaviour mb)
        {
            if (mb.live)
            {
                mb.live = false;
                Call(mb, "OnDisable");
            }
        }

        static MethodInfo FindMessage(Type type, string name, int args)
        {
            if (messageCache.TryGetValue((type, name, args), out MethodInfo found))
            {
                return found;
            }
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == name && m.GetParameters().Length == args && !m.IsAbstract)
                    {
                        found = m;
                        break;
                    }
                }
                if (found != null)
                {
                    break;
                }
            }
            messageCache[(type, name, args)] = found;
            return found;
        }

        internal static void Call(MonoBehaviour mb, string message)
        {
            MethodInfo m = FindMessage(mb.GetType(), message, 0);
            if (m != null)
            {
                Invoke(mb, m, noArgs);
            }
        }

        // SendMessage: the method by name, with the value when it takes one parameter.
        internal static bool Send(MonoBehaviour mb, string message, object value)
        {
            MethodInfo m = FindMessage(mb.GetType(), message, 1) ?? FindMessage(mb.GetType(), message, 0);
            if (m == null)
            {
                return false;
            }
            Invoke(mb, m, m.GetParameters().Length == 1 ? new[] { value } : noArgs);
            return true;
        }

        static void Invoke(MonoBehaviour mb, MethodInfo m, object[] args)
        {
            try
            {
                object result = m.Invoke(mb, BindingFlags.DoNotWrapExceptions, null, args, null);
                // Any message that returns an IEnumerator is started as a coroutine here, Update
                // and Awake included; Unity runs only some messages, such as Start, as coroutines
                // and reports an error for an Update written that way.
                if (result is System.Collections.IEnumerator routine && !mb.destroyed && mb.gameObject.activeInHierarchy)
                {
                    Start(mb, routine);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e, mb);
            }
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            pendingDestroys.Add((obj, Time.timeDouble + Math.Max(0f, delay)));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy)
                {
                    go.Deactivate();
                }
                List<GameObject> all = new List<GameObject>();
                Gather(go, all);
                foreach (GameObject g in all)
                {
                    foreach (Component c in g.components.ToArray())
                    {
                        if (c is MonoBehaviour mb && mb.awoken)
                        {
                            Call(mb, "OnDestroy");
                        }
                    }
                }
                go.transform.parentValue?.children.Remove(go.transform);
                foreach (GameObject g in all)
                {
                    foreach (Component c in g.components)
                    {
                        Remove(c);
                    }
                    g.destroyed = true;
                    objects.Remove(g);
                }
            }
            else if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            }
            else if (obj is Component c)
            {
                if (c is MonoBehaviour mb)
                {
                    Disable(mb);
                    if (mb.awoken)
                    {
                        Call(mb, "OnDestroy");
                    }
                }
                Remove(c);
                c.gameObject.components.Remove(c);
            }
            else
            {
                obj.destroyed = true;
            }
        }

        static void Gather(GameObject go, List<GameObject> all)
        {
            all.Add(go);
            foreach (Transform child in go.transform.children)
            {
                Gather(child.gameObject, all);
            }
        }

        static void Remove(Component c)
        {
            if (c.destroyed)
            {
                return;
            }
            c.destroyed = true;
            if (c is MonoBehaviour mb)
            {
                mb.live = false;
                StopCoroutines(mb, null);
                behaviours.Remove(mb);
            }
            c.OnRemoved();
        }

        // Live objects of the type, on active GameObjects (or all when includeInactive).
        internal static IEnumerable<Object> LiveObjects(Type type, bool includeInactive)
        {
            foreach (GameObject go in objects.ToArray())
            {
                if (go.destroyed || !includeInactive && !go.activeInHierarchy)
                {
                    continue;
                }
                if (type.IsInstanceOfType(go))
                {
                    yield return go;
                    continue;
                }
                foreach (Component c in go.components)
                {
                    if (type.IsInstanceOfType(c) && !c.destroyed)
                    {
                        yield return c;
                    }
                }
            }
        }

        internal static bool RequestScene(int buildIndex, string name)
        {
            foreach (var pair in scenes)
            {
                if (pair.Key == buildIndex || name != null && pair.Value.name == name)
                {
                    pendingScene = pair.Key;
                    return true;
                }
            }
            return false;
        }

        static void SwapScene()
        {
            int index = pendingScene;
            pendingScene = -1;
            foreach (GameObject go in objects.ToArray())
            {
                if (!go.destroyed && go.transform.parent == null && !go.keepOnLoad)
                {
                    DestroyNow(go);
                }
            }
            SceneManager.active = new Scene(index, scenes[index].name);
            scenes[index].build();
        }
    }
}
