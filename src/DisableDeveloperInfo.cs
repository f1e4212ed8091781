using Assets.Scripts;
using UnityEngine;
using UnityEngine.InputSystem;

public class DisableDeveloperInfo : MonoBehaviour
{
    #pragma warning disable 0649 // disable unused warning
    /// <summary>
    /// The array must have at least one slot, since the last one is overwritten in Start.
    /// </summary>
    [SerializeField] GameObject[] StuffToDisable; // The last entry is filled with the debug console at start
    #pragma warning restore 0649 // re-enable

    public GameObject DebugLogPopup;

    public bool DisplayDebugInfo;

    private bool AdminLoggedIn;

    private void Start()
    {
        LogHandler.Log("DisableDeveloperInfo start");

        if (PersistentData.IngameDebugConsole == null)
        {
            PersistentData.IngameDebugConsole = DebugLogPopup;
        }

        // Dumb but serializating fileds fail
        var console = PersistentData.IngameDebugConsole;
        // The shared console stored in PersistentData always replaces whatever the last slot held
        // in the prefab.
        StuffToDisable[StuffToDisable.Length - 1] = console; // Connect the object ahead of time avoid serialization issue w/prefab

        ToggleStuffToDisable( PersistentData.DebugInfoDisplayed);
    }

    private void Update()
    {
        // Allow to toggle casued by manual login
        if (PersistentData.IsPlayerAdmin && InputHandler.DebugModifiersPressed() && ( Keyboard.current?.backquoteKey.wasPressedThisFrame ?? false ))
        { 
            PersistentData.DebugInfoDisplayed = !PersistentData.DebugInfoDisplayed;
            LogHandler.Log($"Toggled DebugInforDisplayed to {PersistentData.DebugInfoDisplayed}");
            // Once set, the automatic admin switch-on below no longer fires and undo a manual
            // toggle.
            AdminLoggedIn = true; // Prevent automatic from overwriting
            ToggleStuffToDisable(PersistentData.DebugInfoDisplayed);
        }

        // When an admin is detected, debug info is turned on once, even if it had been saved as
        // off.
        if (!DisplayDebugInfo && PersistentData.IsPlayerAdmin && !AdminLoggedIn)
        {
            LogHandler.Log("** DisableDeveloperInfo Admin Logged in! ");
            AdminLoggedIn = true;
            PersistentData.DebugInfoDisplayed = true;
            ToggleStuffToDisable(PersistentData.DebugInfoDisplayed);
        }
    }

    // Used to disable collection of developer information in not enabled
    private void ToggleStuffToDisable(bool state, bool includeDebug = true)
    {
        DisplayDebugInfo = state;
        // With includeDebug false the last slot, the console, is left untouched.
        for (int ii = 0; ii < StuffToDisable.Length - (includeDebug ? 0 : 1); ++ii)
        {
            if (StuffToDisable[ii] != null)
            {
                StuffToDisable[ii].SetActive(state);
            }
        }
    }
}
