// Stand-in wiring (not Unity API): clears the audio and rendering stand-ins' statics on StubRuntime.Reset (StubRuntime itself calls StubInput.EndFrame/Reset).
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class MiscRuntimeHooks
    {
        // Runs when the UnityEngine stand-in assembly loads, before any of its code is used.
#pragma warning disable CA2255
        [ModuleInitializer]
#pragma warning restore CA2255
        internal static void Install()
        {
            StubRuntime.OnReset += ResetAll;
        }

        private static void ResetAll()
        {
            StubAudio.Reset();
            RenderTexture.ResetState();
            Shader.ResetState();
            Graphics.ResetState();
            GL.ResetState();
            UnityEngine.Rendering.GraphicsSettings.ResetState();
        }
    }
}
