/*
 * Plays its serialized animation on each Show call, which RocketPlayer makes on device button
 * presses.
 */
using org.ElvoMex.Tools.Anims.AnimCore;
using UnityEngine;

namespace RocketGame.UI.Players
{
    public class RocketPlayerInputAnim : MonoBehaviour
    {
        [SerializeField] private AxAnim anim;

        public void Show()
        {
            anim.Play();
        }
    }
}
