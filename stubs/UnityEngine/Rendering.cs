// Stand-in for UnityEngine's rendering types (Camera, renderers, materials, sprites, textures, particles, fonts), headless data holders.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public bool orthographic;
        public float orthographicSize = 5f;
        float _aspect = -1f;

        // Width over height; follows the screen unless set.
        public float aspect
        {
            get { return _aspect > 0 ? _aspect : (float)Screen.width / Screen.height; }
            set { _aspect = value; }
        }

        // The first enabled camera tagged "MainCamera" on an active object.
        public static Camera main
        {
            get
            {
                foreach (var c in FindObjectsOfType<Camera>())
                    if (c.enabled && c.CompareTag("MainCamera")) return c;
                return null;
            }
        }

        // Screen pixels (origin bottom left) to world, as an orthographic view of the whole screen
        // centred on the camera; z is the distance along the camera's forward axis.
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            // Maps every camera as orthographic whatever orthographic says, unlike Unity, which
            // projects through the view frustum of a perspective camera; WorldToScreenPoint below
            // inverts the same mapping.
            float h = orthographicSize, w = h * aspect;
            var local = new Vector3((p.x / Screen.width * 2f - 1f) * w, (p.y / Screen.height * 2f - 1f) * h, p.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            float h = orthographicSize, w = h * aspect;
            var local = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            return new Vector3((local.x / w + 1f) * 0.5f * Screen.width, (local.y / h + 1f) * 0.5f * Screen.height, local.z);
        }

    }

    public class Shader : Object
    {
        /// <summary>
        /// Always returns a new shader carrying the given name, unlike Unity, which returns null
        /// when no shader of that name exists.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        public Shader shader;
        public Color color = Color.white;
        [NonSerialized] internal Renderer owner;
        Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();
        Dictionary<string, Vector2> scales = new Dictionary<string, Vector2>();

        Material() { }
        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }
        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            color = source.color;
            textures = new Dictionary<string, Texture>(source.textures);
            offsets = new Dictionary<string, Vector2>(source.offsets);
            scales = new Dictionary<string, Vector2>(source.scales);
        }

        public Texture mainTexture
        {
            get => textures.TryGetValue("_MainTex", out var t) ? t : null;
            set => textures["_MainTex"] = value;
        }
        public Vector2 GetTextureOffset(string prop) => offsets.TryGetValue(prop, out var v) ? v : Vector2.zero;
        public void SetTextureOffset(string prop, Vector2 v) { offsets[prop] = v; }
        public void SetTextureScale(string prop, Vector2 v) { scales[prop] = v; }
    }

    // Renderers hold their materials; reading material/materials swaps in copies owned by the
    // renderer (once), which the shared* members then return too.
    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public string sortingLayerName = "Default";
        public int sortingOrder;
        Material[] _materials = { new Material((Shader)null) { name = "Default-Material" } };

        Material Own(int i)
        {
            var m = _materials[i];
            if (m != null && m.owner != this) _materials[i] = m = new Material(m) { name = m.name + " (Instance)", owner = this };
            return m;
        }

        public Material material
        {
            get { return _materials.Length > 0 ? Own(0) : null; }
            set { sharedMaterial = value; }
        }
        public Material[] materials
        {
            get { for (int i = 0; i < _materials.Length; i++) Own(i); return (Material[])_materials.Clone(); }
            set { sharedMaterials = value; }
        }
        public Material sharedMaterial
        {
            get { return _materials.Length > 0 ? _materials[0] : null; }
            set { if (_materials.Length == 0) _materials = new Material[1]; _materials[0] = value; }
        }
        public Material[] sharedMaterials
        {
            get { return (Material[])_materials.Clone(); }
            set { _materials = value == null ? new Material[0] : (Material[])value.Clone(); }
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class ParticleSystemRenderer : Renderer { }

    public class LineRenderer : Renderer
    {
        Vector3[] points = new Vector3[0];

        public int positionCount
        {
            get { return points.Length; }
            set { Array.Resize(ref points, Math.Max(0, value)); }
        }
        public void SetPosition(int index, Vector3 p) { points[index] = p; }
        public Vector3 GetPosition(int index) => points[index];
        // Copies as many points as the line has (extra array entries are ignored).
        public void SetPositions(Vector3[] ps) { Array.Copy(ps, points, Math.Min(ps.Length, points.Length)); }
    }

    public class Texture : Object
    {
        protected int w, h;
        public virtual int width => w;
        public virtual int height => h;
    }

    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

    // Pixels are not kept: the headless screen is blank, so every texture reads as black.
    public class Texture2D : Texture
    {
        public TextureFormat format;

        Texture2D() { }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            w = width; h = height; format = textureFormat;
        }

        /// <summary>
        /// Nothing is copied, unlike Unity, which reads the active render target into the texture,
        /// and Apply does no upload; so a screenshot taken this way still encodes as all black.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true) { }
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }

        // A valid PNG of the texture's size (8-bit RGB for RGB24, RGBA otherwise), all black.
        public byte[] EncodeToPNG()
        {
            bool rgb = format == TextureFormat.RGB24;
            int bpp = rgb ? 3 : 4;
            var raw = new byte[(w * bpp + 1) * h];
            byte[] packed;
            using (var ms = new MemoryStream())
            {
                using (var z = new ZLibStream(ms, CompressionLevel.Optimal, true)) z.Write(raw, 0, raw.Length);
                packed = ms.ToArray();
            }
            var png = new MemoryStream();
            png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
            var ihdr = new byte[13];
            Be(ihdr, 0, (uint)w);
            Be(ihdr, 4, (uint)h);
            ihdr[8] = 8;
            ihdr[9] = (byte)(rgb ? 2 : 6);
            Chunk(png, "IHDR", ihdr);
            Chunk(png, "IDAT", packed);
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void Be(byte[] b, int at, uint v)
        {
            b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v;
        }

        static void Chunk(Stream s, string type, byte[] data)
        {
            var head = new byte[8];
            Be(head, 0, (uint)data.Length);
            for (int i = 0; i < 4; i++) head[4 + i] = (byte)type[i];
            s.Write(head, 0, 8);
            s.Write(data, 0, data.Length);
            uint crc = 0xFFFFFFFF;
            for (int i = 4; i < 8 + data.Length; i++)
            {
                crc ^= i < 8 ? head[i] : data[i - 8];
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            var tail = new byte[4];
            Be(tail, 0, ~crc);
            s.Write(tail, 0, 4);
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect => rect;
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }

        // pivot is given normalised (0..1) and read back in pixels, as in Unity.
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) =>
            new Sprite
            {
                texture = texture,
                rect = rect,
                pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
                pixelsPerUnit = pixelsPerUnit
            };
    }

    public class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }
    }

    // A placeholder: "alive" for main.duration of scaled time after Play (or while looping); once
    // stopped, its particles live on for main.startLifetimeMultiplier. Deactivating clears it.
    public class ParticleSystem : Behaviour
    {
        float duration = 1f, lifetime = 0.5f;
        bool loop, playOnAwake = true;
        [NonSerialized] bool emitting;
        [NonSerialized] float aliveUntil = float.NegativeInfinity;

        public MainModule main => new MainModule(this);

        public struct MainModule
        {
            readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) { this.ps = ps; }
            public float duration { get => ps.duration; set => ps.duration = value; }
            public bool loop { get => ps.loop; set => ps.loop = value; }
            public bool playOnAwake { get => ps.playOnAwake; set => ps.playOnAwake = value; }
            public float startLifetimeMultiplier { get => ps.lifetime; set => ps.lifetime = value; }
        }

        void OnEnable() { if (playOnAwake) PlaySelf(); }
        void OnDisable() { emitting = false; aliveUntil = float.NegativeInfinity; }

        void PlaySelf()
        {
            if (isPlaying) return;
            emitting = true;
            aliveUntil = loop ? float.PositiveInfinity : Time.time + duration;
        }

        void StopSelf()
        {
            if (!emitting) return;
            emitting = false;
            aliveUntil = Math.Min(aliveUntil, Time.time + lifetime);
        }

        IEnumerable<ParticleSystem> Systems(bool withChildren) =>
            withChildren ? GetComponentsInChildren<ParticleSystem>() : new[] { this };

        public bool isPlaying => emitting && Time.time < aliveUntil;

        public void Play(bool withChildren = true)
        {
            foreach (var p in Systems(withChildren)) p.PlaySelf();
        }

        public void Stop(bool withChildren = true)
        {
            foreach (var p in Systems(withChildren)) p.StopSelf();
        }

        // Removes the particles; a system still emitting makes new ones.
        public void Clear(bool withChildren = true)
        {
            foreach (var p in Systems(withChildren))
                if (!p.isPlaying) p.aliveUntil = float.NegativeInfinity;
        }

        public bool IsAlive(bool withChildren = true)
        {
            foreach (var p in Systems(withChildren))
                if (Time.time < p.aliveUntil) return true;
            return false;
        }
    }
}
