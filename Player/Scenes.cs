// The start's scenes, as Unity would load them from the build: boot (0), menu (1) and game (2). Each builder makes
// the GameObjects with the project's components that the scripts expect, the objects they look up by name, the
// prefabs that carry project components and AssetLabeler's rows with blank art. No art, no layout.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static partial class Scenes
{
    /// <summary>
    /// Only a class's own fields are listed. Link climbs the base types itself, so each field is
    /// visited once under the class that declares it.
    /// </summary>
    const BindingFlags AllFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
    /// <summary>
    /// Components from this assembly count as project components in Load and Link.
    /// </summary>
    static readonly Assembly game = typeof(ControlCenter).Assembly;
    /// <summary>
    /// Every object made since the last Load. Get and Nearest search this list by name, and Load
    /// clears it.
    /// </summary>
    static readonly List<GameObject> built = new List<GameObject>();
    /// <summary>
    /// Top-level objects in creation order. Load activates them in this order and then clears the
    /// list.
    /// </summary>
    static readonly List<GameObject> roots = new List<GameObject>();

    // Free bodies and colours of the loadout, beside the catalog's; the cosmetic enums name the rest.
    static readonly string[] FreeShips = { "ShipStarter" };
    static readonly string[] FreeSkins = { "White", "Red", "Blue", "Green" };

    /// <summary>
    /// Scene 0 is the boot scene. The menu and game indexes come from UIHandler's constants, and
    /// each builder is handed to the engine for its index.
    /// </summary>
    public static void Register()
    {
        EngineHost.RegisterScene(0, "BootScene", Boot);
        EngineHost.RegisterScene(UIHandler.MenuSceneIndex, "MenuScene", Menu);
        EngineHost.RegisterScene(UIHandler.GameSceneIndex, "GameScene", Game);
    }

    static void Boot()
    {
        Common();
        Load();
    }

    // Objects the scripts keep across scenes (DontDestroyOnLoad): added to a scene only while none is alive.
    static void Common()
    {
        if (ControlCenter.instance == null)
        {
            GameObject cc = Root("ControlCenter", typeof(ControlCenter));
            GameObject errors = Obj(cc, "CanvaStartupErrors", typeof(Canvas), typeof(CanvasStartupErrors));
            Obj(errors, "TextStartupErrors", typeof(Text));
        }
        if (AssetLabeler.instance == null)
        {
            Labels(Root("AssetLabeler", typeof(AssetLabeler)).GetComponent<AssetLabeler>());
        }
        if (SteamScript.instance == null)
        {
            Root("SteamScript", typeof(SteamScript));
        }
        if (IngameDebugConsole.DebugLogManager.Instance == null)
        {
            Root("IngameDebugConsole", typeof(IngameDebugConsole.DebugLogManager));
        }
        // These two have no alive check, so every call of Common adds a new SoundsLibrary and
        // EventSystem.
        Root("SoundsLibrary", typeof(SoundsLibrary));
        Root("EventSystem", typeof(EventSystem));
    }

    // AssetLabeler's rows: blank art under every key the catalog and the cosmetic enums use.
    static void Labels(AssetLabeler labels)
    {
        // catalog lists the item ids whose class equals its argument, in seed order. Catalog ids
        // follow the free ones, so a seed with two "ShipShape" items gives three ship keys.
        string[] catalog(string itemClass) => Catalog().Where(i => i.Value == itemClass).Select(i => i.Key).ToArray();
        string[] ships = FreeShips.Concat(catalog("ShipShape")).ToArray();
        string[] skins = FreeSkins.Concat(catalog("Skin")).ToArray();
        labels.AllShipTypes = Rows(ships);
        // Shield and buffed-shield rows reuse the ship keys, one row per ship.
        labels.AllShieldSprites = Rows(ships);
        labels.AllShieldBuffedSprites = Rows(ships);
        labels.AllThrustIconSprites = Rows(Enum.GetNames(typeof(Ship.ThrustTypes)));
        labels.AllBoostIconSprites = Rows(Enum.GetNames(typeof(Ship.BoostTypes)));
        labels.AllIonTrailIconSprites = Rows(Enum.GetNames(typeof(Ship.IonTextures)));
        labels.AllShipExplosionSprites = Rows(Enum.GetNames(typeof(Ship.ExplosionTypes)));
        labels.AllBulletSprites = Rows(Enum.GetNames(typeof(Ship.BulletTypes)));
        labels.AllSkinIcons = Rows(skins);
        labels.AllShipTextures = skins.Select(k => new TextureLabelerClass { TextureLabelsKey = k, TextureLabelsAsset = Blank(k) }).ToArray();
        labels.AllIonTrailTextures = Enum.GetNames(typeof(Ship.IonTextures)).Select(k => new TextureLabelerClass { TextureLabelsKey = k, TextureLabelsAsset = Blank(k) }).ToArray();
        // The animated-texture array is empty rather than null.
        labels.AllAnimatedShipTextures = new Assets.Scripts.AnimatedShipTexture[0];
        // Every ship gets the same thruster offset of -0.5, in the shop and in the game. Shield
        // offsets keep the class's default values.
        labels.ShopShipThrusterLocations = ships.Select(k => new FloatLabelerClass { ShipTypeKey = k, ThrusterOffset = -0.5f }).ToArray();
        labels.GameShipThrusterLocations = ships.Select(k => new FloatLabelerClass { ShipTypeKey = k, ThrusterOffset = -0.5f }).ToArray();
        labels.GameShipShieldLocations = ships.Select(k => new ShieldOffsetLabelerClass { ShipTypeKey = k }).ToArray();
    }

    static SpriteLabelerClass[] Rows(string[] keys)
    {
        // Each row's sprite is a 1×1 rect from a 1×1 texture named after its key, pivot at zero.
        // AnimationExtra is an empty string, not null.
        return keys.Select(k => new SpriteLabelerClass { SpriteLabelsKey = k, SpriteLabelsAsset = Sprite.Create(Blank(k), new Rect(0, 0, 1, 1), Vector2.zero), AnimationExtra = "" }).ToArray();
    }

    static Texture2D Blank(string name)
    {
        return new Texture2D(1, 1) { name = name };
    }

    // Item id -> item class, from the stand-in backend's seed catalog.
    static List<KeyValuePair<string, string>> catalogItems;

    static List<KeyValuePair<string, string>> Catalog()
    {
        // seed.json is read only once, from the program's base directory, and the list is then
        // reused. A missing file throws on the first call.
        if (catalogItems == null)
        {
            string seed = System.IO.Path.Combine(AppContext.BaseDirectory, "seed.json");
            Newtonsoft.Json.Linq.JObject json = Newtonsoft.Json.Linq.JObject.Parse(System.IO.File.ReadAllText(seed));
            catalogItems = json["Catalog"].Select(i => new KeyValuePair<string, string>((string)i["ItemId"], (string)i["ItemClass"])).ToList();
        }
        return catalogItems;
    }

    static GameObject Root(string name, params Type[] components)
    {
        GameObject go = new GameObject(name);
        // Roots start inactive, so no component wakes while the scene is still being built. Load
        // activates them afterwards.
        go.SetActive(false);
        roots.Add(go);
        built.Add(go);
        foreach (Type t in components)
        {
            go.AddComponent(t);
        }
        return go;
    }

    static GameObject Obj(GameObject parent, string name, params Type[] components)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        // Children are recorded in built so they can be found, but they are not in roots; they
        // wake with their root.
        built.Add(go);
        foreach (Type t in components)
        {
            go.AddComponent(t);
        }
        return go;
    }

    static T Add<T>(GameObject parent, string name) where T : Component
    {
        return Obj(parent, name, typeof(T)).GetComponent<T>();
    }

    static T Get<T>(string name) where T : Component
    {
        // First throws when no built object has both the name and a T component. It only works
        // before Load clears built.
        return built.First(b => b.name == name && b.GetComponent<T>() != null).GetComponent<T>();
    }

    // As the scene file holds them: references to the scene's own objects, then every root woken in order.
    static void Load()
    {
        foreach (GameObject go in built.ToArray())
        {
            // Only project components are linked. Engine and UI components keep what they have.
            foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>().Where(m => m.GetType().Assembly == game))
            {
                Link(mb);
            }
        }
        // An input field without a TextMeshProUGUI below it gets a Text child and a Placeholder
        // child. These are made after linking, so Link never sees them.
        foreach (TMP_InputField field in roots.SelectMany(r => r.GetComponentsInChildren<TMP_InputField>(true)).ToArray())
        {
            if (field.GetComponentInChildren<TextMeshProUGUI>(true) == null)
            {
                Obj(field.gameObject, "Text", typeof(TextMeshProUGUI));
                Obj(field.gameObject, "Placeholder", typeof(TextMeshProUGUI), typeof(PlaceholderTextHandler));
            }
        }
        // The order is copied before both lists are cleared, so the next builder starts empty. The
        // first root built wakes first.
        GameObject[] order = roots.ToArray();
        roots.Clear();
        built.Clear();
        foreach (GameObject root in order)
        {
            // Null roots are skipped. The "Prefabs" root stays inactive, so nothing under it wakes
            // in the scene.
            if (root != null && root.name != "Prefabs")
            {
                root.SetActive(true);
            }
        }
    }

    // A field left to the engine's blank child is pointed at the scene's object named after it (or, for a
    // project component, the scene's one of that type); empty arrays of project components get those below;
    // missing art is blank.
    static void Link(MonoBehaviour mb)
    {
        // Climbs from the concrete class up to MonoBehaviour, taking each class's public fields
        // and its [SerializeField] fields.
        for (Type t = mb.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
        {
            foreach (FieldInfo f in t.GetFields(AllFields).Where(f => f.IsPublic || f.IsDefined(typeof(SerializeField))))
            {
                object value = f.GetValue(mb);
                Type type = f.FieldType;
                // A blank is an object the field already holds that this builder did not make.
                GameObject blank = value as GameObject ?? (value as Component)?.gameObject;
                if (blank != null && !built.Contains(blank))
                {
                    // The first choice is the built object named like the field that carries the
                    // field's type; for a GameObject field any object of that name will do. For
                    // example, a Text field named score takes the object "score" that has a Text.
                    // Project types fall back to any object with that component.
                    GameObject real = Nearest(mb, b => b.name == f.Name && (type == typeof(GameObject) || b.GetComponent(type) != null))
                        ?? (type.Assembly == game ? Nearest(mb, b => b.GetComponent(type) != null) : null);
                    if (real != null)
                    {
                        f.SetValue(mb, type == typeof(GameObject) ? real : (object)real.GetComponent(type));
                        // The replaced object is destroyed right away. When nothing matches, the
                        // blank stays in the field.
                        Object.DestroyImmediate(blank);
                    }
                }
                else if (type.IsArray && typeof(Component).IsAssignableFrom(type.GetElementType()) && ((Array)value)?.Length == 0)
                {
                    // Components of the element type found under mb, inactive ones included and mb
                    // itself excluded. They are copied into an array of the exact element type,
                    // since SetValue rejects a Component[].
                    Array found = mb.GetComponentsInChildren<Component>(true).Where(c => type.GetElementType().IsInstanceOfType(c) && c != mb).ToArray();
                    Array typed = Array.CreateInstance(type.GetElementType(), found.Length);
                    Array.Copy(found, typed, found.Length);
                    f.SetValue(mb, typed);
                }
                else if (value == null && (type == typeof(Sprite) || type == typeof(Texture2D) || type == typeof(AudioClip) || type == typeof(AnimationClip)))
                {
                    // A null art field gets a new asset named after the field.
                    f.SetValue(mb, Art(type, f.Name));
                }
                else if ((type == typeof(Sprite[]) || type == typeof(Texture2D[])) && ((Array)value)?.Length == 0)
                {
                    // An empty sprite or texture array gets eight entries, named after the field
                    // with 0 to 7 appended.
                    Array art = Array.CreateInstance(type.GetElementType(), 8);
                    for (int i = 0; i < art.Length; i++)
                    {
                        art.SetValue(Art(type.GetElementType(), f.Name + i), i);
                    }
                    f.SetValue(mb, art);
                }
            }
        }
    }

    // Below the component first, then anywhere in the scene.
    static GameObject Nearest(Component c, Func<GameObject, bool> match)
    {
        // Objects under c rank 0 and all others rank 1. OrderBy is stable, so creation order
        // decides between equal ranks. The result is null when nothing matches.
        return built.Where(match).OrderBy(b => Under(b.transform, c.transform) ? 0 : 1).FirstOrDefault();
    }

    static bool Under(Transform t, Transform parent)
    {
        // The walk starts at t itself, so an object counts as under its own transform.
        for (; t != null; t = t.parent)
        {
            if (t == parent)
            {
                return true;
            }
        }
        return false;
    }

    static Object Art(Type type, string name)
    {
        // A Sprite is a 1×1 sprite and a Texture2D a 1×1 texture. AudioClip and AnimationClip come
        // from their parameterless constructors.
        Object art = type == typeof(Sprite) ? Sprite.Create(Blank(name), new Rect(0, 0, 1, 1), Vector2.zero)
            : type == typeof(Texture2D) ? Blank(name)
            : (Object)Activator.CreateInstance(type);
        art.name = name;
        return art;
    }
}
