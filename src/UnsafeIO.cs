using System;
using System.IO;
using System.Runtime.InteropServices;

/// <summary>
/// Writes and reads arrays and structs of plain data straight as their memory bytes.
/// </summary>
public static class UnsafeIO
{
	public static void WriteMassive<T>(Stream s, T[] data, int count) where T : unmanaged
	{
		// A count of zero or less writes nothing and returns before a span is built.
		if (count <= 0)
		{
			return;
		}
		// The bytes are T's in-memory layout in machine byte order, so the reader needs the same
		// layout and endianness.
		s.Write(MemoryMarshal.AsBytes(new ReadOnlySpan<T>(data, 0, count)));
	}

	public static void ReadMassive<T>(Stream s, T[] data, int count) where T : unmanaged
	{
		if (count <= 0)
		{
			return;
		}
		// ReadExactly throws if the stream ends before every requested byte is filled.
		s.ReadExactly(MemoryMarshal.AsBytes(new Span<T>(data, 0, count)));
	}

	public static unsafe void WriteMassive<T>(Stream s, T* data, int count) where T : unmanaged
	{
		if (count <= 0)
		{
			return;
		}
		// The pointer must cover count elements, because nothing here checks bounds. The byte
		// length count * sizeof(T) must fit in an int.
		s.Write(new ReadOnlySpan<byte>(data, count * sizeof(T)));
	}

	public static unsafe void ReadMassive<T>(Stream s, T* data, int count) where T : unmanaged
	{
		if (count <= 0)
		{
			return;
		}
		s.ReadExactly(new Span<byte>(data, count * sizeof(T)));
	}

	/// <summary>
	/// Writes the first size bytes of the value.
	/// </summary>
	public static void Write<T>(Stream s, ref T data, int size) where T : unmanaged
	{
		// size must lie between 0 and the size of T, otherwise Slice throws.
		s.Write(MemoryMarshal.AsBytes(MemoryMarshal.CreateSpan(ref data, 1)).Slice(0, size));
	}

	public static void Read<T>(Stream s, ref T data, int size) where T : unmanaged
	{
		// Only the first size bytes are overwritten; the rest of the value keeps what it held.
		s.ReadExactly(MemoryMarshal.AsBytes(MemoryMarshal.CreateSpan(ref data, 1)).Slice(0, size));
	}

	public static void WriteInt16Array(Stream s, short[] data, int count)
	{
		UnsafeIO.WriteMassive<short>(s, data, count);
	}

	public static void ReadInt16Array(Stream s, short[] data, int count)
	{
		UnsafeIO.ReadMassive<short>(s, data, count);
	}

	public static void WriteInt32Array(Stream s, int[] data, int count)
	{
		UnsafeIO.WriteMassive<int>(s, data, count);
	}

	public static void ReadInt32Array(Stream s, int[] data, int count)
	{
		UnsafeIO.ReadMassive<int>(s, data, count);
	}

	public static void WriteInt64Array(Stream s, long[] data, int count)
	{
		UnsafeIO.WriteMassive<long>(s, data, count);
	}

	public static void ReadInt64Array(Stream s, long[] data, int count)
	{
		UnsafeIO.ReadMassive<long>(s, data, count);
	}
}
