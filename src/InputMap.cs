// The class the Input System's "Generate C# Class" makes from the InputMap .inputactions asset, with the asset's JSON.
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Utilities;

public partial class @InputMap
{
    /// <summary>
    /// Set only in the constructor. Every map and action below belongs to this asset.
    /// </summary>
    public InputActionAsset asset { get; }
    /// <summary>
    /// The asset is parsed once, then each map and action is looked up by name and kept in a
    /// readonly field. throwIfNotFound makes any name missing from the JSON fail here, at
    /// construction, rather than on first use.
    /// </summary>
    public @InputMap()
    {
        // UI: the arrow keys navigate, Enter or keypad Enter selects, Escape goes back, and Page
        // Up/Page Down give ChangePage -1/+1. Ship: N, Escape, Q or the right mouse button, Space
        // and Left Shift are buttons. Keys 1 and 2 give SelectWeapon -1/+1. Keys 3, 4 and 5 make
        // SelectBuffSlot (-1,0), (0,1) and (1,0); it has no down part, so y is never negative.
        // Rotate and Thrust each have two composites, A/D with Left/Right and S/W with Down/Up.
        // Escape is bound in both maps.
        asset = InputActionAsset.FromJson(@"{
    ""name"": ""InputMap"",
    ""maps"": [
        {
            ""name"": ""UI"",
            ""actions"": [
                {""name"": ""Navigate"", ""type"": ""Value"", ""expectedControlType"": ""Vector2""},
                {""name"": ""Select"", ""type"": ""Button"", ""expectedControlType"": ""Button""},
                {""name"": ""Back"", ""type"": ""Button"", ""expectedControlType"": ""Button""},
                {""name"": ""ChangePage"", ""type"": ""Value"", ""expectedControlType"": ""Axis""}
            ],
            ""bindings"": [
                {""name"": ""2DVector"", ""path"": ""2DVector"", ""groups"": """", ""action"": ""Navigate"", ""isComposite"": true},
                {""name"": ""up"", ""path"": ""<Keyboard>/upArrow"", ""groups"": ""DefaultScheme"", ""action"": ""Navigate"", ""isPartOfComposite"": true},
                {""name"": ""down"", ""path"": ""<Keyboard>/downArrow"", ""groups"": ""DefaultScheme"", ""action"": ""Navigate"", ""isPartOfComposite"": true},
                {""name"": ""left"", ""path"": ""<Keyboard>/leftArrow"", ""groups"": ""DefaultScheme"", ""action"": ""Navigate"", ""isPartOfComposite"": true},
                {""name"": ""right"", ""path"": ""<Keyboard>/rightArrow"", ""groups"": ""DefaultScheme"", ""action"": ""Navigate"", ""isPartOfComposite"": true},
                {""name"": """", ""path"": ""<Keyboard>/enter"", ""groups"": ""DefaultScheme"", ""action"": ""Select""},
                {""name"": """", ""path"": ""<Keyboard>/numpadEnter"", ""groups"": ""DefaultScheme"", ""action"": ""Select""},
                {""name"": """", ""path"": ""<Keyboard>/escape"", ""groups"": ""DefaultScheme"", ""action"": ""Back""},
                {""name"": ""1DAxis"", ""path"": ""1DAxis"", ""groups"": """", ""action"": ""ChangePage"", ""isComposite"": true},
                {""name"": ""negative"", ""path"": ""<Keyboard>/pageUp"", ""groups"": ""DefaultScheme"", ""action"": ""ChangePage"", ""isPartOfComposite"": true},
                {""name"": ""positive"", ""path"": ""<Keyboard>/pageDown"", ""groups"": ""DefaultScheme"", ""action"": ""ChangePage"", ""isPartOfComposite"": true}
            ]
        },
        {
            ""name"": ""Ship"",
            ""actions"": [
                {""name"": ""ToggleNametags"", ""type"": ""Button"", ""expectedControlType"": ""Button""},
                {""name"": ""Pause"", ""type"": ""Button"", ""expectedControlType"": ""Button""},
                {""name"": ""SelectWeapon"", ""type"": ""Value"", ""expectedControlType"": ""Axis""},
                {""name"": ""SwitchWeapon"", ""type"": ""Button"", ""expectedControlType"": ""Button""},
                {""name"": ""SelectBuffSlot"", ""type"": ""Value"", ""expectedControlType"": ""Vector2""},
                {""name"": ""Rotate"", ""type"": ""Value"", ""expectedControlType"": ""Axis""},
                {""name"": ""Thrust"", ""type"": ""Value"", ""expectedControlType"": ""Axis""},
                {""name"": ""Fire"", ""type"": ""Button"", ""expectedControlType"": ""Button""},
                {""name"": ""Boost"", ""type"": ""Button"", ""expectedControlType"": ""Button""}
            ],
            ""bindings"": [
                {""name"": """", ""path"": ""<Keyboard>/n"", ""groups"": ""DefaultScheme"", ""action"": ""ToggleNametags""},
                {""name"": """", ""path"": ""<Keyboard>/escape"", ""groups"": ""DefaultScheme"", ""action"": ""Pause""},
                {""name"": ""1DAxis"", ""path"": ""1DAxis"", ""groups"": """", ""action"": ""SelectWeapon"", ""isComposite"": true},
                {""name"": ""negative"", ""path"": ""<Keyboard>/1"", ""groups"": ""DefaultScheme"", ""action"": ""SelectWeapon"", ""isPartOfComposite"": true},
                {""name"": ""positive"", ""path"": ""<Keyboard>/2"", ""groups"": ""DefaultScheme"", ""action"": ""SelectWeapon"", ""isPartOfComposite"": true},
                {""name"": """", ""path"": ""<Keyboard>/q"", ""groups"": ""DefaultScheme"", ""action"": ""SwitchWeapon""},
                {""name"": """", ""path"": ""<Mouse>/rightButton"", ""groups"": ""DefaultScheme"", ""action"": ""SwitchWeapon""},
                {""name"": ""2DVector"", ""path"": ""2DVector"", ""groups"": """", ""action"": ""SelectBuffSlot"", ""isComposite"": true},
                {""name"": ""left"", ""path"": ""<Keyboard>/3"", ""groups"": ""DefaultScheme"", ""action"": ""SelectBuffSlot"", ""isPartOfComposite"": true},
                {""name"": ""up"", ""path"": ""<Keyboard>/4"", ""groups"": ""DefaultScheme"", ""action"": ""SelectBuffSlot"", ""isPartOfComposite"": true},
                {""name"": ""right"", ""path"": ""<Keyboard>/5"", ""groups"": ""DefaultScheme"", ""action"": ""SelectBuffSlot"", ""isPartOfComposite"": true},
                {""name"": ""1DAxis"", ""path"": ""1DAxis"", ""groups"": """", ""action"": ""Rotate"", ""isComposite"": true},
                {""name"": ""negative"", ""path"": ""<Keyboard>/a"", ""groups"": ""DefaultScheme"", ""action"": ""Rotate"", ""isPartOfComposite"": true},
                {""name"": ""positive"", ""path"": ""<Keyboard>/d"", ""groups"": ""DefaultScheme"", ""action"": ""Rotate"", ""isPartOfComposite"": true},
                {""name"": ""1DAxis"", ""path"": ""1DAxis"", ""groups"": """", ""action"": ""Rotate"", ""isComposite"": true},
                {""name"": ""negative"", ""path"": ""<Keyboard>/leftArrow"", ""groups"": ""DefaultScheme"", ""action"": ""Rotate"", ""isPartOfComposite"": true},
                {""name"": ""positive"", ""path"": ""<Keyboard>/rightArrow"", ""groups"": ""DefaultScheme"", ""action"": ""Rotate"", ""isPartOfComposite"": true},
                {""name"": ""1DAxis"", ""path"": ""1DAxis"", ""groups"": """", ""action"": ""Thrust"", ""isComposite"": true},
                {""name"": ""negative"", ""path"": ""<Keyboard>/s"", ""groups"": ""DefaultScheme"", ""action"": ""Thrust"", ""isPartOfComposite"": true},
                {""name"": ""positive"", ""path"": ""<Keyboard>/w"", ""groups"": ""DefaultScheme"", ""action"": ""Thrust"", ""isPartOfComposite"": true},
                {""name"": ""1DAxis"", ""path"": ""1DAxis"", ""groups"": """", ""action"": ""Thrust"", ""isComposite"": true},
                {""name"": ""negative"", ""path"": ""<Keyboard>/downArrow"", ""groups"": ""DefaultScheme"", ""action"": ""Thrust"", ""isPartOfComposite"": true},
                {""name"": ""positive"", ""path"": ""<Keyboard>/upArrow"", ""groups"": ""DefaultScheme"", ""action"": ""Thrust"", ""isPartOfComposite"": true},
                {""name"": """", ""path"": ""<Keyboard>/space"", ""groups"": ""DefaultScheme"", ""action"": ""Fire""},
                {""name"": """", ""path"": ""<Keyboard>/leftShift"", ""groups"": ""DefaultScheme"", ""action"": ""Boost""}
            ]
        }
    ],
    ""controlSchemes"": [
        {""name"": ""DefaultScheme"", ""bindingGroup"": ""DefaultScheme"", ""devices"": [{""devicePath"": ""<Keyboard>"", ""isOptional"": false, ""isOR"": false}, {""devicePath"": ""<Mouse>"", ""isOptional"": true, ""isOR"": false}]}
    ]
}");
        // UI
        m_UI = asset.FindActionMap("UI", throwIfNotFound: true);
        // UI actions are cached in the order the JSON lists them.
        m_UI_Navigate = m_UI.FindAction("Navigate", throwIfNotFound: true);
        m_UI_Select = m_UI.FindAction("Select", throwIfNotFound: true);
        m_UI_Back = m_UI.FindAction("Back", throwIfNotFound: true);
        m_UI_ChangePage = m_UI.FindAction("ChangePage", throwIfNotFound: true);
        // Ship
        m_Ship = asset.FindActionMap("Ship", throwIfNotFound: true);
        // Ship actions are cached the same way. Rotate and Thrust are single actions even though
        // each has two composites.
        m_Ship_ToggleNametags = m_Ship.FindAction("ToggleNametags", throwIfNotFound: true);
        m_Ship_Pause = m_Ship.FindAction("Pause", throwIfNotFound: true);
        m_Ship_SelectWeapon = m_Ship.FindAction("SelectWeapon", throwIfNotFound: true);
        m_Ship_SwitchWeapon = m_Ship.FindAction("SwitchWeapon", throwIfNotFound: true);
        m_Ship_SelectBuffSlot = m_Ship.FindAction("SelectBuffSlot", throwIfNotFound: true);
        m_Ship_Rotate = m_Ship.FindAction("Rotate", throwIfNotFound: true);
        m_Ship_Thrust = m_Ship.FindAction("Thrust", throwIfNotFound: true);
        m_Ship_Fire = m_Ship.FindAction("Fire", throwIfNotFound: true);
        m_Ship_Boost = m_Ship.FindAction("Boost", throwIfNotFound: true);
    }

    /// <summary>
    /// Forwards to the asset. Setting a mask, such as the DefaultScheme group, limits every map to
    /// the bindings that match it.
    /// </summary>
    public InputBinding? bindingMask
    {
        get => asset.bindingMask;
        set => asset.bindingMask = value;
    }

    /// <summary>
    /// Forwards to the asset. Null lets the actions use any device.
    /// </summary>
    public ReadOnlyArray<InputDevice>? devices
    {
        get => asset.devices;
        set => asset.devices = value;
    }

    /// <summary>
    /// Enables both maps at once. UI.Enable() or Ship.Enable() turns on a single map instead.
    /// </summary>
    public void Enable()
    {
        asset.Enable();
    }

    // UI
    private readonly InputActionMap m_UI;
    /// <summary>
    /// These action fields, like the map, are assigned only in the constructor.
    /// </summary>
    private readonly InputAction m_UI_Navigate;
    private readonly InputAction m_UI_Select;
    private readonly InputAction m_UI_Back;
    private readonly InputAction m_UI_ChangePage;
    /// <summary>
    /// A thin view over the wrapper. Each property returns the cached action, so every access gives
    /// the same InputAction instance. Copying the struct copies only the wrapper reference.
    /// </summary>
    public struct UIActions
    {
        private @InputMap m_Wrapper;
        public UIActions(@InputMap wrapper) { m_Wrapper = wrapper; }
        public InputAction @Navigate => m_Wrapper.m_UI_Navigate;
        public InputAction @Select => m_Wrapper.m_UI_Select;
        public InputAction @Back => m_Wrapper.m_UI_Back;
        public InputAction @ChangePage => m_Wrapper.m_UI_ChangePage;
        /// <summary>
        /// Get returns the UI map itself, and Enable turns on that map alone.
        /// </summary>
        public InputActionMap Get() { return m_Wrapper.m_UI; }
        public void Enable() { Get().Enable(); }
    }
    /// <summary>
    /// A new view is built on each access. This is cheap, since all state stays in the wrapper.
    /// </summary>
    public UIActions @UI => new UIActions(this);

    // Ship
    private readonly InputActionMap m_Ship;
    /// <summary>
    /// The nine Ship actions are assigned in the constructor, as the UI ones are.
    /// </summary>
    private readonly InputAction m_Ship_ToggleNametags;
    private readonly InputAction m_Ship_Pause;
    private readonly InputAction m_Ship_SelectWeapon;
    private readonly InputAction m_Ship_SwitchWeapon;
    private readonly InputAction m_Ship_SelectBuffSlot;
    private readonly InputAction m_Ship_Rotate;
    private readonly InputAction m_Ship_Thrust;
    private readonly InputAction m_Ship_Fire;
    private readonly InputAction m_Ship_Boost;
    /// <summary>
    /// Works like UIActions, over the Ship map and its actions.
    /// </summary>
    public struct ShipActions
    {
        private @InputMap m_Wrapper;
        public ShipActions(@InputMap wrapper) { m_Wrapper = wrapper; }
        public InputAction @ToggleNametags => m_Wrapper.m_Ship_ToggleNametags;
        public InputAction @Pause => m_Wrapper.m_Ship_Pause;
        public InputAction @SelectWeapon => m_Wrapper.m_Ship_SelectWeapon;
        public InputAction @SwitchWeapon => m_Wrapper.m_Ship_SwitchWeapon;
        public InputAction @SelectBuffSlot => m_Wrapper.m_Ship_SelectBuffSlot;
        public InputAction @Rotate => m_Wrapper.m_Ship_Rotate;
        public InputAction @Thrust => m_Wrapper.m_Ship_Thrust;
        public InputAction @Fire => m_Wrapper.m_Ship_Fire;
        public InputAction @Boost => m_Wrapper.m_Ship_Boost;
        /// <summary>
        /// Enable here turns on only the Ship map; the UI map keeps its own state.
        /// </summary>
        public InputActionMap Get() { return m_Wrapper.m_Ship; }
        public void Enable() { Get().Enable(); }
    }
    /// <summary>
    /// A new view is built on each access, reading the same cached actions.
    /// </summary>
    public ShipActions @Ship => new ShipActions(this);
}
