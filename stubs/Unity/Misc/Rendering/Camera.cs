// Stand-in for Unity's UnityEngine.Camera: keeps its settings; Render() draws nothing; screen and world points map one to one.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum CameraClearFlags
    {
        Skybox = 1,
        SolidColor = 2,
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

        public RenderTexture targetTexture
        {
            get { return m_TargetTexture; }
            set { m_TargetTexture = value; }
        }

        public bool allowHDR { get; set; } = true;

        public bool allowMSAA { get; set; } = true;

        /// <summary>Number of Render() calls (stand-in observation point).</summary>
        public int renderCount { get; private set; }

        /// <summary>
        /// Unity culls and draws the scene into targetTexture or the screen. This only sets
        /// current, raises onPreCull, onPreRender and onPostRender in that order, and counts the
        /// call.
        /// </summary>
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
    }
}
