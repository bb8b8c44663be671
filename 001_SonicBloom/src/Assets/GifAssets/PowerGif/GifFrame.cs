/*
 * Holds one decoded GIF frame: its texture, its delay and its disposal method, which defaults to
 * restoring the background colour when not given.
 */
using SimpleGif.Enums;
using UnityEngine;

namespace Assets.GifAssets.PowerGif
{
    public class GifFrame
    {
        public Texture2D Texture;
        public float Delay;
        public DisposalMethod DisposalMethod;

        public GifFrame(Texture2D texture, float delay, DisposalMethod disposalMethod = DisposalMethod.RestoreToBackgroundColor)
        {
            Texture = texture;
            Delay = delay;
            DisposalMethod = disposalMethod;
        }
    }
}
