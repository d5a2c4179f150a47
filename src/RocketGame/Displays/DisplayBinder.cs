/*
 * Points a camera at the display index held in the model field named by _field. It reads the index
 * on start and again on each matching On<field>Changed event, and it retargets the camera only
 * when DisplayActivating accepts the index.
 */
using org.ElvoMex.Core;
using UnityEngine;

namespace RocketGame.Displays
{
    public class DisplayBinder : Binder
    {
        [SerializeField] private Camera _camera;
        [SerializeField] private string _field;

        protected override void BindOnStart()
        {
            base.BindOnStart();
            AutoBind("On" + _field + "Changed",
                OnValueChanged
            );
            OnValueChanged();
        }

        private void OnValueChanged()
        {
            int display = Model.GetInt(_field, 0);
            if (DisplayActivating.Instance == null) return;
            if (DisplayActivating.Instance.ActivateDisplay(display))
            {
                _camera.targetDisplay = display;
            }
            else
            {
                Log.Warn($"Display index {display} is out of range. Available: {Display.displays.Length}");
            }
        }
    }
}
