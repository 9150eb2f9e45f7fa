// Stands in for Unity's GPU buffers: the data set is kept in memory and read back.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace UnityEngine
{
	public class ComputeBuffer
	{
		byte[] bytes;
		uint counter;

		public int count { get; private set; }

		public int stride { get; private set; }

		public ComputeBuffer(int count, int stride) : this(count, stride, ComputeBufferType.Default)
		{
		}

		/// <summary>
		/// The type is not kept, and every buffer here is plain bytes, unlike Unity, which creates
		/// the buffer by its type.
		/// </summary>
		public ComputeBuffer(int count, int stride, ComputeBufferType type)
		{
			this.count = count;
			this.stride = stride;
			this.bytes = new byte[(long)count * stride];
		}

		// The size in bytes of one element of a managed array: the distance between two neighbouring elements.
		static int ElementSize(Array data)
		{
			Array pair = Array.CreateInstance(data.GetType().GetElementType(), 2);
			GCHandle handle = GCHandle.Alloc(pair, GCHandleType.Pinned);
			try
			{
				return (int)((long)Marshal.UnsafeAddrOfPinnedArrayElement(pair, 1) - (long)Marshal.UnsafeAddrOfPinnedArrayElement(pair, 0));
			}
			finally
			{
				handle.Free();
			}
		}

		static void Copy(Array data, int managedIndex, byte[] bytes, int bufferIndex, int count, bool toBuffer)
		{
			if (data == null || count <= 0)
				return;
			int size = ComputeBuffer.ElementSize(data);
			// Copies only what fits in both the array and the buffer, while Unity throws on a
			// range outside either.
			long length = Math.Min((long)count * size, Math.Min((long)(data.Length - managedIndex) * size, bytes.Length - (long)bufferIndex * size));
			if (length <= 0)
				return;
			GCHandle handle = GCHandle.Alloc(data, GCHandleType.Pinned);
			try
			{
				IntPtr element = Marshal.UnsafeAddrOfPinnedArrayElement(data, managedIndex);
				if (toBuffer)
					Marshal.Copy(element, bytes, bufferIndex * size, (int)length);
				else
					Marshal.Copy(bytes, bufferIndex * size, element, (int)length);
			}
			finally
			{
				handle.Free();
			}
		}

		public void SetData(Array data)
		{
			ComputeBuffer.Copy(data, 0, this.bytes, 0, data.Length, true);
		}

		public void SetData(Array data, int managedBufferStartIndex, int computeBufferStartIndex, int count)
		{
			ComputeBuffer.Copy(data, managedBufferStartIndex, this.bytes, computeBufferStartIndex, count, true);
		}

		public void SetData<T>(List<T> data) where T : struct
		{
			this.SetData(data, 0, 0, data.Count);
		}

		public void SetData<T>(List<T> data, int managedBufferStartIndex, int computeBufferStartIndex, int count) where T : struct
		{
			ReadOnlySpan<byte> from = MemoryMarshal.AsBytes(CollectionsMarshal.AsSpan(data).Slice(managedBufferStartIndex, count));
			int at = computeBufferStartIndex * Unsafe.SizeOf<T>();
			from.Slice(0, Math.Min(from.Length, this.bytes.Length - at)).CopyTo(new Span<byte>(this.bytes, at, this.bytes.Length - at));
		}

		public void GetData(Array data)
		{
			ComputeBuffer.Copy(data, 0, this.bytes, 0, data.Length, false);
		}

		public void GetData(Array data, int managedBufferStartIndex, int computeBufferStartIndex, int count)
		{
			ComputeBuffer.Copy(data, managedBufferStartIndex, this.bytes, computeBufferStartIndex, count, false);
		}

		public void SetCounterValue(uint counterValue)
		{
			this.counter = counterValue;
		}

		// Writes the append counter of src into dst at the given byte offset, as the GPU does.
		public static void CopyCount(ComputeBuffer src, ComputeBuffer dst, int dstOffsetBytes)
		{
			BitConverter.TryWriteBytes(new Span<byte>(dst.bytes, dstOffsetBytes, 4), src.counter);
		}

		public void Release()
		{
			this.bytes = new byte[0];
			this.count = 0;
		}
	}

	public enum ComputeBufferType
	{
		Default = 0,
		Raw = 1,
		Append = 2,
		Structured = 16,
		IndirectArguments = 256
	}
}
