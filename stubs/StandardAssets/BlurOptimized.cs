// Stand-in for Unity Standard Assets' BlurOptimized image effect: a camera component that keeps its
// blur settings (there is no rendering to blur).
namespace UnityStandardAssets.ImageEffects {
    public class BlurOptimized : UnityEngine.MonoBehaviour {
        public int blurIterations = 2;
    }
}
