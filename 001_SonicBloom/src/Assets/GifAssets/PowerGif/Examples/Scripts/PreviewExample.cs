/*
 * Shows a GIF's first frame as a still preview: the LargeSample file is decoded with point
 * filtering, only the first frame's texture is taken, and it becomes a centred sprite on Image.
 */
using System.IO;
using Assets.GifAssets.PowerGif;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.GifAssets.PowerGif.Examples.Scripts
{
    public class PreviewExample : ExampleBase
    {
        public Image Image;

        public void Start()
        {
            var bytes = File.ReadAllBytes(LargeSample);
            var frames = Gif.DecodeIterator(bytes, FilterMode.Point);

            Texture2D texture = null;
            foreach (var frame in frames)
            {
                texture = frame.Texture;
                break;
            }
            
            // A GIF that yields no frames leaves Image untouched.
            if(texture == null)
                return;

            Image.sprite = Sprite.Create(texture, new Rect(0.0f, 0.0f, texture.width, texture.height), new Vector2(0.5f, 0.5f), 100.0f);
        }
    }
}
