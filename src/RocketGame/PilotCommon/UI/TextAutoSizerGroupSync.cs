/*
 * Keeps a group of auto sizers at one shared font size. Any member's size change schedules a
 * single coroutine that waits one frame, then caps every member at the smallest preferred size in
 * the group.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RocketGame.PilotCommon.UI
{
    public class TextAutoSizerGroupSync : MonoBehaviour
    {
        [SerializeField] private List<TextAutoSizer> _autoSizers;
        
        private bool _isWaitUpdate;

        private void Awake()
        {
            foreach (var autoSizer in _autoSizers)
            {
                autoSizer.SetNewSizeCallback += SetNewFontSize;
            }
        }

        private void OnDestroy()
        {
            foreach (var autoSizer in _autoSizers)
            {
                autoSizer.SetNewSizeCallback -= SetNewFontSize;
            }
        }

        private void SetNewFontSize(float size)
        {
            // The flag collapses all callbacks raised within the same frame into one pass.
            if (!_isWaitUpdate) StartCoroutine(SetSizeWithDelay());
        }

        private IEnumerator SetSizeWithDelay()
        {
            _isWaitUpdate = true;
            yield return null;
            float minPreferredSize = _autoSizers.Min(a => a.PreferredSize);
            // SetMaxSize does not raise the size callback, so this pass does not trigger itself
            // again.
            _autoSizers.ForEach(a => a.SetMaxSize(minPreferredSize));
            _isWaitUpdate = false;
        }
    }
}
