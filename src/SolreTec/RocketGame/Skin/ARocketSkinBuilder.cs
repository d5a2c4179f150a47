using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SolreTec.RocketGame.Skin
{
    public abstract class ARocketSkinBuilder : MonoBehaviour
    {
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
        Wings,
        Window,
        Engine,
    }

    [Serializable]
    public class RocketElements
    {
        public ComponentType Type;
        public Image[] Images;
    }
}
