/*
 * Small serializable pairs that Unity can store in inspector fields: string/string, string/float,
 * float/float, and a string key with a generic value. Each CopyFrom assigns both fields from
 * another instance.
 */
using System;
using UnityEngine;

namespace SYDENOR
{
    [Serializable]
    public class PairSS
    {
        public string _v1;
        public string _v2;

        public void CopyFrom(PairSS other)
        {
            _v1 = other._v1;
            _v2 = other._v2;
        }
    }

    [Serializable]
    public class PairSF
    {
        public string _v1;
        public float _v2;

        public void CopyFrom(PairSF other)
        {
            _v1 = other._v1;
            _v2 = other._v2;
        }
    }

    [Serializable]
    public class PairFF
    {
        public float _v1;
        public float _v2;

        public void CopyFrom(PairFF other)
        {
            _v1 = other._v1;
            _v2 = other._v2;
        }
    }

    [Serializable]
    public class PairKV<T>
    {
        public string _key;
        public T _value;

        public void CopyFrom(PairKV<T> other)
        {
            _key = other._key;
            // When T is a reference type, this copies the reference, so both pairs then point to
            // the same value object.
            _value = other._value;
        }
    }
}
