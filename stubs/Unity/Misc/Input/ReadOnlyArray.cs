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
    }
}
