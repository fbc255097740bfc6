// Stand-in for the Input System's UnityEngine.InputSystem.Utilities.ReadOnlyArray<T>: a read-only view of an array.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.InputSystem.Utilities
{
    public struct ReadOnlyArray<TValue> : IReadOnlyList<TValue>
    {
        private readonly TValue[] m_Array;

        public ReadOnlyArray(TValue[] array)
        {
            m_Array = array;
        }

        public int Count => m_Array == null ? 0 : m_Array.Length;

        public TValue this[int index]
        {
            get
            {
                if (m_Array == null || index < 0 || index >= m_Array.Length)
                {
                    throw new ArgumentOutOfRangeException(nameof(index));
                }
                return m_Array[index];
            }
        }

        public TValue[] ToArray()
        {
            return m_Array == null ? new TValue[0] : (TValue[])m_Array.Clone();
        }

        public int IndexOf(Predicate<TValue> predicate)
        {
            for (int i = 0; i < Count; i++)
            {
                if (predicate(m_Array[i]))
                {
                    return i;
                }
            }
            return -1;
        }

        public IEnumerator<TValue> GetEnumerator()
        {
            if (m_Array == null)
            {
                yield break;
            }
            foreach (TValue value in m_Array)
            {
                yield return value;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public static implicit operator ReadOnlyArray<TValue>(TValue[] array)
        {
            return new ReadOnlyArray<TValue>(array);
        }
    }

    public static class ReadOnlyArrayExtensions
    {
        public static bool Contains<TValue>(this ReadOnlyArray<TValue> array, TValue value)
        {
            foreach (TValue item in array)
            {
                if (EqualityComparer<TValue>.Default.Equals(item, value))
                {
                    return true;
                }
            }
            return false;
        }

        public static int IndexOf<TValue>(this ReadOnlyArray<TValue> array, TValue value)
        {
            for (int i = 0; i < array.Count; i++)
            {
                if (EqualityComparer<TValue>.Default.Equals(array[i], value))
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
