// Stand-in for the Input System's controls (UnityEngine.InputSystem.InputControl and UnityEngine.InputSystem.Controls):
// each holds the state the host set, sampled once per frame (current and previous frame).
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public abstract class InputControl
    {
        readonly List<InputControl> m_Children = new List<InputControl>();

        protected InputControl(string name, InputControl parent)
        {
            this.name = name;
            this.parent = parent;
            device = parent == null ? (InputDevice)this : parent.device;
            parent?.m_Children.Add(this);
        }

        public string name { get; }
        public InputControl parent { get; }
        public InputDevice device { get; }
        public string path => (parent == null ? "" : parent.path) + "/" + name;

        // The value an action reads from this control, in the current or the previous frame.
        internal abstract Vector2 Sample(bool previous);
        internal virtual bool is2D => false;

        internal virtual void Roll()
        {
            foreach (var child in m_Children)
            {
                child.Roll();
            }
        }

        // Finds a control below this one by a path such as "scroll/y" (names compared ignoring case, as Unity does).
        internal InputControl Find(string childPath)
        {
            InputControl control = this;
            foreach (var part in childPath.Split('/'))
            {
                control = control.m_Children.Find(c => string.Equals(c.name, part, StringComparison.OrdinalIgnoreCase));
                if (control == null)
                {
                    return null;
                }
            }
            return control;
        }
    }

    public abstract class InputControl<TValue> : InputControl where TValue : struct
    {
        protected InputControl(string name, InputControl parent) : base(name, parent)
        {
        }

        public abstract TValue ReadValue();
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class AxisControl : InputControl<float>
    {
        internal float live;
        internal float current;
        internal float previous;
        // A delta (mouse scroll) counts for one frame only.
        internal bool isDelta;

        internal AxisControl(string name, InputControl parent) : base(name, parent)
        {
        }

        /// <summary>
        /// Returns the raw state, whereas Unity's AxisControl also applies its clamp, invert,
        /// normalize and scale parameters.
        /// </summary>
        public override float ReadValue() => current;

        internal override Vector2 Sample(bool previous) => new Vector2(previous ? this.previous : current, 0);

        internal override void Roll()
        {
            previous = current;
            current = live;
            if (isDelta)
            {
                live = 0;
            }
        }
    }

    public class ButtonControl : AxisControl
    {
        /// <summary>
        /// This press point is fixed at 0.5. In Unity, each button has its own press point, which
        /// falls back to the input settings' default button press point when left unset.
        /// </summary>
        const float pressPoint = 0.5f;

        internal ButtonControl(string name, InputControl parent) : base(name, parent)
        {
        }

        public bool isPressed => current >= pressPoint;
        public bool wasPressedThisFrame => current >= pressPoint && previous < pressPoint;
    }

    public class KeyControl : ButtonControl
    {
        internal KeyControl(Key key, InputControl parent) : base(ControlName(key), parent)
        {
            keyCode = key;
        }

        public Key keyCode { get; }

        // Unity's control names: "a", "1", "space", "leftArrow", "numpad0".
        static string ControlName(Key key)
        {
            string name = key.ToString();
            if (name.StartsWith("Digit"))
            {
                return name.Substring(5);
            }
            return char.ToLowerInvariant(name[0]) + name.Substring(1);
        }
    }

    public class Vector2Control : InputControl<Vector2>
    {
        internal Vector2Control(string name, InputControl parent, bool isDelta = false) : base(name, parent)
        {
            x = new AxisControl("x", this) { isDelta = isDelta };
            y = new AxisControl("y", this) { isDelta = isDelta };
        }

        public AxisControl x { get; }
        public AxisControl y { get; }

        public override Vector2 ReadValue() => new Vector2(x.current, y.current);

        internal override Vector2 Sample(bool previous) => previous ? new Vector2(x.previous, y.previous) : ReadValue();
        internal override bool is2D => true;
    }
}
