/*
 * Maps one-based places to sprites: place 1 reads element 0, and place 0 or a place past the list
 * throws ArgumentOutOfRangeException.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SolreTec.Common.GameComponents.Colors
{
    // The colour icons of the places 1..n.
    public class PlayerColorSpriteCollection : ScriptableObject
    {
        [SerializeField] private List<Sprite> _sprites = new List<Sprite>();

        public Sprite GetSprite(int playerIndex)
        {
            return _sprites[playerIndex - 1];
        }
    }
}
