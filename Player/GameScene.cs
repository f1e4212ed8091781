// The start's game scene (build index 2): the match's controller, camera, HUD and the prefabs it spawns.
using System;
using System.Linq;
using Assets.Scripts;
using TMPro;
using Unity.VectorGraphics;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;
using static Assets.Scripts.ObjectControlCommand;

public static partial class Scenes
{
    /// <summary>
    /// Builds the match scene's roots in order. MidgroundSpawner must exist before Prefabs runs,
    /// because Prefabs reaches it through Get by name. GameController comes after the edges so it
    /// can receive their objects, and Load is called only once everything is in place.
    /// </summary>
    static void Game()
    {
        Common();
        Root("InputHandler", game.GetType("InputHandler"));
        GameObject cam = Root("Main Camera", typeof(Camera), typeof(Volume), typeof(UniversalAdditionalCameraData), typeof(CameraFollow));
        // The MainCamera tag is what Camera.main looks for.
        cam.tag = "MainCamera";
        // CameraFollow gets a freshly made pipeline asset rather than one loaded from disk.
        cam.GetComponent<CameraFollow>().myUniRenderPipelineAsset = new UniversalRenderPipelineAsset();
        GameObject zones = Root("PlaceZones", typeof(SpriteRenderer), typeof(PlaceZones));
        Obj(zones, "playZone", typeof(SpriteRenderer));
        Obj(zones, "redZone", typeof(SpriteRenderer));
        Root("MidgroundSpawner", typeof(MidgroundSpawner));
        GameObject edges = Root("Edges");
        GameObject[] edgeObjects = new[] { "EdgeN", "EdgeS", "EdgeE", "EdgeW" }.Select(e => Obj(edges, e, typeof(BoxCollider2D))).ToArray();
        float x = GameParameters.MapSizeX, y = GameParameters.MapSizeY;
        // sides and edgeObjects pair by index in the order N, S, E, W, so reordering either array
        // moves a wall to the wrong place.
        Vector2[] sides = { new Vector2(0, y), new Vector2(0, -y), new Vector2(x, 0), new Vector2(-x, 0) };
        for (int i = 0; i < sides.Length; i++)
        {
            edgeObjects[i].transform.position = sides[i];
            // North and south walls lie on x = 0 and span 2x by 1; east and west walls span 1 by
            // 2y. With MapSizeX 100 and MapSizeY 50, EdgeN sits at (0, 50) with size (200, 1) and
            // EdgeE at (100, 0) with size (1, 100).
            edgeObjects[i].GetComponent<BoxCollider2D>().size = sides[i].x == 0 ? new Vector2(2 * x, 1) : new Vector2(1, 2 * y);
        }
        Hud(Root("UICanvas", typeof(Canvas), typeof(UIHandler)));
        GameObject gc = Root("GameController", typeof(GameController));
        // The field's old value is an array, not a GameObject or Component, so Field destroys
        // nothing here before storing the edges.
        Field(gc.GetComponent<GameController>(), "EdgeObjects", edgeObjects);
        Prefabs(gc.GetComponent<GameController>());
        Load();
    }

    // The HUD: bars, radar, match info, kill feed, buff and weapon slots, countdowns, end-of-match panels.
    static void Hud(GameObject canvas)
    {
        UIHandler ui = canvas.GetComponent<UIHandler>();
        Texts(canvas, "VersionDisplay", "CustomText", "WarningText", "countdownTextObj");
        Obj(canvas, "PingDisplay", typeof(TextMeshProUGUI), typeof(PingDisplay));
        Obj(canvas, "CountDownTextDoom", typeof(TextMeshProUGUI), typeof(Animator), typeof(CountDownTextDoom));
        Obj(canvas, "CountDownTextRespawn", typeof(TextMeshProUGUI), typeof(CountDownTextRespawn));
        Obj(canvas, "BroadcastText", typeof(TextMeshProUGUI), typeof(BroadcastText));
        // Each bar gets a group holding an outline, the bar and its text, for example HealthGroup,
        // HealthBarOutline, HealthBar and HealthBarText. Each group joins UIToDisablePreGame.
        foreach (string bar in new[] { "Health", "Shield", "Boost" })
        {
            GameObject group = Obj(canvas, bar + "Group", typeof(CanvasGroup));
            Obj(group, bar + "BarOutline", typeof(Image));
            Obj(group, bar + "Bar", typeof(Image));
            Obj(group, bar + "BarText", typeof(Text));
            ui.UIToDisablePreGame.Add(group);
        }
        Obj(canvas, "EnergyBarBackground", typeof(CanvasGroup), typeof(EnergyBar));
        Obj(canvas, "map_marker", typeof(Image));
        GameObject radar = Obj(canvas, "radar", typeof(CanvasGroup), typeof(Radar));
        Obj(radar, "BountyPointerObject", typeof(Image));
        Obj(radar, "MaskImage", typeof(RectTransform), typeof(Image));
        GameObject info = Obj(canvas, "MatchInfo", typeof(CanvasGroup), typeof(StatsHandler));
        Obj(info, "GameModeIcon", typeof(SVGImage));
        Texts(info, "ZoneTimeText", "PlayersLeftText", "KillsText");
        Obj(Obj(canvas, "KillfeedSimple", typeof(KillFeedSimpleHandler)), "KillFeedTextField", typeof(TextMeshProUGUI));
        GameObject top = Obj(canvas, "TopThree", typeof(Image), typeof(TopThreeUIManager));
        // Index i of namesTxt is the child Name i, and index i of killsTxt is Kills i. Field
        // replaces whatever arrays the component held.
        Field(top.GetComponent<TopThreeUIManager>(), "namesTxt", Enumerable.Range(0, 3).Select(i => Add<TextMeshProUGUI>(top, "Name" + i)).ToArray());
        Field(top.GetComponent<TopThreeUIManager>(), "killsTxt", Enumerable.Range(0, 3).Select(i => Add<TextMeshProUGUI>(top, "Kills" + i)).ToArray());
        GameObject slots = Obj(canvas, "Slots", typeof(CanvasGroup));
        ui.UIToDisablePreGame.Add(slots);
        // Three buff slots. Slot i sets index i on both its BuffInventoryHandler and its
        // BuffUIManager, and Field links the manager to that handler.
        for (int i = 0; i < 3; i++)
        {
            GameObject inventory = Obj(slots, "BuffInventory" + i, typeof(BuffInventoryHandler));
            BuffInventoryHandler handler = inventory.GetComponent<BuffInventoryHandler>();
            handler.MySlot = i;
            // buffOrder 0 to 11 and the children Buff0 to Buff11 come from the same sequence, so
            // child k matches entry k.
            handler.buffOrder = Enumerable.Range(0, 12).ToArray();
            GameObject panel = Obj(inventory, "PanelBuffsGameObject");
            Objs(panel, handler.buffOrder.Select(b => "Buff" + b).ToArray());
            Obj(inventory, "PopUpButtonGameObject", typeof(Image), typeof(Button));
            // The slot's manager sits on BuffSlot i, inside a Box image under the inventory
            // object.
            BuffUIManager slot = Obj(Obj(inventory, "Box", typeof(Image)), "BuffSlot" + i, typeof(Image)).AddComponent<BuffUIManager>();
            slot.MySlot = i;
            Field(slot, "buffInventoryHandler", handler);
            // Enum.GetNames orders by value as unsigned: BuffThrustSpeed (0) first, none (-1) last, as the slot indexes them.
            slot.BuffSprites = Enum.GetNames(typeof(Buff.BuffType)).Select(n => (Sprite)Art(typeof(Sprite), n)).ToArray();
            // Names come from the same GetNames call as the sprites, so index k in both arrays is
            // the same buff type. Descriptions are empty strings, one per name, so all three
            // arrays have the same length.
            slot.BuffNames = Enum.GetNames(typeof(Buff.BuffType));
            slot.BuffDescriptions = slot.BuffNames.Select(n => "").ToArray();
        }
        foreach (WeaponSelectedEnum weapon in new[] { WeaponSelectedEnum.SingleShot, WeaponSelectedEnum.Triblaster })
        {
            // String concatenation uses the enum name, giving SingleShotSlot and TriblasterSlot,
            // each with its own WeaponUIManager.
            Obj(slots, weapon + "Slot", typeof(Image)).AddComponent<WeaponUIManager>().Weapon = weapon;
        }
        Panel(canvas, "broadcastInput", true, typeof(TMP_InputField), typeof(BroadcastInput)); // active in the scene; its Start hides it
        GameObject bounty = Obj(canvas, "BountyDisplay", typeof(BountyDisplay));
        Objs(bounty, "BountyParentGameObject", "ShipGameObject", "ShipNameGameObject");
        Obj(bounty, "BountySheetGameObject", typeof(Image), typeof(Animator));
        // LoadingPanel starts active, while the pause and end-of-match panels start inactive.
        Panel(canvas, "LoadingPanel", true, typeof(LoadingPanel));
        Panel(canvas, "PausePanel", false);
        Panel(canvas, "EndgameCallToActionPanel", false);
        GameObject stats = Obj(canvas, "MatchStats", typeof(MatchStatsHandler));
        Objs(stats, "DeathInfoParent", "VictoryInfoParent", "RanksParent");
        Texts(stats, "DeathMessageText", "GameTimeText");
        Obj(stats, "CauseOfDeathAnimator", typeof(Image), typeof(Animator));
        Buttons(stats, "StatsCloseButton");
        // The close button gets a CloseButton component and a listener. The lambda reads
        // GameController.instance when clicked, not when the scene is built, and calls
        // HandleDisconnect(true) on it.
        Get<Button>("StatsCloseButton").gameObject.AddComponent<CloseButton>();
        Get<Button>("StatsCloseButton").onClick.AddListener(() => GameController.instance.HandleDisconnect(true));
        Buttons(canvas, "SpectateButton");
        // Likewise reads CameraFollow.instance at click time. SpectatingButtonText is made inside
        // the button's own object.
        Get<Button>("SpectateButton").onClick.AddListener(() => CameraFollow.instance.SpectateNewPlayer(true));
        Texts(Get<Button>("SpectateButton").gameObject, "SpectatingButtonText");
    }

    // Templates under the inactive "Prefabs" root: Instantiate wakes the copies.
    static void Prefabs(GameController gc)
    {
        GameObject prefabs = Root("Prefabs");
        // The free ships come first, then every catalog key whose value is ShipShape. This one
        // order lays out the ion trail children and both ionTrailPresets arrays, so index k in
        // each refers to the same ship type.
        string[] ships = FreeShips.Concat(Catalog().Where(i => i.Value == "ShipShape").Select(i => i.Key)).ToArray();

        GameObject bullet = Obj(prefabs, "bulletPrefab", typeof(SpriteRenderer), typeof(Rigidbody2D), typeof(CircleCollider2D), typeof(AudioSource), typeof(Animator), typeof(Bullet));
        Obj(bullet, "IonTrail", typeof(TrailRenderer));
        // The bullet template and the ship below take their layers from GameController.Layers.
        bullet.layer = (int)GameController.Layers.Bullets;
        // The nametag and health tag templates share one layout: text, a background with a plate,
        // an outline and two badge objects.
        foreach (string tag in new[] { "NametagPrefab", "HealthTagPrefab" })
        {
            GameObject nametag = Obj(prefabs, tag, typeof(Nametag));
            Obj(nametag, "myText", typeof(TextMeshPro));
            Obj(Obj(nametag, "myBackground"), "Plate", typeof(SpriteRenderer));
            Obj(nametag, "myOutline", typeof(SpriteRenderer));
            Obj(nametag, "myBadgeRewardKillsGameObject", typeof(SpriteRenderer));
            Obj(nametag, "myBadgeRewardWinsGameObject", typeof(SpriteRenderer));
        }

        GameObject ship = Obj(prefabs, "ShipObjectPrefab", typeof(Rigidbody2D), typeof(CircleCollider2D), typeof(AudioSource), typeof(Ship));
        ship.layer = (int)GameController.Layers.Players;
        // The ship's collider has radius 3.
        ship.GetComponent<CircleCollider2D>().radius = 3;
        Obj(ship, "MainShip", typeof(SpriteRenderer));
        Obj(ship, "thrustObj", typeof(AudioSource));
        Objs(ship, "NametagPosition", "HealthTagPosition", "shipTip", "BountyMarker", "LeftWing", "RightWing");
        Obj(ship, "mapMarker", typeof(SpriteRenderer));
        Obj(ship, "radarMarker", typeof(SpriteRenderer));
        Obj(ship, "ZoneFilter", typeof(SpriteRenderer));
        Obj(ship, "BoostAnimator", typeof(Animator));
        // The ship's own parts are unprefixed; the clone's parts carry the prefix Clone, for
        // example CloneionTrail followed by the key.
        ShipParts(ship, "", ships);
        GameObject clone = Obj(ship, "ClonedShip");
        ShipParts(clone, "Clone", ships);
        Ship s = ship.GetComponent<Ship>();
        s.ionTrailPresets = ships.Select(k => ship.transform.Find("ionTrail" + k).gameObject).ToArray();
        // Each Find below looks up a direct child of clone by the name ShipParts gave it with the
        // Clone prefix. If those names drift apart, Find returns null and reading gameObject
        // throws.
        s.ClonedShipInfo = new ShipGameObjectInfo
        {
            renderer = Obj(clone, "CloneRenderer", typeof(SpriteRenderer)).GetComponent<SpriteRenderer>(),
            shipTip = Obj(clone, "CloneTip"),
            LeftWing = Obj(clone, "CloneLeftWing").transform,
            RightWing = Obj(clone, "CloneRightWing").transform,
            ZoneFilter = Obj(clone, "CloneZoneFilter", typeof(SpriteRenderer)),
            BoostAnimator = Add<Animator>(clone, "CloneBoostAnimator"),
            ionTrailPresets = ships.Select(k => clone.transform.Find("CloneionTrail" + k).gameObject).ToArray(),
            ThrusterIonTrail = clone.transform.Find("CloneThrusterIonTrail").gameObject,
            myShieldObject = clone.transform.Find("ClonemyShieldObject").gameObject,
            ThrustAnim = clone.transform.Find("CloneThrustAnim").gameObject
        };
        // Field destroys whatever object these fields held, unless it is in built, and then stores
        // null.
        Field(s, "MyTarget", null);
        Field(s, "MyPreviousTarget", null);
        gc.ShipObjectPrefab = ship;

        // One asteroid template per AsteroidType name, in GetNames order, which is ascending
        // value. AsteroidPrefabs follows that order.
        GameObject[] asteroids = Enum.GetNames(typeof(SpaceObject.AsteroidType)).Select(t => Obj(prefabs, t, typeof(SpriteRenderer), typeof(Rigidbody2D), typeof(CircleCollider2D), typeof(AudioSource), typeof(Asteroid))).ToArray();
        gc.AsteroidPrefabs = asteroids;
        GameObject buff = Obj(prefabs, "BuffPrefab", typeof(SpriteRenderer), typeof(Rigidbody2D), typeof(CircleCollider2D), typeof(AudioSource), typeof(Buff));
        Obj(buff, "radarMarker", typeof(SpriteRenderer));
        GameObject crystal = Obj(prefabs, "HealthCrystalPrefab", typeof(SpriteRenderer), typeof(Rigidbody2D), typeof(CircleCollider2D), typeof(AudioSource), typeof(HealthCrystal));
        // GetComponent<Collider2D> finds the circle collider that each of these three has, and
        // marks it as a trigger.
        foreach (GameObject trigger in new[] { bullet, buff, crystal })
        {
            trigger.GetComponent<Collider2D>().isTrigger = true;
        }
        GameObject freighter = Obj(prefabs, "FreighterPrefab", typeof(SpriteRenderer), typeof(Rigidbody2D), typeof(BoxCollider2D), typeof(AudioSource), typeof(Freighter));
        freighter.GetComponent<Freighter>().ThrustAnims = new[] { Obj(freighter, "Thrust0", typeof(Animator)), Obj(freighter, "Thrust1", typeof(Animator)) };
        // The five effect templates share one component set.
        foreach (string death in new[] { "BulletHitPrefab", "ShipDeathPrefab", "SpawnPrefab", "AsteroidExplosionPrefab", "DeathSoundPrefab" })
        {
            Obj(prefabs, death, typeof(SpriteRenderer), typeof(Animator), typeof(AudioSource), typeof(DeathSound));
        }
        Obj(prefabs, "OneShotSoundPrefab", typeof(AudioSource), typeof(OneShotSound));
        Obj(Obj(prefabs, "KillfeedItemPrefab", typeof(KillfeedItem)), "myText", typeof(TextMeshProUGUI));
        Obj(prefabs, "StarPrefab", typeof(SpriteRenderer));
        Obj(prefabs, "SpawnTemplate");
        // MidgroundSpawner was made in Game before Prefabs runs; its list holds this single
        // template.
        Get<MidgroundSpawner>("MidgroundSpawner").MidgroundObjects = new[] { Obj(prefabs, "MidgroundAsset", typeof(SpriteRenderer)) };
        GameObject item = Obj(prefabs, "ItemPrefab", typeof(MatchStatsItem));
        Texts(item, "NameText", "KillsText", "RankText");
    }

    // A field set as the scene file holds it; the engine's blank child for it goes.
    static void Field(object owner, string name, object value)
    {
        // GetField on the runtime type does not return private fields declared on a base class, so
        // the direct base type is searched as well. A private field two levels up, or a wrong
        // name, leaves f null, and the next line throws.
        System.Reflection.FieldInfo f = owner.GetType().GetField(name, AllFields | System.Reflection.BindingFlags.FlattenHierarchy) ?? owner.GetType().BaseType.GetField(name, AllFields);
        // The current value counts as the blank when it is a GameObject, or a Component, in which
        // case its object is taken. Arrays and other values are left alone.
        GameObject blank = f.GetValue(owner) as GameObject ?? (f.GetValue(owner) as Component)?.gameObject;
        // Objects in built are kept, so pointing a field at something built here never destroys
        // it. Anything else is destroyed at once, before the new value is stored.
        if (blank != null && !built.Contains(blank))
        {
            UnityEngine.Object.DestroyImmediate(blank);
        }
        f.SetValue(owner, value);
    }

    // A ship's (or its clone's) ion trails, one per ship type, the thruster trail, shield and thruster animation.
    static void ShipParts(GameObject ship, string prefix, string[] shipTypes)
    {
        // One child per ship type, named by the prefix, ionTrail and the key, holding an IonTrail
        // and a Trail child with the TrailRenderer. Prefabs finds these children by the same
        // names, so both places must change together.
        foreach (string type in shipTypes)
        {
            Obj(Obj(ship, prefix + "ionTrail" + type, typeof(IonTrail)), "Trail", typeof(TrailRenderer));
        }
        Obj(Obj(ship, prefix + "ThrusterIonTrail"), "Trail", typeof(TrailRenderer));
        Obj(ship, prefix + "myShieldObject", typeof(SpriteRenderer));
        Obj(ship, prefix + "ThrustAnim", typeof(Animator));
    }
}
