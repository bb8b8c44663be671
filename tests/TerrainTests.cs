/*
 * Builds game objects, steps frames with Engine.Frames and reads back alpha data, colliders,
 * velocities and pixels to check destructible terrain, stamping and slicing, snapshots, mouse
 * painting, texture drawing and GIF previews. Helpers make solid red sprites at 10 pixels per
 * unit, write base64 assets to temporary files and turn textures into rows of '#' and '.', so
 * expected shapes read as pictures. Each test begins with Game.Reset so objects from earlier tests
 * do not leak in, and most call Game.Load before stepping frames.
 */
using System;
using System.IO;
using System.Linq;
using Assets.GifAssets.PowerGif.Examples.Scripts;
using Destructible2D;
using ProtoTurtle.BitmapDrawing;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Terrain (G13), painting (G15) and the GIF preview (G16) as the engine stand-in runs them.
/// </summary>
public class TerrainTests {
    // 4x2 PNG: the top row opaque red, the bottom row clear on the left half and red on the right.
    const string Png = "iVBORw0KGgoAAAANSUhEUgAAAAQAAAACCAYAAAB/qH1jAAAAE0lEQVR42mP4z8DwHxkzwABMAADdRAv1lU5LzwAAAABJRU5ErkJggg==";
    // 2x2 GIFs: two frames (all red, then all blue), and one with no frames at all.
    const string TwoFrameGif = "R0lGODlhAgACAIAAAP8AAAAA/yH5BAAKAAAALAAAAAACAAIAAAIEBEEQBQAh+QQACgAAACwAAAAAAgACAAACBAzDMAUAOw==";
    const string NoFrameGif = "R0lGODlhAgACAIAAAP8AAAAA/zs=";
    /// <summary>
    /// Layer index shared by the terrain objects and the layer masks, where 1 &lt;&lt; Ground is
    /// 1024.
    /// </summary>
    const int Ground = 10;

    /// <summary>
    /// Returns a w by h texture with every pixel one colour, used both as sprite source and as
    /// stamp or slice shape.
    /// </summary>
    static Texture2D Filled(int w, int h, Color color) {
        var texture = new Texture2D(w, h);
        texture.SetPixels(Enumerable.Repeat(color, w * h).ToArray());
        return texture;
    }

    // Centred on its object at 10 pixels per unit.
    static Sprite Solid(int w, int h) {
        // At 10 pixels per unit a 40 by 20 sprite spans 4 by 2 world units, from -2 to 2 across
        // and -1 to 1 up.
        return Sprite.Create(Filled(w, h, Color.red), new Rect(0, 0, w, h), Vector2.one * 0.5f, 10f);
    }

    /// <summary>
    /// Puts a solid red w by h sprite on a new object on the given layer and returns the
    /// D2dDestructible added beside it.
    /// </summary>
    static D2dDestructible Destructible(string name, int layer, int w, int h) {
        var go = new GameObject(name) { layer = layer };
        go.AddComponent<SpriteRenderer>().sprite = Solid(w, h);
        return go.AddComponent<D2dDestructible>();
    }

    // The alpha under a world point of a destructible centred on the origin at 10 pixels per unit.
    static int Alpha(D2dDestructible d, float x, float y) {
        // For a 40 by 40 destructible, point (1, 0) gives column 1*10+20 = 30 and row 0*10+20 =
        // 20, index 30 + 20*40 = 830; row 0 is the lowest, and points off the sprite index outside
        // the array.
        return d.AlphaData[(int)(x * 10 + d.AlphaWidth / 2) + (int)(y * 10 + d.AlphaHeight / 2) * d.AlphaWidth];
    }

    // Whether a collider on the ground layer covers the point.
    static bool Blocks(Vector2 point) {
        // A radius of 0.001 makes the circle act as a point test, and the mask limits it to layer
        // 10.
        return Physics2D.OverlapCircle(point, 0.001f, 1 << Ground) != null;
    }

    static string TempFile(string name, string base64) {
        // Every call makes its own temporary subdirectory, so the file's directory holds only that
        // file, which the PNG test points Application.dataPath at.
        string path = Path.Combine(Directory.CreateTempSubdirectory().FullName, name);
        File.WriteAllBytes(path, Convert.FromBase64String(base64));
        return path;
    }

    // The texture's rows from the top: '#' painted, '.' clear.
    static string[] Rows(Texture2D t) {
        // Result row r reads texture row height-1-r because GetPixel counts y from the bottom; any
        // alpha above zero counts as painted.
        return Enumerable.Range(0, t.height).Select(r => new string(Enumerable.Range(0, t.width).Select(x => t.GetPixel(x, t.height - 1 - r).a > 0 ? '#' : '.').ToArray())).ToArray();
    }

    [Fact]
    public void TerrainBecomesDestructibleOnceItHasASpriteAndHolesAreCutThroughIt() {
        Game.Reset();
        Program.BuildScene(0);
        GameSettings settings = UnityEngine.Object.FindObjectOfType<GameSettings>();
        settings.destructibleTerrain = settings.gameObject.AddComponent<DestructibleTerrain>();
        var terrain = new GameObject("Terrain") { layer = Ground };
        var renderer = terrain.AddComponent<SpriteRenderer>();
        terrain.AddComponent<MakeDestructible>();
        Game.Load();
        Engine.Frames(2);
        // While the renderer has no sprite, two frames add no D2dDestructible.
        Assert.Null(terrain.GetComponent<D2dDestructible>());

        renderer.sprite = Solid(40, 20);
        Engine.Frames(3);
        // Three frames after the 40 by 20 sprite arrives, exactly one destructible and one polygon
        // collider exist, so neither is added again each frame.
        D2dDestructible destructible = Assert.Single(terrain.GetComponents<D2dDestructible>());
        Assert.Single(terrain.GetComponents<D2dPolygonCollider>());
        Assert.True(Blocks(new Vector2(1f, 0f)));

        var blast = new GameObject("Blast");
        blast.transform.position = new Vector3(1f, 0f, 0f);
        blast.AddComponent<MakeHoleInTerrain>().holeSize = 1f;
        Engine.Frames(2);
        // The blast component removes itself once it has cut, within two frames.
        Assert.Null(blast.GetComponent<MakeHoleInTerrain>());
        Assert.Equal(0, Alpha(destructible, 1f, 0f));
        // The hole clears the centre but not a point 0.7 units to its right, so with holeSize 1 it
        // reaches less than 0.7 from the centre.
        Assert.Equal(255, Alpha(destructible, 1.7f, 0f));
        // The collider follows the hole: the centre no longer blocks while (-1, 0) on the far side
        // still does.
        Assert.False(Blocks(new Vector2(1f, 0f)));
        Assert.True(Blocks(new Vector2(-1f, 0f)));
        // Shuts the scene's Rewired down: the start, run by a later test, does not.
        Game.Reset();
    }

    [Fact]
    public void APngUnderTheDataPathBecomesTheSpriteAndADestructibleWhenAskedAndAMissingOneLeavesTheSprite() {
        Game.Reset();
        // Pointing dataPath at the temporary directory lets the bare FilePath "ground.png" find
        // the file; the old path is put back after the frames.
        string dataPath = Application.dataPath;
        Application.dataPath = Path.GetDirectoryName(TempFile("ground.png", Png));
        var ground = new GameObject("Ground") { layer = Ground };
        var loader = ground.AddComponent<LoadImageAndCreateSprite>();
        loader.donor = ground.AddComponent<SpriteRenderer>();
        loader.FilePath = "ground.png";
        loader.makeDestructible = true;
        var other = new GameObject("Other");
        var keeper = other.AddComponent<LoadImageAndCreateSprite>();
        keeper.donor = other.AddComponent<SpriteRenderer>();
        // The existing sprite is kept to show that a missing file leaves the donor's sprite
        // untouched.
        Sprite kept = keeper.donor.sprite = Solid(2, 2);
        keeper.FilePath = "missing.png";
        Game.Load();
        Engine.Frames(2);
        Application.dataPath = dataPath;

        Sprite sprite = loader.donor.sprite;
        // At 50 pixels per unit the 4 by 2 image spans 0.08 by 0.04 units.
        Assert.Equal(50f, sprite.pixelsPerUnit);
        Assert.Equal(new[] { "####", "..##" }, Rows(sprite.texture));
        Assert.Equal(4, ground.GetComponent<D2dDestructibleSprite>().AlphaWidth);
        // makeDestructible gives a D2dDestructibleSprite sized to the 4-pixel width and an edge
        // collider with Square64 cells.
        Assert.Equal(D2dCollider.CellSizes.Square64, ground.GetComponent<D2dEdgeCollider>().CellSize);
        // With the image centred, (-0.03, 0.01) lies in the opaque top-left pixel and (-0.03,
        // -0.01) in the clear bottom-left one, so the collider follows the alpha.
        Assert.True(Blocks(new Vector2(-0.03f, 0.01f)));
        Assert.False(Blocks(new Vector2(-0.03f, -0.01f)));
        Assert.Same(kept, keeper.donor.sprite);
    }

    [Fact]
    public void TheStampMatrixPlacesTheShapeAndStampingCutsEveryDestructibleOnTheMaskedLayers() {
        Game.Reset();
        // The worked example: position (2,3), size (4,1), angle 0 takes corner (0,0) to (0,2.5).
        Matrix4x4 matrix = D2dStamp.CalculateMatrix(new Vector2(2f, 3f), new Vector2(4f, 1f), 0f);
        Assert.Equal(new Vector3(0f, 2.5f, 0f), matrix.MultiplyPoint(Vector3.zero));
        // Corner (1,1) lands at (4,3.5): the unit square is scaled by size and centred on
        // position, spanning x 0 to 4 and y 2.5 to 3.5.
        Assert.Equal(new Vector3(4f, 3.5f, 0f), matrix.MultiplyPoint(new Vector3(1f, 1f, 0f)));

        // Both 4 by 4 unit destructibles sit at the origin, but only Near is on layer 10; Far is
        // on layer 11.
        D2dDestructible near = Destructible("Near", Ground, 40, 40), far = Destructible("Far", Ground + 1, 40, 40);
        Game.Load();
        Engine.Frame();
        Texture2D shape = Filled(4, 4, Color.white);
        // Size (2,0.4) turned 90 degrees: a strip 0.4 wide and 2 tall.
        D2dStamp.All(D2dDestructible.PaintType.Cut, Vector2.zero, new Vector2(2f, 0.4f), 90f, shape, Color.white, 1 << Ground);
        // (0, 0.8) is inside the strip's half height of 1 and is cut on Near, while (0.8, 0) lies
        // beyond its half width of 0.2.
        Assert.Equal(0, Alpha(near, 0f, 0.8f));
        Assert.Equal(255, Alpha(near, 0.8f, 0f));
        // The mask 1 << Ground skips Far on layer 11.
        Assert.Equal(255, Alpha(far, 0f, 0.8f));

        // Without a mask the same stamp also cuts Far.
        D2dStamp.All(D2dDestructible.PaintType.Cut, Vector2.zero, new Vector2(2f, 0.4f), 90f, shape, Color.white);
        Assert.Equal(0, Alpha(far, 0f, 0.8f));
    }

    [Fact]
    public void SlicingCutsAlongTheLineAndItsForcesPushTheBodiesOnEachSideApart() {
        Game.Reset();
        D2dDestructible destructible = Destructible("Rock", Ground, 40, 40);
        // Each body needs a collider and a Rigidbody2D for slice forces to find and move it.
        Rigidbody2D Body(float x, float y) {
            var body = new GameObject("Body");
            body.transform.position = new Vector3(x, y, 0f);
            body.AddComponent<BoxCollider2D>();
            return body.AddComponent<Rigidbody2D>();
        }
        // Above and below straddle the line y = 3, while away at x 9 lies past the line's ends at
        // x -3 and 3.
        Rigidbody2D above = Body(0f, 4f), below = Body(0f, 2f), away = Body(9f, 4f);
        Game.Load();
        Engine.Frame();

        D2dSlice.All(D2dDestructible.PaintType.Cut, new Vector2(-1f, -1f), new Vector2(1f, 1f), 0.2f, Filled(4, 4, Color.white), Color.white);
        // Points on the diagonal from (-1,-1) to (1,1) are cleared; (1.5,1.5) lies past its end
        // and (0.5,-0.5) about 0.71 off it, beyond the 0.1 half thickness, so both stay opaque.
        Assert.Equal(0, Alpha(destructible, 0.5f, 0.5f));
        Assert.Equal(0, Alpha(destructible, -0.9f, -0.9f));
        Assert.Equal(255, Alpha(destructible, 1.5f, 1.5f));
        Assert.Equal(255, Alpha(destructible, 0.5f, -0.5f));

        // The cut's edges run at y = 3 +- 0.8, through the body above the line and the one below it.
        D2dSlice.ForceAll(new Vector2(-3f, 3f), new Vector2(3f, 3f), 1.6f, 10f, ForceMode2D.Impulse);
        // Each body moves only along y and away from the line, up above it and down below it.
        Assert.True(above.velocity.y > 0f && above.velocity.x == 0f);
        Assert.True(below.velocity.y < 0f && below.velocity.x == 0f);
        Assert.Equal(Vector2.zero, away.velocity);
    }

    [Fact]
    public void SnapshotDataIsMadeOnFirstReadAndClearEmptiesIt() {
        Game.Reset();
        var snapshot = new GameObject("Snapshot").AddComponent<D2dSnapshot>();
        snapshot.DataRaw = null;
        // Clear on a snapshot with no data leaves DataRaw null instead of creating data.
        snapshot.Clear();
        Assert.Null(snapshot.DataRaw);
        // Reading Data creates the data and stores it, so DataRaw then returns that same instance.
        D2dSnapshotData data = snapshot.Data;
        Assert.Same(data, snapshot.DataRaw);
        data.AlphaData = new byte[] { 255 };
        data.AlphaWidth = data.AlphaHeight = 1;
        // Clear keeps the data object but sets its AlphaData to null.
        snapshot.Clear();
        Assert.Same(data, snapshot.Data);
        Assert.Null(data.AlphaData);
    }

    [Fact]
    public void AHeldLeftButtonPaintsUnderTheMouseAndARightClickRestoresTheSavedTexture() {
        Game.Reset();
        // The camera's size 1 shows world -1 to 1 both ways across the 512 by 512 screen, the
        // quad's full extent.
        Screen.width = Screen.height = 512;
        var camera = new GameObject("Main Camera") { tag = "MainCamera" };
        camera.transform.position = new Vector3(0f, 0f, -10f);
        Camera lens = camera.AddComponent<Camera>();
        lens.orthographic = true;
        lens.orthographicSize = 1f;
        // A quad filling the screen, its texture coordinates running with the screen's.
        var quad = new GameObject("Canvas Quad");
        // Its uv corners match its vertex corners, so screen pixel (384,128) falls at uv
        // (0.75,0.25), texture pixel (384,128) on a 512-wide texture.
        quad.AddComponent<MeshCollider>().sharedMesh = new Mesh {
            vertices = new Vector3[] { new Vector2(-1f, -1f), new Vector2(1f, -1f), new Vector2(1f, 1f), new Vector2(-1f, 1f) },
            triangles = new[] { 0, 2, 1, 0, 3, 2 },
            uv = new[] { Vector2.zero, Vector2.right, Vector2.one, Vector2.up }
        };
        var renderer = quad.AddComponent<MeshRenderer>();
        quad.AddComponent<Example>();
        Game.Load();
        Input.mousePosition = new Vector2(384f, 128f);
        Engine.Frame();
        var texture = (Texture2D)renderer.material.mainTexture;
        // After one frame with no button held, the texture Example put on the renderer is still
        // clear under the mouse.
        Assert.Equal(0f, texture.GetPixel(384, 128).a);

        Input.SetMouseButton(0, true);
        Engine.Frames(2);
        // Two held frames paint under the mouse and 8 pixels to the right but not 12 pixels above,
        // so the brush reaches at least 8 and under 12 pixels that way.
        Assert.Equal(1f, texture.GetPixel(384, 128).a);
        Assert.Equal(1f, texture.GetPixel(392, 128).a);
        Assert.Equal(0f, texture.GetPixel(384, 140).a);
        Input.mousePosition = new Vector2(100f, 400f);
        Engine.Frames(2);
        // Moving the mouse while the button stays held paints at the new point too.
        Assert.Equal(1f, texture.GetPixel(100, 400).a);

        Input.SetMouseButton(0, false);
        Engine.Frame();
        Input.mousePosition = new Vector2(200f, 200f);
        Engine.Frames(2);
        // With the button released, moving the mouse paints nothing.
        Assert.Equal(0f, texture.GetPixel(200, 200).a);

        Input.SetMouseButton(1, true);
        Engine.Frame();
        // The right click restores pixels into the same texture object, clearing both points of
        // the one held stroke.
        Assert.Same(texture, renderer.material.mainTexture);
        Assert.Equal(0f, texture.GetPixel(384, 128).a);
        Assert.Equal(0f, texture.GetPixel(100, 400).a);

        // Eleven strokes, the first at (384, 128), then eleven right clicks: only maxUndo (10) are taken back.
        Input.SetMouseButton(1, false);
        Input.mousePosition = new Vector2(384f, 128f);
        for (int stroke = 0; stroke < 11; stroke++) {
            Input.SetMouseButton(0, true);
            Engine.Frames(2);
            Input.SetMouseButton(0, false);
            Engine.Frame();
            Input.mousePosition = new Vector2(200f, 200f);
        }
        for (int undo = 0; undo < 11; undo++) {
            Input.SetMouseButton(1, true);
            Engine.Frame();
            Input.SetMouseButton(1, false);
            Engine.Frame();
        }
        // The first stroke stays at (384,128) because the ten undos only reach the later strokes
        // at (200,200).
        Assert.Equal(1f, texture.GetPixel(384, 128).a);
        Assert.Equal(0f, texture.GetPixel(200, 200).a);
    }

    [Fact]
    public void PixelsCountFromTheTopLinesStopBeforeTheirEndAndRectanglesOutlineAndFill() {
        Game.Reset();
        var texture = new Texture2D(6, 4);
        // DrawPixel counts y from the top, so (0,0) paints the top-left pixel; (6,1) and (1,4),
        // just past the 6 by 4 edges, change nothing.
        texture.DrawPixel(0, 0, Color.red);
        texture.DrawPixel(6, 1, Color.red);
        texture.DrawPixel(1, 4, Color.red);
        // The line from (1,1) to (5,2) paints x 1 to 3 on row 1 and x 4 on row 2, leaving its end
        // (5,2) clear.
        texture.DrawLine(1, 1, 5, 2, Color.red);
        // The Vector2 overload from (5,3) to (3,3) paints x 3 and 4 of the bottom row and leaves x
        // 5 clear.
        texture.DrawLine(new Vector2(5f, 3f), new Vector2(3f, 3f), Color.red);
        Assert.Equal(new[] { "#.....", ".###..", "....#.", "...##." }, Rows(texture));

        texture = new Texture2D(7, 5);
        texture.DrawRectangle(new Rect(0f, 0f, 3f, 4f), Color.red);
        // The filled Rect at (5,1), 2 wide and 3 high, covers x 5 and 6 on rows 1 to 3 counted
        // from the top.
        texture.DrawFilledRectangle(new Rect(5f, 1f, 2f, 3f), Color.red);
        Assert.Equal(new[] { "####...", "#..#.##", "#..#.##", "#..#.##", "###...." }, Rows(texture));
    }

    [Fact]
    public void CirclesAndFilledCirclesAndFloodFillRecolouringOnlyTheConnectedRegion() {
        Game.Reset();
        var texture = new Texture2D(9, 9);
        // Radius 3 about (4,4) gives a ring whose outer columns are x 1 and 7 and outer rows 1 and
        // 7.
        texture.DrawCircle(4, 4, 3, Color.red);
        string[] ring = { ".........", "...###...", "..#...#..", ".#.....#.", ".#.....#.", ".#.....#.", "..#...#..", "...###...", "........." };
        Assert.Equal(ring, Rows(texture));

        // The fill from the centre stops at the red ring: (2,4) inside turns blue, the ring stays
        // red and (0,4) outside stays clear.
        texture.FloodFill(4, 4, Color.blue);
        Assert.Equal(Color.blue, texture.GetPixel(2, 4));
        Assert.Equal(Color.red, texture.GetPixel(1, 4));
        Assert.Equal(0f, texture.GetPixel(0, 4).a);
        // Filling from a corner goes round the ring to the opposite corner but leaves the blue
        // inside alone.
        texture.FloodFill(0, 0, Color.white);
        Assert.Equal(Color.white, texture.GetPixel(8, 8));
        Assert.Equal(Color.blue, texture.GetPixel(4, 4));

        var disc = new Texture2D(9, 9);
        disc.DrawFilledCircle(4, 4, 3, Color.red);
        Assert.Equal(new[] { ".........", "...##....", "..####...", ".######..", ".######..", ".######..", "..####...", "...##....", "........." }, Rows(disc));
    }

    [Fact]
    public void TheFirstFrameOfAGifBecomesTheImagesSpriteAndAGifWithNoFramesLeavesIt() {
        Game.Reset();
        var shown = new GameObject("Preview").AddComponent<Image>();
        var preview = shown.gameObject.AddComponent<PreviewExample>();
        preview.Image = shown;
        preview.LargeSample = TempFile("two.gif", TwoFrameGif);
        var kept = new GameObject("Empty").AddComponent<Image>();
        Sprite before = kept.sprite = Solid(2, 2);
        var empty = kept.gameObject.AddComponent<PreviewExample>();
        empty.Image = kept;
        empty.LargeSample = TempFile("none.gif", NoFrameGif);
        Game.Load();
        Engine.Frame();

        // After one frame the image shows a 2 by 2 texture entirely red, the first frame rather
        // than the second.
        Texture2D first = shown.sprite.texture;
        Assert.Equal(2, first.width);
        Assert.Equal(2, first.height);
        Assert.All(first.GetPixels(), pixel => Assert.Equal(Color.red, pixel));
        // A GIF with no frames leaves the image's existing sprite object in place.
        Assert.Same(before, kept.sprite);
    }
}
