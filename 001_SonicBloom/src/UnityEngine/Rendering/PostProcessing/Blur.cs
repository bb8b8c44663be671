/*
 * Settings for a blur post-process effect bound to BlurEffect and run after the stack; Mode uses
 * BlurModeParameter so the BlurEffect.Mode enum can be overridden like the other parameters.
 */
using System;

namespace UnityEngine.Rendering.PostProcessing
{
    [Serializable]
    [PostProcess(typeof(BlurEffect), PostProcessEvent.AfterStack, "Unity/Legacy/Blur", true)]
    public sealed class Blur : PostProcessEffectSettings
    {
        public BlurModeParameter Mode = new BlurModeParameter();
        public IntParameter Downsample = new IntParameter { value = 1 };
        public IntParameter BlurIterations = new IntParameter { value = 1 };
        public FloatParameter BlurSize = new FloatParameter { value = 3 };
    }
    
    [Serializable]
    public sealed class BlurModeParameter : ParameterOverride<BlurEffect.Mode> { }
}
