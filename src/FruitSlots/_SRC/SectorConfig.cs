/*
 * Holds the look of a sector as a ScriptableObject asset: frame and background sprites for the
 * normal, win and two lucky variants, curves and a gradient to sample while animating, durations,
 * and highlight and default tint colours.
 */
using UnityEngine;

namespace FruitSlots._SRC
{
    // Looks and timings of a slot field sector.
    public class SectorConfig : ScriptableObject
    {
        public Sprite NormalFrame;
        public Sprite WinFrame;
        public Sprite NormalBackground;
        public Sprite WinBackground;
        public Sprite BlueLuckyBack;
        public Sprite PurpleLuckyBack;
        public Sprite BlueLuckyWin;
        public Sprite PurpleLuckyWin;

        /// <summary>
        /// A Gradient is read with Evaluate(t) for t in 0..1, so animation progress has to be
        /// mapped onto that range.
        /// </summary>
        public Gradient ShineColor;
        public AnimationCurve HighlightGlowEffect;
        public AnimationCurve HighlightIdleGlowEffect;
        public AnimationCurve ShineLocation;
        public AnimationCurve IconScale;
        public AnimationCurve WinIconScale;

        public float HighlightIdleTime;
        public float Time;
        public float WinTime;

        public Color HighlightSectorColor;
        public Color DefaultSectorColor;
    }
}
