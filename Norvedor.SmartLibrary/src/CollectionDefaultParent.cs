/*
 * Unity component that keeps a serialized list of UniqueID values.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Norvedor.SmartLibrary
{
    [AddComponentMenu("")]
    internal class CollectionDefaultParent : MonoBehaviour
    {
        /// <summary>
        /// Hands out the stored list itself, so caller edits change the serialized data.
        /// </summary>
        public List<UniqueID> CollectionIds => _collectionIds;

        [SerializeField] private List<UniqueID> _collectionIds = new List<UniqueID>();
    }
}
