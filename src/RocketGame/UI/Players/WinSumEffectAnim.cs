/*
 * Activates the object, sets the text and scales it linearly from 0 to scale times the text's
 * first-seen scale over _time seconds; that base scale is stored once, so repeated plays do not
 * compound.
 */
using org.ElvoMex.Core;
using org.ElvoMex.Core.Path;
using TMPro;
using UnityEngine;

namespace RocketGame.UI.Players
{
    // Shows the win sum growing to the given scale.
    public class WinSumEffectAnim : MonoBehaviourTool
    {
        [SerializeField] private TMP_Text _text;
        [SerializeField] private float _time = 0.5f;

        private Vector3? _baseScale;

        public void Play(string text, float scale)
        {
            gameObject.SetActive(true);
            _text.text = text;
            var baseScale = _baseScale ??= _text.transform.localScale;
            Path = CPath.Create().EasingLinear(_time, 0f, scale, f => _text.transform.localScale = baseScale * f);
        }
    }
}
