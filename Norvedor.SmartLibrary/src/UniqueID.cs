using System;

namespace Norvedor.SmartLibrary
{
    /// <summary>
    /// Serializable id value, listed by CollectionDefaultParent.
    /// </summary>
    [Serializable]
    public struct UniqueID
    {
        public string Value;
    }
}
