// Stand-in for Unity's post-processing stack: the base of effect settings, the attribute that ties
// settings to their renderer and stage, typed parameters that keep their value, and the legacy
// BlurEffect renderer with its modes.
using System;

namespace UnityEngine.Rendering.PostProcessing {
    public enum PostProcessEvent { BeforeTransparent, BeforeStack, AfterStack }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PostProcessAttribute : Attribute {
        public readonly Type renderer;
        public readonly PostProcessEvent eventType;
        public readonly string menuItem;
        public readonly bool allowInSceneView;

        public PostProcessAttribute(Type renderer, PostProcessEvent eventType, string menuItem, bool allowInSceneView = true) {
            this.renderer = renderer;
            this.eventType = eventType;
            this.menuItem = menuItem;
            this.allowInSceneView = allowInSceneView;
        }
    }

    public abstract class PostProcessEffectSettings : ScriptableObject {
    }

    [Serializable]
    public class ParameterOverride<T> {
        public T value;

        public static implicit operator T(ParameterOverride<T> prop) {
            return prop.value;
        }
    }

    [Serializable]
    public sealed class IntParameter : ParameterOverride<int> {
    }

    [Serializable]
    public sealed class FloatParameter : ParameterOverride<float> {
    }

    public sealed class BlurEffect {
        public enum Mode { StandardGauss, SgxGauss }
    }
}
