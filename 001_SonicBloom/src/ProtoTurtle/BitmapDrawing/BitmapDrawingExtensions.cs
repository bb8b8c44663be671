/*
 * Extension methods that draw pixels, circle outlines, filled circles, lines, rectangles and flood
 * fills onto a Texture2D in top-left coordinates, flipping y to Unity's bottom-up rows before
 * writing. Circles use the midpoint algorithm, which feeds each octant step to point plots or
 * horizontal spans. Spans and rectangle edges go through the Bresenham Line routine, and each
 * SetPixel call sits behind a bounds check. Writes use SetPixel or SetPixels, so changes reach the
 * GPU only after the caller calls Apply.
 */
using System;
using System.Collections.Generic;
using UnityEngine;  

namespace ProtoTurtle.BitmapDrawing
{
    public static class BitmapDrawingExtensions
    {
        #region Methods

        public static void DrawPixel(this Texture2D texture, int x, int y, Color color)
        {
            // Bounds are checked in top-left coordinates before the flip, and off-texture points
            // are dropped without error.
            if (x < 0 || x >= texture.width || y < 0 || y >= texture.height) return;
            texture.SetPixel(x, TransformToLeftTop_y(y, texture.height), color);
        }

        /// <summary>
        /// Checks against the given width and height instead of the texture's, so Line can read the
        /// texture size once per line.
        /// </summary>
        public static void DrawPixel(this Texture2D texture, int x, int y, int width, int height, Color color)
        {
            if (x < 0 || x >= width || y < 0 || y >= height) return;
            texture.SetPixel(x, TransformToLeftTop_y(y, height), color);
        }
        #region Circle

        public static void DrawCircle(this Texture2D texture, int x, int y, int radius, Color color)
        {
            Circle(texture, x, y, radius, color);
        }

        public static void DrawFilledCircle(this Texture2D texture, int x, int y, int radius, Color color)
        {
            Circle(texture, x, y, radius, color, true);
        }

        /// <summary>
        /// Midpoint walk over one octant: x0 starts at radius and y0 at 0, y0 rises each step, x0
        /// drops once error is non-negative, and the walk stops when y0 passes x0. For radius 10,
        /// error goes −9, −6, −1, 6 as (10,0), (10,1) and (10,2) are plotted, and after (10,3) x0
        /// drops to 9. A negative radius draws nothing.
        /// </summary>
        private static void Circle(Texture2D texture, int x, int y, int radius, Color color, bool filled = false)
        {
            int error = 1 - radius;
            int x0 = radius;
            int y0 = 0;

            while (x0 >= y0)
            {
                if (!filled)
                {
                    PlotCircle(texture, x0, x, y0, y, color);
                }
                else
                {
                    ScanLineCircle(texture, x0, x, y0, y, color);
                }

                y0++;
                if (error < 0)
                {
                    error += 2 * y0 + 1;
                }
                else
                {
                    x0--;
                    error += 2 * (y0 - x0 + 1);
                }
            }
        }

        /// <summary>
        /// cx and cy are the octant offsets and x, y the centre; swapping and negating the offsets
        /// gives the eight mirror points.
        /// </summary>
        private static void PlotCircle(Texture2D texture, int cx, int x, int cy, int y, Color color)
        {
            //we transform into different octets of the circle to draw all perimeter's points
            DrawPixel(texture, cx + x, cy + y, color);
            DrawPixel(texture, cy + x, cx + y, color);

            DrawPixel(texture, -cx + x, cy + y, color);
            DrawPixel(texture, -cy + x, cx + y, color);

            DrawPixel(texture, -cx + x, -cy + y, color);
            DrawPixel(texture, -cy + x, -cx + y, color);

            DrawPixel(texture, cx + x, -cy + y, color);
            DrawPixel(texture, cy + x, -cx + y, color);
        }

        /// <summary>
        /// Joins mirrored points with four horizontal spans, on rows y+cy, y+cx, y−cy and y−cx.
        /// </summary>
        private static void ScanLineCircle(Texture2D texture, int cx, int x, int cy, int y, Color color)
        {
            //we transform into different octets of the circle to draw everything between the perimeter's points
            DrawLine(texture, cx + x, cy + y, -cx + x, cy + y, color);
            DrawLine(texture, cy + x, cx + y, -cy + x, cx + y, color);

            DrawLine(texture, -cx + x, -cy + y, cx + x, -cy + y, color);
            DrawLine(texture, -cy + x, -cx + y, cy + x, -cx + y, color);
        }

        #endregion
        #region Fill

        /// <summary>
        /// Breadth-first 4-neighbour fill on a copy of the pixels in Unity's bottom-up layout. Only
        /// the start y is flipped, and only pixels that match the start colour exactly are changed.
        /// Each pixel is recoloured as it is queued, so none is queued twice. It returns at once if
        /// the start already has newColor, because recoloured pixels would still match and be
        /// queued again.
        /// </summary>
        public static void FloodFill(this Texture2D texture, int startX, int startY, Color newColor)
        {
            Point start = new Point(startX, TransformToLeftTop_y(startY, texture.height));

            Flat2DArray pixels = new Flat2DArray(texture.height, texture.width, texture.GetPixels());

            Color targetColor = texture.GetPixel(start.X, start.Y);

            int width = texture.width;
            int height = texture.height;

            if (targetColor == newColor)
            {
                return;
            }

            pixels[start.X, start.Y] = newColor;
            Queue<Point> points = new Queue<Point>();
            points.Enqueue(start);

            int test = 0;
            int imageSize = width * height;

            while (points.Count > 0)
            {
                test++;
                if (test > imageSize)
                {
                    return;
                }
                
                Point point = points.Dequeue();

                int x = point.X;
                int y = point.Y;

                // Each neighbour is checked against the grid edge before indexing, then recoloured
                // and queued.
                if (x > 0 && pixels[(x - 1), y] == targetColor)
                {
                    pixels[(x - 1), y] = newColor;
                    points.Enqueue(new Point(x - 1, y));
                }

                if (x < width - 1 && pixels[(x + 1), y] == targetColor)
                {
                    pixels[(x + 1), y] = newColor;
                    points.Enqueue(new Point(x + 1, y));
                }

                if (y > 0 && pixels[x, y - 1] == targetColor)
                {
                    pixels[x, (y - 1)] = newColor;
                    points.Enqueue(new Point(x, y - 1));
                }

                if (y < height - 1 && pixels[x, (y + 1)] == targetColor)
                {
                    pixels[x, (y + 1)] = newColor;
                    points.Enqueue(new Point(x, y + 1));
                }
            }

            // The fill reaches the texture only here, and Apply is still needed to show it.
            texture.SetPixels(pixels.data);
        }

        private struct Point
        {
            public Point(int x, int y)
            {
                X = x;
                Y = y;
            }

            public int X;
            public int Y;
        }

        /// <summary>
        /// Row-major view over the GetPixels array: (x, y) maps to x + y·width, so in a 512-wide
        /// texture (3, 2) is index 1027.
        /// </summary>
        private class Flat2DArray
        {
            public Color[] data;
            private readonly int height;
            private readonly int width;

            public Flat2DArray(int height, int width, Color[] data)
            {
                this.height = height;
                this.width = width;
                this.data = data;
            }

            public Color this[int x, int y]
            {
                get
                {
                    return data[x + (y * width)];
                }

                set
                {
                    data[x + (y * width)] = value;
                }
            }
        }

        #endregion
        #region Rectangle

        /// <summary>
        /// Traces the outline with four Line calls from (x, y) in top-left coordinates. The rect's
        /// position and size are truncated to ints, and the edges follow Line's clipping and
        /// end-point rules.
        /// </summary>
        public static void DrawRectangle(this Texture2D texture, Rect rectangle, Color color)
        {
            int x = (int)rectangle.x;
            int y = (int)rectangle.y;

            int h = (int)rectangle.height;
            int w = (int)rectangle.width;

            DrawLine(texture, x, y, x, y + h, color);
            DrawLine(texture, x, y + h, x + w, y + h, color);
            DrawLine(texture, x + w, y + h, x + w, y, color);
            DrawLine(texture, x + w, y, x, y, color);
        }

        public static void DrawFilledRectangle(this Texture2D texture, Rect rectangle, Color color)
        {
            // Builds one width·height block of a single colour, with fractional sizes truncated.
            Color[] pixels = new Color[(int)rectangle.width * (int)rectangle.height];

            for (int i = 0; i < pixels.Length; i++)
            {
                pixels[i] = color;
            }

            // SetPixels takes the block's bottom row, so the flipped top edge is lowered by the
            // height. For y 10 and height 20 on a 512 texture, this gives 502 − 20 = 482, filling
            // bottom-up rows 482–501, which are top-left rows 10–29.
            int startY = TransformToLeftTop_y(rectangle.y, texture.height) - (int)rectangle.height;
            texture.SetPixels((int)rectangle.x, startY, (int)rectangle.width, (int)rectangle.height, pixels);
        }

        #endregion
        #region Line

        /// <summary>
        /// Vector overloads truncate coordinates toward zero and ignore z.
        /// </summary>
        public static void DrawLine(this Texture2D texture, Vector3 start, Vector3 end, Color color)
        {
            Line(texture, (int)start.x, (int)start.y, (int)end.x, (int)end.y, color);
        }

        public static void DrawLine(this Texture2D texture, Vector2 start, Vector2 end, Color color)
        {
            Line(texture, (int)start.x, (int)start.y, (int)end.x, (int)end.y, color);
        }

        public static void DrawLine(this Texture2D texture, int x0, int y0, int x1, int y1, Color color)
        {
            Line(texture, x0, y0, x1, y1, color);
        }
        
        /// <summary>
        /// Bresenham line: steep lines swap axes so x spans the longer side, endpoints are put in
        /// left-to-right order, and an error term starting at dX/2 decides when y steps. The loop
        /// stops before x1, so the end point is not drawn and a zero-length line draws nothing.
        /// From (0,0) to (4,2), dX is 4 and dY is 2, plotting (0,0), (1,0), (2,1) and (3,1).
        /// </summary>
        private static void Line(Texture2D texture, int x0, int y0, int x1, int y1, Color color)
        {
            int width = texture.width;
            int height = texture.height;

            bool steep = Math.Abs(y1 - y0) > Math.Abs(x1 - x0);

            if (steep)
            {
                Swap(ref x0, ref y0);
                Swap(ref x1, ref y1);
            }

            if (x0 > x1)
            {
                Swap(ref x0, ref x1);
                Swap(ref y0, ref y1);
            }

            int dX = (x1 - x0);
            int dY = Math.Abs(y1 - y0);
            int error = dX / 2;
            int ystep;

            int y = y0;

            if (y0 < y1)
            {
                ystep = 1;
            }
            else
            {
                ystep = -1;
            }

            for (int x = x0; x < x1; ++x)
            {
                if (steep)
                {
                    // Steep lines had their axes swapped, so x and y are swapped back when
                    // plotting.
                    DrawPixel(texture, y, x, width, height, color);
                }
                else
                {
                    DrawPixel(texture, x, y, width, height, color);
                }

                error -= dY;

                if (error < 0)
                {
                    y += ystep;
                    error += dX;
                }
            }
        }
        
        private static void Swap(ref int x, ref int y)
        {
            int t = x;
            x = y;
            y = t;
        }

        #endregion

        /// <summary>
        /// Maps y to height - 1 - y. With height 512, y 10 becomes 501.
        /// </summary>
        private static int TransformToLeftTop_y(int y, int height)
        {
            return height - 1 - y;
        }

        private static int TransformToLeftTop_y(float y, int height)
        {
            // Truncates toward zero before flipping, so y 10.7 gives 502 at height 512: a rectangle's top
            // edge, one above its top row (501, as the int overload gives for y 10).
            return height - (int)y;
        }

        #endregion
    }
}
