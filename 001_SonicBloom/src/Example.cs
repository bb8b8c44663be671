using System.Collections;
using System.Collections.Generic;
using ProtoTurtle.BitmapDrawing;
using UnityEngine;

/// <summary>
/// While the left button is held, paints a random-hue filled circle of radius 10 each frame at the
/// mouse's point on this object. A right click restores the last saved texture.
/// </summary>
public class Example : MonoBehaviour {
    private enum MouseState {
        Held, Released
    }

    Stack<Texture2D> textures;
    [SerializeField]
    int maxUndo = 10;
    Texture2D currentTexture;
    [SerializeField]
    int currentIndex;

    int width = 512;
    int height = 512;

    Color[] clearPixels;
    Color currentColor;
    MouseState currentState;
    [SerializeField]
    Vector2 mousePos;
    Collider ourCollider;
    // Use this for initialization
    void Start () {
        //create a clear list of colors so that our texture begins by being blank
        clearPixels = new Color[width * height];
        //fill the pixels list with clear and nothing
        Color blank = Color.clear;

        for (int i = 0; i < clearPixels.Length; i++) {
            clearPixels[i] = blank;
        }
        //fetch our collider so we can raycast against it
        ourCollider = GetComponent<Collider>();

        //begin the undo stack
        currentIndex = 0;
        textures = new Stack<Texture2D>();
        //create a new blank texture to draw on
        currentTexture = new Texture2D(width, height, TextureFormat.ARGB32, false);
        for (int i = 0; i < maxUndo; i++) {
            //add the texture to the top of the stack
            textures.Push(currentTexture);
        }

        textures.TrimExcess();
        
        //get rid of things like antialiasing, instead just take the nearest pixel
        currentTexture.filterMode = FilterMode.Point;
        //prevent glitch artifacts at the corner of the texture, MAYBE
        currentTexture.wrapMode = TextureWrapMode.Clamp;
        //clear this texture and push it to the GPU
        currentTexture.SetPixels(clearPixels);
        currentTexture.Apply();
        UpdateMaterial();

        //start in a neutral state
        currentState = MouseState.Released;
    }
	
	// Update is called once per frame
	void Update () {
        switch (currentState) {
            case MouseState.Released:
                LookForPress();
                break;
            case MouseState.Held:
                UpdatePicture();
                break;
            default:
                break;
        }

        // The ray is cast after the state switch, so drawing uses the mouse position from the
        // previous frame. mousePos keeps its old value when the ray misses this collider.
        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        RaycastHit hit;
        Physics.Raycast(ray, out hit);
        if (hit.collider == ourCollider) {
            // textureCoord2 is the hit's second UV set and is only filled in for a MeshCollider. y
            // is flipped because the drawing helpers measure from the top.
            Vector2 textureCoord = hit.textureCoord2;
            mousePos = new Vector2(textureCoord.x, 1-textureCoord.y);
        }
	}

    void LookForPress() {
        if (Input.GetMouseButtonDown(0)) {
            currentColor = Color.HSVToRGB(Random.value, 1, 1);
            currentState = MouseState.Held;
            // The snapshot is taken on press, before any stroke pixels, so one right click undoes
            // a whole stroke.
            SavePreviousState();
        }
        if (Input.GetMouseButtonDown(1)) {
            Debug.Log("reverting");
            RevertState();
        }
    }

    void UpdatePicture() {
        
        if (Input.GetMouseButtonUp(0)) {
            // This frame still draws a circle after the state changes.
            currentState = MouseState.Released;
        }
        // UV in 0..1 is scaled to pixels; u 0.5 gives x 256.
        BitmapDrawingExtensions.DrawFilledCircle(currentTexture, Mathf.RoundToInt(mousePos.x * width), Mathf.RoundToInt(mousePos.y * height), 10, currentColor);
        currentTexture.Apply();
    }

    void SavePreviousState() {
        Texture2D oldPic = new Texture2D(width, height, TextureFormat.ARGB32, false);
        //get rid of things like antialiasing, instead just take the nearest pixel
        oldPic.filterMode = FilterMode.Point;
        //prevent glitch artifacts at the corner of the texture, MAYBE
        oldPic.wrapMode = TextureWrapMode.Clamp;
        oldPic.SetPixels(currentTexture.GetPixels());
        oldPic.Apply();
        textures.Push(oldPic);
        // Only the newest maxUndo states are kept; the oldest one is let go.
        if (textures.Count > maxUndo) {
            Texture2D[] kept = textures.ToArray();
            textures = new Stack<Texture2D>();
            for (int i = maxUndo - 1; i >= 0; i--) textures.Push(kept[i]);
            if (kept[maxUndo] != currentTexture) Destroy(kept[maxUndo]);
        }
        Debug.Log(textures.Count);
        UpdateMaterial();
    }

    void RevertState() {
        // The guard keeps Pop off an empty stack, which would throw InvalidOperationException.
        if (textures.Count > 0) {
            Texture2D oldTex = textures.Pop();
            currentTexture.SetPixels(oldTex.GetPixels());
            if (oldTex != currentTexture) Destroy(oldTex);
            UpdateMaterial();
            }
    }
    void UpdateMaterial() {
        //turn the current pixels stored to AN ACTUAL PICTURE
        currentTexture.Apply();
        //fetch our material
        Material mat = GetComponent<Renderer>().material;
        //display the texture on it
        mat.mainTexture = currentTexture;
    }
}
