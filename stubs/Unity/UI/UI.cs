// Stand-in for Unity's uGUI package (UnityEngine.UI): the components hold their values and raise their
// events as Unity's do; nothing is drawn and no pointer input reaches them except through the host.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        private static Material _defaultMaterial;
        private Material _material;

        public virtual Color color { get; set; } = Color.white;

        public static Material defaultGraphicMaterial => _defaultMaterial ??= new Material { name = "Default UI Material" };

        public virtual Material material
        {
            get => _material != null ? _material : defaultGraphicMaterial;
            set => _material = value;
        }

        public RectTransform rectTransform => GetComponent<RectTransform>();
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        private Sprite _overrideSprite;
        private float _fillAmount = 1f;

        public Sprite sprite { get; set; }

        public Sprite overrideSprite
        {
            get => _overrideSprite != null ? _overrideSprite : sprite;
            set => _overrideSprite = value;
        }

        public float fillAmount
        {
            get => _fillAmount;
            set => _fillAmount = Mathf.Clamp01(value);
        }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }

        /// <summary>
        /// Unity's version also multiplies by uvRect and sets anchorMax to anchorMin, whereas this
        /// copies only the texture size.
        /// </summary>
        public void SetNativeSize()
        {
            if (texture != null)
            {
                rectTransform.sizeDelta = new Vector2(texture.width, texture.height);
            }
        }
    }

    public class Text : MaskableGraphic
    {
        private string _text = "";

        public virtual string text
        {
            get => _text;
            set => _text = value ?? "";
        }
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;

        public Animator animator => GetComponent<Animator>();

        public virtual void Select()
        {
            EventSystem.current?.SetSelectedGameObject(gameObject);
        }

        internal virtual void OnSelected()
        {
        }

        internal virtual void OnDeselected()
        {
        }
    }

    public class Button : Selectable
    {
        [System.Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        [System.Serializable]
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        private bool _isOn;

        public ToggleEvent onValueChanged { get; } = new ToggleEvent();

        public bool isOn
        {
            get => _isOn;
            set
            {
                if (_isOn == value)
                {
                    return;
                }
                _isOn = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class Dropdown : Selectable
    {
        public class OptionData
        {
            public OptionData(string text)
            {
                this.text = text;
            }

            public string text { get; set; }
        }

        [System.Serializable]
        public class DropdownEvent : UnityEvent<int>
        {
        }

        private int _value;

        public List<OptionData> options { get; } = new List<OptionData>();

        public DropdownEvent onValueChanged { get; } = new DropdownEvent();

        // As Unity's: setting the same index or setting it while there are no options does nothing.
        public int value
        {
            get => _value;
            set
            {
                if (value == _value || options.Count == 0)
                {
                    return;
                }
                _value = Mathf.Clamp(value, 0, options.Count - 1);
                onValueChanged.Invoke(_value);
            }
        }

        public void RefreshShownValue()
        {
            // The caption shows options[value]; nothing is drawn here.
        }
    }

    public class Slider : Selectable
    {
        [System.Serializable]
        public class SliderEvent : UnityEvent<float>
        {
        }

        private float _min;
        private float _max = 1f;
        private float _value;

        public SliderEvent onValueChanged { get; } = new SliderEvent();

        /// <summary>
        /// The range stays 0 to 1 here because nothing sets _min or _max. Unity's Slider exposes
        /// minValue, maxValue and wholeNumbers, which this stub lacks.
        /// </summary>
        public float value
        {
            get => _value;
            set
            {
                float v = _min <= _max ? Mathf.Clamp(value, _min, _max) : Mathf.Clamp(value, _max, _min);
                if (v == _value)
                {
                    return;
                }
                _value = v;
                onValueChanged.Invoke(v);
            }
        }
    }
}
