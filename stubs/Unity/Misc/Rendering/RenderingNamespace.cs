// Stand-in for Unity's UnityEngine.Rendering (GraphicsSettings, RenderPipelineManager, RenderPipelineAsset, CommandBuffer, ScriptableRenderContext, enums): settings and callbacks kept; nothing renders.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public class RenderPipelineAsset : ScriptableObject
    {
    }

    public sealed class GraphicsSettings : Object
    {
        public static RenderPipelineAsset renderPipelineAsset { get; set; }

        internal static RenderPipelineAsset QualityRenderPipeline { get; set; }

        internal static void ResetState()
        {
            renderPipelineAsset = null;
            QualityRenderPipeline = null;
        }
    }
}
