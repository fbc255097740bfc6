// Stand-in for Unity's UnityEngine.Material and Shader: property values stored by id, keywords kept; nothing is compiled or drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();
        private static readonly List<string> s_Names = new List<string>();
        private static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();
        private static readonly Dictionary<int, object> s_Globals = new Dictionary<int, object>();
        private static readonly HashSet<string> s_GlobalKeywords = new HashSet<string>();

        /// <summary>Public here so hosts can make one; prefer Shader.Find.</summary>
        public Shader()
        {
        }

        public bool isSupported => true;

        public int maximumLOD { get; set; } = -1;

        public static int globalMaximumLOD { get; set; } = -1;

        public int renderQueue { get; set; } = 2000;

        public int passCount => 1;

        /// <summary>A shader object for any name (the stand-in has every shader); the same object for the same name.</summary>
        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            Shader shader;
            if (!s_Shaders.TryGetValue(name, out shader) || !shader)
            {
                shader = new Shader { name = name };
                s_Shaders[name] = shader;
            }
            return shader;
        }

        public static int PropertyToID(string name)
        {
            if (name == null)
            {
                name = "";
            }
            int id;
            if (!s_Ids.TryGetValue(name, out id))
            {
                id = s_Names.Count + 1;
                s_Ids[name] = id;
                s_Names.Add(name);
            }
            return id;
        }

        internal static string IdToName(int id)
        {
            return id >= 1 && id <= s_Names.Count ? s_Names[id - 1] : null;
        }

        public int FindPropertyIndex(string propertyName)
        {
            return PropertyToID(propertyName);
        }

        public static void EnableKeyword(string keyword)
        {
            s_GlobalKeywords.Add(keyword);
        }

        public static void DisableKeyword(string keyword)
        {
            s_GlobalKeywords.Remove(keyword);
        }

        public static bool IsKeywordEnabled(string keyword)
        {
            return s_GlobalKeywords.Contains(keyword);
        }

        public static void SetGlobalFloat(string name, float value) { s_Globals[PropertyToID(name)] = value; }
        public static void SetGlobalFloat(int nameID, float value) { s_Globals[nameID] = value; }
        public static void SetGlobalInt(string name, int value) { s_Globals[PropertyToID(name)] = (float)value; }
        public static void SetGlobalInt(int nameID, int value) { s_Globals[nameID] = (float)value; }
        public static void SetGlobalColor(string name, Color value) { s_Globals[PropertyToID(name)] = value; }
        public static void SetGlobalColor(int nameID, Color value) { s_Globals[nameID] = value; }
        public static void SetGlobalVector(string name, Vector4 value) { s_Globals[PropertyToID(name)] = value; }
        public static void SetGlobalVector(int nameID, Vector4 value) { s_Globals[nameID] = value; }
        public static void SetGlobalTexture(string name, Texture value) { s_Globals[PropertyToID(name)] = value; }
        public static void SetGlobalTexture(int nameID, Texture value) { s_Globals[nameID] = value; }
        public static void SetGlobalMatrix(string name, Matrix4x4 value) { s_Globals[PropertyToID(name)] = value; }
        public static void SetGlobalMatrix(int nameID, Matrix4x4 value) { s_Globals[nameID] = value; }

        public static float GetGlobalFloat(string name) { return GetGlobalFloat(PropertyToID(name)); }
        public static float GetGlobalFloat(int nameID) { return s_Globals.TryGetValue(nameID, out object v) && v is float f ? f : 0f; }
        public static int GetGlobalInt(string name) { return (int)GetGlobalFloat(name); }
        public static int GetGlobalInt(int nameID) { return (int)GetGlobalFloat(nameID); }
        public static Color GetGlobalColor(string name) { return GetGlobalColor(PropertyToID(name)); }
        public static Color GetGlobalColor(int nameID) { return s_Globals.TryGetValue(nameID, out object v) && v is Color c ? c : new Color(0f, 0f, 0f, 0f); }
        public static Vector4 GetGlobalVector(string name) { return GetGlobalVector(PropertyToID(name)); }
        public static Vector4 GetGlobalVector(int nameID) { return s_Globals.TryGetValue(nameID, out object v) && v is Vector4 c ? c : Vector4.zero; }
        public static Texture GetGlobalTexture(string name) { return GetGlobalTexture(PropertyToID(name)); }
        public static Texture GetGlobalTexture(int nameID) { return s_Globals.TryGetValue(nameID, out object v) ? v as Texture : null; }

        public static void WarmupAllShaders()
        {
        }

        internal static void ResetState()
        {
            s_Shaders.Clear();
            s_Globals.Clear();
            s_GlobalKeywords.Clear();
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<int, object> m_Values = new Dictionary<int, object>();
        private readonly Dictionary<int, Vector2> m_TexOffsets = new Dictionary<int, Vector2>();
        private readonly Dictionary<int, Vector2> m_TexScales = new Dictionary<int, Vector2>();
        private readonly List<string> m_Keywords = new List<string>();
        private Shader m_Shader;
        private int m_RenderQueue = -1;

        /// <summary>Public here so hosts can make one (no shader).</summary>
        public Material()
        {
        }

        public Material(Shader shader)
        {
            m_Shader = shader;
            name = "";
        }

        public Material(Material source)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }
            m_Shader = source.m_Shader;
            name = source.name;
            CopyPropertiesFromMaterial(source);
            m_RenderQueue = source.m_RenderQueue;
        }

        public Shader shader
        {
            get { return m_Shader; }
            set { m_Shader = value; }
        }

        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        public Texture mainTexture
        {
            get { return GetTexture("_MainTex"); }
            set { SetTexture("_MainTex", value); }
        }

        public Vector2 mainTextureOffset
        {
            get { return GetTextureOffset("_MainTex"); }
            set { SetTextureOffset("_MainTex", value); }
        }

        public Vector2 mainTextureScale
        {
            get { return GetTextureScale("_MainTex"); }
            set { SetTextureScale("_MainTex", value); }
        }

        public int renderQueue
        {
            get { return m_RenderQueue >= 0 ? m_RenderQueue : (m_Shader != null ? m_Shader.renderQueue : 2000); }
            set { m_RenderQueue = value; }
        }

        public int passCount => 1;

        public bool enableInstancing { get; set; }

        public bool doubleSidedGI { get; set; }

        public MaterialGlobalIlluminationFlags globalIlluminationFlags { get; set; }

        public string[] shaderKeywords
        {
            get { return m_Keywords.ToArray(); }
            set
            {
                m_Keywords.Clear();
                if (value != null)
                {
                    m_Keywords.AddRange(value);
                }
            }
        }

        /// <summary>True: the stand-in shaders have every property.</summary>
        public bool HasProperty(string name) { return true; }
        public bool HasProperty(int nameID) { return true; }
        public bool HasFloat(string name) { return true; }
        public bool HasFloat(int nameID) { return true; }
        public bool HasInt(string name) { return true; }
        public bool HasInt(int nameID) { return true; }
        public bool HasInteger(string name) { return true; }
        public bool HasInteger(int nameID) { return true; }
        public bool HasColor(string name) { return true; }
        public bool HasColor(int nameID) { return true; }
        public bool HasVector(string name) { return true; }
        public bool HasVector(int nameID) { return true; }
        public bool HasTexture(string name) { return true; }
        public bool HasTexture(int nameID) { return true; }
        public bool HasMatrix(string name) { return true; }
        public bool HasMatrix(int nameID) { return true; }

        public void SetFloat(string name, float value) { m_Values[Shader.PropertyToID(name)] = value; }
        public void SetFloat(int nameID, float value) { m_Values[nameID] = value; }
        public void SetInt(string name, int value) { m_Values[Shader.PropertyToID(name)] = (float)value; }
        public void SetInt(int nameID, int value) { m_Values[nameID] = (float)value; }
        public void SetInteger(string name, int value) { m_Values[Shader.PropertyToID(name)] = value; }
        public void SetInteger(int nameID, int value) { m_Values[nameID] = value; }
        public void SetColor(string name, Color value) { m_Values[Shader.PropertyToID(name)] = value; }
        public void SetColor(int nameID, Color value) { m_Values[nameID] = value; }
        public void SetVector(string name, Vector4 value) { m_Values[Shader.PropertyToID(name)] = value; }
        public void SetVector(int nameID, Vector4 value) { m_Values[nameID] = value; }
        public void SetTexture(string name, Texture value) { m_Values[Shader.PropertyToID(name)] = value; }
        public void SetTexture(int nameID, Texture value) { m_Values[nameID] = value; }
        public void SetMatrix(string name, Matrix4x4 value) { m_Values[Shader.PropertyToID(name)] = value; }
        public void SetMatrix(int nameID, Matrix4x4 value) { m_Values[nameID] = value; }
        public void SetFloatArray(string name, float[] values) { m_Values[Shader.PropertyToID(name)] = values; }
        public void SetFloatArray(int nameID, float[] values) { m_Values[nameID] = values; }
        public void SetColorArray(string name, Color[] values) { m_Values[Shader.PropertyToID(name)] = values; }
        public void SetColorArray(int nameID, Color[] values) { m_Values[nameID] = values; }
        public void SetVectorArray(string name, Vector4[] values) { m_Values[Shader.PropertyToID(name)] = values; }
        public void SetVectorArray(int nameID, Vector4[] values) { m_Values[nameID] = values; }

        public float GetFloat(string name) { return GetFloat(Shader.PropertyToID(name)); }

        public float GetFloat(int nameID)
        {
            object v;
            if (m_Values.TryGetValue(nameID, out v))
            {
                if (v is float f)
                {
                    return f;
                }
                if (v is int i)
                {
                    return i;
                }
            }
            return 0f;
        }

        public int GetInt(string name) { return (int)GetFloat(name); }
        public int GetInt(int nameID) { return (int)GetFloat(nameID); }
        public int GetInteger(string name) { return (int)GetFloat(name); }
        public int GetInteger(int nameID) { return (int)GetFloat(nameID); }

        public Color GetColor(string name) { return GetColor(Shader.PropertyToID(name)); }

        public Color GetColor(int nameID)
        {
            object v;
            if (m_Values.TryGetValue(nameID, out v))
            {
                if (v is Color c)
                {
                    return c;
                }
                if (v is Vector4 q)
                {
                    return new Color(q.x, q.y, q.z, q.w);
                }
            }
            return new Color(1f, 1f, 1f, 1f);
        }

        public Vector4 GetVector(string name) { return GetVector(Shader.PropertyToID(name)); }

        public Vector4 GetVector(int nameID)
        {
            object v;
            if (m_Values.TryGetValue(nameID, out v))
            {
                if (v is Vector4 q)
                {
                    return q;
                }
                if (v is Color c)
                {
                    return new Vector4(c.r, c.g, c.b, c.a);
                }
            }
            return Vector4.zero;
        }

        public Texture GetTexture(string name) { return GetTexture(Shader.PropertyToID(name)); }

        public Texture GetTexture(int nameID)
        {
            object v;
            return m_Values.TryGetValue(nameID, out v) ? v as Texture : null;
        }

        public Matrix4x4 GetMatrix(string name) { return GetMatrix(Shader.PropertyToID(name)); }

        public Matrix4x4 GetMatrix(int nameID)
        {
            object v;
            return m_Values.TryGetValue(nameID, out v) && v is Matrix4x4 m ? m : Matrix4x4.identity;
        }

        public void SetTextureOffset(string name, Vector2 value) { m_TexOffsets[Shader.PropertyToID(name)] = value; }
        public void SetTextureOffset(int nameID, Vector2 value) { m_TexOffsets[nameID] = value; }
        public void SetTextureScale(string name, Vector2 value) { m_TexScales[Shader.PropertyToID(name)] = value; }
        public void SetTextureScale(int nameID, Vector2 value) { m_TexScales[nameID] = value; }
        public Vector2 GetTextureOffset(string name) { return GetTextureOffset(Shader.PropertyToID(name)); }
        public Vector2 GetTextureOffset(int nameID) { return m_TexOffsets.TryGetValue(nameID, out Vector2 v) ? v : Vector2.zero; }
        public Vector2 GetTextureScale(string name) { return GetTextureScale(Shader.PropertyToID(name)); }
        public Vector2 GetTextureScale(int nameID) { return m_TexScales.TryGetValue(nameID, out Vector2 v) ? v : Vector2.one; }

        public void EnableKeyword(string keyword)
        {
            if (!m_Keywords.Contains(keyword))
            {
                m_Keywords.Add(keyword);
            }
        }

        public void DisableKeyword(string keyword)
        {
            m_Keywords.Remove(keyword);
        }

        public bool IsKeywordEnabled(string keyword)
        {
            return m_Keywords.Contains(keyword);
        }

        public bool SetPass(int pass)
        {
            return true;
        }

        public string GetPassName(int pass)
        {
            return "";
        }

        public int FindPass(string passName)
        {
            return -1;
        }

        public string GetTag(string tag, bool searchFallbacks)
        {
            return "";
        }

        public string GetTag(string tag, bool searchFallbacks, string defaultValue)
        {
            return defaultValue;
        }

        public void SetOverrideTag(string tag, string val)
        {
        }

        public void SetShaderPassEnabled(string passName, bool enabled)
        {
        }

        public void CopyPropertiesFromMaterial(Material mat)
        {
            if (mat == null)
            {
                throw new ArgumentNullException(nameof(mat));
            }
            foreach (KeyValuePair<int, object> kv in mat.m_Values)
            {
                m_Values[kv.Key] = kv.Value;
            }
            foreach (KeyValuePair<int, Vector2> kv in mat.m_TexOffsets)
            {
                m_TexOffsets[kv.Key] = kv.Value;
            }
            foreach (KeyValuePair<int, Vector2> kv in mat.m_TexScales)
            {
                m_TexScales[kv.Key] = kv.Value;
            }
            m_Keywords.Clear();
            m_Keywords.AddRange(mat.m_Keywords);
        }

        public void Lerp(Material start, Material end, float t)
        {
            CopyPropertiesFromMaterial(t < 0.5f ? start : end);
        }

        public string[] GetTexturePropertyNames()
        {
            List<string> names = new List<string>();
            foreach (KeyValuePair<int, object> kv in m_Values)
            {
                if (kv.Value is Texture)
                {
                    names.Add(Shader.IdToName(kv.Key));
                }
            }
            return names.ToArray();
        }
    }

    [Flags]
    public enum MaterialGlobalIlluminationFlags
    {
        None = 0,
        RealtimeEmissive = 1,
        BakedEmissive = 2,
        EmissiveIsBlack = 4,
        AnyEmissive = 3,
    }

    public sealed class MaterialPropertyBlock
    {
        private Material m_Store = new Material();

        public bool isEmpty { get; private set; } = true;

        public void Clear()
        {
            m_Store = new Material();
            isEmpty = true;
        }

        public void SetFloat(string name, float value) { m_Store.SetFloat(name, value); isEmpty = false; }
        public void SetFloat(int nameID, float value) { m_Store.SetFloat(nameID, value); isEmpty = false; }
        public void SetColor(string name, Color value) { m_Store.SetColor(name, value); isEmpty = false; }
        public void SetColor(int nameID, Color value) { m_Store.SetColor(nameID, value); isEmpty = false; }
        public void SetVector(string name, Vector4 value) { m_Store.SetVector(name, value); isEmpty = false; }
        public void SetVector(int nameID, Vector4 value) { m_Store.SetVector(nameID, value); isEmpty = false; }
        public void SetTexture(string name, Texture value) { m_Store.SetTexture(name, value); isEmpty = false; }
        public void SetTexture(int nameID, Texture value) { m_Store.SetTexture(nameID, value); isEmpty = false; }
        public float GetFloat(string name) { return m_Store.GetFloat(name); }
        public float GetFloat(int nameID) { return m_Store.GetFloat(nameID); }
        public Color GetColor(string name) { return m_Store.GetColor(name); }
        public Color GetColor(int nameID) { return m_Store.GetColor(nameID); }
        public Vector4 GetVector(string name) { return m_Store.GetVector(name); }
        public Vector4 GetVector(int nameID) { return m_Store.GetVector(nameID); }
        public Texture GetTexture(string name) { return m_Store.GetTexture(name); }
        public Texture GetTexture(int nameID) { return m_Store.GetTexture(nameID); }
    }
}
