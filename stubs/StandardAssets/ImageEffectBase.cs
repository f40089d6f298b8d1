// Stand-in for Standard Assets' image effect base class.
namespace UnityStandardAssets.ImageEffects
{
    public class ImageEffectBase : UnityEngine.MonoBehaviour
    {
        protected virtual void Start() { }
    }
}
