/*
 * Cycles a Text or TMP_Text colour through a list, blending each colour into the next over
 * TimeToFade seconds and wrapping back to the first.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class FlashingText : MonoBehaviour
{
    public float TimeToFade = 3f;
    public Color[] ColorsToFlashBetween;

    private Text myText;
    private TMP_Text myTextMesh;

    private float colorTimer;
    private int currentColor;

    private void Awake()
    {
        // Defaults replace a null or empty array, so Update always has colours to index.
        if (ColorsToFlashBetween == null || ColorsToFlashBetween.Length == 0)
        {
            ColorsToFlashBetween = new Color[3];
            ColorsToFlashBetween[0] = Color.red;
            ColorsToFlashBetween[1] = Color.magenta;
            ColorsToFlashBetween[2] = Color.green;
        }

        myText = GetComponent<Text>();
        // Legacy Text wins; TMP_Text is looked up only when no Text exists.
        if (myText == null)
        {
            myTextMesh = GetComponent<TMP_Text>();
        }
    }

    private void Update()
    {
        colorTimer += Time.deltaTime;
        // On reaching TimeToFade the timer resets and the index advances; that frame sets no
        // colour.
        if (colorTimer >= TimeToFade)
        {
            colorTimer = 0;
            currentColor++;
            if (currentColor >= ColorsToFlashBetween.Length)
            {
                currentColor = 0;
            }
        }
        else
        {
            // Wrapping lets the last colour blend back into the first, e.g. with 3 colours, index
            // 2 blends into 0.
            int nextColor = currentColor + 1;
            if (nextColor >= ColorsToFlashBetween.Length)
            {
                nextColor = 0;
            }
            if (myText == null)
            {
                // colorTimer / TimeToFade runs from 0 toward 1, e.g. 1.5 s of 3 s gives a halfway
                // blend.
                myTextMesh.color = Color.Lerp(ColorsToFlashBetween[currentColor], ColorsToFlashBetween[nextColor], colorTimer / TimeToFade);
            }
            else
            {
                myText.color = Color.Lerp(ColorsToFlashBetween[currentColor], ColorsToFlashBetween[nextColor], colorTimer / TimeToFade);
            }
        }
    }
}
