// Stand-in for UnityEngine.QualitySettings and its shadow enums (values are held, nothing is rendered).
namespace UnityEngine
{
    public static class QualitySettings
    {
        public static int antiAliasing { get; set; }
        public static int vSyncCount { get; set; } = 1;
        public static ShadowResolution shadowResolution { get; set; } = ShadowResolution.Medium;
        public static ShadowProjection shadowProjection { get; set; } = ShadowProjection.StableFit;
    }

    public enum ShadowResolution { Low, Medium, High, VeryHigh }

    public enum ShadowProjection { CloseFit, StableFit }
}
