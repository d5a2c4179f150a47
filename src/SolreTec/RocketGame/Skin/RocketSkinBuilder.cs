// RocketSkinBuilder

using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace SolreTec.RocketGame.Skin
{
    /// <summary>
    /// Skins a rocket by giving each element type's UI Images a sprite from RocketComponentsData,
    /// and drives the flame particles' speed. Initialize must run before UpdateSkin, because it
    /// builds the type-to-images map that the other methods read; later calls do nothing.
    /// </summary>
    public class RocketSkinBuilder : ARocketSkinBuilder, ISkinBuilder, IDisposable
    {
        // dependences
        [SerializeField]
        private int _defaultSkinIndeces;
        [SerializeField]
        private List<RocketElements> _rocketElements;
        /// <summary>
        /// Element types that fall back to the default skin on -1 instead of being hidden.
        /// </summary>
        [SerializeField]
        private List<ComponentType> _requiredElements;
        [SerializeField]
        private RocketComponentsData _skinComponentsData;

        // wizual elements
        [SerializeField, Space]
        protected ParticleSystem[] _fires;

        // map of elements
        private Dictionary<int, Image[]> _rocketElementsMap;
        private bool _isInited;
        protected float _speed;

        public override void Initialize()
        {
            if (_isInited) return;
            _isInited = true;

            if (_skinComponentsData != null)
                _skinComponentsData.Initialize();

            GenerateComponentsMap();
        }

        public override void UpdateSkin(IList<int> skinParams)
        {
            // A null or empty list applies the default skin to every element type.
            if (skinParams == null || skinParams.Count == 0)
            {
                SetDefaultSkin();
                return;
            }

            // The position in skinParams is used as the element type key, so skinParams[2] skins
            // the element whose ComponentType casts to 2. The loop stops at the shorter of the map
            // and the list, and SetSkin skips keys that are not in the map.
            for (int i = 0; i < _rocketElementsMap.Count && i < skinParams.Count; i++)
            {
                SetSkin(i, skinParams[i]);
            }
        }

        public override void SetSpeed(float speed)
        {
            _speed = speed;
            for (int i = 0; i < _fires.Length; i++)
            {
                var main = _fires[i].main;
                // Example: speed 5 gives a simulation speed clamped to 2 and a lifetime multiplier
                // of 1; speed 1 gives 1 and 0.5, since 0.2 is clamped up.
                main.simulationSpeed = Mathf.Clamp(_speed, 0.5f, 2f);
                main.startLifetimeMultiplier = Mathf.Clamp(_speed / 5, 0.5f, 2f);
            }
        }

        private void SetDefaultSkin()
        {
            if (_skinComponentsData == null) return;

            // Keys are taken as 0 to Count-1; ApplySkin returns early for any that are not in the
            // map.
            for (int i = 0; i < _rocketElementsMap.Count; i++)
            {
                ApplySkin(i, _defaultSkinIndeces);
            }
        }

        private void SetSkin(int elementType, int indexRocketElementSkin)
        {
            if (!_rocketElementsMap.ContainsKey(elementType)) return;
            // -1 means no skin was chosen for this element.
            if (indexRocketElementSkin == -1)
            {
                SetDefaultOrDisabledSkin(elementType);
                return;
            }

            ApplySkin(elementType, indexRocketElementSkin);
        }

        private void SetDefaultOrDisabledSkin(int elementType)
        {
            if (!_rocketElementsMap.ContainsKey(elementType)) return;
            if (CheckRequiredElement(elementType))
            {
                ApplySkin(elementType, _defaultSkinIndeces);
                return;
            }

            DisableImages(elementType);
        }

        private bool CheckRequiredElement(int indexElement)
        {
            return _requiredElements.Any((element) => (int) element == indexElement);
        }

        private void DisableImages(int elementType)
        {
            if (!_rocketElementsMap.ContainsKey(elementType)) return;
            foreach (var element in _rocketElementsMap[elementType])
            {
                element.enabled = false;
                element.sprite = null;
            }
        }

        private void ApplySkin(int elementType, int indexRocketElementSkin)
        {
            if (!_rocketElementsMap.ContainsKey(elementType)) return;
            if (_skinComponentsData == null || !_skinComponentsData.ContainsKey(elementType)) return;

            foreach (var element in _rocketElementsMap[elementType])
            {
                element.sprite = _skinComponentsData.GetSpriteElement(elementType, indexRocketElementSkin);
                // If there is no sprite for this index, the image is hidden rather than drawn
                // empty; SetNativeSize then resizes it to the sprite.
                element.enabled = element.sprite != null;
                element.SetNativeSize();
            }
        }

        private void GenerateComponentsMap()
        {
            _rocketElementsMap = new Dictionary<int, Image[]>();

            foreach (var element in _rocketElements)
            {
                // Dictionary.Add throws on a repeated key, so each ComponentType may appear only
                // once in _rocketElements.
                _rocketElementsMap.Add((int) element.Type, element.Images);
            }
        }

        public void Dispose()
        {
            // Disposing destroys the whole GameObject this builder sits on.
            Destroy(gameObject);
        }
    }
}
