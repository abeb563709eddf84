/*
 * Declares the callbacks a 3D detector user implements: detector pairs for attacks and raycast
 * hits, and tagged transforms for touches.
 */
using UnityEngine;

namespace SYDENOR
{
	public interface DetectorUser
	{
		void OnUnderAttack(Detector self, Detector other);
		void OnAttack(Detector self, Detector other);
		void OnRaycast(DetectorUser other, RaycastHit info);
		void OnRaycastHit(Detector other, RaycastHit info);
		void OnAttackOther(Transform other, string tag);
		void OnTouchOther(Transform other, string tag);

	}
}
