/*
 * Keeps one navbar tab's selected flag and hover label color, and, when an icon is assigned, keeps
 * that icon showing the logged-in player's ship sprite and skin texture. Update compares the
 * player's current ship keys with a cached template and rebuilds the icon only when they differ.
 * SetSelected stores the flag that OnMouseExit reads, and it can also fire the tab button's click.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class NavBarTabButton : MonoBehaviour
{
    /// <summary>
    /// Cached copy of the player template last applied to the icon; comparing the live keys against
    /// it limits the rebuild to frames where a key has changed.
    /// </summary>
    private ShipTemplate IconTemplate = new ShipTemplate();
    public TextMeshProUGUI myText;
    public bool IsSelected;
    public Image myIcon;

    private Button _myButton;

    private readonly static Color _disabledColor = new Color32 (139,139,139,255);
    private readonly static Color _selectedColor = new Color32 (122,255,156,255);

    private void Awake()
    {
        myText = GetComponentInChildren<TextMeshProUGUI>();
        _myButton = GetComponent<Button>();
    }
    private void Update()
    {
        var ShipSkinKey = Assets.Scripts.PersistentData.PlayerTemplate.ShipSkinKey;
        var ShipTypeKey = Assets.Scripts.PersistentData.PlayerTemplate.ShipTypeKey;
        if (ControlCenter.IsPlayerLoggedIn && myIcon != null && myIcon.isActiveAndEnabled && !string.IsNullOrEmpty(ShipSkinKey) && !string.IsNullOrEmpty(ShipTypeKey))
        {
            if ((IconTemplate.ShipSkinKey != ShipSkinKey) || (IconTemplate.ShipTypeKey != ShipTypeKey))
            {
                Assets.Scripts.LogHandler.LogWarning("Setting up player icon: " + myIcon.transform.name + " template: " + Assets.Scripts.PersistentData.PlayerTemplate.ToString());
                // Both lookups use the dictionary indexer, so a key missing from either
                // AssetLabeler dictionary throws KeyNotFoundException here.
                myIcon.sprite = AssetLabeler.instance.ShipSpriteLabelsDict[ShipTypeKey];
                // The material is copied before the Skin texture is set, so the texture change
                // stays on this icon's own material instance.
                var material = myIcon.material;
                material = new Material(material);
                material.SetTexture("Skin", AssetLabeler.instance.ShipTextureLabelsDict[ShipSkinKey]);
                myIcon.material = material;
                IconTemplate=new ShipTemplate(Assets.Scripts.PersistentData.PlayerTemplate);
            }
        }
    }

    /**
     * This method sets the text color when the button is hovered and the player isn't on that page
     */
    private void OnMouseEnter()
    {
        myText.color = _selectedColor;
    }

    /**
     * This method sets the text color when no longer hovering and not on that page
     */
    private void OnMouseExit()
    {
        if (!IsSelected)
        {
            myText.color = _disabledColor;
        }
    }

    /// <summary>
    /// The click fires only when select and invoke are both true; deselecting never invokes it.
    /// </summary>
    public void SetSelected(bool select, bool invoke = false)
    {
        IsSelected = select;
        if (select & invoke)
        {
            _myButton.onClick.Invoke();
        }
    }
    public void SetSelected(bool select)
    {
        SetSelected(select, false);
    }


}
