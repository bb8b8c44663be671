/*
 * An empty MonoBehaviour; adding it to an object adds no behaviour.
 */
using UnityEngine;

namespace Assets.GifAssets
{
    public class Screenshot : MonoBehaviour
    {
    }
}
