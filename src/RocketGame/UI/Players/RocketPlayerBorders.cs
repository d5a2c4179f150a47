/*
 * Sets a player panel's side glows and border widths from how many players there are and where
 * this one sits. With fewer than five players, the outer edge players show a glow and all borders
 * stay visible. With five or more, the outer borders are hidden and every border narrows in
 * proportion.
 */
using System;
using UnityEngine;

namespace RocketGame.UI.Players
{
    [Serializable]
    public class RocketPlayerBorders
    {
        [SerializeField] private GameObject _glowLeft;
        [SerializeField] private GameObject _glowRight;

        [SerializeField] private RectTransform _borderLeft;
        [SerializeField] private RectTransform _borderRight;

        [SerializeField] private float _borderNormalSize = 12.2f;
        
        public void SetBorderSettings(int playersAll, int indexThis)
        {
            // With a single player, this panel is both the left and the right edge.
            bool borderLeft = indexThis == 0;
            bool borderRight = indexThis == playersAll - 1;
            bool fullScreen = playersAll >= 5;
            
            // Widths scale by 5 / max(5, n), so up to five players keep the normal size. Example:
            // 8 players give 12.2 * 5 / 8 = 7.625.
            float sizeAfterAdjustment = _borderNormalSize * (5f / Mathf.Max(5, playersAll));
            
            _glowLeft.SetActive(borderLeft && !fullScreen);
            _glowRight.SetActive(borderRight && !fullScreen);
            
            // Inner borders are always visible. An outer border disappears only in the
            // five-or-more layout.
            _borderLeft.gameObject.SetActive(!fullScreen || !borderLeft);
            _borderRight.gameObject.SetActive(!fullScreen || !borderRight);
            
            _borderLeft.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, sizeAfterAdjustment);
            _borderRight.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, sizeAfterAdjustment);
        }
    }
}
