// Stand-in for the engine's render pipeline volumes (UnityEngine.Rendering and the HD pipeline's
// UnityEngine.Rendering.HighDefinition): a volume and its profile hold weight and overrides.
// Nothing is rendered.
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public class Volume : MonoBehaviour
    {
        public bool isGlobal;
        public float priority;
        public float weight = 1f;
        public VolumeProfile sharedProfile;
    }

    public class VolumeProfile : ScriptableObject
    {
        public readonly List<VolumeComponent> components = new List<VolumeComponent>();

        /// <summary>
        /// The overrides argument is ignored: Unity's Add with true marks every parameter of the
        /// new component as overridden, while here they stay off until Override is called.
        /// </summary>
        public T Add<T>(bool overrides = false) where T : VolumeComponent, new()
        {
            var component = new T();
            components.Add(component);
            return component;
        }
    }

    public class VolumeComponent : ScriptableObject { }

    public class VolumeParameter<T>
    {
        public T value;
        public bool overrideState;

        public void Override(T x)
        {
            overrideState = true;
            value = x;
        }
    }
}

namespace UnityEngine.Rendering.HighDefinition
{
    public enum VignetteMode { Procedural, Masked }

    public class MotionBlur : VolumeComponent
    {
        public VolumeParameter<float> intensity = new VolumeParameter<float>();
        public VolumeParameter<float> maximumVelocity = new VolumeParameter<float>();
        public VolumeParameter<float> minimumVelocity = new VolumeParameter<float>();
    }

    public class ColorAdjustments : VolumeComponent
    {
        public VolumeParameter<Color> colorFilter = new VolumeParameter<Color>();
    }

    public class Bloom : VolumeComponent
    {
        public VolumeParameter<float> intensity = new VolumeParameter<float>();
    }

    public class Vignette : VolumeComponent
    {
        public VolumeParameter<VignetteMode> mode = new VolumeParameter<VignetteMode>();
        public VolumeParameter<float> intensity = new VolumeParameter<float>();
        public VolumeParameter<float> smoothness = new VolumeParameter<float>();
        public VolumeParameter<float> roundness = new VolumeParameter<float>();
        public VolumeParameter<bool> rounded = new VolumeParameter<bool>();
    }
}
