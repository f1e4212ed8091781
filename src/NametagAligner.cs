/*
 * Rescales this object every frame so that it frames the text it is given.
 */
using TMPro;
using UnityEngine;
using Assets.Scripts;

public class NametagAligner : MonoBehaviour
{
    public TMP_Text TextMeshToFit;
    public float xOffset = 1.5f;
    public float yOffset = 0.1f;
    private void Start()
    {
        UpdateSize();
    }

    private void Update()
    {
        UpdateSize();
    }

    void UpdateSize()
    {
        LogHandler.Assert(TextMeshToFit != null, "missing TextMeshToFit");
        if (TextMeshToFit != null && TextMeshToFit.text != string.Empty)
        {
            // Size is the text bounds plus padding, times the font size, then clamped: bounds of
            // 0.5 by 0.2 at font size 3 give 6 by 0.9.
            Vector3 newSize = new Vector3(TextMeshToFit.textBounds.size.x + xOffset, TextMeshToFit.textBounds.size.y + yOffset);
            newSize *= TextMeshToFit.fontSize;
            newSize = new Vector3(Mathf.Clamp(newSize.x, 0, 10), Mathf.Clamp(newSize.y, 0, 3), newSize.z);
            transform.localScale = newSize;
        }
    }
}
