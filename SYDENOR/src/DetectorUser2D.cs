/*
 * Declares the same callbacks as the 3D detector user, with Detector2D, DetectorUser2D and
 * RaycastHit2D in place of the 3D types.
 */
using UnityEngine;

namespace SYDENOR
{
	public interface DetectorUser2D
	{
		void OnUnderAttack(Detector2D self, Detector2D other);
		void OnAttack(Detector2D self, Detector2D other);
		void OnRaycast(DetectorUser2D other, RaycastHit2D info);
		void OnRaycastHit(Detector2D other, RaycastHit2D info);
		void OnAttackOther(Transform other, string tag);
		void OnTouchOther(Transform other, string tag);
	}
}
