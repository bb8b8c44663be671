// Stand-in for Power GIF and SimpleGif: Gif.DecodeIterator hands the GIF to StbImageSharp and yields
// each whole frame as a texture (rows turned bottom-up, as textures keep them) with its delay in
// seconds as the project's GifFrame (StbImageSharp gives no disposal method, so the frame keeps its
// default); ExampleBase is the examples' base with the path of their sample file. Compiled with the
// game (Assembly-CSharp.csproj), as Unity compiles the package's scripts beside GifFrame.
using System.Collections.Generic;
using System.IO;
using StbImageSharp;
using UnityEngine;

namespace SimpleGif.Enums {
    public enum DisposalMethod { NoDisposalSpecified, DoNotDispose, RestoreToBackgroundColor, RestoreToPrevious }
}

namespace Assets.GifAssets.PowerGif {
    public static class Gif {
        public static IEnumerable<GifFrame> DecodeIterator(byte[] bytes, FilterMode filterMode) {
            foreach (AnimatedFrameResult frame in ImageResult.AnimatedGifFramesFromStream(new MemoryStream(bytes), ColorComponents.RedGreenBlueAlpha)) {
                int w = frame.Width, h = frame.Height;
                Color32[] pixels = new Color32[w * h];
                for (int y = 0; y < h; y++) {
                    for (int x = 0; x < w; x++) {
                        int i = ((h - 1 - y) * w + x) * 4;
                        pixels[y * w + x] = new Color32(frame.Data[i], frame.Data[i + 1], frame.Data[i + 2], frame.Data[i + 3]);
                    }
                }
                Texture2D texture = new Texture2D(w, h);
                texture.filterMode = filterMode;
                texture.SetPixels32(pixels);
                texture.Apply();
                yield return new GifFrame(texture, frame.DelayInMs / 1000f);
            }
        }
    }

    public class ExampleBase : MonoBehaviour {
        public string LargeSample = "Assets/GifAssets/PowerGif/Examples/Samples/Large.gif";
    }
}
