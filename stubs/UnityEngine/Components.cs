// Stands in for UnityEngine's art and scene components as data holders: Camera, Canvas, CanvasGroup, Animator,
// ParticleSystem, Material, Sprite, AnimationCurve (blank: linear 0..1) and Gradient (blank: white).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        /// <summary>
        /// Takes the first enabled camera on an active object; Unity requires the MainCamera tag.
        /// </summary>
        public static Camera main => EngineLoop.GameObjects.Where(go => go.activeInHierarchy)
            .Select(go => go.GetComponent<Camera>()).FirstOrDefault(camera => camera != null && camera.enabled);

        public int targetDisplay;
    }

    public sealed class Canvas : Behaviour
    {
        public Camera worldCamera { get; set; }
    }

    public class CanvasGroup : Component
    {
        public float alpha = 1f;
    }

    public class Animator : Behaviour
    {
        private readonly Dictionary<string, bool> _bools = new Dictionary<string, bool>();

        public void SetBool(string name, bool value) => _bools[name] = value;
    }

    public class ParticleSystem : Component
    {
        /// <summary>
        /// Each read returns a fresh struct, so its setters change nothing; Unity's module writes
        /// through to the particle system.
        /// </summary>
        public MainModule main => new MainModule();

        public void Play()
        {
        }

        public struct MainModule
        {
            public float simulationSpeed { get; set; }

            public float startLifetimeMultiplier { get; set; }
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        internal Material()
        {
        }

        public Material(Material source)
        {
            _values = new Dictionary<string, object>(source._values);
        }

        public void SetFloat(string name, float value) => _values[name] = value;

        public void SetColor(string name, Color value) => _values[name] = value;
    }

    public class Sprite : Object
    {
        internal Sprite()
        {
        }
    }

    [Serializable]
    public class AnimationCurve
    {
        public float Evaluate(float time) => Mathf.Clamp01(time);
    }

    [Serializable]
    public class Gradient
    {
        public Color Evaluate(float time) => Color.white;
    }
}
