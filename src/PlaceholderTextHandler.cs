/*
 * Shows a placeholder string in its own text component and restores it on request when the parent
 * input field is empty.
 */
using TMPro;
using UnityEngine;

public class PlaceholderTextHandler : MonoBehaviour
{
    private TMP_InputField InputField;
    private TextMeshProUGUI MyField;
    public string PlaceholderText;
    private void Awake()
    {

        InputField = gameObject.GetComponentInParent<TMP_InputField>();
        MyField = gameObject.GetComponent<TextMeshProUGUI>();
        MyField.text = PlaceholderText;
    }
    void Start()
    {
        
    }

    void Update()
    {
        
    }

    public void ReturnPlaceholderText()
    {
        // Non-empty input leaves the text as it is; the placeholder returns only for an empty
        // field.
        if (InputField.text == "")
        {
            MyField.SetText(PlaceholderText);
        }
    }
}
