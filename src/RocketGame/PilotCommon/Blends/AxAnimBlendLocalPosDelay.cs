/*
 * Animation blend that moves its object between two points by the blend factor f, in one of three
 * modes chosen in the inspector. The modes are fixed vectors applied as local position, fixed
 * vectors applied as RectTransform anchored position, or the local positions of two reference
 * transforms read on every update.
 */
using org.ElvoMex.Tools;
using UnityEngine;

namespace RocketGame.PilotCommon.Blends
{
    public class AxAnimBlendLocalPosDelay : AxAnimBlend
    {
        [SerializeField] private LocalPosModeEnum _blendMode;
        [SerializeField] private Vector3 _pointStart;
        [SerializeField] private Vector3 _pointEnd;
        [SerializeField, Tooltip("На том же уровне вложенности, что и анимированный объект")] private Transform _pointStartTransform;
        [SerializeField, Tooltip("На том же уровне вложенности, что и анимированный объект")] private Transform _pointEndTransform;

        private RectTransform _rectTransform;

        private RectTransform RectTransform
        {
            get
            {
                // Caches the cast. A non-UI transform yields null, so the Unity boolean check then
                // repeats the cast on each access.
                if (!_rectTransform)
                {
                    _rectTransform = transform as RectTransform;
                }

                return _rectTransform;
            }
        }

        protected override void SetValues(float f)
        {
            switch (_blendMode)
            {
                case LocalPosModeEnum.VECTOR3:
                    transform.localPosition = Vector3.Lerp(_pointStart, _pointEnd, f);
                    break;
                case LocalPosModeEnum.VECTOR3_ANCHORED:
                    if (!RectTransform)
                    {
                        org.ElvoMex.Core.Log.Error("No RectTransform for " + this);
                        return;
                    }

                    RectTransform.anchoredPosition = Vector3.Lerp(_pointStart, _pointEnd, f);
                    break;
                case LocalPosModeEnum.TRANSFORM:
                    // The reference transforms are read by localPosition, so they line up only
                    // when they share the animated object's parent. Moving them during the blend
                    // shifts the path.
                    transform.localPosition = Vector3.Lerp(_pointStartTransform.localPosition, _pointEndTransform.localPosition, f);
                    break;
            }
        }

        private enum LocalPosModeEnum
        {
            [InspectorName("Vector 3 Local Pos")] VECTOR3 = 0,
            [InspectorName("Vector 3 Anchored Pos")] VECTOR3_ANCHORED = 1,
            [InspectorName("Transform")] TRANSFORM = 2
        }
    }
}
