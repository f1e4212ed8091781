// Stand-in for Unity's render pipeline types (UnityEngine.Rendering, UnityEngine.Rendering.Universal):
// they hold the settings the code gives them; nothing is rendered.
namespace UnityEngine.Rendering
{
    public class Volume : MonoBehaviour
    {
    }
}

namespace UnityEngine.Rendering.Universal
{
    public enum AntialiasingMode
    {
        None,
        FastApproximateAntialiasing,
        SubpixelMorphologicalAntiAliasing
    }

    public enum AntialiasingQuality
    {
        Low,
        Medium,
        High
    }

    public class UniversalAdditionalCameraData : MonoBehaviour
    {
        public bool renderPostProcessing { get; set; }
        public AntialiasingMode antialiasing { get; set; } = AntialiasingMode.None;
        public AntialiasingQuality antialiasingQuality { get; set; } = AntialiasingQuality.High;
    }

    public class UniversalRenderPipelineAsset : Object
    {
        public int msaaSampleCount { get; set; } = 1;
    }
}
