using UnityEngine;

namespace SYDENOR
{
	public static class SGameObjectUtils
	{
		public static Vector3 GetBoundsSize(Transform trans)
		{
			return GetBounds (trans).size;
		}

		/// <summary>
		/// Starts from an empty bounds at the object's own position, so an object with neither
		/// collider nor renderer counts as that point when it is merged with the others.
		/// </summary>
		public static Bounds GetBounds(Transform trans)
		{
			Bounds bounds = new Bounds (trans.position, Vector3.zero);
			Collider col = trans.GetComponent<Collider> ();
			if (col != null)
			{
				bounds = col.bounds;
			}

			Renderer renderer = trans.GetComponent<Renderer> ();
			if (renderer != null)
			{
				// A Renderer's bounds replace the Collider's rather than being merged with them.
				bounds = renderer.bounds;
			}

			for (int i = 0; i < trans.childCount; ++i)
			{
				var childBounds = GetBounds (trans.GetChild (i));
				bounds.Encapsulate (childBounds);
			}

			return bounds;
		}


	}
}
