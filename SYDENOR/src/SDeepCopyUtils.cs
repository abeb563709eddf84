/*
 * Copies arrays and lists element by element. Value-type arrays go through Array.Copy, and other
 * elements are rebuilt as a new instance each, with fields assigned by reflection through
 * SReflectUtils.
 */
using System;
using System.Collections.Generic;


namespace SYDENOR
{
    public static class SDeepCopyUtils
    {
        public static T[] DeepCopyStruct<T>(T[] source)
        {
            if (source == null)
            {
                return null;
            }

            // Strings pass this check as well. Any other reference type logs an error and gives
            // null.
            if (typeof(T).IsValueType == false && typeof(T) != typeof(string))
            {
                SLog.Error("SDeepCopyUtils", "T must be struct type");
                return null;
            }

            T[] copy = new T[source.Length];
            // Each struct is copied as a whole, so reference-typed fields inside it still point to
            // the same objects as in source.
            Array.Copy(source, copy, source.Length);

            return copy;
        }


        /// <summary>
        /// copyByMark copies only the FieldCopyMark fields; otherwise every public field.
        /// </summary>
        private static void CopyElement(object val, object newv, bool copyByMark)
        {
            if (copyByMark)
            {
                SReflectUtils.CopyFields(val, newv);
            }
            else
            {
                SReflectUtils.CopyPublicFields(val, newv);
            }
        }

        /// <summary>
        /// 深拷贝
        /// </summary>
        public static List<T> DeepCopy<T>(List<T> source, bool copyByMark = false)
        {
            if (source == null)
            {
                return null;
            }

            List<T> newlist = new List<T>();
            for (int i = 0; i < source.Count; i++)
            {
                T val = source[i];
                // T needs a public parameterless constructor, and every element must be non-null,
                // since the field copy reads its runtime type. Copied fields are assigned, not
                // cloned, so references held in fields are shared with the source element.
                T newv = (T)Activator.CreateInstance(typeof(T));
                CopyElement(val, newv, copyByMark);
                newlist.Add(newv);
            }

            return newlist;
        }

        public static T[] DeepCopy<T>(T[] source, bool copyByMark = false)
        {
            if (source == null)
            {
                return null;
            }

            T[] newlist = new T[source.Length];
            for (int i = 0; i < source.Length; i++)
            {
                T val = source[i];
                T newv = (T)Activator.CreateInstance(typeof(T));
                CopyElement(val, newv, copyByMark);

                newlist[i] = newv;
            }

            return newlist;
        }
    }
}
