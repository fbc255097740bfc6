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

        /// <summary>A shader object for any name (the stand-in has every shader); the same object for the same name.</summary>
        public static Shader Find(string name)
        {
            // Unity returns null when no such shader is loaded, but this stub never does for a
            // non-empty name.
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

        public void SetFloat(string name, float value) { m_Values[Shader.PropertyToID(name)] = value; }
        public void SetFloat(int nameID, float value) { m_Values[nameID] = value; }
        public void SetColor(int nameID, Color value) { m_Values[nameID] = value; }
        public void SetVector(int nameID, Vector4 value) { m_Values[nameID] = value; }
        public void SetTexture(string name, Texture value) { m_Values[Shader.PropertyToID(name)] = value; }
        public void SetTexture(int nameID, Texture value) { m_Values[nameID] = value; }

        /// <summary>
        /// Nothing is bound and the result is always true, while Unity activates the pass for later
        /// GL drawing and can return false.
        /// </summary>
        public bool SetPass(int pass)
        {
            return true;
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
    }
}
