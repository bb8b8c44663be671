using UnityEngine;

namespace Destructible2D
{
	public static class D2dStamp
	{
		/// <summary>Calculate the transformation matrix required to paint directly on a non-rotated destructible.</summary>
		/// <param name="position">The world space position of the center of the shape</param>
		/// <param name="size">The world space size of the shape</param>
		/// <param name="angle">The angle of the shape</param>
		public static Matrix4x4 CalculateMatrix(Vector2 position, Vector2 size, float angle)
		{
			var translation = Matrix4x4.Translate(new Vector3(position.x, position.y, 0.0f));
			var rotation    = Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(0.0f, 0.0f, angle), Vector3.one);
			var scaling     = Matrix4x4.Scale(new Vector3(size.x, size.y, 1.0f));
			// Centres the unit shape on the origin, so the shape is scaled and rotated about its
			// centre before it is moved.
			var offset      = Matrix4x4.Translate(new Vector3(-0.5f, -0.5f, 0.0f));

			// Applied right to left. For position (2,3), size (4,1) and angle 0, corner (0,0)
			// becomes (-0.5,-0.5), then (-2,-0.5), then (0,2.5).
			return translation * rotation * scaling * offset;
		}

		/// <summary>This method allows you to stamp all destructibles with the specified parameters.
		/// NOTE: You can call <b>D2dStamp.CalculateMatrix</b> to get the matrix.</summary>
		/// <param name="paint">The way to paint.</param>
		/// <param name="position">The center world position of the shape</param>
		/// <param name="size">The world dimensions of the shape</param>
		/// <param name="angle">The rotation angle of the shape</param>
		/// <param name="shape">The texture you want to use as the stamp shape</param>
		/// <param name="color">The color you want to tint the shape with</param>
		public static void All(D2dDestructible.PaintType paint, Vector2 position, Vector2 size, float angle, Texture2D shape, Color color, int layerMask = -1)
		{
			All(paint, CalculateMatrix(position, size, angle), shape, color, layerMask);
		}
		
		/// <summary>This method allows you to stamp all destructibles with the specified parameters.
		/// NOTE: You can call <b>D2dStamp.CalculateMatrix</b> to get the matrix.</summary>
		/// <param name="paint">The way to paint.</param>
		/// <param name="matrix">This allows you to paint with <b>TRS</b> transformations.</param>
		/// <param name="shape">The texture you want to use as the stamp shape</param>
		/// <param name="color">The color you want to tint the shape with</param>
		public static void All(D2dDestructible.PaintType paint, Matrix4x4 matrix, Texture2D shape, Color color, int layerMask = -1)
		{
			var instance = D2dLinkedBehaviour<D2dDestructible>.FirstInstance;

			// Walks the linked list from FirstInstance through NextInstance, exactly InstanceCount
			// steps. The counter only bounds the walk.
			for (var i = D2dLinkedBehaviour<D2dDestructible>.InstanceCount - 1; i >= 0; i--)
			{
				// The default mask of -1 has every bit set, so every layer matches.
				if (D2dHelper.IndexInMask(instance.gameObject.layer, layerMask) == true)
				{
					instance.Paint(paint, matrix, shape, color);
				}

				instance = instance.NextInstance;
			}
		}
	}
}
