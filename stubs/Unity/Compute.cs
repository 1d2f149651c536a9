// Stand-in for Unity's compute shaders. There is no GPU here: buffers hold their data, a shader keeps
// its source and parameters, and Dispatch runs nothing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Unity.Collections;

namespace UnityEngine
{
    public class ComputeBuffer
    {
        readonly byte[] m_Data;

        public ComputeBuffer(int count, int stride)
        {
            m_Data = new byte[count * stride];
        }

        public string name { get; set; }

        public void SetData<T>(T[] data) where T : struct
        {
            MemoryMarshal.AsBytes(data.AsSpan()).CopyTo(m_Data);
        }

        public void SetData<T>(NativeArray<T> data) where T : struct
        {
            SetData(data.m_Array);
        }

        public void GetData<T>(T[] data) where T : struct
        {
            m_Data.AsSpan(0, Math.Min(m_Data.Length, data.Length * Marshal.SizeOf<T>())).CopyTo(MemoryMarshal.AsBytes(data.AsSpan()));
        }

        public void Release() { }
    }

    public class ComputeShader : Object
    {
        // The kernel's source and parameters are kept, not run.
        readonly string m_Source;
        readonly Dictionary<string, object> m_Values = new Dictionary<string, object>();

        /// <summary>
        /// Made from a .compute file, named after it.
        /// </summary>
        public ComputeShader(string path)
        {
            name = Path.GetFileNameWithoutExtension(path);
            m_Source = File.ReadAllText(path);
        }

        public void SetInt(string name, int value) => m_Values[name] = value;
        public void SetFloat(string name, float value) => m_Values[name] = value;
        public void SetBuffer(int kernelIndex, string name, ComputeBuffer buffer) => m_Values[name] = buffer;

        public void Dispatch(int kernelIndex, int threadGroupsX, int threadGroupsY, int threadGroupsZ)
        {
            Debug.LogFormat("{0}: no GPU here, Dispatch({1}, {2}, {3}, {4}) ran nothing", name, kernelIndex, threadGroupsX, threadGroupsY, threadGroupsZ);
        }
    }
}
