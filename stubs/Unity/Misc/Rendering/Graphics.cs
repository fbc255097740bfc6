// Stand-in for Unity's UnityEngine.Graphics and GL: immediate drawing calls accepted and counted; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Graphics
    {
        /// <summary>Number of Blit calls (stand-in observation point).</summary>
        public static int blitCount { get; private set; }

        public static void Blit(Texture source, RenderTexture dest)
        {
            BlitCore(source, dest);
        }

        /// <summary>
        /// The material is ignored and no shader runs, unlike Unity, which draws the source through
        /// mat into dest.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest, Material mat)
        {
            BlitCore(source, dest);
        }

        private static void BlitCore(Texture source, RenderTexture dest)
        {
            blitCount++;
            RenderTexture.active = dest;
        }

        internal static void ResetState()
        {
            blitCount = 0;
        }
    }

    public sealed class GL
    {
        public const int QUADS = 7;

        private static int s_MatrixDepth;
        private static bool s_InBegin;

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

        public static void TexCoord2(float x, float y)
        {
        }

        /// <summary>Clears the active RenderTexture to the color (kept so ReadPixels returns it).</summary>
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor)
        {
            Clear(clearDepth, clearColor, backgroundColor, 1f);
        }

        /// <summary>
        /// Only the color clear is recorded and depth is ignored, where Unity also clears the depth
        /// buffer.
        /// </summary>
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor, float depth)
        {
            if (clearColor && RenderTexture.active != null)
            {
                RenderTexture.active.StubClear(backgroundColor);
            }
        }

        internal static void ResetState()
        {
            s_MatrixDepth = 0;
            s_InBegin = false;
        }
    }
}
