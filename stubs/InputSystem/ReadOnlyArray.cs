// Stand-in for Unity Input System (Utilities.ReadOnlyArray): a read-only view of an array.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.InputSystem.Utilities
{
    /// <summary>
    /// Read-only view over an array: index, enumerate, find by predicate.
    /// </summary>
    public struct ReadOnlyArray<TValue> : IReadOnlyList<TValue>
    {
        private readonly TValue[] m_Array;

        public ReadOnlyArray(TValue[] array)
        {
            m_Array = array ?? Array.Empty<TValue>();
        }

        public int Count => m_Array?.Length ?? 0;

        public TValue this[int index] => m_Array[index];

        /// <summary>Index of the first element the predicate accepts, or -1.</summary>
        public int IndexOf(Predicate<TValue> predicate)
        {
            for (int i = 0; i < Count; i++)
            {
                if (predicate(m_Array[i])) return i;
            }
            return -1;
        }

        public IEnumerator<TValue> GetEnumerator() => ((IEnumerable<TValue>)(m_Array ?? Array.Empty<TValue>())).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
