// Stand-in for Unity's render pipeline core (UnityEngine.Rendering, engine + Core RP package): Volume,
// VolumeProfile, VolumeComponent, the volume parameters, RenderPipelineAsset, GraphicsSettings, ShadowCastingMode.
// Plain: profiles hold their components and every parameter holds its value and override state; nothing is blended
// or drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }

    /// <summary>A render pipeline's settings asset (the URP asset derives from it).</summary>
    public abstract class RenderPipelineAsset : ScriptableObject { }

    public static class GraphicsSettings
    {
        /// <summary>The project's pipeline asset; null (built-in pipeline) until the host sets one.</summary>
        public static RenderPipelineAsset defaultRenderPipeline { get; set; }
        internal static void ResetState() { defaultRenderPipeline = null; }
    }

    /// <summary>A scene volume: its weight and the profile it applies (nothing is applied here).</summary>
    public class Volume : MonoBehaviour
    {
        public float weight = 1f;
        public VolumeProfile sharedProfile;
        VolumeProfile instance;

        /// <summary>
        /// The volume's own profile. Reading it before one is set makes one: a copy of sharedProfile's components
        /// (empty if there is none), as Unity does, so changes do not touch the shared asset.
        /// </summary>
        public VolumeProfile profile
        {
            get
            {
                if (instance == null)
                {
                    instance = ScriptableObject.CreateInstance<VolumeProfile>();
                    if (sharedProfile != null)
                    {
                        instance.name = sharedProfile.name;
                        foreach (VolumeComponent c in sharedProfile.components)
                            if (c != null) instance.components.Add(c.Copy());
                    }
                }
                return instance;
            }
            set => instance = value;
        }
    }

    public class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();

        /// <summary>The component of exactly type T, if the profile has one.</summary>
        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            component = components.FirstOrDefault(c => c != null && c.GetType() == typeof(T)) as T;
            return component != null;
        }

        /// <summary>Adds a new T with every parameter's override state set to <paramref name="overrides"/>.</summary>
        public T Add<T>(bool overrides = false) where T : VolumeComponent
        {
            if (components.Any(c => c != null && c.GetType() == typeof(T)))
                throw new InvalidOperationException("Component already exists in the volume");
            var component = (T)ScriptableObject.CreateInstance(typeof(T));
            component.name = typeof(T).Name;
            component.SetAllOverridesTo(overrides);
            components.Add(component);
            return component;
        }
    }

    /// <summary>A set of volume parameters (the fields of a derived class that are VolumeParameters).</summary>
    public class VolumeComponent : ScriptableObject
    {
        public bool active = true;

        internal IEnumerable<VolumeParameter> Parameters()
        {
            var fields = new List<FieldInfo>();
            for (Type t = GetType(); t != null && t != typeof(VolumeComponent); t = t.BaseType)
                fields.InsertRange(0, t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(f => typeof(VolumeParameter).IsAssignableFrom(f.FieldType)));
            return fields.Select(f => (VolumeParameter)f.GetValue(this)).Where(p => p != null);
        }

        public void SetAllOverridesTo(bool state)
        {
            foreach (VolumeParameter p in Parameters()) p.overrideState = state;
        }

        /// <summary>A new component of the same type with the same active state and parameter values.</summary>
        internal VolumeComponent Copy()
        {
            var copy = (VolumeComponent)ScriptableObject.CreateInstance(GetType());
            copy.name = name;
            copy.active = active;
            using (var from = Parameters().GetEnumerator())
            using (var to = copy.Parameters().GetEnumerator())
                while (from.MoveNext() && to.MoveNext()) to.Current.CopyFrom(from.Current);
            return copy;
        }
    }

    public abstract class VolumeParameter
    {
        public bool overrideState { get; set; }
        internal abstract void CopyFrom(VolumeParameter other);
    }

    public class VolumeParameter<T> : VolumeParameter
    {
        protected T m_Value;
        public virtual T value { get => m_Value; set => m_Value = value; }

        public VolumeParameter() { }
        protected VolumeParameter(T value, bool overrideState) { m_Value = value; this.overrideState = overrideState; }

        internal override void CopyFrom(VolumeParameter other)
        {
            if (other is VolumeParameter<T> p) { m_Value = p.m_Value; overrideState = p.overrideState; }
        }
        public override string ToString() => $"{value} ({overrideState})";
    }

    public class FloatParameter : VolumeParameter<float>
    {
        public FloatParameter(float value, bool overrideState = false) : base(value, overrideState) { }
    }

    /// <summary>A float kept at or above <see cref="min"/>.</summary>
    public class MinFloatParameter : VolumeParameter<float>
    {
        public float min;
        public MinFloatParameter(float value, float min, bool overrideState = false) : base(value, overrideState) { this.min = min; }
        public override float value { get => m_Value; set => m_Value = Mathf.Max(value, min); }
    }

    /// <summary>A float kept between <see cref="min"/> and <see cref="max"/>.</summary>
    public class ClampedFloatParameter : VolumeParameter<float>
    {
        public float min, max;
        public ClampedFloatParameter(float value, float min, float max, bool overrideState = false) : base(value, overrideState) { this.min = min; this.max = max; }
        public override float value { get => m_Value; set => m_Value = Mathf.Clamp(value, min, max); }
    }

    public class ColorParameter : VolumeParameter<Color>
    {
        public ColorParameter(Color value, bool overrideState = false) : base(value, overrideState) { }
    }

    public class Vector4Parameter : VolumeParameter<Vector4>
    {
        public Vector4Parameter(Vector4 value, bool overrideState = false) : base(value, overrideState) { }
    }
}
