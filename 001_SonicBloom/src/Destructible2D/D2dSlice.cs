using UnityEngine;

namespace Destructible2D
{
	public static class D2dSlice
	{
		/// <summary>
		/// Shared hit buffer for both linecasts in ForceAll. Hits past 128 are dropped, and the
		/// second cast overwrites the first, so Force must run between the casts.
		/// </summary>
		private static RaycastHit2D[] results = new RaycastHit2D[128];

		/// <summary>
		/// Calculate the transformation matrix required to make a line cut
		/// </summary>
		/// <param name="startPos">The start position of the line</param>
		/// <param name="endPos">The end position of the line</param>
		/// <param name="thickness">The thickness of the line</param>
		public static Matrix4x4 CalculateMatrix(Vector2 startPos, Vector2 endPos, float thickness)
		{
			var position = (startPos + endPos) / 2.0f;
			var delta    = endPos - startPos;
			// The line length becomes the shape's height and the thickness its width.
			var size     = new Vector2(thickness, delta.magnitude);
			var angle    = D2dHelper.Atan2(delta) * -Mathf.Rad2Deg;

			return D2dStamp.CalculateMatrix(position, size, angle);
		}

		/// <summary>This method allows you to slice all <b>D2dDestructible</b> instances in the scene with the specified line.</summary>
		/// <param name="paint">The paint type you want to perform on the <b>D2dDestructible</b> instance</param>
		/// <param name="startPos">The start position of the line</param>
		/// <param name="endPos">The end position of the line</param>
		/// <param name="thickness">The thickness of the line</param>
		/// <param name="shape">The texture you want to use as the stamp shape</param>
		/// <param name="color">The color you want to tint the shape with</param>
		/// <param name="layerMask">The layers these <b>D2dDestructibles</b> are on</param>
		public static void All(D2dDestructible.PaintType paint, Vector2 startPos, Vector2 endPos, float thickness, Texture2D shape, Color color, int layerMask = -1)
		{
			D2dStamp.All(paint, CalculateMatrix(startPos, endPos, thickness), shape, color, layerMask);
		}

		public static void ForceAll(Vector2 startPos, Vector2 endPos, float thickness, float force, ForceMode2D forceMode, int layerMask = -1)
		{
			// Crossing with forward gives a vector perpendicular to the line in the XY plane,
			// sized to half the thickness, so the two casts run along either edge of the cut.
			var back  = Vector3.Cross(endPos - startPos, Vector3.forward).normalized * thickness * 0.5f;
			// The push also scales with half the thickness: force 10 and thickness 0.4 give a push
			// of length 2.
			var left  = force * (Vector2)back;
			var count = 0;

			count = Physics2D.LinecastNonAlloc(startPos - (Vector2)back, endPos - (Vector2)back, results, layerMask);

			// Bodies on each side are pushed away from the line, so the sliced pieces separate.
			Force(count, -left, forceMode);

			count = Physics2D.LinecastNonAlloc(startPos + (Vector2)back, endPos + (Vector2)back, results, layerMask);

			Force(count, left, forceMode);
		}

		private static void Force(int resultCount, Vector2 force, ForceMode2D forceMode)
		{
			for (var i = 0; i < resultCount; i++)
			{
				var result = results[i];

				if (result.rigidbody != null)
				{
					result.rigidbody.AddForce(force, forceMode);
				}
			}
		}
	}
}
