/*
 * Small stand-alone helpers for joining byte arrays, parsing enum names and delimited number
 * lists, looking up a string in an array, and turning a 2D point into a 3D one on the XZ plane.
 */
using System;
using UnityEngine;

namespace SYDENOR
{
    public static class SMiscUtils
    {
        public static Byte[] Concat(Byte[] srcBytes, Byte[] newBytes)
        {
            return Concat(srcBytes, newBytes, 0, newBytes.Length);
        }

        public static Byte[] Concat(Byte[] srcBytes, Byte[] newBytes, int newStart, int newCount)
        {
            // With no source array, newBytes itself is returned as is.
            if (srcBytes == null)
                return newBytes;

            // For example, 3 source bytes plus newCount 2 gives a 5-byte array: the source at
            // indices 0 to 2, then newBytes[newStart] and newBytes[newStart + 1].
            Byte[] result = new Byte[srcBytes.Length + newCount];
            Buffer.BlockCopy(srcBytes, 0, result, 0, srcBytes.Length);
            Buffer.BlockCopy(newBytes, newStart, result, srcBytes.Length, newCount);
            return result;
        }

        public static T StringToEnum<T>(string name)
        {
            // Enum.Parse is case-sensitive here and throws ArgumentException for an unknown name.
            return (T)System.Enum.Parse(typeof(T), name);
        }

        public static bool CheckTargetStringInArray(string target, string[] source)
        {
            if (source == null)
            {
                return false;
            }

            for (int i = 0; i < source.Length; i++)
            {
                if (target == source[i])
                {
                    return true;
                }
            }

            return false;
        }

        public static int[] ParseFromString2IntArray(string argsStr, string splitStr = ",")
        {
            // Each character of splitStr is a separator on its own, so ",;" splits on both commas
            // and semicolons. An empty piece, as in "1,,2", makes Int32.Parse throw
            // FormatException.
            string[] strArray = argsStr.Split(splitStr.ToCharArray());
            int[] intArray = new int[strArray.Length];
            for (int i = 0; i < intArray.Length; i++)
            {
                intArray[i] = Int32.Parse(strArray[i]);
            }

            return intArray;
        }

        public static float[] ParseFromString2FloatArray(string argsStr, string splitStr = ",")
        {
            string[] strArray = argsStr.Split(splitStr.ToCharArray());
            float[] floatArray = new float[strArray.Length];
            for (int i = 0; i < floatArray.Length; i++)
            {
                // float.Parse follows the current culture's decimal separator.
                floatArray[i] = float.Parse(strArray[i]);
            }

            return floatArray;
        }

        public static Vector3 V2ToV3(Vector2 pos, bool invX = false, bool invY = false)
        {
            // The 2D y goes to z and the result's y stays 0. For example, (2, 3) with invX gives
            // (-2, 0, 3).
            return new Vector3() { x = invX ? -pos.x : pos.x, z = invY ? -pos.y : pos.y };
        }
    }
}
