/*
 * Benchmarks binary serialization of 100,000 STU records to one file. Awake fills the array, and
 * every Update writes and reads it back twice: once with UnsafeIO's bulk pointer calls and once
 * record by record. Each pass is timed and logs the file length and an MD5 of the file. OnDisable
 * reads the file again in bulk and then through STU.Import, so the two read styles run on the same
 * bytes. Each read pass replaces arr, so the next write uses the records just read.
 */
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.IO;
using System;
using UnityEngine;

/// <summary>
/// Holds fixed-size fields only; Export and Import move 72 bytes per record in declaration order.
/// That is 4 for id, 40 for the ten floats of pos, rot and scl, 4 for the two shorts, 8 for the two
/// ints and 16 for tick and time.
/// </summary>
[Serializable]
public struct STU
{
    public int id;
    public Vector3 pos;
    public Quaternion rot;
    public Vector3 scl;
    public short protoId;
    public short port;
    public int comp0Id;
    public int comp1Id;
    public long tick;
    public double time;
    public void Export(BinaryWriter w)
    {
        w.Write(this.id);
        w.Write(this.pos.x);
        w.Write(this.pos.y);
        w.Write(this.pos.z);
        w.Write(this.rot.x);
        w.Write(this.rot.y);
        w.Write(this.rot.z);
        w.Write(this.rot.w);
        w.Write(this.scl.x);
        w.Write(this.scl.y);
        w.Write(this.scl.z);
        w.Write(this.protoId);
        w.Write(this.port);
        w.Write(this.comp0Id);
        w.Write(this.comp1Id);
        w.Write(this.tick);
        w.Write(this.time);
    }
    /// <summary>
    /// Reads fields in exactly the order Export writes them; changing one method without the other
    /// shifts every later field.
    /// </summary>
    public void Import(BinaryReader r)
    {
        this.id = r.ReadInt32();
        this.pos.x = r.ReadSingle();
        this.pos.y = r.ReadSingle();
        this.pos.z = r.ReadSingle();
        this.rot.x = r.ReadSingle();
        this.rot.y = r.ReadSingle();
        this.rot.z = r.ReadSingle();
        this.rot.w = r.ReadSingle();
        this.scl.x = r.ReadSingle();
        this.scl.y = r.ReadSingle();
        this.scl.z = r.ReadSingle();
        this.protoId = r.ReadInt16();
        this.port = r.ReadInt16();
        this.comp0Id = r.ReadInt32();
        this.comp1Id = r.ReadInt32();
        this.tick = r.ReadInt64();
        this.time = r.ReadDouble();
    }
}

public class TestStructIO : MonoBehaviour
{
    public STU[] arr;

    void Awake()
    {
        // 100,000 records with deterministic ids and counters, and random position, rotation and
        // uniform scale.
        this.arr = new STU[100000];
        for (int i = 0; i < this.arr.Length; i++)
        {
            this.arr[i].id = i;
            this.arr[i].pos = UnityEngine.Random.onUnitSphere;
            this.arr[i].rot = UnityEngine.Random.rotationUniform;
            this.arr[i].scl = Vector3.one * UnityEngine.Random.value;
            // protoId cycles through 1 to 1024 and port through 1 to 16384, both within short
            // range.
            this.arr[i].protoId = (short)(i % 1024 + 1);
            this.arr[i].port = (short)(i % 16384 + 1);
            this.arr[i].comp0Id = i * 4;
            this.arr[i].comp1Id = i * 4 + 2;
            // 1,000,000,000,000 + i stays far below 2^53, so the same value stored as a double in
            // time is exact.
            this.arr[i].tick = 1000000000000L + i;
            this.arr[i].time = 1000000000000L + i;
        }
    }

    void Update()
    {
        if (this.arr == null || this.arr.Length == 0)
        {
            return;
        }
        unsafe
        {
            // FileMode.Create truncates any earlier file, so the bulk write starts from an empty
            // file.
            using (FileStream fileStream = new FileStream("E:/TestStructIO.dat", FileMode.Create, FileAccess.ReadWrite, FileShare.None))
            {
                using (BinaryWriter binaryWriter = new BinaryWriter(fileStream))
                {
                    HighStopwatch HighStopwatch = new HighStopwatch();
                    HighStopwatch.Begin();
                    int num = this.arr.Length;
                    // File layout for both plans: an Int32 record count followed by the records.
                    binaryWriter.Write(num);
                    // Pins the array so its address cannot move while UnsafeIO writes all num
                    // records from the pointer.
                    fixed (STU* ptr = this.arr)
                    {
                        UnsafeIO.WriteMassive<STU>(fileStream, ptr, num);
                    }
                    // The time is taken before hashing, so the logged milliseconds cover only the
                    // count and record transfer.
                    double num2 = HighStopwatch.duration * 1000.0;
                    string text = "";
                    // Rewinding lets ComputeHash read the whole file, which leaves Position at the
                    // end, so the logged Position equals the file length.
                    fileStream.Position = 0L;
                    byte[] array2 = MD5.Create().ComputeHash(fileStream);
                    // Each of the 16 MD5 bytes becomes two uppercase hex digits, giving a
                    // 32-character string.
                    for (int i = 0; i < array2.Length; i++)
                    {
                        text += array2[i].ToString("X2");
                    }
                    Debug.Log(string.Format("Plan New : {0:0.00} ms   File len: {1}  MD5 = {2}", num2, fileStream.Position, text));
                }
            }
            // Reads back the file just written: the count sizes a new arr, and ReadMassive
            // continues from the stream position just after the 4-byte count.
            using (FileStream fileStream2 = new FileStream("E:/TestStructIO.dat", FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None))
            {
                using (BinaryReader binaryReader = new BinaryReader(fileStream2))
                {
                    HighStopwatch HighStopwatch2 = new HighStopwatch();
                    HighStopwatch2.Begin();
                    int num3 = binaryReader.ReadInt32();
                    this.arr = new STU[num3];
                    fixed (STU* ptr2 = this.arr)
                    {
                        UnsafeIO.ReadMassive<STU>(fileStream2, ptr2, num3);
                    }
                    double num4 = HighStopwatch2.duration * 1000.0;
                    string text2 = "";
                    fileStream2.Position = 0L;
                    byte[] array4 = MD5.Create().ComputeHash(fileStream2);
                    for (int j = 0; j < array4.Length; j++)
                    {
                        text2 += array4[j].ToString("X2");
                    }
                    Debug.Log(string.Format("Read Plan New : {0:0.00} ms   File len: {1}  MD5 = {2}", num4, fileStream2.Position, text2));
                }
            }
            // Per-record plan: the same count header, then one UnsafeIO.Write call per element
            // with the marshaled STU size. The timings and MD5 can then be compared with the bulk
            // plan.
            using (FileStream fileStream3 = new FileStream("E:/TestStructIO.dat", FileMode.Create, FileAccess.ReadWrite, FileShare.None))
            {
                using (BinaryWriter binaryWriter2 = new BinaryWriter(fileStream3))
                {
                    HighStopwatch HighStopwatch3 = new HighStopwatch();
                    HighStopwatch3.Begin();
                    int num5 = Marshal.SizeOf(typeof(STU));
                    int num6 = this.arr.Length;
                    binaryWriter2.Write(num6);
                    for (int k = 0; k < num6; k++)
                    {
                        UnsafeIO.Write<STU>(fileStream3, ref this.arr[k], num5);
                    }
                    double num7 = HighStopwatch3.duration * 1000.0;
                    string text3 = "";
                    fileStream3.Position = 0L;
                    byte[] array5 = MD5.Create().ComputeHash(fileStream3);
                    for (int l = 0; l < array5.Length; l++)
                    {
                        text3 += array5[l].ToString("X2");
                    }
                    Debug.Log(string.Format("Plan Single: {0:0.00} ms   File len: {1}  MD5 = {2}", num7, fileStream3.Position, text3));
                }
            }
            // Mirror of the bulk read, filling each element of the new array by reference with one
            // UnsafeIO.Read call.
            using (FileStream fileStream4 = new FileStream("E:/TestStructIO.dat", FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None))
            {
                using (BinaryReader binaryReader2 = new BinaryReader(fileStream4))
                {
                    HighStopwatch HighStopwatch4 = new HighStopwatch();
                    HighStopwatch4.Begin();
                    int num8 = Marshal.SizeOf(typeof(STU));
                    int num9 = binaryReader2.ReadInt32();
                    this.arr = new STU[num9];
                    for (int m = 0; m < num9; m++)
                    {
                        UnsafeIO.Read<STU>(fileStream4, ref this.arr[m], num8);
                    }
                    double num10 = HighStopwatch4.duration * 1000.0;
                    fileStream4.Position = 0L;
                    byte[] array6 = MD5.Create().ComputeHash(fileStream4);
                    string text4 = "";
                    for (int n = 0; n < array6.Length; n++)
                    {
                        text4 += array6[n].ToString("X2");
                    }
                    Debug.Log(string.Format("Read Plan Single : {0:0.00} ms   File len: {1}  MD5 = {2}", num10, fileStream4.Position, text4));
                }
            }
        }
    }

    /// <summary>
    /// Reads whatever the file holds at disable time twice, first with the bulk pointer read and
    /// then with STU.Import per record, logging each plan's time and file hash.
    /// </summary>
    void OnDisable()
    {
        unsafe
        {
            // OpenOrCreate makes an empty file when none exists, and ReadInt32 on an empty stream
            // throws EndOfStreamException.
            using (FileStream fileStream = new FileStream("E:/TestStructIO.dat", FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None))
            {
                using (BinaryReader binaryReader = new BinaryReader(fileStream))
                {
                    HighStopwatch HighStopwatch = new HighStopwatch();
                    HighStopwatch.Begin();
                    int num = binaryReader.ReadInt32();
                    this.arr = new STU[num];
                    fixed (STU* ptr = this.arr)
                    {
                        UnsafeIO.ReadMassive<STU>(fileStream, ptr, num);
                    }
                    double num2 = HighStopwatch.duration * 1000.0;
                    fileStream.Position = 0L;
                    byte[] array2 = MD5.Create().ComputeHash(fileStream);
                    string text = "";
                    for (int i = 0; i < array2.Length; i++)
                    {
                        text += array2[i].ToString("X2");
                    }
                    Debug.Log(string.Format("Read Plan New : {0:0.00} ms   File len: {1}  MD5 = {2}", num2, fileStream.Position, text));
                }
            }
            using (FileStream fileStream2 = new FileStream("E:/TestStructIO.dat", FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None))
            {
                using (BinaryReader binaryReader = new BinaryReader(fileStream2))
                {
                    HighStopwatch HighStopwatch2 = new HighStopwatch();
                    HighStopwatch2.Begin();
                    // Import reads through this same BinaryReader, continuing right after the
                    // count.
                    int num3 = binaryReader.ReadInt32();
                    this.arr = new STU[num3];
                    for (int i = 0; i < num3; i++)
                    {
                        this.arr[i].Import(binaryReader);
                    }
                    double num4 = HighStopwatch2.duration * 1000.0;
                    fileStream2.Position = 0L;
                    byte[] array3 = MD5.Create().ComputeHash(fileStream2);
                    string text2 = "";
                    for (int j = 0; j < array3.Length; j++)
                    {
                        text2 += array3[j].ToString("X2");
                    }
                    Debug.Log(string.Format("Read Plan Old : {0:0.00} ms   File len: {1}  MD5 = {2}", num4, fileStream2.Position, text2));
                }
            }
        }
    }
}
