// The start's commands: what a person at the screen does (buttons, fields, keys), one a line, and the player loop between them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

/// <summary>
/// Every command works by reflection on live scene objects. A line is split into words, the first
/// word picks the action, and Walk and Member resolve a path from a type name through fields,
/// properties, list indexes and dictionary keys. Reads use the wide Members flags, set and call go
/// through OnScreen, and Convert turns text arguments into the target type.
/// </summary>
public static class Commands
{
    /// <summary>
    /// Public and non-public, instance and static members, with FlattenHierarchy adding public and
    /// protected statics of base classes. get and show use these, so they can read private state
    /// that set and call cannot reach.
    /// </summary>
    const BindingFlags Members = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.FlattenHierarchy;
    // What a person at the screen reaches with set and call: the public members of the scene's components.
    const BindingFlags OnScreen = BindingFlags.Public | BindingFlags.Instance;
    /// <summary>
    /// Maps a type name, as typed, to the type found. Only successes are stored, because FindType
    /// throws before its assignment, so an unknown name searches the assemblies again on every use.
    /// </summary>
    static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

    // Real time for the program, simulated frames of 1/60 s for tests.
    public static bool RealTime = true;
    public static bool Quit;
    // The frames' clock runs on between commands, so that time passes while a person types.
    static readonly Stopwatch clock = Stopwatch.StartNew();
    /// <summary>
    /// Clock time of the previous engine step. It starts at 0, so the first step gets the time
    /// since the clock started, capped like any other step.
    /// </summary>
    static double last;

    /// <summary>
    /// In real time, steps the engine about 60 times a second until the given seconds have passed
    /// or the engine asks to quit. Each step gets the real time since the previous step but at most
    /// 0.1 s, so after a long pause at the prompt the first step covers only 0.1 s. The do-while
    /// makes at least one step, even for zero or negative seconds.
    /// </summary>
    public static void Run(float seconds)
    {
        if (!RealTime)
        {
            EngineHost.Run(seconds);
            return;
        }
        double end = clock.Elapsed.TotalSeconds + seconds;
        do
        {
            double now = clock.Elapsed.TotalSeconds;
            EngineHost.Step((float)Math.Min(now - last, 0.1));
            last = now;
            // Sleeps for what is left of a 1/60 s frame. A step that took 5 ms leaves about 11.7
            // ms of sleep, and a step longer than 16.7 ms gives no sleep.
            double rest = 1.0 / 60 - (clock.Elapsed.TotalSeconds - now);
            if (rest > 0)
            {
                Thread.Sleep(TimeSpan.FromSeconds(rest));
            }
        }
        while (clock.Elapsed.TotalSeconds < end && !EngineHost.QuitRequested);
    }

    // Runs one command line and returns what it prints.
    public static string Execute(string line)
    {
        List<string> words = Split(line);
        // Blank lines, and lines whose first word starts with #, print nothing, so command scripts
        // can hold comments.
        if (words.Count == 0 || words[0].StartsWith("#"))
        {
            return "";
        }
        try
        {
            // Null when the line has only one word. show takes null to mean the whole scene; the
            // other commands fail on it, and the catch below reports the error.
            string arg = words.Count > 1 ? words[1] : null;
            switch (words[0])
            {
                case "call":
                    return Call(arg, words.Skip(2).ToArray());
                case "set":
                    Set(arg, words.Count > 2 ? words[2] : "");
                    return "";
                case "get":
                    // get walks the whole path with the wide flags, so it can read private and
                    // static members that set and call refuse.
                    return Show(Walk(arg, 0, Members, out _)) + "\n";
                case "key":
                    // The key name matches the Input System's Key enum without regard to case. The
                    // flag is false only when the third word is exactly up.
                    Keyboard.current.SetKey((Key)Enum.Parse(typeof(Key), arg, true), words.Count < 3 || words[2] != "up");
                    return "";
                case "wait":
                    // Invariant culture, so wait 0.5 means half a second whatever the machine's
                    // locale.
                    Run(float.Parse(arg, CultureInfo.InvariantCulture));
                    return "";
                case "show":
                    return Texts(arg);
                case "quit":
                    Quit = true;
                    return "";
            }
            return "unknown command " + words[0] + "\n";
        }
        catch (Exception e)
        {
            // Reflection wraps an exception thrown inside an invoked method or property accessor
            // in a TargetInvocationException, and unwrapping it names the real error. The error is
            // logged and returned as one line, so a failing command never ends the command loop.
            Exception inner = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
            UnityEngine.Debug.LogException(inner);
            return "error: " + inner.GetType().Name + ": " + inner.Message + "\n";
        }
    }

    /// <summary>
    /// Splits on whitespace outside double quotes and drops the quotes: call Panel.Show "two words"
    /// 3 gives call, Panel.Show, two words and 3. A quote inside a word only toggles quoting, so
    /// ab"c d" gives abc d, and an unclosed quote runs to the end of the line.
    /// </summary>
    static List<string> Split(string line)
    {
        List<string> words = new List<string>();
        StringBuilder word = null;
        bool quoted = false;
        foreach (char c in line.Trim())
        {
            if (c == '"')
            {
                quoted = !quoted;
                // Starting the word at the quote makes "" an empty argument instead of no
                // argument.
                word ??= new StringBuilder();
            }
            else if (char.IsWhiteSpace(c) && !quoted)
            {
                if (word != null)
                {
                    words.Add(word.ToString());
                    word = null;
                }
            }
            else
            {
                (word ??= new StringBuilder()).Append(c);
            }
        }
        if (word != null)
        {
            words.Add(word.ToString());
        }
        return words;
    }

    /// <summary>
    /// Searches the game's assembly, then the UnityEngine assembly holding GameObject, then the
    /// debug console's, and takes the first type whose simple or full name matches. If two types in
    /// one assembly share a simple name, the first in GetTypes order wins.
    /// </summary>
    public static Type FindType(string name)
    {
        if (types.TryGetValue(name, out Type found))
        {
            return found;
        }
        foreach (Assembly a in new[] { typeof(ControlCenter).Assembly, typeof(GameObject).Assembly, typeof(IngameDebugConsole.DebugLogManager).Assembly })
        {
            found = a.GetTypes().FirstOrDefault(t => t.Name == name || t.FullName == name);
            if (found != null)
            {
                break;
            }
        }
        return types[name] = found ?? throw new ArgumentException("no type " + name);
    }

    // "Path/To/Object" (active objects, path from a root or any ending of one); "Path[text]" the one showing that text below it.
    public static GameObject FindObject(string path)
    {
        string shown = null;
        int bracket = path.IndexOf('[');
        // bracket > 0 keeps a path that starts with a bracket whole. For Panel/OkButton[OK], shown
        // becomes OK and path becomes Panel/OkButton.
        if (bracket > 0 && path.EndsWith("]"))
        {
            shown = path.Substring(bracket + 1, path.Length - bracket - 2);
            path = path.Substring(0, bracket);
        }
        foreach (Transform t in UnityEngine.Object.FindObjectsOfType<Transform>())
        {
            string full = PathOf(t);
            // The slash before the ending makes only whole names match: Button matches
            // UICanvas/Button but not UICanvas/OkButton. When several active objects match, the
            // first one met is returned.
            if ((full == path || full.EndsWith("/" + path))
                && (shown == null || t.GetComponentsInChildren<TMP_Text>().Any(x => x.text == shown) || t.GetComponentsInChildren<Text>().Any(x => x.text == shown)))
            {
                return t.gameObject;
            }
        }
        throw new ArgumentException("no active object " + path);
    }

    public static string PathOf(Transform t)
    {
        return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;
    }

    // "Component.member.member", "Path:Component.member" or a static "Class.member"; stops `drop` parts before the end.
    static object Walk(string target, int drop, BindingFlags flags, out Type staticType)
    {
        string path = null;
        // A colon splits off an object path, so UICanvas/Navbar:Image.color reads the Image on
        // that object. Only the first colon counts.
        int colon = target.IndexOf(':');
        if (colon >= 0)
        {
            path = target.Substring(0, colon);
            target = target.Substring(colon + 1);
        }
        string[] parts = target.Split('.');
        Type type = FindType(parts[0]);
        object obj = null;
        if (path != null)
        {
            obj = FindObject(path).GetComponent(type) ?? throw new ArgumentException("no " + parts[0] + " on " + path);
        }
        else if (typeof(Component).IsAssignableFrom(type))
        {
            // Without a path, a component type resolves to an active instance in the scene, then
            // to a static instance field, then to a static Instance property. Non-component types,
            // and components with none of these, leave obj null.
            obj = UnityEngine.Object.FindObjectOfType(type) ?? type.GetField("instance", Members)?.GetValue(null) ?? type.GetProperty("Instance", Members)?.GetValue(null);
        }
        staticType = obj == null ? type : null;
        // set and call pass OnScreen, which holds no static members, so a target with no object on
        // screen is refused here with a clearer message.
        if (staticType != null && flags == OnScreen)
        {
            throw new ArgumentException("no " + parts[0] + " on screen");
        }
        // With drop 1, Set and Call resolve the last part themselves. For Slider.value the loop
        // takes no step and returns the Slider component; get A.b.c, with drop 0, reads b and then
        // c.
        for (int i = 1; i < parts.Length - drop; i++)
        {
            obj = Member(obj, staticType, parts[i], flags);
            staticType = null;
        }
        return obj;
    }

    static object Member(object obj, Type staticType, string name, BindingFlags flags)
    {
        Type type = staticType ?? obj?.GetType() ?? throw new ArgumentException("null before " + name);
        // A number indexes lists and arrays, as in GameController.AsteroidPrefabs.0. An index out
        // of range throws.
        if (obj is IList list && int.TryParse(name, out int index))
        {
            return list[index];
        }
        // A dictionary is read by key only when it has no field or property of that name, so Count
        // gives the dictionary's own count, not an entry named Count.
        if (obj is IDictionary dict && !HasMember(type, name, flags))
        {
            return dict[name];
        }
        FieldInfo f = type.GetField(name, flags);
        if (f != null)
        {
            return f.GetValue(obj);
        }
        PropertyInfo p = type.GetProperty(name, flags) ?? throw new ArgumentException(type.Name + " has no " + name);
        return p.GetValue(obj);
    }

    static bool HasMember(Type type, string name, BindingFlags flags)
    {
        return type.GetField(name, flags) != null || type.GetProperty(name, flags) != null;
    }

    static void Set(string target, string value)
    {
        object owner = Walk(target, 1, OnScreen, out _) ?? throw new ArgumentException("null before " + target);
        Type type = owner.GetType();
        string name = target.Substring(target.LastIndexOf('.') + 1);
        FieldInfo f = type.GetField(name, OnScreen);
        if (f != null)
        {
            f.SetValue(owner, Convert(value, f.FieldType));
            return;
        }
        PropertyInfo p = type.GetProperty(name, OnScreen) ?? throw new ArgumentException(type.Name + " has no " + name);
        p.SetValue(owner, Convert(value, p.PropertyType));
    }

    /// <summary>
    /// Tries each public instance method of that name in reflection's order and invokes the first
    /// whose parameters fit: no more arguments than parameters, and at least the required ones.
    /// Parameters past the given arguments take their declared defaults, so both Show and Show 3
    /// can reach Show(int n = 1).
    /// </summary>
    static string Call(string target, string[] args)
    {
        object owner = Walk(target, 1, OnScreen, out _) ?? throw new ArgumentException("null before " + target);
        Type type = owner.GetType();
        string name = target.Substring(target.LastIndexOf('.') + 1);
        foreach (MethodInfo m in type.GetMethods(OnScreen).Where(m => m.Name == name))
        {
            ParameterInfo[] ps = m.GetParameters();
            if (args.Length > ps.Length || args.Length < ps.Count(p => !p.IsOptional))
            {
                continue;
            }
            object[] values = new object[ps.Length];
            for (int i = 0; i < ps.Length; i++)
            {
                values[i] = i < args.Length ? Convert(args[i], ps[i].ParameterType) : ps[i].DefaultValue;
            }
            object result = m.Invoke(owner, values);
            // A returned IEnumerator on a MonoBehaviour is started as a coroutine on that owner,
            // and the command prints nothing.
            if (result is IEnumerator routine && owner is MonoBehaviour mb)
            {
                mb.StartCoroutine(routine);
                return "";
            }
            return m.ReturnType == typeof(void) ? "" : Show(result) + "\n";
        }
        throw new ArgumentException(type.Name + " has no method " + name + " taking " + args.Length + " arguments");
    }

    /// <summary>
    /// The word null gives null for any type. Enums parse without regard to case. GameObject and
    /// component types take an object path, giving null when the object lacks the component. All
    /// other types go through ChangeType in invariant culture with nullables unwrapped, so 1.5
    /// becomes a float and true a bool, and text that does not parse throws.
    /// </summary>
    static object Convert(string value, Type type)
    {
        if (value == "null")
        {
            return null;
        }
        if (type == typeof(string))
        {
            return value;
        }
        if (type.IsEnum)
        {
            return Enum.Parse(type, value, true);
        }
        if (type == typeof(GameObject))
        {
            return FindObject(value);
        }
        if (typeof(Component).IsAssignableFrom(type))
        {
            return FindObject(value).GetComponent(type);
        }
        return System.Convert.ChangeType(value, Nullable.GetUnderlyingType(type) ?? type, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// The order of the cases matters. string comes before IEnumerable because a string is a
    /// sequence of chars, and IDictionary comes before IEnumerable, so a dictionary prints as a: 1,
    /// b: 2 and a list as [1, 2.5]. A Transform enumerates its children, so it prints as the list
    /// of them.
    /// </summary>
    static string Show(object value)
    {
        switch (value)
        {
            case null:
                return "null";
            case string s:
                return s;
            case IDictionary dict:
                return string.Join(", ", dict.Keys.Cast<object>().Select(k => Show(k) + ": " + Show(dict[k])));
            case IEnumerable items:
                return "[" + string.Join(", ", items.Cast<object>().Select(Show)) + "]";
            case IFormattable f:
                return f.ToString(null, CultureInfo.InvariantCulture);
        }
        return value.ToString();
    }

    // Every active text, field, toggle, dropdown and slider, with its object path, under a component's object if one is named.
    static string Texts(string target)
    {
        StringBuilder sb = new StringBuilder();
        // With a target, the path is walked with the wide flags and must end in a GameObject or a
        // Component, or the cast throws. The walk runs a second time when the first result is not
        // a GameObject.
        IEnumerable<Transform> roots = target == null
            ? UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.parent == null)
            : new[] { Walk(target, 0, Members, out _) is GameObject go ? go.transform : ((Component)Walk(target, 0, Members, out _)).transform };
        foreach (Transform root in roots)
        {
            Texts(root, sb);
        }
        return sb.ToString();
    }

    /// <summary>
    /// Depth-first, each object before its children in sibling order. An inactive object hides its
    /// whole subtree.
    /// </summary>
    static void Texts(Transform t, StringBuilder sb)
    {
        if (!t.gameObject.activeInHierarchy)
        {
            return;
        }
        foreach (Component c in t.GetComponents<Component>())
        {
            // A dropdown shows its selected option's label, or the raw index when the options list
            // is shorter than the value.
            string shown = c switch
            {
                Text text => text.text,
                TMP_Text tmp => tmp.text,
                TMP_InputField field => "[" + field.text + "]",
                Toggle toggle => toggle.isOn ? "[x]" : "[ ]",
                Dropdown drop => "<" + (drop.options.Count > drop.value ? drop.options[drop.value].text : drop.value.ToString()) + ">",
                Slider slider => "<" + slider.value.ToString(CultureInfo.InvariantCulture) + ">",
                _ => null
            };
            if (!string.IsNullOrWhiteSpace(shown))
            {
                // Newlines become " / " so each entry stays on one line, for example
                // UICanvas/SettingsPage/VsyncToggle: [x].
                sb.Append(PathOf(t)).Append(": ").Append(shown.Trim().Replace("\n", " / ")).Append('\n');
            }
        }
        foreach (Transform child in t)
        {
            Texts(child, sb);
        }
    }
}
