// Stand-in for Unity's UnityEngine.Camera: keeps its settings; Render() draws nothing; screen and world points map one to one.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum CameraClearFlags
    {
        Skybox = 1,
        Color = 2,
        SolidColor = 2,
        Depth = 3,
        Nothing = 4,
    }

    public enum CameraType
    {
        Game = 1,
        SceneView = 2,
        Preview = 4,
        VR = 8,
        Reflection = 16,
    }

    public enum DepthTextureMode
    {
        None = 0,
        Depth = 1,
        DepthNormals = 2,
        MotionVectors = 4,
    }

    public enum RenderingPath
    {
        UsePlayerSettings = -1,
        VertexLit = 0,
        Forward = 1,
        DeferredLighting = 2,
        DeferredShading = 3,
    }

    public enum OpaqueSortMode
    {
        Default = 0,
        FrontToBack = 1,
        NoDistanceSort = 2,
    }

    public enum TransparencySortMode
    {
        Default = 0,
        Perspective = 1,
        Orthographic = 2,
        CustomAxis = 3,
    }

    public struct Ray
    {
        private Vector3 m_Origin;
        private Vector3 m_Direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            m_Origin = origin;
            m_Direction = direction.normalized;
        }

        public Vector3 origin
        {
            get { return m_Origin; }
            set { m_Origin = value; }
        }

        public Vector3 direction
        {
            get { return m_Direction; }
            set { m_Direction = value.normalized; }
        }

        public Vector3 GetPoint(float distance)
        {
            return m_Origin + m_Direction * distance;
        }

        public override string ToString()
        {
            return "Origin: " + m_Origin + ", Dir: " + m_Direction;
        }
    }

    public sealed class Camera : Behaviour
    {
        public delegate void CameraCallback(Camera cam);

        public static CameraCallback onPreCull;
        public static CameraCallback onPreRender;
        public static CameraCallback onPostRender;

        [SerializeField] private float m_Depth;
        [SerializeField] private bool m_Orthographic;
        [SerializeField] private float m_OrthographicSize = 5f;
        [SerializeField] private float m_FieldOfView = 60f;
        [SerializeField] private float m_NearClipPlane = 0.3f;
        [SerializeField] private float m_FarClipPlane = 1000f;
        [SerializeField] private CameraClearFlags m_ClearFlags = CameraClearFlags.Skybox;
        [SerializeField] private Color m_BackgroundColor = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);
        [SerializeField] private int m_CullingMask = -1;
        [SerializeField] private RenderTexture m_TargetTexture;
        [SerializeField] private Rect m_Rect = new Rect(0f, 0f, 1f, 1f);

        /// <summary>The first enabled camera tagged "MainCamera", or null.</summary>
        public static Camera main
        {
            get
            {
                foreach (Camera cam in FindObjectsOfType<Camera>())
                {
                    if (cam.isActiveAndEnabled && cam.gameObject.CompareTag("MainCamera"))
                    {
                        return cam;
                    }
                }
                return null;
            }
        }

        /// <summary>The camera currently rendering (set during Render()).</summary>
        public static Camera current { get; private set; }

        public static Camera[] allCameras
        {
            get
            {
                List<Camera> list = new List<Camera>();
                foreach (Camera cam in FindObjectsOfType<Camera>())
                {
                    if (cam.isActiveAndEnabled)
                    {
                        list.Add(cam);
                    }
                }
                list.Sort((a, b) => a.depth.CompareTo(b.depth));
                return list.ToArray();
            }
        }

        public static int allCamerasCount => allCameras.Length;

        public static int GetAllCameras(Camera[] cameras)
        {
            Camera[] all = allCameras;
            int n = Math.Min(all.Length, cameras?.Length ?? 0);
            for (int i = 0; i < n; i++)
            {
                cameras[i] = all[i];
            }
            return n;
        }

        public float depth
        {
            get { return m_Depth; }
            set { m_Depth = value; }
        }

        public bool orthographic
        {
            get { return m_Orthographic; }
            set { m_Orthographic = value; }
        }

        public float orthographicSize
        {
            get { return m_OrthographicSize; }
            set { m_OrthographicSize = value; }
        }

        public float fieldOfView
        {
            get { return m_FieldOfView; }
            set { m_FieldOfView = Mathf.Clamp(value, 1e-05f, 179f); }
        }

        public float nearClipPlane
        {
            get { return m_NearClipPlane; }
            set { m_NearClipPlane = value; }
        }

        public float farClipPlane
        {
            get { return m_FarClipPlane; }
            set { m_FarClipPlane = value; }
        }

        public CameraClearFlags clearFlags
        {
            get { return m_ClearFlags; }
            set { m_ClearFlags = value; }
        }

        public Color backgroundColor
        {
            get { return m_BackgroundColor; }
            set { m_BackgroundColor = value; }
        }

        public int cullingMask
        {
            get { return m_CullingMask; }
            set { m_CullingMask = value; }
        }

        public int eventMask { get; set; } = -1;

        public RenderTexture targetTexture
        {
            get { return m_TargetTexture; }
            set { m_TargetTexture = value; }
        }

        public Rect rect
        {
            get { return m_Rect; }
            set { m_Rect = value; }
        }

        public Rect pixelRect
        {
            get
            {
                return new Rect(m_Rect.x * TargetWidth, m_Rect.y * TargetHeight, m_Rect.width * TargetWidth, m_Rect.height * TargetHeight);
            }
            set
            {
                float w = Math.Max(1, TargetWidth);
                float h = Math.Max(1, TargetHeight);
                m_Rect = new Rect(value.x / w, value.y / h, value.width / w, value.height / h);
            }
        }

        public int pixelWidth => (int)(m_Rect.width * TargetWidth);

        public int pixelHeight => (int)(m_Rect.height * TargetHeight);

        public int scaledPixelWidth => pixelWidth;

        public int scaledPixelHeight => pixelHeight;

        public float aspect
        {
            get { return m_Aspect > 0f ? m_Aspect : (pixelHeight > 0 ? pixelWidth / (float)pixelHeight : 1f); }
            set { m_Aspect = value; }
        }

        private float m_Aspect = -1f;

        public void ResetAspect()
        {
            m_Aspect = -1f;
        }

        private int TargetWidth => m_TargetTexture != null ? m_TargetTexture.width : Screen.width;

        private int TargetHeight => m_TargetTexture != null ? m_TargetTexture.height : Screen.height;

        public bool allowHDR { get; set; } = true;

        public bool allowMSAA { get; set; } = true;

        public bool allowDynamicResolution { get; set; }

        public bool forceIntoRenderTexture { get; set; }

        public bool useOcclusionCulling { get; set; } = true;

        public CameraType cameraType { get; set; } = CameraType.Game;

        public DepthTextureMode depthTextureMode { get; set; }

        public RenderingPath renderingPath { get; set; } = RenderingPath.UsePlayerSettings;

        public RenderingPath actualRenderingPath => RenderingPath.Forward;

        public OpaqueSortMode opaqueSortMode { get; set; }

        public TransparencySortMode transparencySortMode { get; set; }

        public int targetDisplay { get; set; }

        public float stereoSeparation { get; set; } = 0.022f;

        public Matrix4x4 worldToCameraMatrix { get; set; } = Matrix4x4.identity;

        public Matrix4x4 projectionMatrix { get; set; } = Matrix4x4.identity;

        public Matrix4x4 cameraToWorldMatrix => Matrix4x4.identity;

        public Vector3 velocity => Vector3.zero;

        /// <summary>Number of Render() calls (stand-in observation point).</summary>
        public int renderCount { get; private set; }

        public void Render()
        {
            Camera previous = current;
            current = this;
            try
            {
                onPreCull?.Invoke(this);
                onPreRender?.Invoke(this);
                renderCount++;
                onPostRender?.Invoke(this);
            }
            finally
            {
                current = previous;
            }
        }

        public void RenderDontRestore()
        {
            Render();
        }

        public void CopyFrom(Camera other)
        {
            if (other == null)
            {
                return;
            }
            m_Depth = other.m_Depth;
            m_Orthographic = other.m_Orthographic;
            m_OrthographicSize = other.m_OrthographicSize;
            m_FieldOfView = other.m_FieldOfView;
            m_NearClipPlane = other.m_NearClipPlane;
            m_FarClipPlane = other.m_FarClipPlane;
            m_ClearFlags = other.m_ClearFlags;
            m_BackgroundColor = other.m_BackgroundColor;
            m_CullingMask = other.m_CullingMask;
            m_TargetTexture = other.m_TargetTexture;
            m_Rect = other.m_Rect;
            allowHDR = other.allowHDR;
            allowMSAA = other.allowMSAA;
        }

        public void ResetProjectionMatrix()
        {
            projectionMatrix = Matrix4x4.identity;
        }

        public void ResetWorldToCameraMatrix()
        {
            worldToCameraMatrix = Matrix4x4.identity;
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            return position;
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return position;
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            return ScreenToViewportPoint(position);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            return ViewportToScreenPoint(position);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            float w = Math.Max(1, pixelWidth);
            float h = Math.Max(1, pixelHeight);
            return new Vector3(position.x / w, position.y / h, position.z);
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            return new Vector3(position.x * pixelWidth, position.y * pixelHeight, position.z);
        }

        public Ray ScreenPointToRay(Vector3 pos)
        {
            return new Ray(new Vector3(pos.x, pos.y, 0f), new Vector3(0f, 0f, 1f));
        }

        public Ray ViewportPointToRay(Vector3 pos)
        {
            return ScreenPointToRay(ViewportToScreenPoint(pos));
        }
    }
}
