/*
 * When the scroll wheel is unlocked in persistent data, pans the orthographic camera by
 * left-button drag and zooms it with the wheel. Start takes the initial size from game parameters.
 */
using Assets.Scripts;
using UnityEngine;

public class CameraZoomControl : MonoBehaviour
{

    public float minZoom;
    public float maxZoom;
    public float sensitivity;

    private Camera myCamera;
    private Vector3 startMousePos;
    private float LastScrollPosition;

    void Awake()
    {
        Assets.Scripts.LogHandler.Log("CameraZoomControl AWAKE");
        // Awake overwrites any values set on these public fields in the inspector.
        minZoom = 30f;
        maxZoom = 3300;
        sensitivity = 20f;
    }

    // Use this for initialization
    void Start()
    {
        myCamera = GetComponent<Camera>();

        myCamera.orthographicSize = GameParameters.ClientCameraLocation;
    }

    // Update is called once per frame
    void Update()
    {
        if (PersistentData.ScrollWheelUnlocked)
        {
            var mouse = UnityEngine.InputSystem.Mouse.current;
            Vector2 mousePosition = mouse != null ? mouse.position.ReadValue() : Vector2.zero;

            if (mouse != null && mouse.leftButton.wasPressedThisFrame == true)
            {
                // The grab point is stored in world space with z zeroed, so panning only moves x
                // and y.
                startMousePos = myCamera.ScreenToWorldPoint(mousePosition);
                startMousePos.z = 0;
            }

            if (mouse != null && mouse.leftButton.isPressed == true)
            {
                Vector3 currentMousePos = myCamera.ScreenToWorldPoint(mousePosition);
                currentMousePos.z = 0;
                // Shifting by start minus current keeps the grabbed world point under the cursor,
                // since the next frame converts through the moved camera.
                transform.position += (startMousePos - currentMousePos);
            }

            float size = myCamera.orthographicSize;

            float scroll = mouse != null ? mouse.scroll.ReadValue().y : 0f;
            if (LastScrollPosition != scroll)
            {
                Assets.Scripts.LogHandler.Log(string.Format("Mouse scroll: {0}", scroll));
                LastScrollPosition = scroll;
            }

            // Scroll past ±0.5 counts as one step whatever its size: an upward scroll of 120 takes
            // size 500 to 480 (zoom in), and the clamp keeps it within minZoom and maxZoom.
            size -= ((scroll > 0.5f ? 1 : scroll < -0.5f ? -1 : 0) * sensitivity);

            size = Mathf.Clamp(size, minZoom, maxZoom);

            myCamera.orthographicSize = size;
        }
    }
}
