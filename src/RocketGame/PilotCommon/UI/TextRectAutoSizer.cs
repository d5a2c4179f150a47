/*
 * Fits a rect's width to the text instead of changing the font size. The width is character count
 * times symbol width, capped at a fraction of the container's width. When enabled, a half-second
 * loop reapplies the current text whenever the container width, and with it the cap, has changed.
 */
using org.ElvoMex.Core.Path;
using org.ElvoMex.Tools.Runtime.Scripts.Utils;
using UnityEngine;

namespace RocketGame.PilotCommon.UI
{
    public class TextRectAutoSizer : TextSizeTools
    {
        [SerializeField] private RectTransform _containerRect;
        [SerializeField] private RectTransform _scalableRect;
        [SerializeField] private float _widthMaxRate;
        [SerializeField] private bool _checkScreenSize;

        private float _maxSize;

        public TextRectAutoSizer()
        {
            AddLoop(CheckScreenSize, 0.5f);
        }

        private void CheckScreenSize()
        {
            if (_checkScreenSize)
            {
                if (!Mathf.Approximately(_widthMaxRate * _containerRect.rect.size.x, _maxSize))
                    SetText(Text.text);
            }
        }

        public override void SetText(string str)
        {
            // Null text counts as zero characters, which gives zero width.
            var len = str?.Length ?? 0;
            _maxSize = _widthMaxRate * _containerRect.rect.size.x;
            float size = Mathf.Min(_widthMaxRate * _containerRect.rect.size.x, len * SymbolSize);
            _scalableRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, size);
            base.SetText(str);
        }
    }
}
