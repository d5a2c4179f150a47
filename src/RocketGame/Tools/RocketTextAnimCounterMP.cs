/*
 * Animates a TMP money text with path tweens. SetTextAnim counts from the last shown value up to a
 * target, calling SetHardText on every step, so _value always matches the text on screen.
 * ColorAnim and ScaleAnim each build their own path through CreateNewPath.
 */
using org.ElvoMex.Core;
using org.ElvoMex.Core.Path;
using SolreTec;
using TMPro;
using UnityEngine;

namespace RocketGame.Tools
{
    // A money text that counts up to a value, flashes its colour and pulses its scale.
    public class RocketTextAnimCounterMP : MonoBehaviourTool
    {
        [SerializeField] private TMP_Text _text;
        [SerializeField] private Color _flashColor;

        private long _value;
        private string _currency;

        public void SetHardText(long value)
        {
            // Storing the value makes the next SetTextAnim start counting from it.
            _value = value;
            _text.text = GameUtils.GetFormattedValueString(value, _currency);
        }

        public void SetTextAnim(float time, long targetValue, string currency)
        {
            // The currency is stored before the tween, so every intermediate step is formatted
            // with it.
            _currency = currency;
            // The final Action makes the text end on the exact target even when a float step
            // truncated to long falls short; for example, 999.7 shows as 999.
            Path = CPath.Create()
                .EasingLinear(time, _value, targetValue, f => SetHardText((long)f))
                .Action(() => SetHardText(targetValue));
        }

        public void ColorAnim(float time)
        {
            // Captures the current colour, so the text fades from _flashColor (f = 0) back to this
            // colour (f = 1).
            var color = _text.color;
            CreateNewPath(false).EasingLinear(time, 0f, 1f, f => _text.color = Color.Lerp(_flashColor, color, f));
        }

        public void ScaleAnim(float timeUp, float timeHold, float timeDown, float scale)
        {
            // Scales relative to the scale at call time. With scale 1.2 the object grows to 1.2
            // times that scale, holds for timeHold, then shrinks back.
            var baseScale = transform.localScale;
            CreateNewPath(false)
                .EasingLinear(timeUp, 1f, scale, f => transform.localScale = baseScale * f)
                .Wait(timeHold)
                .EasingLinear(timeDown, scale, 1f, f => transform.localScale = baseScale * f);
        }
    }
}
