/*
 * Pooled list row for one player in the jackpot minimum-bet panel. SetData shows or hides the icon
 * container from data.Enable and picks the player's color sprite by data.Id; the index argument is
 * not used.
 */
using org.ElvoMex.Tools.Lists;
using UnityEngine;
using UnityEngine.UI;

namespace SolreTec.RocketGame.PilotCommon
{
    public class JpMinBetPlayerItem : MonoBehaviour, IPoolableItem<MinBetPlayerData>
    {
        [SerializeField]
        private GameObject      _goIcon;
        [SerializeField]
        private Image           _icon;

        [SerializeField]
        private Common.GameComponents.Colors.PlayerColorSpriteCollection _iconCollection;
        
        public GameObject GameObject => gameObject;
        public void SetData(MinBetPlayerData data, int index)
        {           
            _goIcon.SetActive(data.Enable);  
            _icon.sprite = _iconCollection.GetSprite(data.Id);
        }
    }
}
