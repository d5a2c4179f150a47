/*
 * Keeps this object alive across scene loads and, each time it is enabled, points its canvas at
 * whatever camera is currently Camera.main.
 */
using UnityEngine;

namespace SolreTec.Common.GameComponents
{
    public class CrossSceneCanvas : MonoBehaviour
    {
        [SerializeField] private Canvas _canvas;
        
        private void Awake()
        {
            DontDestroyOnLoad(gameObject);
        }

        private void OnEnable()
        {
            _canvas.worldCamera = Camera.main;
        }
    }
}
