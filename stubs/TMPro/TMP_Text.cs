// Stands in for TextMeshPro's TMP_Text and TextMeshProUGUI as data holders.
using System.Text.RegularExpressions;
using UnityEngine;

namespace TMPro
{
    public class TMP_Text : MonoBehaviour
    {
        public string text = "";
        public float fontSize = 36f;
        public Color color = Color.white;
        public bool enableAutoSizing;

        // Width and height of one line of the visible characters, at half the font size per character.
        public Vector2 GetPreferredValues(float width, float height)
        {
            // Unlike TextMeshPro, the width and height limits are ignored, so text never wraps.
            return new Vector2(Regex.Replace(text ?? "", "<[^>]*>", "").Length * fontSize * 0.5f, fontSize);
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
