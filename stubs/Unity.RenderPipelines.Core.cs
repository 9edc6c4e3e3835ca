// Stand-in for the Scriptable Render Pipeline core package (Unity.RenderPipelines.Core.Runtime):
// volumes, their profiles, components and parameters. Nothing is blended or rendered; a volume only
// holds its profile.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Rendering
{
    public class Volume : MonoBehaviour
    {
        public bool isGlobal { get; set; }
        public float priority { get; set; }
        public float weight { get; set; } = 1f;
        public VolumeProfile? sharedProfile { get; set; }
    }

    public class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components { get; } = new();

        /// <summary>Creates the component with every parameter's overrideState set to overrides.</summary>
        public VolumeComponent Add(Type type, bool overrides = false)
        {
            var component = (VolumeComponent)CreateInstance(type);
            foreach (FieldInfo field in type.GetFields())
            {
                if (field.GetValue(component) is VolumeParameter parameter)
                {
                    parameter.overrideState = overrides;
                }
            }
            components.Add(component);
            return component;
        }
    }

    public class VolumeComponent : ScriptableObject
    {
        public bool active { get; set; } = true;
    }

    public abstract class VolumeParameter
    {
        public bool overrideState { get; set; }
    }

    public class VolumeParameter<T> : VolumeParameter
    {
        public VolumeParameter(T value)
        {
            this.value = value;
        }

        public T value { get; set; }
    }
}
