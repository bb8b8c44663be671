// Stand-in for Destructible2D's colliders: the solid pixels (alpha at least half) of the destructible
// on the same object become rectangles of a PolygonCollider2D, built cell by cell so that a paint
// rebuilds only the cells it touched. The edge and polygon kinds build the same shapes here.
using System.Collections.Generic;
using UnityEngine;

namespace Destructible2D {
    public abstract class D2dCollider : MonoBehaviour {
        public enum CellSizes { Square8 = 8, Square16 = 16, Square32 = 32, Square64 = 64, Square128 = 128, Square256 = 256 }

        public CellSizes CellSize = CellSizes.Square64;

        PolygonCollider2D polygon;
        List<Vector2[]>[] cells;

        void Start() {
            Rebuild();
        }

        // Without a built destructible there is nothing to shape yet; it calls back when it builds.
        public void Rebuild() {
            cells = null;
            RebuildPixels(0, 0, int.MaxValue, int.MaxValue);
        }

        public void RebuildPixels(int x0, int y0, int x1, int y1) {
            D2dDestructible destructible = GetComponent<D2dDestructible>();
            if (destructible == null || destructible.AlphaData == null) {
                return;
            }
            int size = (int)CellSize;
            int cellsX = (destructible.AlphaWidth + size - 1) / size;
            int cellsY = (destructible.AlphaHeight + size - 1) / size;
            if (cells == null) {
                cells = new List<Vector2[]>[cellsX * cellsY];
            }
            for (int cy = y0 / size; cy <= Mathf.Min(y1 / size, cellsY - 1); cy++) {
                for (int cx = x0 / size; cx <= Mathf.Min(x1 / size, cellsX - 1); cx++) {
                    cells[cx + cy * cellsX] = BuildCell(destructible, cx * size, cy * size, size);
                }
            }
            if (polygon == null) {
                polygon = gameObject.AddComponent<PolygonCollider2D>();
            }
            List<Vector2[]> paths = new List<Vector2[]>();
            foreach (List<Vector2[]> cell in cells) {
                paths.AddRange(cell);
            }
            polygon.pathCount = paths.Count;
            for (int i = 0; i < paths.Count; i++) {
                polygon.SetPath(i, paths[i]);
            }
        }

        // Runs of solid pixels in a row, merged upwards while the next row has the same run.
        static List<Vector2[]> BuildCell(D2dDestructible d, int left, int bottom, int size) {
            int right = Mathf.Min(left + size, d.AlphaWidth);
            int top = Mathf.Min(bottom + size, d.AlphaHeight);
            List<Vector2[]> rects = new List<Vector2[]>();
            List<int[]> open = new List<int[]>();
            for (int y = bottom; y <= top; y++) {
                List<int[]> next = new List<int[]>();
                for (int x = left; y < top && x < right; x++) {
                    if (!d.IsSolid(x, y)) {
                        continue;
                    }
                    int start = x;
                    while (x < right && d.IsSolid(x, y)) {
                        x++;
                    }
                    int[] run = open.Find(r => r[0] == start && r[1] == x);
                    if (run != null) {
                        open.Remove(run);
                    } else {
                        run = new int[] { start, x, y };
                    }
                    next.Add(run);
                }
                foreach (int[] r in open) {
                    rects.Add(new Vector2[] { d.PixelToLocal(r[0], r[2]), d.PixelToLocal(r[1], r[2]), d.PixelToLocal(r[1], y), d.PixelToLocal(r[0], y) });
                }
                open = next;
            }
            return rects;
        }
    }

    public class D2dPolygonCollider : D2dCollider {
    }

    public class D2dEdgeCollider : D2dCollider {
    }
}
