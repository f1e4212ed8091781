// Stand-in for the Input System's devices (UnityEngine.InputSystem.InputDevice, Keyboard, Mouse) and the InputSystem
// class: one keyboard and one mouse whose state the host sets (SetKey, SetButton, SetPosition, SetScroll); the state is
// sampled at the start of each engine frame, so wasPressedThisFrame holds for the one frame after a key goes down.
using System;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public enum InputDeviceChange
    {
        Added,
        Removed,
        Disconnected,
        Reconnected,
        Enabled,
        Disabled
    }

    public abstract class InputDevice : InputControl
    {
        protected InputDevice(string name) : base(name, null)
        {
        }

        internal override Vector2 Sample(bool previous) => new Vector2(0, 0);
    }

    public class Keyboard : InputDevice
    {
        readonly KeyControl[] m_Keys;

        internal Keyboard() : base("Keyboard")
        {
            var keys = (Key[])Enum.GetValues(typeof(Key));
            m_Keys = new KeyControl[keys.Length];
            foreach (var key in keys)
            {
                if (key != Key.None)
                {
                    m_Keys[(int)key] = new KeyControl(key, this);
                }
            }
            shiftKey = new ButtonControl("shift", this);
            altKey = new ButtonControl("alt", this);
            ctrlKey = new ButtonControl("ctrl", this);
        }

        /// <summary>
        /// This is never null here because the keyboard is always attached; in Unity it is null
        /// when no keyboard is present.
        /// </summary>
        public static Keyboard current => InputSystem.keyboard;

        public KeyControl this[Key key]
        {
            get
            {
                if (key <= Key.None || (int)key >= m_Keys.Length)
                {
                    throw new ArgumentOutOfRangeException(nameof(key));
                }
                return m_Keys[(int)key];
            }
        }

        // Either shift, alt or ctrl key.
        public ButtonControl shiftKey { get; }
        public ButtonControl altKey { get; }
        public ButtonControl ctrlKey { get; }

        public KeyControl spaceKey => this[Key.Space];
        public KeyControl enterKey => this[Key.Enter];
        public KeyControl backquoteKey => this[Key.Backquote];
        public KeyControl endKey => this[Key.End];
        public KeyControl bKey => this[Key.B];
        public KeyControl dKey => this[Key.D];
        public KeyControl hKey => this[Key.H];
        public KeyControl kKey => this[Key.K];
        public KeyControl lKey => this[Key.L];
        public KeyControl oKey => this[Key.O];
        public KeyControl pKey => this[Key.P];
        public KeyControl rKey => this[Key.R];
        public KeyControl sKey => this[Key.S];
        public KeyControl tKey => this[Key.T];
        public KeyControl uKey => this[Key.U];
        public KeyControl wKey => this[Key.W];
        public KeyControl xKey => this[Key.X];
        public KeyControl zKey => this[Key.Z];
        public KeyControl digit1Key => this[Key.Digit1];
        public KeyControl digit2Key => this[Key.Digit2];
        public KeyControl digit3Key => this[Key.Digit3];
        public KeyControl digit4Key => this[Key.Digit4];
        public KeyControl digit5Key => this[Key.Digit5];
        public KeyControl digit6Key => this[Key.Digit6];
        public KeyControl digit7Key => this[Key.Digit7];
        public KeyControl digit8Key => this[Key.Digit8];
        public KeyControl digit9Key => this[Key.Digit9];

        // Host: press or release a key; seen by the game from the next frame on.
        public void SetKey(Key key, bool pressed)
        {
            this[key].live = pressed ? 1 : 0;
            shiftKey.live = Math.Max(this[Key.LeftShift].live, this[Key.RightShift].live);
            altKey.live = Math.Max(this[Key.LeftAlt].live, this[Key.RightAlt].live);
            ctrlKey.live = Math.Max(this[Key.LeftCtrl].live, this[Key.RightCtrl].live);
        }
    }

    public class Mouse : InputDevice
    {
        internal Mouse() : base("Mouse")
        {
            position = new Vector2Control("position", this);
            leftButton = new ButtonControl("leftButton", this);
            rightButton = new ButtonControl("rightButton", this);
            middleButton = new ButtonControl("middleButton", this);
            scroll = new Vector2Control("scroll", this, isDelta: true);
        }

        /// <summary>
        /// This is never null here, unlike Unity, where it is null when no mouse is present.
        /// </summary>
        public static Mouse current => InputSystem.mouse;

        public Vector2Control position { get; }
        public ButtonControl leftButton { get; }
        public ButtonControl rightButton { get; }
        public ButtonControl middleButton { get; }
        public Vector2Control scroll { get; }

        // Host: button 0 left, 1 right, 2 middle.
        public void SetButton(int button, bool pressed)
        {
            var control = button == 0 ? leftButton : button == 1 ? rightButton : button == 2 ? middleButton : null;
            if (control == null)
            {
                throw new ArgumentOutOfRangeException(nameof(button));
            }
            control.live = pressed ? 1 : 0;
        }

        // Host: pointer position in screen pixels.
        public void SetPosition(Vector2 value)
        {
            position.x.live = value.x;
            position.y.live = value.y;
        }

        // Host: one wheel movement, read back for the next frame only.
        public void SetScroll(Vector2 delta)
        {
            scroll.x.live += delta.x;
            scroll.y.live += delta.y;
        }
    }

    public static class InputSystem
    {
        internal static readonly Keyboard keyboard = new Keyboard();
        internal static readonly Mouse mouse = new Mouse();
        static readonly InputDevice[] s_Devices = { keyboard, mouse };

        static InputSystem()
        {
            EngineHost.FrameStarting += Update;
        }

        public static ReadOnlyArray<InputDevice> devices => new ReadOnlyArray<InputDevice>(s_Devices);

        // The keyboard and mouse stay attached, so this is never raised here.
        public static event Action<InputDevice, InputDeviceChange> onDeviceChange;

        static void Update()
        {
            foreach (var device in s_Devices)
            {
                device.Roll();
            }
        }

        // "<Keyboard>/w", "<Mouse>/scroll/y": the control, or null when no attached device has it.
        internal static InputControl FindControl(string path)
        {
            // Only the "<layout>/control" form is parsed here. Unity paths may also begin with a
            // device name, a usage in braces or a wildcard, and those give null here.
            if (string.IsNullOrEmpty(path) || path[0] != '<')
            {
                return null;
            }
            int close = path.IndexOf('>');
            int slash = path.IndexOf('/', close + 1);
            if (close < 0 || slash < 0)
            {
                return null;
            }
            string layout = path.Substring(1, close - 1);
            foreach (var device in s_Devices)
            {
                if (string.Equals(device.name, layout, StringComparison.OrdinalIgnoreCase))
                {
                    return device.Find(path.Substring(slash + 1));
                }
            }
            return null;
        }
    }
}
