// The start's menu scene (build index 1): the menu canvas with its pages, the loadout, the store's prefabs.
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>
    /// Builds the menu scene's roots. Order matters wherever a built object is reached through Get
    /// by name. StoreTab comes from the navbar before its listener is added,
    /// NotEnoughKlinksBuyMoreButton comes from Store before its listener, and the leaderboard
    /// content parents exist before the tabs that look them up.
    /// </summary>
    static void Menu()
    {
        Common();
        Root("InputHandler", game.GetType("InputHandler"));
        GameObject canvas = Root("UICanvas", typeof(Canvas), typeof(UIHandler), typeof(NavbarHandler), typeof(AnimatedCursor));
        // The selection lists are FreeShips and FreeSkins, the same lists Loadout builds the free
        // ship and skin items from.
        canvas.GetComponent<UIHandler>().ShipSelectionBody = FreeShips;
        canvas.GetComponent<UIHandler>().ShipSelectionColors = FreeSkins;
        NavbarHandler nav = canvas.GetComponent<NavbarHandler>();
        // The cursor gets a single 1 by 1 texture as its only frame, at 10 frames per second.
        canvas.GetComponent<AnimatedCursor>().FPS = 10;
        canvas.GetComponent<AnimatedCursor>().CursorIcon = new[] { new Texture2D(1, 1) };
        Obj(canvas, "InputValidator", typeof(InputValidator));
        Texts(canvas, "VersionDisplay");
        // The Rejoining text starts inactive, and so does the error panel with its text.
        Obj(Obj(canvas, "MenuOverlay"), "Rejoining", typeof(TextMeshProUGUI)).SetActive(false);
        Texts(Panel(canvas, "MenuErrorPanel", false), "MenuErrorText");

        GameObject bar = Obj(canvas, "Navbar");
        // Each tab's click calls a method of this NavbarHandler. These method groups bind to nav
        // now, while the lambdas further down read their instance when clicked.
        Tab(bar, "Home", nav.OpenHomePage);
        Tab(bar, "Store", nav.OpenStorePage);
        Tab(bar, "Leaderboard", nav.OpenLeaderboardPage);
        Tab(bar, "Reward", nav.OpenRewardPage);
        Tab(bar, "Account", nav.OpenAccountPage);
        Objs(bar, "PowerButton", "UpperLoginButton", "LowerLoginButton");
        GameObject login = Obj(canvas, "NavbarLogin", typeof(NavbarLoginButton));
        Buttons(login, "LoginButton", "SignOutButton", "ReturnButton", "AccountButton");
        // UsernameText is made inside the AccountButton object.
        Texts(Get<Button>("AccountButton").gameObject, "UsernameText");

        GameObject account = Obj(canvas, "AccountPage", typeof(AccountPage), typeof(AudioSource));
        Obj(account, "TitleBarText", typeof(Text));
        // Page adds nothing to Obj. Unlike Panel, it does not set the active state.
        GameObject page = Page(canvas, "LoginPage");
        Fields(page, "LoginUsernameField", "LoginPasswordField");
        Texts(page, "LoginErrorMessageField", "AccountNotFoundText");
        Buttons(page, "LoginButtonGameObject", "CancelButtonGameObject");
        page = Page(canvas, "SignupPage");
        Fields(page, "SignupUsernameField", "SignupEmailField", "SignupPasswordField", "SignupConfirmPasswordField");
        Texts(page, "SignupErrorMessageField");
        Buttons(page, "SignupButtonGameObject");
        page = Page(canvas, "AccountPageCanvas");
        Texts(page, "CurrentEmailText", "CurrentPasswordText", "CurrentUsernameText");
        page = Page(canvas, "ChangeEmailPage");
        Fields(page, "ChangeEmailPassword", "ChangeEmailNewEmail");
        Texts(page, "ChangeInfoErrorMessage");
        page = Page(canvas, "RecoveryPage", typeof(PasswordRecovery));
        Fields(page, "EmailInput");
        Texts(page, "TitleText", "DescriptionText");

        Page(canvas, "SignedOutHomePage");
        page = Page(canvas, "SignedInHomePage");
        // The loadout panel starts inactive inside the signed-in home page.
        Loadout(Panel(page, "CustomizationPanel", false));
        GameObject friends = Obj(page, "FriendsList", typeof(FriendsSetsHandler));
        // The online friends list has OnLineHandler set; the offline list keeps the default.
        friends.GetComponent<FriendsSetsHandler>().OnLineHandler = true;
        Objs(friends, "FriendsListParentGameObject");
        Objs(Obj(page, "OfflineFriendsList", typeof(FriendsSetsHandler)), "FriendsListParentGameObject");
        Page(canvas, "ShipDisplay");
        GameObject dialog = Panel(canvas, "AddFriendsDialogPanel", false, typeof(AddFriendDialog));
        Texts(dialog, "MessageArea");
        Buttons(dialog, "OkButton", "CancelButton", "ConfirmButton");
        Fields(dialog, "FriendsInputField");

        Store(Page(canvas, "StorePage", typeof(StoreHandler), typeof(AudioSource)));
        // Tab made StoreTab from the name Store. The lambda reads StoreHandler.instance at click
        // time.
        Get<Button>("StoreTab").onClick.AddListener(() => StoreHandler.instance.ResetStore());
        GameObject klinks = Obj(bar, "BuyKlinksButton", typeof(Image), typeof(Button), typeof(BuyKlinksButton));
        Texts(klinks, "KlinksText", "KlinksToolTip");
        klinks.GetComponent<Button>().onClick.AddListener(() => ControlCenter.instance.BuyKlinks());
        // Store made this button just above, so this line has to follow that call.
        Get<Button>("NotEnoughKlinksBuyMoreButton").onClick.AddListener(() => ControlCenter.instance.BuyKlinks());
        page = Page(canvas, "LeaderboardPage", typeof(LeaderboardHandler));
        Texts(page, "StatText", "SignupText");
        // The two content parents must exist before the tabs, because Leaderboard looks them up by
        // name.
        Objs(page, "kLayoutGroupParent", "wLayoutGroupParent");
        LeaderboardRow(Obj(page, "PlayerLeaderboardEntry", typeof(RawImage), typeof(LeaderboardItem)));
        Obj(page, "PlayerRanking", typeof(RawImage));
        Toggle kills = Leaderboard(page, "Lifetime Kills", "kLayoutGroupParent");
        // Lifetime Kills starts selected. Because the listeners are already attached, setting isOn
        // runs them if the value changes.
        kills.isOn = true;
        Leaderboard(page, "Lifetime Wins", "wLayoutGroupParent");
        page = Page(canvas, "RewardPageCanvas", typeof(RewardsHandler));
        // Ten reward items, Reward0 to Reward9.
        for (int i = 0; i < 10; i++)
        {
            Obj(page, "Reward" + i, typeof(RewardsItem));
        }
        Settings(Page(canvas, "SettingsPage", typeof(SettingsMenu)));

        GameObject prefabs = Root("Prefabs");
        // Seven store entry templates share one layout: a name text, a Price child with the price
        // text and an icon, the item image and a highlight.
        foreach (string entry in new[] { "StoreEntryShip", "StoreEntryThruster", "StoreEntrySkin", "StoreEntryExplosion", "StoreEntryIonTrail", "StoreEntryBullet", "StoreEntryDualColorSkin" })
        {
            GameObject item = Obj(prefabs, entry, typeof(Image), typeof(Button), typeof(StoreItemData));
            Texts(item, "NameText");
            Texts(Obj(item, "Price"), "PriceText", "KlinkIcon");
            Obj(item, "ItemImage", typeof(Image));
            Objs(item, "ButtonHighlight");
        }
        // Uses the same row layout as PlayerLeaderboardEntry above.
        LeaderboardRow(Obj(prefabs, "LeaderboardObjectPrefab", typeof(RawImage), typeof(LeaderboardItem)));
        GameObject friend = Obj(prefabs, "FriendsItemObjectPrefab", typeof(FriendsListItem));
        Texts(friend, "NameText", "StatusText", "StatisticsText");
        Buttons(friend, "JoinButton", "RemoveButton");
        Obj(friend, "myIcon", typeof(RawImage));
        Obj(friend, "mySteamIcon", typeof(RawImage));
        Obj(friend, "myIconMask", typeof(Image));
        Obj(friend, "mySteamIconMask", typeof(Image));
        Obj(Obj(prefabs, "InventoryItemPrefab", typeof(Image), typeof(Button), typeof(InventoryItem)), "ItemImage", typeof(Image));
        Load();
    }

    // The loadout: one list per item class holding the free choices' item buttons (InventoryHandler adds the owned
    // items), with the selection squares.
    static void Loadout(GameObject panel)
    {
        Objs(panel, "SpriteSelectionSquare", "ThrustSelectionSquare", "ColorSelectionSquare", "IonSelectionSquare", "ExplosionSelectionSquare", "BulletSelectionSquare");
        Objs(panel, "ThrustDisplayShipSelect");
        // The thruster, ion trail, explosion and bullet groups each take one key from the guest
        // template, while ships and skins take the whole free lists.
        ShipTemplate free = Assets.Scripts.PersistentData.GuestTemplate;
        (string group, string[] keys)[] groups =
        {
            ("ShipShape", FreeShips),
            ("Skin", FreeSkins),
            ("Thruster", new[] { free.ShipThrusterKey }),
            ("IonTrail", new[] { free.ShipIonTrailKey }),
            ("Explosion", new[] { free.ShipExplosionKey }),
            ("Bullet", new[] { free.ShipBulletKey })
        };
        // For example, ("Thruster", [k]) makes panel/Thruster/k with an Image, a Button, an
        // ItemImage child and an InventoryItem whose ItemID is k.
        foreach (var (group, keys) in groups)
        {
            GameObject parent = Obj(panel, group);
            foreach (string key in keys)
            {
                GameObject item = Obj(parent, key, typeof(Image), typeof(Button));
                Obj(item, "ItemImage", typeof(Image));
                item.AddComponent<InventoryItem>().ItemID = key;
            }
        }
    }

    static void Store(GameObject page)
    {
        Objs(page, "ShipsContentField", "ThrusterContentField", "SkinContentField", "ExplosionContentField", "IonTrailContentField", "BulletContentField");
        GameObject ship = Obj(page, "StoreDisplayShip", typeof(StoreDisplayShip));
        Obj(ship, "ShipDesign", typeof(Image));
        Obj(ship, "IonTrailDisplay", typeof(Image));
        Obj(ship, "ShipThruster", typeof(Animator));
        Obj(ship, "ExplosionDisplay", typeof(Animator));
        Obj(ship, "BulletDisplay", typeof(Animator));
        GameObject popup = Panel(page, "PurchasePopup", false);
        Texts(popup, "PurchasePopupItem", "PurchasePopupPrice");
        // Only these two status texts get fixed words here; the other texts stay blank.
        Obj(popup, "NotEnoughKlinksText", typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>().text = "Not enough Klinks";
        Obj(page, "ItemOwnedText", typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>().text = "Owned";
        Texts(page, "PurchaseResultText");
        Buttons(popup, "ConfirmPurchaseButton", "NotEnoughKlinksBuyMoreButton");
        Buttons(page, "PurchaseButtonObject");
        // The confirm button's object also gets an Animator.
        Get<Button>("ConfirmPurchaseButton").gameObject.AddComponent<Animator>();
        Obj(popup, "PurchasePopupImage", typeof(Image));
        Obj(popup, "PurchasePopupBackgroundFront", typeof(Image));
        Obj(popup, "PurchasePopupBackgroundBack", typeof(Image));
        page.GetComponent<StoreHandler>().DisplayShip = ship;
        // Two colour pairs for the purchase popup, in 0 to 1 RGB. In each pair the first colour is
        // darker than the second.
        page.GetComponent<StoreHandler>().PurchasePopupBackgroundPurple = new[] { new Color(0.3f, 0.1f, 0.4f), new Color(0.5f, 0.2f, 0.7f) };
        page.GetComponent<StoreHandler>().PurchasePopupBackgroundGrey = new[] { new Color(0.3f, 0.3f, 0.3f), new Color(0.5f, 0.5f, 0.5f) };
    }

    /// <summary>
    /// Makes one leaderboard tab as a Toggle with a TabHandler, whose content object is the named
    /// parent. On every change the handler's OnToggleState runs first, then the page's
    /// LeaderboardHandler, fetched at each change, updates its stat text. Returns the toggle so the
    /// caller can select one.
    /// </summary>
    static Toggle Leaderboard(GameObject page, string title, string content)
    {
        GameObject tab = Obj(page, title, typeof(RectTransform), typeof(Toggle), typeof(TabHandler));
        Texts(tab, "Label");
        TabHandler handler = tab.GetComponent<TabHandler>();
        handler.TitleOfTab = title;
        handler.ContentObject = Get<Transform>(content).gameObject;
        Toggle toggle = tab.GetComponent<Toggle>();
        toggle.onValueChanged.AddListener(handler.OnToggleState);
        toggle.onValueChanged.AddListener(on => page.GetComponent<LeaderboardHandler>().UpdateStatText());
        return toggle;
    }

    /// <summary>
    /// A leaderboard row: rank, name and data texts, plus an icon with its mask and shield images.
    /// </summary>
    static void LeaderboardRow(GameObject row)
    {
        Texts(row, "RankText", "NameText", "DataText");
        Obj(row, "myIcon", typeof(RawImage));
        Obj(row, "myIconMask", typeof(Image));
        Obj(row, "myIconShield", typeof(Image));
    }

    /// <summary>
    /// Builds the settings page's panels, texts, four dropdowns, four toggles, arrow buttons and
    /// two sliders, then wires every dropdown, toggle and slider to a SettingsMenu method.
    /// </summary>
    static void Settings(GameObject page)
    {
        Objs(page, "SettingsPanel", "ConfirmationPanel", "AutomaticQualityObj", "FullScreenObject", "ScreenSizeObject", "ScreenResolutionSettings", "HelpTab", "CreditsTab", "pausePanel");
        Texts(page, "ConfirmationText", "CreditsText", "TitleBarText");
        foreach (string name in new[] { "QualityDropdown", "AADropdown", "ScreenSizeDropdown", "ControlSchemeDropdown" })
        {
            Obj(page, name, typeof(Dropdown));
        }
        foreach (string name in new[] { "VsyncToggle", "GlowToggle", "AutoQualityToggle", "FullScreeenToggle" })
        {
            Obj(page, name, typeof(Toggle));
        }
        Buttons(page, "QualityLeftButton", "QualityRightButton", "AALeftButton", "AARightButton");
        Obj(page, "MasterVolumeSlider", typeof(Slider));
        Obj(page, "ShipSensitivitySlider", typeof(Slider));
        Obj(page, "ControlSchemeDiagramImage", typeof(Image));
        Dropdown quality = Get<Dropdown>("QualityDropdown");
        // AddRange appends to the dropdowns' option lists. When those start empty, quality index 0
        // is Very Low through index 5 Ultra, and antialiasing index 0 is Off through index 3 8x.
        quality.options.AddRange(new[] { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" }.Select(o => new Dropdown.OptionData(o)));
        Get<Dropdown>("AADropdown").options.AddRange(new[] { "Off", "2x", "4x", "8x" }.Select(o => new Dropdown.OptionData(o)));
        SettingsMenu menu = page.GetComponent<SettingsMenu>();
        // Each listener drops the new value and calls a SettingsMenu method that takes no
        // argument.
        quality.onValueChanged.AddListener(v => menu.QualityDropdownChanged());
        Get<Dropdown>("AADropdown").onValueChanged.AddListener(v => menu.AADropdownChanged());
        Get<Dropdown>("ControlSchemeDropdown").onValueChanged.AddListener(v => menu.ControlSchemeChanged());
        Get<Dropdown>("ScreenSizeDropdown").onValueChanged.AddListener(v => menu.ScreenSizeDropdownChanged());
        Get<Toggle>("FullScreeenToggle").onValueChanged.AddListener(v => menu.FullScreenToggleChanged());
        Get<Toggle>("GlowToggle").onValueChanged.AddListener(v => menu.GlowToggleChanged());
        Get<Toggle>("VsyncToggle").onValueChanged.AddListener(v => menu.VsyncToggleChanged());
        Get<Slider>("MasterVolumeSlider").onValueChanged.AddListener(v => menu.MasterVolumeChanged());
        Get<Slider>("ShipSensitivitySlider").onValueChanged.AddListener(v => menu.ShipSensitivityChanged());
    }

    /// <summary>
    /// A navbar tab named by name plus Tab, with name plus Text and name plus Glow children; a
    /// click calls open.
    /// </summary>
    static void Tab(GameObject bar, string name, UnityEngine.Events.UnityAction open)
    {
        GameObject tab = Obj(bar, name + "Tab", typeof(Image), typeof(Button), typeof(NavBarTabButton));
        Texts(tab, name + "Text");
        Objs(tab, name + "Glow");
        tab.GetComponent<Button>().onClick.AddListener(open);
    }

    static GameObject Page(GameObject parent, string name, params Type[] components)
    {
        return Obj(parent, name, components);
    }

    /// <summary>
    /// The active state is set only after the components are added.
    /// </summary>
    static GameObject Panel(GameObject parent, string name, bool active, params Type[] components)
    {
        GameObject go = Obj(parent, name, components);
        go.SetActive(active);
        return go;
    }

    /// <summary>
    /// One TextMeshPro child per name.
    /// </summary>
    static void Texts(GameObject parent, params string[] names)
    {
        foreach (string name in names)
        {
            Obj(parent, name, typeof(TextMeshProUGUI));
        }
    }

    /// <summary>
    /// One TMP input field child per name.
    /// </summary>
    static void Fields(GameObject parent, params string[] names)
    {
        foreach (string name in names)
        {
            Obj(parent, name, typeof(TMP_InputField));
        }
    }

    /// <summary>
    /// One child per name, each with an Image and a Button.
    /// </summary>
    static void Buttons(GameObject parent, params string[] names)
    {
        foreach (string name in names)
        {
            Obj(parent, name, typeof(Image), typeof(Button));
        }
    }

    /// <summary>
    /// One bare child per name.
    /// </summary>
    static void Objs(GameObject parent, params string[] names)
    {
        foreach (string name in names)
        {
            Obj(parent, name);
        }
    }
}
