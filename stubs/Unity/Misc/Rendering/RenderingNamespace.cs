// Stand-in for Unity's UnityEngine.Rendering (GraphicsSettings, RenderPipelineManager, RenderPipelineAsset, CommandBuffer, ScriptableRenderContext, enums): settings and callbacks kept; nothing renders.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public enum BlendMode
    {
        Zero = 0,
        One = 1,
        DstColor = 2,
        SrcColor = 3,
        OneMinusDstColor = 4,
        SrcAlpha = 5,
        OneMinusSrcColor = 6,
        DstAlpha = 7,
        OneMinusDstAlpha = 8,
        SrcAlphaSaturate = 9,
        OneMinusSrcAlpha = 10,
    }

    public enum CompareFunction
    {
        Disabled = 0,
        Never = 1,
        Less = 2,
        Equal = 3,
        LessEqual = 4,
        Greater = 5,
        NotEqual = 6,
        GreaterEqual = 7,
        Always = 8,
    }

    public enum ShadowCastingMode
    {
        Off = 0,
        On = 1,
        TwoSided = 2,
        ShadowsOnly = 3,
    }

    public enum BuiltinRenderTextureType
    {
        None = 0,
        CurrentActive = 1,
        CameraTarget = 2,
        BindableTexture = -1,
        PropertyName = -4,
    }

    public enum CameraEvent
    {
        BeforeDepthTexture = 0,
        AfterDepthTexture = 1,
        BeforeForwardOpaque = 6,
        AfterForwardOpaque = 7,
        BeforeImageEffects = 18,
        AfterImageEffects = 19,
        AfterEverything = 20,
    }

    public struct RenderTargetIdentifier
    {
        private readonly BuiltinRenderTextureType m_Type;
        private readonly int m_NameID;
        private readonly Texture m_Texture;

        public RenderTargetIdentifier(BuiltinRenderTextureType type)
        {
            m_Type = type;
            m_NameID = -1;
            m_Texture = null;
        }

        public RenderTargetIdentifier(int nameID)
        {
            m_Type = BuiltinRenderTextureType.PropertyName;
            m_NameID = nameID;
            m_Texture = null;
        }

        public RenderTargetIdentifier(string name)
            : this(Shader.PropertyToID(name))
        {
        }

        public RenderTargetIdentifier(Texture tex)
        {
            m_Type = BuiltinRenderTextureType.BindableTexture;
            m_NameID = -1;
            m_Texture = tex;
        }

        public static implicit operator RenderTargetIdentifier(BuiltinRenderTextureType type) { return new RenderTargetIdentifier(type); }
        public static implicit operator RenderTargetIdentifier(int nameID) { return new RenderTargetIdentifier(nameID); }
        public static implicit operator RenderTargetIdentifier(string name) { return new RenderTargetIdentifier(name); }
        public static implicit operator RenderTargetIdentifier(Texture tex) { return new RenderTargetIdentifier(tex); }
        public static implicit operator RenderTargetIdentifier(RenderTexture tex) { return new RenderTargetIdentifier(tex); }

        public override string ToString()
        {
            return "Type " + m_Type + " NameID " + m_NameID + " Texture " + (m_Texture != null ? m_Texture.name : "null");
        }
    }

    public class CommandBuffer : IDisposable
    {
        public string name { get; set; } = "";

        /// <summary>Number of commands recorded since the last Clear (stand-in observation point).</summary>
        public int sizeInBytes { get; private set; }

        private void Add()
        {
            sizeInBytes += 16;
        }

        public void Clear() { sizeInBytes = 0; }
        public void Release() { Clear(); }
        public void Dispose() { Clear(); }
        public void Blit(Texture source, RenderTargetIdentifier dest) { Add(); }
        public void Blit(Texture source, RenderTargetIdentifier dest, Material mat) { Add(); }
        public void Blit(Texture source, RenderTargetIdentifier dest, Material mat, int pass) { Add(); }
        public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest) { Add(); }
        public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest, Material mat) { Add(); }
        public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest, Material mat, int pass) { Add(); }
        public void SetRenderTarget(RenderTargetIdentifier rt) { Add(); }
        public void ClearRenderTarget(bool clearDepth, bool clearColor, Color backgroundColor) { Add(); }
        public void ClearRenderTarget(bool clearDepth, bool clearColor, Color backgroundColor, float depth) { Add(); }
        public void GetTemporaryRT(int nameID, int width, int height) { Add(); }
        public void GetTemporaryRT(int nameID, int width, int height, int depthBuffer) { Add(); }
        public void GetTemporaryRT(int nameID, int width, int height, int depthBuffer, FilterMode filter) { Add(); }
        public void GetTemporaryRT(int nameID, int width, int height, int depthBuffer, FilterMode filter, RenderTextureFormat format) { Add(); }
        public void GetTemporaryRT(int nameID, RenderTextureDescriptor desc) { Add(); }
        public void ReleaseTemporaryRT(int nameID) { Add(); }
        public void SetGlobalFloat(string name, float value) { Shader.SetGlobalFloat(name, value); Add(); }
        public void SetGlobalFloat(int nameID, float value) { Shader.SetGlobalFloat(nameID, value); Add(); }
        public void SetGlobalColor(string name, Color value) { Shader.SetGlobalColor(name, value); Add(); }
        public void SetGlobalColor(int nameID, Color value) { Shader.SetGlobalColor(nameID, value); Add(); }
        public void SetGlobalVector(string name, Vector4 value) { Shader.SetGlobalVector(name, value); Add(); }
        public void SetGlobalVector(int nameID, Vector4 value) { Shader.SetGlobalVector(nameID, value); Add(); }
        public void SetGlobalTexture(string name, RenderTargetIdentifier value) { Add(); }
        public void SetGlobalTexture(int nameID, RenderTargetIdentifier value) { Add(); }
        public void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material) { Add(); }
        public void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int submeshIndex, int shaderPass) { Add(); }
        public void BeginSample(string name) { Add(); }
        public void EndSample(string name) { Add(); }
    }

    public struct ScriptableRenderContext
    {
        public void Submit()
        {
        }

        public void ExecuteCommandBuffer(CommandBuffer commandBuffer)
        {
        }

        public void SetupCameraProperties(Camera camera, bool stereoSetup = false)
        {
        }

        public void DrawSkybox(Camera camera)
        {
        }
    }

    public abstract class RenderPipeline
    {
        public bool disposed { get; private set; }

        protected abstract void Render(ScriptableRenderContext context, Camera[] cameras);

        protected virtual void Render(ScriptableRenderContext context, List<Camera> cameras)
        {
            Render(context, cameras.ToArray());
        }

        protected virtual void Dispose(bool disposing)
        {
            disposed = true;
        }
    }

    public class RenderPipelineAsset : ScriptableObject
    {
        public virtual string renderPipelineShaderTag => "";

        public virtual Material defaultMaterial => null;

        public virtual Shader defaultShader => null;

        public virtual Material defaultUIMaterial => null;
    }

    public sealed class GraphicsSettings : Object
    {
        public static RenderPipelineAsset renderPipelineAsset { get; set; }

        public static RenderPipelineAsset defaultRenderPipeline
        {
            get { return renderPipelineAsset; }
            set { renderPipelineAsset = value; }
        }

        public static RenderPipelineAsset currentRenderPipeline => QualityRenderPipeline ?? renderPipelineAsset;

        internal static RenderPipelineAsset QualityRenderPipeline { get; set; }

        public static TransparencySortMode transparencySortMode { get; set; }

        public static Vector3 transparencySortAxis { get; set; } = new Vector3(0f, 0f, 1f);

        public static bool lightsUseLinearIntensity { get; set; }

        public static bool useScriptableRenderPipelineBatching { get; set; }

        public static bool logWhenShaderIsCompiled { get; set; }

        public static void SetCustomShader(int type, Shader shader)
        {
        }

        internal static void ResetState()
        {
            renderPipelineAsset = null;
            QualityRenderPipeline = null;
        }
    }

    public static class RenderPipelineManager
    {
        public static event Action<ScriptableRenderContext, Camera[]> beginFrameRendering;

        public static event Action<ScriptableRenderContext, Camera[]> endFrameRendering;

        public static event Action<ScriptableRenderContext, List<Camera>> beginContextRendering;

        public static event Action<ScriptableRenderContext, List<Camera>> endContextRendering;

        public static event Action<ScriptableRenderContext, Camera> beginCameraRendering;

        public static event Action<ScriptableRenderContext, Camera> endCameraRendering;

        public static event Action activeRenderPipelineTypeChanged;

        public static RenderPipeline currentPipeline => null;

        /// <summary>Stand-in helper (not Unity API): raises the per-camera callbacks as a render of that camera would.</summary>
        public static void StubRenderCamera(Camera camera)
        {
            ScriptableRenderContext context = new ScriptableRenderContext();
            Camera[] cameras = { camera };
            beginFrameRendering?.Invoke(context, cameras);
            beginContextRendering?.Invoke(context, new List<Camera>(cameras));
            beginCameraRendering?.Invoke(context, camera);
            endCameraRendering?.Invoke(context, camera);
            endContextRendering?.Invoke(context, new List<Camera>(cameras));
            endFrameRendering?.Invoke(context, cameras);
        }

        internal static void RaiseTypeChanged()
        {
            activeRenderPipelineTypeChanged?.Invoke();
        }
    }
}
