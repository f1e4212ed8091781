/*
 * Cycles the cursor through a set of textures while a login or other wait is active, then restores
 * the default cursor. ActivateAnimatedCursor sets the state that Update polls each frame.
 */
using Assets.Scripts;
using UnityEngine;

/// <summary>
/// Cursor Animation
/// </summary>
public class AnimatedCursor : MonoBehaviour
{
    public Texture2D[] CursorIcon;
    public CursorMode Mode = CursorMode.Auto;
    public float FPS;

    public static AnimatedCursor instance;

    bool AnimatedCursorActive;
    float timeNextChange = 0;
    int nextIndex = 0;

    private void Awake()
    {
        LogHandler.Log("Animated Cursor Awake");
        instance = this;
        AnimatedCursorActive = false;
    }

    /// <summary>
    /// Start/stop cursor aninmation callback from login call.
    /// </summary>
    /// <param name="active"></param>
    public void ActivateAnimatedCursor(bool active)
    {
        AnimatedCursorActive = active;
        if (active)
        {
            // A zero deadline makes the next Update show the first icon at once.
            timeNextChange = 0;
            nextIndex = 0;
        }
        else
        {
            Cursor.SetCursor(null, Vector2.zero, Mode);
        }
    }
    private void Update()
    {
        if (AnimatedCursorActive)
        {

            if (Time.unscaledTime > timeNextChange)
            {
                // Uses unscaled time so pausing does not stall the animation; at an FPS of 10 the
                // icon changes every 0.1 seconds.
                timeNextChange = Time.unscaledTime + 1 / FPS;
                // The modulo wraps the index: with 4 icons, the fifth change shows icon 0 again.
                Cursor.SetCursor(CursorIcon[nextIndex++ % CursorIcon.Length], Vector2.zero, Mode);
            }
        }
    }
}
