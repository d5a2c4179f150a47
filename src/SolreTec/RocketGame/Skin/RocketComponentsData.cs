/*
 * Asset holding the selectable sprites of each rocket element. Initialize turns the serialized
 * list into a lookup by element type number, which ContainsKey and GetSpriteElement read, so it
 * must run before either of them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SolreTec.RocketGame.Skin
{
    // The skin sprites of each rocket element type.
    public class RocketComponentsData : ScriptableObject
    {
        [Serializable]
        public class ElementSkins
        {
            public ComponentType Type;
            public Sprite[] Sprites;
        }

        [SerializeField] private List<ElementSkins> _elements = new List<ElementSkins>();

        private Dictionary<int, Sprite[]> _map;

        public void Initialize()
        {
            _map = new Dictionary<int, Sprite[]>();
            foreach (var element in _elements)
            {
                // A type listed twice keeps the later sprite array.
                _map[(int)element.Type] = element.Sprites;
            }
        }

        public bool ContainsKey(int elementType) => _map.ContainsKey(elementType);

        public Sprite GetSpriteElement(int elementType, int skinIndex)
        {
            var sprites = _map[elementType];
            // An unknown type throws from the dictionary, so check ContainsKey first; an index
            // outside the array, such as 3 with three sprites, gives null.
            return skinIndex >= 0 && skinIndex < sprites.Length ? sprites[skinIndex] : null;
        }
    }
}
