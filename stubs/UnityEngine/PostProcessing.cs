// Stand-in for UnityEngine.Rendering.PostProcessing (post-processing stack v2): volumes and profiles keep
// their settings and draw nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering.PostProcessing
{
    public class ParameterOverride<T>
    {
        public T value;
    }
    [Serializable] public sealed class BoolParameter : ParameterOverride<bool> { }

    public abstract class PostProcessEffectSettings : Object
    {
        public BoolParameter enabled = new BoolParameter();
    }
    public sealed class Bloom : PostProcessEffectSettings { }
    public sealed class AmbientOcclusion : PostProcessEffectSettings { }

    public sealed class PostProcessProfile : Object
    {
        public List<PostProcessEffectSettings> settings = new List<PostProcessEffectSettings>();
        // the scene's profile is not loaded: a setting asked for is made with its defaults
        public T GetSetting<T>() where T : PostProcessEffectSettings
        {
            foreach (PostProcessEffectSettings s in settings) if (s is T t) return t;
            T made = (T)Activator.CreateInstance(typeof(T), true);
            settings.Add(made);
            return made;
        }
    }

    public sealed class PostProcessVolume : MonoBehaviour
    {
        PostProcessProfile _profile;
        public PostProcessProfile profile { get => _profile ??= new PostProcessProfile(); set => _profile = value; }
    }
}
