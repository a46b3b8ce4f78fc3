// Stand-in for Unity's UnityEngine.Material, Shader and MaterialPropertyBlock (not the engine): hold the properties set on them.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        private static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        private static readonly Dictionary<string, Shader> byName = new Dictionary<string, Shader>();

        /// <summary>A stable id for a property name: the same name always gives the same id.</summary>
        public static int PropertyToID(string name)
        {
            lock (ids)
            {
                if (!ids.TryGetValue(name, out int id))
                {
                    id = ids.Count + 1;
                    ids[name] = id;
                }
                return id;
            }
        }

        /// <summary>The shader of that name; no shader files are here, so each name stands for one shader.</summary>
        public static Shader Find(string name)
        {
            lock (byName)
            {
                // Any name gives a shader here, made on the first request and reused after that,
                // while Unity's Find returns null for a shader it cannot find.
                if (!byName.TryGetValue(name, out Shader shader))
                {
                    shader = new Shader { name = name };
                    byName[name] = shader;
                }
                return shader;
            }
        }
    }

    /// <summary>Property values keyed by Shader.PropertyToID; a Material keeps its own in one too.</summary>
    public class MaterialPropertyBlock
    {
        internal Dictionary<int, object> values = new Dictionary<int, object>();

        public bool isEmpty => values.Count == 0;

        public void Clear() => values.Clear();

        public void SetBuffer(int nameID, ComputeBuffer value) => values[nameID] = value;
        public void SetBuffer(string name, ComputeBuffer value) => SetBuffer(Shader.PropertyToID(name), value);

        internal T Get<T>(int id) => values.TryGetValue(id, out object v) && v is T t ? t : default;

        public void SetFloat(int nameID, float value) => values[nameID] = value;
        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
        public void SetInt(int nameID, int value) => values[nameID] = (float)value;
        public void SetInt(string name, int value) => SetInt(Shader.PropertyToID(name), value);
        public void SetColor(int nameID, Color value) => values[nameID] = value;
        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
        public void SetVector(int nameID, Vector4 value) => values[nameID] = value;
        public void SetVector(string name, Vector4 value) => SetVector(Shader.PropertyToID(name), value);
        public void SetTexture(int nameID, Texture value) => values[nameID] = value;
        public void SetTexture(string name, Texture value) => SetTexture(Shader.PropertyToID(name), value);

        public float GetFloat(int nameID) => Get<float>(nameID);
        public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));
        public int GetInt(int nameID) => (int)GetFloat(nameID);
        public int GetInt(string name) => GetInt(Shader.PropertyToID(name));
        public Color GetColor(int nameID) => Get<Color>(nameID);
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
        public Vector4 GetVector(int nameID) => Get<Vector4>(nameID);
        public Vector4 GetVector(string name) => GetVector(Shader.PropertyToID(name));
        public Texture GetTexture(int nameID) => Get<Texture>(nameID);
        public Texture GetTexture(string name) => GetTexture(Shader.PropertyToID(name));
    }

    public class Material : Object
    {
        private static readonly int MainTex = Shader.PropertyToID("_MainTex");
        private static readonly int ColorId = Shader.PropertyToID("_Color");

        private readonly MaterialPropertyBlock properties = new MaterialPropertyBlock();
        private readonly Dictionary<int, Vector2> textureOffsets = new Dictionary<int, Vector2>();
        private readonly Dictionary<int, Vector2> textureScales = new Dictionary<int, Vector2>();
        private readonly HashSet<string> keywords = new HashSet<string>();
        private readonly Dictionary<string, string> tags = new Dictionary<string, string>();
        private int customRenderQueue = -1;

        public Shader shader { get; set; }
        public bool enableInstancing { get; set; }

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        /// <summary>A copy of every property, keyword and setting of <paramref name="source"/>.</summary>
        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            enableInstancing = source.enableInstancing;
            customRenderQueue = source.customRenderQueue;
            properties.values = new Dictionary<int, object>(source.properties.values);
            textureOffsets = new Dictionary<int, Vector2>(source.textureOffsets);
            textureScales = new Dictionary<int, Vector2>(source.textureScales);
            keywords = new HashSet<string>(source.keywords);
            tags = new Dictionary<string, string>(source.tags);
        }

        /// <summary>Unset, the queue is the shader's: 2000, opaque geometry.</summary>
        public int renderQueue { get => customRenderQueue >= 0 ? customRenderQueue : 2000; set => customRenderQueue = value; }

        public Color color { get => GetColor(ColorId); set => SetColor(ColorId, value); }
        public Texture mainTexture { get => GetTexture(MainTex); set => SetTexture(MainTex, value); }
        public Vector2 mainTextureOffset { get => GetTextureOffset(MainTex); set => SetTextureOffset(MainTex, value); }
        public Vector2 mainTextureScale { get => GetTextureScale(MainTex); set => SetTextureScale(MainTex, value); }

        /// <summary>
        /// This is true only once a value has been set on the material, while Unity also answers
        /// true for every property the shader declares.
        /// </summary>
        public bool HasProperty(int nameID) => properties.values.ContainsKey(nameID);
        public bool HasProperty(string name) => HasProperty(Shader.PropertyToID(name));

        public void SetFloat(int nameID, float value) => properties.SetFloat(nameID, value);
        public void SetFloat(string name, float value) => properties.SetFloat(name, value);
        public void SetInt(int nameID, int value) => properties.SetInt(nameID, value);
        public void SetInt(string name, int value) => properties.SetInt(name, value);
        public void SetColor(int nameID, Color value) => properties.SetColor(nameID, value);
        public void SetColor(string name, Color value) => properties.SetColor(name, value);
        public void SetVector(int nameID, Vector4 value) => properties.SetVector(nameID, value);
        public void SetVector(string name, Vector4 value) => properties.SetVector(name, value);
        public void SetTexture(int nameID, Texture value) => properties.SetTexture(nameID, value);
        public void SetTexture(string name, Texture value) => properties.SetTexture(name, value);

        /// <summary>
        /// Properties that were never set read as zero, clear black or null here, while Unity
        /// returns the default value the shader declares.
        /// </summary>
        public float GetFloat(int nameID) => properties.GetFloat(nameID);
        public float GetFloat(string name) => properties.GetFloat(name);
        public int GetInt(int nameID) => properties.GetInt(nameID);
        public int GetInt(string name) => properties.GetInt(name);
        public Color GetColor(int nameID) => properties.GetColor(nameID);
        public Color GetColor(string name) => properties.GetColor(name);
        public Vector4 GetVector(int nameID) => properties.GetVector(nameID);
        public Vector4 GetVector(string name) => properties.GetVector(name);
        public Texture GetTexture(int nameID) => properties.GetTexture(nameID);
        public Texture GetTexture(string name) => properties.GetTexture(name);

        public void SetTextureOffset(int nameID, Vector2 value) => textureOffsets[nameID] = value;
        public void SetTextureOffset(string name, Vector2 value) => SetTextureOffset(Shader.PropertyToID(name), value);
        public Vector2 GetTextureOffset(int nameID) => textureOffsets.TryGetValue(nameID, out Vector2 v) ? v : Vector2.zero;
        public Vector2 GetTextureOffset(string name) => GetTextureOffset(Shader.PropertyToID(name));
        public void SetTextureScale(int nameID, Vector2 value) => textureScales[nameID] = value;
        public void SetTextureScale(string name, Vector2 value) => SetTextureScale(Shader.PropertyToID(name), value);
        public Vector2 GetTextureScale(int nameID) => textureScales.TryGetValue(nameID, out Vector2 v) ? v : Vector2.one;
        public Vector2 GetTextureScale(string name) => GetTextureScale(Shader.PropertyToID(name));

        public void EnableKeyword(string keyword) => keywords.Add(keyword);
        public void DisableKeyword(string keyword) => keywords.Remove(keyword);
        public bool IsKeywordEnabled(string keyword) => keywords.Contains(keyword);

        public void SetOverrideTag(string tag, string val) => tags[tag] = val;
        /// <summary>
        /// searchFallbacks is ignored, and only tags set through SetOverrideTag are found, while
        /// Unity also returns the tags the shader itself declares.
        /// </summary>
        public string GetTag(string tag, bool searchFallbacks, string defaultValue = "") =>
            tags.TryGetValue(tag, out string v) ? v : defaultValue;
    }
}
