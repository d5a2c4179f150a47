// Stands in for Coffee.UIExtensions.UIParticle (UI particle effect; nothing is drawn).
using UnityEngine;

namespace Coffee.UIExtensions
{
    public class UIParticle : MonoBehaviour
    {
        public float scale = 1f;

        public void Play()
        {
        }
    }
}
