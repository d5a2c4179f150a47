/*
 * Drives the look of one fruit cell: icon scale, frame and background sprites, the animator win
 * flag and a glow material. Each public method assigns a new CPath animation to Path, so the
 * latest call decides what the sector shows. ResetThis returns the cell to its idle look,
 * Highlight and SetHighlight(true) play a glow, and Forever switches to the win look. StartThis
 * must run before any of them, since it creates the material and records the base icon scale they
 * use.
 */
using UnityEngine;
using UnityEngine.UI;
using org.ElvoMex.Core;
using org.ElvoMex.Core.Path;

namespace FruitSlots._SRC
{
    public class FieldSector : MonoBehaviourTool
    {
        [SerializeField]
        private Image icon;

        [SerializeField]
        private Image frame;

        [SerializeField]
        private Image background;

        [SerializeField]
        private Animator animator;

        [SerializeField]
        private Image _bgGlow;

        [SerializeField]
        private SectorConfig sectorConfig;

        /// <summary>
        /// When set, the end of a highlight keeps the current background instead of restoring the
        /// normal one.
        /// </summary>
        public bool IsLucky;
        private Material _material;
        public EFruitsType currentType;
        private Vector3 _targetScale;

        public FieldSector()
        {
            AddStart(StartThis);
        }

        private void StartThis()
        {
            // The glow material is copied so that shader values set here change only this sector,
            // not every image that shares the original material.
            _material = new Material(_bgGlow.material);
            _bgGlow.material = _material;
            // This base scale is the value all later icon scaling multiplies or lerps toward.
            _targetScale = icon.transform.localScale;
        }

        public void SetHighlight(bool value)
        {
            // Passing false does nothing and leaves any running animation in place.
            if (value)
            {
                HighlightDirty();
            }
        }

        public void ResetThis()
        {
            Path?.Clear();

            animator.SetBool("IsWin", false);
            frame.sprite = sectorConfig.NormalFrame;
            // Starting from the current scale lets a reset smoothly undo a win or highlight scale;
            // for example, an icon at 1.3 times base returns to base over the 0.2 duration.
            Vector3 initScale = icon.transform.localScale;
            Path = new CPath().EasingLinear(0.2f, 0f, 1f, t =>
            {
                icon.transform.localScale = Vector3.Lerp(initScale, _targetScale, t);
            });
            _material.SetColor("_ShineColor", sectorConfig.ShineColor.Evaluate(0));
            _material.SetFloat("_Glow", sectorConfig.HighlightGlowEffect.Evaluate(0));

            // Lucky types keep their own back sprite; every other type gets the normal background.
            switch (currentType)
            {
                case EFruitsType.LuckyBlue:
                    background.sprite = sectorConfig.BlueLuckyBack;
                    break;
                case EFruitsType.LuckyPurple:
                    background.sprite = sectorConfig.PurpleLuckyBack;
                    break;
                default:
                    background.sprite = sectorConfig.NormalBackground;
                    break;
            }
        }

        private void HighlightDirty()
        {
            Path = new CPath().EasingLinear(sectorConfig.HighlightIdleTime, 0f, 2f, t =>
            {
                _material.SetFloat("_Glow", sectorConfig.HighlightIdleGlowEffect.Evaluate(t));
                
            }).Action(() =>
            {
                frame.sprite = sectorConfig.NormalFrame;
                if (IsLucky) return;
                background.sprite = sectorConfig.NormalBackground;
            });
        }
        public void Highlight(float? time = null)
        {
            Path = new CPath().EasingLinear(time ?? sectorConfig.Time, 0f, 1f, t =>
            {
                _material.SetFloat("_Glow", sectorConfig.HighlightGlowEffect.Evaluate(t));
                icon.transform.localScale = _targetScale * sectorConfig.IconScale.Evaluate(t);
                
            }).Action(() =>
            {
                frame.sprite = sectorConfig.NormalFrame;
                if (IsLucky) return;
                background.sprite = sectorConfig.NormalBackground;
            });
        }

        public void Forever()
        {
            frame.sprite = sectorConfig.WinFrame;   
            switch (currentType)
            {
                case EFruitsType.LuckyBlue:
                    background.sprite = sectorConfig.BlueLuckyWin;
                    break;
                case EFruitsType.LuckyPurple:
                    background.sprite = sectorConfig.PurpleLuckyWin;
                    break;
                default:
                    // Only non-lucky fruits set the animator win flag; lucky ones show the win
                    // through their sprites alone.
                    animator.SetBool("IsWin", true);
                    background.sprite = sectorConfig.WinBackground;
                    break;
            }
            Path = new CPath(true).EasingLinear(sectorConfig.WinTime, 0f, 1f, t =>
            {
                _material.SetColor("_ShineColor", sectorConfig.ShineColor.Evaluate(t));
                _material.SetFloat("_ShineLocation", sectorConfig.ShineLocation.Evaluate(t));
                
                icon.transform.localScale = _targetScale * sectorConfig.WinIconScale.Evaluate(t);
                
                // Frame and background start tinted with the highlight color at t 0 and reach the
                // default color at t 1.
                frame.color = Color.Lerp(sectorConfig.HighlightSectorColor, sectorConfig.DefaultSectorColor,t);
                background.color = Color.Lerp(sectorConfig.HighlightSectorColor, sectorConfig.DefaultSectorColor, t);
                
            });
        }
    }
}
