// Stand-in for the Input System's actions (UnityEngine.InputSystem.InputAction, InputActionMap, InputActionAsset):
// an asset read from the .inputactions JSON; an action reads its bindings against the keyboard and mouse state of
// this frame and the last one. Composites "1DAxis" (negative/positive) and "2DVector" (up/down/left/right).
using System;
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public enum InputActionType
    {
        Value,
        Button,
        PassThrough
    }

    public sealed class InputAction
    {
        internal readonly List<InputBinding> m_Bindings = new List<InputBinding>();

        public InputAction(string name = null, InputActionType type = InputActionType.Value)
        {
            this.name = name;
            this.type = type;
        }

        public string name { get; }
        public InputActionType type { get; }
        public InputActionMap actionMap { get; internal set; }
        public ReadOnlyArray<InputBinding> bindings => new ReadOnlyArray<InputBinding>(m_Bindings.ToArray());
        public bool enabled { get; private set; }

        public void Enable()
        {
            enabled = true;
        }

        public void Disable()
        {
            enabled = false;
        }

        // Button: a bound control (or composite) went down this frame. Value: the value changed to non-zero this frame.
        public bool triggered
        {
            get
            {
                if (!enabled)
                {
                    return false;
                }
                var now = Evaluate(out var before, out _, out _, out bool wentDown);
                if (type == InputActionType.Button)
                {
                    return wentDown;
                }
                return (now.x != before.x || now.y != before.y) && (now.x != 0 || now.y != 0);
            }
        }

        public TValue ReadValue<TValue>() where TValue : struct
        {
            var value = Evaluate(out _, out bool has1D, out bool has2D, out _);
            if (!enabled)
            {
                value = new Vector2(0, 0);
            }
            if (typeof(TValue) == typeof(float) && !has2D)
            {
                return (TValue)(object)value.x;
            }
            if (typeof(TValue) == typeof(Vector2) && !has1D)
            {
                return (TValue)(object)value;
            }
            throw new InvalidOperationException($"Cannot read value of type '{typeof(TValue).Name}' from action '{name}'");
        }

        // The value of the strongest binding or composite (Unity's conflict resolution), this frame and the last.
        Vector2 Evaluate(out Vector2 before, out bool has1D, out bool has2D, out bool wentDown)
        {
            var now = new Vector2(0, 0);
            before = now;
            has1D = false;
            has2D = false;
            wentDown = false;
            for (int i = 0; i < m_Bindings.Count; i++)
            {
                var binding = m_Bindings[i];
                if (binding.isPartOfComposite)
                {
                    continue;
                }
                Vector2 entryNow;
                Vector2 entryBefore;
                if (binding.isComposite)
                {
                    // Composite parameters after the "(" are dropped, so a 2DVector always comes
                    // out normalized and a 1DAxis is always positive minus negative. In Unity,
                    // parameters such as the 2DVector mode and the 1DAxis minValue, maxValue and
                    // whichSideWins change the result.
                    string composite = binding.path.Split('(')[0];
                    bool twoD = composite == "2DVector" || composite == "Dpad";
                    has1D |= !twoD;
                    has2D |= twoD;
                    if (!ReadComposite(i, twoD, false, out entryNow))
                    {
                        continue;
                    }
                    ReadComposite(i, twoD, true, out entryBefore);
                }
                else
                {
                    var control = InputSystem.FindControl(binding.path);
                    if (control == null)
                    {
                        continue;
                    }
                    has1D |= !control.is2D;
                    has2D |= control.is2D;
                    if (!Usable(binding, control))
                    {
                        continue;
                    }
                    entryNow = control.Sample(false);
                    entryBefore = control.Sample(true);
                }
                // The strongest entry wins for every action type here, PassThrough included. In
                // Unity, a pass-through action skips conflict resolution and reports the control
                // that changed last.
                if (Magnitude(entryNow) > Magnitude(now))
                {
                    now = entryNow;
                }
                if (Magnitude(entryBefore) > Magnitude(before))
                {
                    before = entryBefore;
                }
                wentDown |= Magnitude(entryNow) >= 0.5f && Magnitude(entryBefore) < 0.5f;
            }
            return now;
        }

        // Reads the parts after the composite at index; false when none of them counts.
        bool ReadComposite(int index, bool twoD, bool previous, out Vector2 value)
        {
            var parts = new Dictionary<string, float>(StringComparer.OrdinalIgnoreCase);
            bool counted = false;
            for (int i = index + 1; i < m_Bindings.Count && m_Bindings[i].isPartOfComposite; i++)
            {
                var control = InputSystem.FindControl(m_Bindings[i].path);
                if (control == null || !Usable(m_Bindings[i], control))
                {
                    continue;
                }
                counted = true;
                float part = Magnitude(control.Sample(previous));
                parts.TryGetValue(m_Bindings[i].name, out float old);
                parts[m_Bindings[i].name] = Math.Max(old, part);
            }
            float Part(string partName) => parts.TryGetValue(partName, out float v) ? v : 0;
            if (!twoD)
            {
                value = new Vector2(Part("positive") - Part("negative"), 0);
                return counted;
            }
            float x = Part("right") - Part("left");
            float y = Part("up") - Part("down");
            float length = MathF.Sqrt(x * x + y * y);
            value = length > 0 ? new Vector2(x / length, y / length) : new Vector2(0, 0);
            return counted;
        }

        // The binding passes the binding mask and its control is on one of the devices in use.
        bool Usable(InputBinding binding, InputControl control)
        {
            var asset = actionMap?.asset;
            if (asset == null)
            {
                return true;
            }
            if (asset.bindingMask.HasValue && !asset.bindingMask.Value.Matches(binding))
            {
                return false;
            }
            if (!asset.devices.HasValue)
            {
                return true;
            }
            foreach (var device in asset.devices.Value)
            {
                if (device == control.device)
                {
                    return true;
                }
            }
            return false;
        }

        static float Magnitude(Vector2 v) => MathF.Sqrt(v.x * v.x + v.y * v.y);
    }

    public sealed class InputActionMap
    {
        readonly List<InputAction> m_Actions = new List<InputAction>();

        public InputActionMap(string name = null)
        {
            this.name = name;
        }

        public string name { get; }
        public InputActionAsset asset { get; internal set; }
        public ReadOnlyArray<InputAction> actions => new ReadOnlyArray<InputAction>(m_Actions.ToArray());

        internal void AddAction(InputAction action)
        {
            action.actionMap = this;
            m_Actions.Add(action);
        }

        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            // Only names are compared here, whereas Unity's FindAction also accepts an action's
            // id.
            var action = m_Actions.Find(a => string.Equals(a.name, actionNameOrId, StringComparison.OrdinalIgnoreCase));
            if (action == null && throwIfNotFound)
            {
                throw new ArgumentException($"No action '{actionNameOrId}' in '{name}'", nameof(actionNameOrId));
            }
            return action;
        }

        public void Enable()
        {
            m_Actions.ForEach(a => a.Enable());
        }

        public void Disable()
        {
            m_Actions.ForEach(a => a.Disable());
        }
    }

    public class InputActionAsset
    {
        readonly List<InputActionMap> m_Maps = new List<InputActionMap>();

        public string name { get; set; }
        public InputBinding? bindingMask { get; set; }
        public ReadOnlyArray<InputDevice>? devices { get; set; }

        // Reads the .inputactions JSON: "maps" with "actions" (name, type) and "bindings"
        // (name, path, groups, action, isComposite, isPartOfComposite).
        public static InputActionAsset FromJson(string json)
        {
            var asset = new InputActionAsset();
            using var document = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true });
            var root = document.RootElement;
            asset.name = Text(root, "name");
            if (!root.TryGetProperty("maps", out var maps))
            {
                return asset;
            }
            foreach (var mapJson in maps.EnumerateArray())
            {
                var map = new InputActionMap(Text(mapJson, "name")) { asset = asset };
                asset.m_Maps.Add(map);
                if (mapJson.TryGetProperty("actions", out var actions))
                {
                    foreach (var actionJson in actions.EnumerateArray())
                    {
                        var type = Enum.TryParse(Text(actionJson, "type"), out InputActionType t) ? t : InputActionType.Value;
                        map.AddAction(new InputAction(Text(actionJson, "name"), type));
                    }
                }
                if (mapJson.TryGetProperty("bindings", out var bindings))
                {
                    foreach (var bindingJson in bindings.EnumerateArray())
                    {
                        // Interactions and processors are not read, so no action here applies
                        // them, unlike in Unity.
                        var binding = new InputBinding
                        {
                            name = Text(bindingJson, "name"),
                            path = Text(bindingJson, "path"),
                            groups = Text(bindingJson, "groups"),
                            action = Text(bindingJson, "action"),
                            isComposite = Flag(bindingJson, "isComposite"),
                            isPartOfComposite = Flag(bindingJson, "isPartOfComposite")
                        };
                        map.FindAction(binding.action ?? "")?.m_Bindings.Add(binding);
                    }
                }
            }
            return asset;
        }

        static string Text(JsonElement element, string property) =>
            element.TryGetProperty(property, out var value) && value.ValueKind == JsonValueKind.String ? value.GetString() : null;

        static bool Flag(JsonElement element, string property) =>
            element.TryGetProperty(property, out var value) && value.ValueKind == JsonValueKind.True;

        public InputActionMap FindActionMap(string nameOrId, bool throwIfNotFound = false)
        {
            // Only names are compared here, whereas Unity's FindActionMap also accepts a map's id.
            var map = m_Maps.Find(m => string.Equals(m.name, nameOrId, StringComparison.OrdinalIgnoreCase));
            if (map == null && throwIfNotFound)
            {
                throw new ArgumentException($"No action map '{nameOrId}' in '{name}'", nameof(nameOrId));
            }
            return map;
        }

        public void Enable()
        {
            m_Maps.ForEach(m => m.Enable());
        }

        public void Disable()
        {
            m_Maps.ForEach(m => m.Disable());
        }
    }
}
