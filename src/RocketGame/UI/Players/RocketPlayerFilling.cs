/*
 * Shows a colored background panel for groups of player states and fades between groups on one
 * path. Each serialized item lists the states it covers. SetState finds the first group containing
 * the new state, and it does nothing if that group is the one already shown. Otherwise it fades
 * out, switches panels, then fades in, all queued in order on a fresh path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using org.ElvoMex.Core;
using org.ElvoMex.Core.Path;
using RocketGame.Game;
using UnityEngine;
using UnityEngine.UI;

namespace RocketGame.UI.Players
{
    public class RocketPlayerFilling : MonoBehaviourTool, IPlayerStateSubscriber
    {
        [Serializable]
        private class PilotPlayerStatusFillingData
        {
            public List<EPilotPlayerStateType> types;
            public GameObject panel;
            public Image image;
            public Image[] addImages;
            public Color color;

            /// <summary>
            /// Turns the panel on and gives the main image and every extra image this group's
            /// color.
            /// </summary>
            public void Open()
            {
                panel.SetActive(true);
                image.color = color;
                for (var i = 0; i < addImages.Length; i++)
                {
                    addImages[i].color = color;
                }
            }
        
            public void Close()
            {
                panel.SetActive(false);
            }
        }
        
        [SerializeField] private List<PilotPlayerStatusFillingData> items;
        /// <summary>
        /// Starts as a new empty list that matches no item's list, so the first SetState always
        /// animates. After that, it holds a reference to the current item's list or null.
        /// </summary>
        private List<EPilotPlayerStateType> _currentTypes = new();

        public AnimationCurve openAnim;
        public AnimationCurve closeAnim;
        public float timeAnim;

        public CanvasGroup alpha;
        
        public void SetState(EPilotPlayerStateType panelType)
        {
            // Null when no item covers the state. In that case the panels are closed and no
            // fade-in follows.
            var types = items.FirstOrDefault(t => t.types.Contains(panelType))?.types;

            // Compared by reference: two states in the same group share the same list, so moving
            // between them keeps the panel without a fade.
            if (_currentTypes == types)
                return;

            Path = CPath.Create();

            if (_currentTypes != null)
            {
                AnimClose();
            }
    
            Path.Action(() =>
            {
                OpenPanel(panelType);
            });
                
            if (types != null)
            {
                AnimOpen();
            }

            _currentTypes = types;
        }
        
        private void OpenPanel(EPilotPlayerStateType panelType)
        {
            // Every panel is closed first, then every item covering the state is opened, so more
            // than one panel can be on at once.
            foreach (var item in items)
            {
                item.Close();
            }
            
            foreach (var item in items)
            {
                if (item.types.Contains(panelType))
                {
                    item.Open();
                }
            }
            
        }
        
        private void AnimOpen()
        {
            // Both fades run a 0-to-1 parameter over timeAnim seconds, and the shape comes from
            // the animation curve; the close curve is expected to end near 0.
            EasingPath.EasingLinear(Path, timeAnim, 0, 1, f=>
            {
                SetAlpha(openAnim.Evaluate(f));
            });
        }
        
        private void AnimClose()
        {
            EasingPath.EasingLinear(Path, timeAnim, 0, 1, f=>
            {
                SetAlpha(closeAnim.Evaluate(f));
            });
        }
        
        private void SetAlpha(float value)
        {
            alpha.alpha = value;
        }
    }
}
