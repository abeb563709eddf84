/*
 * Finds and caches a nearby GameObject by querying a physics sphere of _catchRadius around this
 * transform and taking the first collider whose object matches by exact name, name prefix or tag.
 * GetGameObject searches at once when nothing is cached. StartFindGameObject, called from Awake
 * when _autoCatch is set, retries in a coroutine for a limited number of frames.
 */
using System.Collections;
using UnityEngine;

namespace SYDENOR
{
	[System.Serializable]
	public class SAutoReference : MonoBehaviour
	{
		public enum SearchType
		{
            ByName,
            NameStart,
            ByTag,
        }

		public bool _autoCatch = true;
		public string _argString;
		public SearchType _searchType;
		public float _catchRadius;
		/// <summary>
		/// Passed as a layer mask, not a layer index; 0 or below queries all layers.
		/// </summary>
		public int _catchLayer;
		[SerializeField]
		private GameObject _target;

		/// <summary>
		/// Search attempts left for the coroutine; 2 gives one attempt at start and one after the
		/// end of that frame.
		/// </summary>
		private int _tryFrameCount = 2;
        private static WaitForEndOfFrame wfe = new WaitForEndOfFrame();
		/// <summary>
		/// Shared by every instance, so at most 16 overlaps are seen per query and a match beyond
		/// them is missed.
		/// </summary>
		private static Collider[] _tempColliders = new Collider[16];

		public GameObject GetGameObject()
		{
			if (_target == null)
			{
				_target = find_target(transform);
			}

			return _target;
		}

		public void StartFindGameObject()
		{
			// Resets the attempt budget so a later call retries in full; nothing starts if a
			// target is already cached.
			_tryFrameCount = 2;
			if (_target == null)
            {
                StartCoroutine( update_find_target());
            }
		}

		void Awake()
		{
			if (_autoCatch)
			{
				StartFindGameObject();
			}
		}

		private IEnumerator update_find_target()
		{
			// The first pass runs inside StartCoroutine before the first yield, and the loop stops
			// on a find or when the budget is spent.
			while(_target == null && _tryFrameCount > 0)
			{
				_tryFrameCount--;
				_target = find_target(transform);
				yield return wfe;
			}
		}

		private bool check_target(Transform target)
		{
			switch (_searchType) 
			{
			case SearchType.ByName:
				{
					if (target.name == _argString)
                    {
                        return true;
                    }
                    break;
                }
            case SearchType.ByTag:
                {
					if (target.CompareTag(_argString))
                    {
                        return true;
                    }
                    break;
                }
            case SearchType.NameStart:
                if (target.name.StartsWith(_argString))
                {
                    return true;
                }
                break;
            }

			return false;
		}

		private GameObject find_target(Transform user)
		{
			int count = 0;

			if(_catchLayer <= 0)
				count = Physics.OverlapSphereNonAlloc(user.position, _catchRadius, _tempColliders);
			else
				count = Physics.OverlapSphereNonAlloc(user.position, _catchRadius, _tempColliders, _catchLayer);
			
			GameObject result = null;
			for(int i = 0; i < count; i ++)
			{
				Collider c = _tempColliders [i];
				// Takes the first match in the order the query filled the buffer.
				if (check_target(c.transform))
				{
					result = c.gameObject;
					break;
				}
			}

			return result;
		}
	}
}
