/*
 * Fits the camera viewport to a centred 16:9 area with black bars, recomputing it from Start and
 * Update only when the window size changes.
 */
using UnityEngine;

public class CameraKeepAspectRatio : MonoBehaviour
{
    private int ScreenSizeX;
    private int ScreenSizeY;

    void RescaleCamera()
    {
        // The cached size starts at zero, so the first call normally computes and later calls
        // return until a resize.
        if (Screen.width == ScreenSizeX && Screen.height == ScreenSizeY)
        {
            return;
        }

        float targetaspect = 16.0f / 9.0f;

        float windowaspect = (float)Screen.width / (float)Screen.height;

        float scaleheight = windowaspect / targetaspect;

        Camera camera = GetComponent<Camera>();

        // A window narrower than 16:9 gets bars top and bottom: 1920x1200 gives 1.6 / 1.778 = 0.9,
        // so height 0.9 and y 0.05.
        if (scaleheight < 1.0f)
        {
            Rect rect = camera.rect;

            rect.width = 1.0f;
            rect.height = scaleheight;
            rect.x = 0;
            rect.y = (1.0f - scaleheight) / 2.0f;

            camera.rect = rect;
        }
        else
        {
            float scalewidth = 1.0f / scaleheight;

            Rect rect = camera.rect;

            rect.width = scalewidth;
            rect.height = 1.0f;
            rect.x = (1.0f - scalewidth) / 2.0f;
            rect.y = 0;

            camera.rect = rect;
        }

        ScreenSizeX = Screen.width;
        ScreenSizeY = Screen.height;
    }

    void OnPreCull()
    {
        if (Application.isEditor) return;
        Rect viewportRect = Camera.main.rect;
        Rect fullScreenRect = new Rect(0, 0, 1, 1);

        // Outside the editor, the whole screen is cleared black so the bar areas show black, then
        // the viewport is restored.
        Camera.main.rect = fullScreenRect;
        GL.Clear(true, true, Color.black);

        Camera.main.rect = viewportRect;
    }

    // Use this for initialization
    void Start()
    {
        RescaleCamera();
    }

    // Update is called once per frame
    void Update()
    {
        RescaleCamera();
    }
}
