using System;

namespace SYDENOR
{
    /// <summary>
    /// Marks the fields SReflectUtils.CopyFields copies.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class FieldCopyMark : Attribute
    {
    }
}
