namespace Flipper.PostProcessing.Bloom
{
    /// <summary>
    /// Values of the bloom passes: brightness kept by the extract pass, blur spread in pixels, and
    /// the intensity and saturation of the bloom and base images when combined.
    /// </summary>
    public class BloomSettings
    {
        public float BloomThreshold = 0.25f;
        public float BlurAmount = 4f;
        public float BloomIntensity = 1f;
        public float BaseIntensity = 1f;
        public float BloomSaturation = 1f;
        public float BaseSaturation = 1f;
    }
}
