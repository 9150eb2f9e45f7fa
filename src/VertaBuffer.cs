/*
 * Stores vertex animation as one flat float array laid out frame by frame, with an optional copy
 * on the GPU in a ComputeBuffer. Expand sizes the CPU array from the vertex type, vertex count and
 * frame count, and rebuilds the GPU buffer only if one already existed. SetBufferData creates or
 * refreshes the GPU buffer from the array, and SetToAnimMaterial passes the sizes and the buffer
 * to a shader material. Import and Export use a binary layout of four ints followed by every
 * float, and SaveToFile and LoadFromFile wrap them with file handling and error logging.
 */
using System;
using System.IO;
using UnityEngine;

public class VertaBuffer
{
    /// <summary>
    /// The integer value of the VertType enum is used directly as the number of floats per vertex.
    /// </summary>
    public VertType vertexType = VertType.VN;
    public int vertexSize = (int)VertType.VN;
    public int vertexCount = 0;
    public int frameCount = 0;
    /// <summary>
    /// Floats per frame. Frame f starts at index f * frameStride in data.
    /// </summary>
    public int frameStride = 0;
    public int dataLength = 0;
    /// <summary>
    /// Size in bytes, at 4 bytes per float.
    /// </summary>
    public int memSize = 0;
    public float[] data = null;
    /// <summary>
    /// Stays null until SetBufferData runs, or until Expand is called while a buffer already
    /// exists.
    /// </summary>
    public ComputeBuffer cbuffer = null;
    /// <summary>
    /// Recomputes every size field before touching data. For example, if vertexSize were 6, then
    /// 100 vertices and 30 frames give frameStride 600, dataLength 18000 and memSize 72000.
    /// </summary>
    public void Expand(VertType _vertexType, int _vertexCount, int _frameCount)
    {
        // A change of vertex type changes the per-vertex layout, so the old floats would land in
        // the wrong places. In that case the new array starts zeroed instead of copied.
        bool needRealloc = _vertexType != vertexType;
        vertexType = _vertexType;

        vertexSize = (int)_vertexType;
        vertexCount = _vertexCount;
        frameCount = _frameCount;

        frameStride = vertexCount * vertexSize;
        dataLength = frameStride * frameCount;
        memSize = dataLength * 4;

        if (dataLength > 0)
        {
            float[] newData = new float[dataLength];
            if (data != null)
            {
                if (!needRealloc)
                {
                    // Keeps the shared prefix. If dataLength grows from 600 to 900, the first 600
                    // floats are copied and the rest stay zero. Frames shift if vertexCount
                    // changes, because the stride changes.
                    Array.Copy(data, newData, (data.Length < dataLength) ? data.Length : dataLength);
                }
            }

            data = newData;
        }
        else
        {
            // A zero or negative size drops the array, and any GPU buffer is then released below
            // without being recreated.
            data = null;
        }

        // 释放显存
        if (cbuffer != null)
        {
            cbuffer.Release();
            cbuffer = null;

            // 重新初始化显存缓冲
            if (data != null)
            {
                // The stride of 4 bytes matches one float per element.
                cbuffer = new ComputeBuffer(dataLength, 4, ComputeBufferType.Default);
                cbuffer.SetData(data);
            }
        }
    }

    public void FreeArray()
    {
        data = null;
    }

    public void FreeBuffer()
    {
        if (cbuffer != null)
        {
            cbuffer.Release();
            cbuffer = null;
        }
    }

    /// <summary>
    /// Returns the object to the same empty state as a new instance: no array, no GPU buffer, VN
    /// type and zero sizes.
    /// </summary>
    public void Free()
    {
        FreeArray();
        FreeBuffer();

        vertexType = VertType.VN;
        vertexSize = (int)vertexType;
        vertexCount = 0;
        frameCount = 0;
        frameStride = 0;
        dataLength = 0;
        memSize = 0;
    }

    /// <summary>
    /// Has the same effect as Free.
    /// </summary>
    public void Reset()
    {
        FreeArray();
        FreeBuffer();

        vertexType = VertType.VN;
        vertexSize = (int)vertexType;
        vertexCount = 0;
        frameCount = 0;
        frameStride = 0;
        dataLength = 0;
        memSize = 0;
    }

    /// <summary>
    /// Reuses the GPU buffer when its element count still equals the array length. Otherwise it
    /// releases the buffer and allocates a new one. With no array, it ends with no buffer.
    /// </summary>
    public void SetBufferData()
    {
        // 更新或释放显存
        if (cbuffer != null)
        {
            if (data != null && cbuffer.count == data.Length)
            {
                cbuffer.SetData(data);
            }
            else
            {
                cbuffer.Release();
                cbuffer = null;
            }
        }

        // 重新分配空间
        if (cbuffer == null && data != null)
        {
            cbuffer = new ComputeBuffer(dataLength, 4, ComputeBufferType.Default);
            cbuffer.SetData(data);
        }
    }

    /// <summary>
    /// Binds whatever cbuffer currently holds, so call SetBufferData first if the data changed or
    /// the buffer has not been created yet.
    /// </summary>
    public void SetToAnimMaterial(Material mat)
    {
        if (mat != null)
        {
            mat.SetInt("_VertexSize", vertexSize);
            mat.SetInt("_VertexCount", vertexCount);
            mat.SetInt("_FrameCount", frameCount);
            mat.SetBuffer("_VertaBuffer", cbuffer);
        }
    }

    public void Import(BinaryReader r)
    {
        // The header int is read and ignored. Export always writes 0 here.
        int head = r.ReadInt32();

        VertType vertexType = (VertType)r.ReadInt32();
        int vertexCount = r.ReadInt32();
        int frameCount = r.ReadInt32();

        // Free runs before Expand so that Expand finds no old array and starts from zeroed memory
        // instead of copying stale floats.
        Free();
        Expand(vertexType, vertexCount, frameCount);

        // Reads exactly dataLength floats, the count fixed by the header just read.
        for (int i = 0; i < data.Length; ++i)
        {
            data[i] = r.ReadSingle();
        }
    }

    public void Export(BinaryWriter w)
    {
        int head = 0;

        w.Write(head);

        // Same field order that Import reads: type, vertex count, frame count, then the floats.
        w.Write((int)vertexType);
        w.Write(vertexCount);
        w.Write(frameCount);

        for (int i = 0; i < data.Length; ++i)
        {
            w.Write(data[i]);
        }
    }

    public void SaveToFile(string filename)
    {
        try
        {
            FileInfo fi = new FileInfo(filename);
            // Creates any missing parent folder so the FileStream below can open the path.
            if (!Directory.Exists(fi.Directory.FullName))
            {
                Directory.CreateDirectory(fi.Directory.FullName);
            }

            // FileMode.Create overwrites an existing file.
            using (FileStream fs = new FileStream(filename, FileMode.Create))
            {
                using (BinaryWriter w = new BinaryWriter(fs))
                {
                    Export(w);
                }
            }
        }
        catch (Exception ex)
        {
            // The error is logged but not rethrown, so callers get no signal that the save failed.
            Debug.LogError(ex);
        }
    }

    /// <summary>
    /// Returns true only after a complete import. A missing file or any exception returns false and
    /// leaves the buffer freed.
    /// </summary>
    public bool LoadFromFile(string filename)
    {
        if (File.Exists(filename))
        {
            try
            {
                using (FileStream fs = File.Open(filename, FileMode.Open, FileAccess.Read))
                {
                    using (BinaryReader r = new BinaryReader(fs))
                    {
                        Import(r);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Free(); // 本来会自动Free，但因为防止Import报错没做完后续 Expand 操作，导致不一致
                Debug.LogError(ex);

                return false;
            }
        }
        else
        {
            Free(); // 保证不存在时没有文件时始终是free 用于出错后的清理
            return false;
        }
    }
}
