// Stand-in for the Unity.Collections package: native containers over managed memory.
using System;
using System.Collections.Generic;

namespace Unity.Collections
{
    public enum Allocator
    {
        Temp,
        TempJob,
        Persistent,
    }

    public enum NativeArrayOptions
    {
        UninitializedMemory,
        ClearMemory,
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class ReadOnlyAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class NativeDisableParallelForRestrictionAttribute : Attribute { }

    /// <summary>
    /// Wraps a managed array, so struct copies of a job share the same elements.
    /// </summary>
    public struct NativeArray<T> : IDisposable where T : struct
    {
        internal T[] m_Array;

        public NativeArray(int length, Allocator allocator, NativeArrayOptions options = NativeArrayOptions.ClearMemory)
        {
            m_Array = new T[length];
        }

        public NativeArray(T[] array, Allocator allocator)
        {
            m_Array = (T[])array.Clone();
        }

        public int Length => m_Array.Length;

        public T this[int index]
        {
            get { return m_Array[index]; }
            set { m_Array[index] = value; }
        }

        public void CopyTo(T[] array)
        {
            Array.Copy(m_Array, array, m_Array.Length);
        }

        // Managed memory: the garbage collector frees it.
        public void Dispose() { }
    }

    /// <summary>
    /// Wraps a managed list, so struct copies share the same elements.
    /// </summary>
    public struct NativeList<T> : IDisposable where T : struct
    {
        List<T> m_List;

        public NativeList(Allocator allocator)
        {
            m_List = new List<T>();
        }

        public int Length => m_List.Count;

        public T this[int index]
        {
            get { return m_List[index]; }
            set { m_List[index] = value; }
        }

        public void Add(T value)
        {
            m_List.Add(value);
        }

        /// <summary>
        /// Moves the last element into the removed slot, so order is not kept.
        /// </summary>
        public void RemoveAtSwapBack(int index)
        {
            int last = m_List.Count - 1;
            m_List[index] = m_List[last];
            m_List.RemoveAt(last);
        }

        public void Dispose() { }
    }
}
