/*
 * Base popup: Show activates the object and fills the title and value texts. Overrides also
 * receive the place index.
 */
using org.ElvoMex.Core;
using TMPro;
using UnityEngine;

namespace SolreTec.Common.GameComponents.GameEvent.Popup
{
    public abstract class APlayerPopup : MonoBehaviourTool
    {
        [SerializeField] private TMP_Text _title;
        [SerializeField] private TMP_Text _value;

        public virtual void Show(string title, string value, int playerIndex)
        {
            gameObject.SetActive(true);
            _title.text = title;
            _value.text = value;
        }
    }
}
