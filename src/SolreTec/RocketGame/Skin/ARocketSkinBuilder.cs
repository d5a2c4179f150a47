/*
 * Rocket skin builders listen for the model's "UpdateRocketSkin" event, re-initialize, and then
 * apply the element indexes of the stored "RocketCustomSkin"; subclasses supply Initialize,
 * UpdateSkin and SetSpeed. The binding is made through AutoBind, so it is removed when the object
 * is destroyed.
 */
using System;
using System.Collections.Generic;
using org.ElvoMex.Core;
using UnityEngine.UI;
using ZalmeNo.Internal.Proto.Stellar;

namespace SolreTec.RocketGame.Skin
{
    public abstract class ARocketSkinBuilder : Binder
    {
        protected override void BindOnStart()
        {
            base.BindOnStart();
            AutoBind("UpdateRocketSkin", OnUpdateRocketSkin);
        }

        private void OnUpdateRocketSkin()
        {
            Initialize();
            // With no custom skin stored, UpdateSkin receives null, so implementations must accept
            // it.
            UpdateSkin(Model.Get<PPilotCustomSkin>("RocketCustomSkin")?.RocketElements);
        }

        public abstract void Initialize();
        public abstract void UpdateSkin(IList<int> skinParams);
        public abstract void SetSpeed(float speed);
    }

    public interface ISkinBuilder
    {
        void Initialize();
        void UpdateSkin(IList<int> skinParams);
        void SetSpeed(float speed);
    }

    // Element types are the indexes of PPilotCustomSkin.rocket_elements.
    public enum ComponentType
    {
        Body,
        Nose,
        Decal,
        Flag,
        Logo,
        Window,
        LeftWing,
        RightWing,
    }

    /// <summary>
    /// Pairs an element type with the UI images that show it.
    /// </summary>
    [Serializable]
    public class RocketElements
    {
        public ComponentType Type;
        public Image[] Images;
    }
}
