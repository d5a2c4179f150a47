using TMPro;
using UnityEngine;

namespace RocketGame.Tools
{
    // Sets a text only when it changes; while blocked it keeps the last text and sets it when unblocked.
    public class TextMPCacheSetter : MonoBehaviour
    {
        [SerializeField] private TMP_Text _text;

        private string _cached;
        private bool _blockSetText;

        public bool BlockSetText
        {
            get => _blockSetText;
            set
            {
                _blockSetText = value;
                Apply();
            }
        }

        public void SetText(string text)
        {
            _cached = text;
            Apply();
        }

        public void SetColor(Color color)
        {
            _text.color = color;
        }

        private void Apply()
        {
            if (!_blockSetText && _cached != null && _text.text != _cached)
            {
                _text.text = _cached;
            }
        }
    }
}
