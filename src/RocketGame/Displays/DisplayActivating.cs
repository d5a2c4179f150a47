/*
 * Turns physical displays on when asked and, when one is released, parks a copy of a black camera
 * on it, keeping a single static instance for the scene. The dictionary maps each display index
 * ever requested to its parking camera, or to null while that display is in use. ActivateDisplay
 * destroys any parking camera before it activates the display. DeactivateDisplay spawns one only
 * for a known index that has none, so the two calls alternate per index.
 */
using System.Collections.Generic;
using System.Linq;
using org.ElvoMex.Core;
using UnityEngine;

namespace RocketGame.Displays
{
    public class DisplayActivating : MonoBehaviourTool
    {
        [SerializeField] private Camera _blackCamera;
        public static DisplayActivating Instance;
        /// <summary>
        /// Index 0 is seeded so GetUsedDisplays always reports the main display, even if nothing
        /// ever asks for it.
        /// </summary>
        private Dictionary<int, Camera> _usedDisplays = new() { { 0, null } };

        public DisplayActivating()
        {
            AddAwake(AwakeThis);
            AddDestroy(DestroyThis);
        }

        private void AwakeThis()
        {
            if(Instance == null)
            {
                Instance = this;
                return;
            }
            // A later duplicate removes only this component; its GameObject stays in the scene.
            Destroy(this);
        }

        private void DestroyThis()
        {
            if (Instance == this) Instance = null;
        }
        
        public bool ActivateDisplay(int index)
        {
            if (index < 0 || index >= Display.displays.Length)
            {
                return false;
            }
            // TryAdd leaves an existing entry untouched, so a parking camera already held for this
            // index is still found and destroyed below.
            _usedDisplays.TryAdd(index, null);
            if (_usedDisplays[index] != null)
            {
                Log.Info($"Destroy deactivate cam {index}");
                Destroy(_usedDisplays[index].gameObject);
                _usedDisplays[index] = null;
            }
            if (!Display.displays[index].active)
            {
                Log.Info($"Activate display {index}");
                Display.displays[index].Activate();
            }
            return true;
        }
        
        public void DeactivateDisplay(int index)
        {
            if (_usedDisplays.ContainsKey(index) && _usedDisplays[index] == null)
            {
                Log.Info($"Deactivate display {index}");
                _usedDisplays[index] = Instantiate(_blackCamera);
                _usedDisplays[index].gameObject.SetActive(true);
                _usedDisplays[index].targetDisplay = index;
            }
        }

        public List<int> GetUsedDisplays()
        {
            return _usedDisplays.Keys.ToList();
        }
    }
}
