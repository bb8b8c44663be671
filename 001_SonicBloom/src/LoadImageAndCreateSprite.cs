/*
 * At start, reads an image file at a path relative to the application's data folder into a
 * texture, wraps the whole texture in a sprite pivoted at its center at 50 pixels per unit, and
 * assigns it to the donor renderer. When makeDestructible is set, it then adds Destructible2D
 * sprite and edge collider components to the donor's object and rebuilds the destructible sprite.
 */
using UnityEngine;
using UnityEngine.UI;
using System.IO;
using Destructible2D;

public class LoadImageAndCreateSprite : MonoBehaviour
{
    //Component for Destructions
    public bool makeDestructible;

	public string FilePath;
    public SpriteRenderer donor;

    private void Start()
    {
        //retrieved loaded Texture
        Texture2D tex = LoadPNG(FilePath);
        // LoadPNG returns null when the file is missing, so the donor keeps its current sprite
        // then.
        if(tex!=null)
        {
            //create where to draw the texture in world
            Sprite sp = Sprite.Create(tex, new Rect(0.0f, 0.0f, tex.width, tex.height), Vector2.one * 0.5f, 50.0f);
            donor.sprite = sp;

            //Can makeit destructible
            if (makeDestructible)
            {
                D2dDestructibleSprite des = donor.gameObject.AddComponent<D2dDestructibleSprite>();
                D2dEdgeCollider coll = donor.gameObject.AddComponent<D2dEdgeCollider>();
                coll.CellSize = D2dEdgeCollider.CellSizes.Square64;
                des.Rebuild();
            }

        }

    }

    public static Texture2D LoadPNG(string filePath)
    {

        Texture2D tex = null;
        byte[] fileData;
        // Path.Combine returns filePath unchanged when it is already absolute.
        string FP = Path.Combine(Application.dataPath, filePath);
        if (File.Exists(FP))
        {
            Debug.Log("Trying at least");
            fileData = File.ReadAllBytes(FP);
            tex = new Texture2D(2, 2);
            tex.LoadImage(fileData); //..this will auto-resize the texture dimensions.
        }
        else
        {
            Debug.Log(FP + " NOT FOUND");
        }
        return tex;
    }
    private void Update()
    {
       
    }

}
