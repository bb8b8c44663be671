// Stand-in for 2D Toolkit's sprites: a sprite keeps its colour, its scale (a negative x is a flip)
// and the id of the frame the animator shows.
using UnityEngine;

public class tk2dBaseSprite : MonoBehaviour {
    public Color color = Color.white;
    public Vector3 scale = Vector3.one;
    public int spriteId;
}

public class tk2dSprite : tk2dBaseSprite {
}
