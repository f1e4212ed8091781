// Stand-in for Unity's rendering types (Renderer, SpriteRenderer, MeshRenderer, TrailRenderer, Camera, Material,
// Texture, Texture2D, RenderTexture, Sprite, Gradient, GL): they hold the values set on them; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }

    public enum LineTextureMode { Stretch, Tile, DistributePerSegment, RepeatPerSegment }

    public class Texture : Object
    {
        public int width { get; internal set; }
        public int height { get; internal set; }
        public TextureWrapMode wrapMode { get; set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>
        /// Copies nothing in this stub, so the texture gets no pixels; Unity reads that area from
        /// the active render target into the texture.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY) { }

        public void Apply() { }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }

        /// <summary>
        /// The depth argument is ignored here; Unity gives the texture a depth buffer with that
        /// many bits.
        /// </summary>
        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        /// <summary>
        /// The pivot and pixelsPerUnit arguments are ignored here; Unity keeps them on the sprite
        /// and uses them for its bounds.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) =>
            new Sprite { texture = texture, rect = rect };
    }

    public class Material : Object
    {
        readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();

        internal Renderer owner;

        internal Material() { }

        public Material(Material source)
        {
            name = source.name;
            foreach (var pair in source.textures) textures[pair.Key] = pair.Value;
            foreach (var pair in source.colors) colors[pair.Key] = pair.Value;
            mainTextureOffset = source.mainTextureOffset;
        }

        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public Vector2 mainTextureOffset { get; set; }

        public void SetTexture(string name, Texture value) => textures[name] = value;
        public Texture GetTexture(string name) => textures.TryGetValue(name, out Texture t) ? t : null;
        public void SetColor(string name, Color value) => colors[name] = value;
        public Color GetColor(string name) => colors.TryGetValue(name, out Color c) ? c : Color.white;
    }

    public class Gradient
    {
    }

    public class Renderer : Component
    {
        Material[] mats;

        public bool enabled { get; set; } = true;
        public string sortingLayerName { get; set; } = "Default";
        public int sortingOrder { get; set; }

        // As in Unity, reading material(s) gives this renderer its own copies of the shared materials.
        public Material[] materials
        {
            get
            {
                if (mats == null || mats.Length == 0)
                {
                    var blank = new Material { name = GetType().Name + " material", owner = this };
                    blank.mainTexture = new Texture2D(1, 1) { name = blank.name };
                    mats = new[] { blank };
                }
                for (int i = 0; i < mats.Length; i++)
                {
                    if (mats[i] != null && mats[i].owner != this)
                    {
                        mats[i] = new Material(mats[i]) { owner = this, name = mats[i].name + " (Instance)" };
                    }
                }
                return (Material[])mats.Clone();
            }
            set
            {
                mats = (Material[])value?.Clone();
                foreach (Material m in mats ?? new Material[0])
                {
                    if (m != null && m.owner == null) m.owner = this;
                }
            }
        }

        public Material material
        {
            get => materials[0];
            set
            {
                Material[] m = materials;
                m[0] = value;
                materials = m;
            }
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public class MeshRenderer : Renderer
    {
    }

    public class TrailRenderer : Renderer
    {
        public bool emitting { get; set; } = true;
        public float time { get; set; } = 5f;
        public float startWidth { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Gradient colorGradient { get; set; } = new Gradient();
        public LineTextureMode textureMode { get; set; }

        public void Clear() { }
    }

    public class Camera : Behaviour
    {
        static readonly List<Camera> all = new List<Camera>();

        public float orthographicSize { get; set; } = 5f;
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        public RenderTexture targetTexture { get; set; }
        public int cullingMask { get; set; } = -1;

        public static Camera main
        {
            get
            {
                all.RemoveAll(c => c == null);
                return all.Find(c => c.enabled && c.gameObject.activeInHierarchy && c.gameObject.tag == "MainCamera");
            }
        }

        internal override void OnAdded()
        {
            base.OnAdded();
            if (!all.Contains(this)) all.Add(this);
        }

        internal override void OnRemoved()
        {
            base.OnRemoved();
            all.Remove(this);
        }

        /// <summary>
        /// Always maps as an orthographic camera here, scaling by orthographicSize and the viewport
        /// aspect; Unity uses the perspective projection when the camera is perspective.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float sw = targetTexture != null ? targetTexture.width : Screen.width;
            float sh = targetTexture != null ? targetTexture.height : Screen.height;
            float pw = sw * rect.width, ph = sh * rect.height;
            float vx = (position.x - sw * rect.x) / pw * 2f - 1f, vy = (position.y - sh * rect.y) / ph * 2f - 1f;
            var local = new Vector3(vx * orthographicSize * pw / ph, vy * orthographicSize, position.z);
            return transform.position + transform.rotation * local;
        }

        /// <summary>
        /// Draws nothing here; Unity renders the camera's view into its target.
        /// </summary>
        public void Render() { }
    }

    public static class GL
    {
        /// <summary>
        /// Clears nothing here; Unity clears the current render target.
        /// </summary>
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { }
    }
}
