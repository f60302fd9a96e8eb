// Stand-in for UnityEngine's Camera, Texture, Texture2D, Sprite, Material, Shader and WebCamTexture (nothing drawn).
using System;
using System.Collections.Generic;
using System.Collections.Immutable;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        /// <summary>The first active, enabled camera.</summary>
        public static Camera main
        {
            get
            {
                // Unity's Camera.main returns the first enabled camera tagged MainCamera; this
                // stub ignores tags and returns any enabled camera it finds.
                foreach (Object o in FindObjectsOfType(typeof(Camera)))
                    if (((Camera)o).enabled) return (Camera)o;
                return null;
            }
        }

        public DepthTextureMode depthTextureMode { get; set; }
        public float farClipPlane { get; set; } = 1000f;
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public int cullingMask { get; set; } = -1;

        /// <summary>
        /// This is always the whole screen here, where Unity scales it by the camera's viewport
        /// rect.
        /// </summary>
        public Rect pixelRect { get { return new Rect(0f, 0f, Screen.width, Screen.height); } }

        // Every camera maps as an orthographic one: the screen spans orthographicSize above and below
        // the camera's position, and z is the distance along the camera's forward axis.
        float HalfHeight { get { return orthographicSize; } }

        float HalfWidth
        {
            get
            {
                Rect r = pixelRect;
                return r.height == 0f ? 0f : orthographicSize * r.width / r.height;
            }
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            Rect r = pixelRect;
            return new Vector3((position.x - r.x) / r.width, (position.y - r.y) / r.height, position.z);
        }

        /// <summary>
        /// fieldOfView and orthographic are ignored here, where Unity projects a perspective camera
        /// through its field of view.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Vector3 v = ScreenToViewportPoint(position);
            var local = new Vector3((v.x * 2f - 1f) * HalfWidth, (v.y * 2f - 1f) * HalfHeight, v.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Quaternion q = transform.rotation;
            Vector3 local = new Quaternion(-q.x, -q.y, -q.z, q.w) * (position - transform.position);
            float w = HalfWidth, h = HalfHeight;
            return new Vector3(w == 0f ? 0.5f : (local.x / w + 1f) / 2f, h == 0f ? 0.5f : (local.y / h + 1f) / 2f, local.z);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 origin = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            return new Ray(origin, transform.rotation * Vector3.forward);
        }
    }

    public class Texture : Object
    {
        public int width { get; internal set; }
        public int height { get; internal set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }

    public class Texture2D : Texture
    {
        Color[] pixels;
        internal byte[] imageData;
        internal TextureFormat format;
        internal bool mipmap;

        internal Texture2D() : this(2, 2) { }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            this.width = width;
            this.height = height;
            this.format = format;
            this.mipmap = mipmap;
        }

        /// <summary>
        /// Apply and Compress do nothing here; Unity uploads the pixels to the GPU, and Compress
        /// changes the texture's format.
        /// </summary>
        public void Apply() { }

        public void Compress(bool highQuality) { }

        public void SetPixels(Color[] colors)
        {
            if (colors == null || colors.Length != width * height)
            {
                Debug.LogError("SetPixels called with invalid number of pixels in the array");
                return;
            }
            pixels = (Color[])colors.Clone();
        }

        public Color[] GetPixels()
        {
            return pixels != null ? (Color[])pixels.Clone() : new Color[width * height];
        }

        public byte[] EncodeToPNG()
        {
            return ImageCodec.EncodePng(width, height, pixels);
        }

        /// <summary>Takes the size of a PNG or JPEG, and a PNG's pixels; other data is refused.</summary>
        public bool LoadImage(byte[] data)
        {
            if (ImageCodec.DecodePng(data, out int w, out int h, out Color[] decoded))
            {
                format = TextureFormat.ARGB32;
            }
            else if (ImageCodec.ReadJpegSize(data, out w, out h))
            {
                // A JPEG's pixels are not decoded, so GetPixels then gives width times height
                // default colors, where Unity decodes them.
                format = TextureFormat.RGB24;
                decoded = null;
            }
            else
            {
                return false;
            }
            width = w;
            height = h;
            pixels = decoded;
            imageData = data;
            return true;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; internal set; }
        public Rect rect { get; internal set; }

        internal Sprite() { }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            // The pivot argument is dropped, where Unity keeps it as the sprite's pivot.
            return new Sprite { texture = texture, rect = rect, name = texture != null ? texture.name : null };
        }
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
        static readonly Dictionary<string, int> propertyIds = new Dictionary<string, int>();

        internal Shader() { }

        public static Shader Find(string name)
        {
            lock (shaders)
            {
                // Any name, even an unknown one, gives a shader that is made once and then reused;
                // Unity returns null for a shader it cannot find.
                if (!shaders.TryGetValue(name ?? "", out Shader s))
                {
                    s = new Shader { name = name };
                    shaders[name ?? ""] = s;
                }
                return s;
            }
        }

        public static int PropertyToID(string name)
        {
            lock (propertyIds)
            {
                if (!propertyIds.TryGetValue(name ?? "", out int id))
                {
                    // IDs are counted from 1 in the order names are first asked for, so they
                    // differ from Unity's own IDs.
                    id = propertyIds.Count + 1;
                    propertyIds[name ?? ""] = id;
                }
                return id;
            }
        }

        internal static string PropertyName(int id)
        {
            lock (propertyIds)
            {
                foreach (var pair in propertyIds)
                    if (pair.Value == id) return pair.Key;
                return "#" + id;
            }
        }
    }

    public class Material : Object
    {
        // Immutable, so that a copy made by Instantiate keeps its own values.
        ImmutableDictionary<string, object> values = ImmutableDictionary<string, object>.Empty;

        internal Material() : this(Shader.Find("Standard")) { }

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader != null ? shader.name : "";
        }

        public Material(Material source)
        {
            shader = source.shader;
            values = source.values;
            name = source.name;
        }

        public Shader shader { get; set; }

        public Texture mainTexture
        {
            get { return GetTexture("_MainTex"); }
            set { SetTexture("_MainTex", value); }
        }

        T Get<T>(string kind, string name)
        {
            return values.TryGetValue(kind + name, out object v) && v is T t ? t : default(T);
        }

        void Set(string kind, string name, object value)
        {
            values = values.SetItem(kind + name, value);
        }

        /// <summary>A stand-in shader is taken to declare every property it is asked about.</summary>
        public bool HasProperty(string name)
        {
            if (shader != null) return true;
            foreach (string kind in new[] { "f:", "v:", "t:", "o:", "s:" })
                if (values.ContainsKey(kind + name)) return true;
            return false;
        }

        public void SetColor(string name, Color value) { Set("v:", name, (Vector4)value); }

        public Color GetColor(string name) { return Get<Vector4>("v:", name); }

        public void SetVector(string name, Vector4 value) { Set("v:", name, value); }

        public void SetVector(int nameID, Vector4 value) { SetVector(Shader.PropertyName(nameID), value); }

        public Vector4 GetVector(string name) { return Get<Vector4>("v:", name); }

        public void SetFloat(string name, float value) { Set("f:", name, value); }

        public float GetFloat(string name) { return Get<float>("f:", name); }

        public void SetInt(string name, int value) { Set("f:", name, (float)value); }

        public int GetInt(string name) { return (int)Get<float>("f:", name); }

        public void SetTexture(string name, Texture value) { Set("t:", name, value); }

        public Texture GetTexture(string name)
        {
            Texture t = Get<Texture>("t:", name);
            return t ? t : null;
        }

        public void SetTextureOffset(string name, Vector2 value) { Set("o:", name, value); }

        public Vector2 GetTextureOffset(string name) { return Get<Vector2>("o:", name); }

        public void SetTextureScale(string name, Vector2 value) { Set("s:", name, value); }

        public Vector2 GetTextureScale(string name)
        {
            return values.TryGetValue("s:" + name, out object v) ? (Vector2)v : Vector2.one;
        }
    }

    public struct WebCamDevice
    {
        public string name { get; internal set; }
        public bool isFrontFacing { get; internal set; }
    }

    /// <summary>There is no camera: no devices, and a playing texture shows blank pixels.</summary>
    public class WebCamTexture : Texture
    {
        public static WebCamDevice[] devices { get { return new WebCamDevice[0]; } }

        public WebCamTexture() : this("") { }

        public WebCamTexture(string deviceName)
        {
            name = deviceName;
            width = 16;
            height = 16;
        }

        public bool isPlaying { get; private set; }

        public float requestedFPS { get; set; }

        public void Play() { isPlaying = true; }

        public void Stop() { isPlaying = false; }

        public Color[] GetPixels() { return new Color[width * height]; }

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight) { return new Color[blockWidth * blockHeight]; }
    }
}
