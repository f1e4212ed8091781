using UnityEngine;

/// <summary>
/// Debug helper: Alt+Space renders this camera into a texture.
/// </summary>
public class TestRadarFunction : MonoBehaviour
{

  private bool grab = false;

  // Update is called once per frame
  void Update()
  {
    if (InputHandler.AltKeyPressed())
    {
      if (UnityEngine.InputSystem.Keyboard.current?.spaceKey.wasPressedThisFrame ?? false)
      {
        // The texture is not kept, so it is released at once.
        Destroy(RTImage(gameObject.GetComponent<Camera>()));
      }
    }
  }

  /// <summary>
  /// RenderTexture.active is restored afterwards so other readers are unaffected. The size is 10
  /// pixels smaller than the screen, e.g. 1920x1080 gives 1910x1070.
  /// </summary>
  Texture2D RTImage(Camera camera)
  {
    // The Render Texture in RenderTexture.active is the one that will be read by ReadPixels.
    var currentRT = RenderTexture.active;
    RenderTexture.active = camera.targetTexture;

    // Render the camera's view.
    camera.Render();

    // Make a new texture and read the active Render Texture into it.
    Texture2D image = new Texture2D(Screen.width - 10, Screen.height - 10);
    image.ReadPixels(new Rect(0, 0, Screen.width - 10, Screen.height - 10), 0, 0);
    image.Apply();

    // Replace the original active Render Texture.
    RenderTexture.active = currentRT;
    return image;
  }


}
