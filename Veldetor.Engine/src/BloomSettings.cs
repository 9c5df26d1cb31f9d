namespace Veldetor.Engine
{
    /// <summary>
    /// The values of the bloom post-process (BloomComponent): which part of the scene blooms, how
    /// far it spreads, and how the bloom and the scene are mixed.
    /// </summary>
    public class BloomSettings
    {
        #region Members

        /// <summary>Brightness (0..1) above which a pixel blooms; 0 blooms the whole scene.</summary>
        public readonly float BloomThreshold;

        /// <summary>Spread of the gaussian blur, in texels of the half-size bloom target.</summary>
        public readonly float BlurAmount;

        /// <summary>How much bloom is added to the scene.</summary>
        public readonly float BloomIntensity;

        /// <summary>How much of the scene is kept under the bloom.</summary>
        public readonly float BaseIntensity;

        /// <summary>Saturation of the bloom: 0 grey, 1 unchanged, above 1 more saturated.</summary>
        public readonly float BloomSaturation;

        /// <summary>Saturation of the scene: 0 grey, 1 unchanged, above 1 more saturated.</summary>
        public readonly float BaseSaturation;

        #endregion

        #region Constructor

        public BloomSettings( float bloomThreshold, float blurAmount, float bloomIntensity, float baseIntensity, float bloomSaturation, float baseSaturation )
        {
            BloomThreshold = bloomThreshold;
            BlurAmount = blurAmount;
            BloomIntensity = bloomIntensity;
            BaseIntensity = baseIntensity;
            BloomSaturation = bloomSaturation;
            BaseSaturation = baseSaturation;
        }

        #endregion

        #region Presets

        /// <summary>
        /// The ready-made settings the engine starts with.
        /// </summary>
        public static BloomSettings[] PresetSettings =
        {
            //                Threshold  Blur   Bloom  Base   BloomSat  BaseSat
            new BloomSettings(0.25f,     4.0f,  1.0f,  1.0f,  1.0f,     1.0f),
        };

        #endregion
    }
}
