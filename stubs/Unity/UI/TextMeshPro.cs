// Stand-in for Unity's TextMeshPro package (TMPro): texts and input fields hold their values and raise
// their events as TMP's do; nothing is drawn, and textBounds is estimated from the shown characters.
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Text : MaskableGraphic
    {
        private string _text = "";

        public virtual string text
        {
            get => _text;
            set => _text = value;
        }

        public float fontSize { get; set; } = 36f;

        public Color32 faceColor { get; set; } = new Color32(255, 255, 255, 255);

        // World units per point of font size: 1 on a canvas, 0.1 for TextMeshPro in the world.
        internal virtual float unitsPerPoint => 1f;

        // A glyph is taken as half an em wide and a line as one em high; rich-text tags show nothing
        // except <sprite>, which shows one glyph.
        public Bounds textBounds
        {
            get
            {
                string shown = Regex.Replace(Regex.Replace(_text ?? "", "<sprite[^>]*>", "#"), "<[^>]*>", "");
                string[] lines = shown.Split('\n');
                int longest = lines.Max(l => l.Length);
                if (longest == 0)
                {
                    return new Bounds(Vector3.zero, Vector3.zero);
                }
                float em = fontSize * unitsPerPoint;
                return new Bounds(Vector3.zero, new Vector3(longest * 0.5f * em, lines.Length * em, 0f));
            }
        }

        public void SetText(string sourceText, bool syncTextInputBox = true)
        {
            text = sourceText;
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TextMeshPro : TMP_Text
    {
        internal override float unitsPerPoint => 0.1f;
    }

    public class TMP_SubMesh : MonoBehaviour
    {
    }

    public class TMP_InputField : Selectable
    {
        [System.Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        private string _text = "";
        private bool _focused;

        public OnChangeEvent onValueChanged { get; } = new OnChangeEvent();

        public string text
        {
            get => _text;
            set
            {
                value ??= "";
                if (_text == value)
                {
                    return;
                }
                _text = value;
                onValueChanged.Invoke(value);
            }
        }

        public bool isFocused => _focused;

        // As TMP's: the field takes the event system's selection and then accepts typing.
        public void ActivateInputField()
        {
            var eventSystem = EventSystem.current;
            if (eventSystem == null || !isActiveAndEnabled || !interactable)
            {
                return;
            }
            eventSystem.SetSelectedGameObject(gameObject);
            _focused = true;
        }

        internal override void OnSelected()
        {
            ActivateInputField();
        }

        internal override void OnDeselected()
        {
            _focused = false;
        }

        private void OnDisable()
        {
            _focused = false;
        }
    }
}
