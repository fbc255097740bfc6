// Stand-in for Unity's UnityEngine.Graphics and GL: immediate drawing calls accepted and counted; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Graphics
    {
        /// <summary>Number of Blit calls (stand-in observation point).</summary>
        public static int blitCount { get; private set; }

        public static RenderBuffer activeColorBuffer => new RenderBuffer();

        public static RenderBuffer activeDepthBuffer => new RenderBuffer();

        public static void Blit(Texture source, RenderTexture dest)
        {
            BlitCore(source, dest);
        }

        public static void Blit(Texture source, RenderTexture dest, Material mat)
        {
            BlitCore(source, dest);
        }

        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass)
        {
            BlitCore(source, dest);
        }

        public static void Blit(Texture source, RenderTexture dest, Vector2 scale, Vector2 offset)
        {
            BlitCore(source, dest);
        }

        public static void Blit(Texture source, Material mat)
        {
            BlitCore(source, null);
        }

        public static void Blit(Texture source, Material mat, int pass)
        {
            BlitCore(source, null);
        }

        private static void BlitCore(Texture source, RenderTexture dest)
        {
            blitCount++;
            RenderTexture.active = dest;
        }

        public static void CopyTexture(Texture src, Texture dst)
        {
            Texture2D s = src as Texture2D;
            Texture2D d = dst as Texture2D;
            if (s != null && d != null)
            {
                d.SetPixels(s.GetPixels());
            }
        }

        public static void CopyTexture(Texture src, int srcElement, int srcMip, Texture dst, int dstElement, int dstMip)
        {
            CopyTexture(src, dst);
        }

        public static void DrawTexture(Rect screenRect, Texture texture)
        {
        }

        public static void DrawTexture(Rect screenRect, Texture texture, Material mat)
        {
        }

        public static void DrawTexture(Rect screenRect, Texture texture, Rect sourceRect, int leftBorder, int rightBorder, int topBorder, int bottomBorder)
        {
        }

        public static void SetRenderTarget(RenderTexture rt)
        {
            RenderTexture.active = rt;
        }

        public static void ExecuteCommandBuffer(UnityEngine.Rendering.CommandBuffer buffer)
        {
        }

        internal static void ResetState()
        {
            blitCount = 0;
        }
    }

    public struct RenderBuffer
    {
        public IntPtr GetNativeRenderBufferPtr()
        {
            return IntPtr.Zero;
        }
    }

    public sealed class GL
    {
        public const int TRIANGLES = 4;
        public const int TRIANGLE_STRIP = 5;
        public const int QUADS = 7;
        public const int LINES = 1;
        public const int LINE_STRIP = 2;

        private static int s_MatrixDepth;
        private static bool s_InBegin;

        public static bool wireframe { get; set; }

        public static bool sRGBWrite { get; set; }

        public static bool invertCulling { get; set; }

        public static Matrix4x4 modelview { get; set; } = Matrix4x4.identity;

        public static void PushMatrix()
        {
            s_MatrixDepth++;
        }

        public static void PopMatrix()
        {
            if (s_MatrixDepth > 0)
            {
                s_MatrixDepth--;
            }
        }

        public static void LoadOrtho()
        {
        }

        public static void LoadPixelMatrix()
        {
        }

        public static void LoadPixelMatrix(float left, float right, float bottom, float top)
        {
        }

        public static void LoadIdentity()
        {
        }

        public static void LoadProjectionMatrix(Matrix4x4 mat)
        {
        }

        public static void MultMatrix(Matrix4x4 m)
        {
        }

        public static Matrix4x4 GetGPUProjectionMatrix(Matrix4x4 proj, bool renderIntoTexture)
        {
            return proj;
        }

        public static void Begin(int mode)
        {
            s_InBegin = true;
        }

        public static void End()
        {
            s_InBegin = false;
        }

        public static void Vertex3(float x, float y, float z)
        {
        }

        public static void Vertex(Vector3 v)
        {
        }

        public static void TexCoord2(float x, float y)
        {
        }

        public static void TexCoord3(float x, float y, float z)
        {
        }

        public static void TexCoord(Vector3 v)
        {
        }

        public static void MultiTexCoord2(int unit, float x, float y)
        {
        }

        public static void Color(Color c)
        {
        }

        public static void Viewport(Rect pixelRect)
        {
        }

        public static void Flush()
        {
        }

        public static void IssuePluginEvent(IntPtr callback, int eventID)
        {
        }

        /// <summary>Clears the active RenderTexture to the color (kept so ReadPixels returns it).</summary>
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor)
        {
            Clear(clearDepth, clearColor, backgroundColor, 1f);
        }

        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor, float depth)
        {
            if (clearColor && RenderTexture.active != null)
            {
                RenderTexture.active.StubClear(backgroundColor);
            }
        }

        public static void ClearWithSkybox(bool clearDepth, Camera camera)
        {
        }

        internal static void ResetState()
        {
            s_MatrixDepth = 0;
            s_InBegin = false;
        }
    }
}
