/*
 * Inspector context-menu actions for one configured save name. Three pass the name, or nothing, to
 * STEAMX cloud calls, and three exercise a local gzip round trip of the save file. Compression
 * wraps the raw save bytes in a header (an Int32 zero, the file name as a length-prefixed string,
 * the byte count) and gzips the whole block into a sibling "_compressed" file. Decompression
 * reverses this and writes the payload to a "_decompressed" save named from the name stored in the
 * header. Each static routine times itself and logs sizes with a ratio.
 */
using System.Collections.Generic;
using System.IO.Compression;
using System.IO;
using System;
using UnityEngine;

public class TestSteamCloudSave : MonoBehaviour
{
    /// <summary>
    /// Save name given to GameSave.SavePath; every action that uses it returns without doing
    /// anything when it is null or empty.
    /// </summary>
    public string fileName;
    
    [ContextMenu("Push game save to cloud")]
    public void PushGameSaveToCloud()
    {
        if (string.IsNullOrEmpty(this.fileName))
        {
            return;
        }
        STEAMX.WriteGameSaveToCloud(this.fileName);
    }

    [ContextMenu("Pull game save from cloud")]
    public void PullGameSaveFromCloud()
    {
        if (string.IsNullOrEmpty(this.fileName))
        {
            return;
        }
        STEAMX.ReadGameSaveFromCloud(this.fileName);
    }

    /// <summary>
    /// The cloud state check and the delete-all action take no file name, so they run without the
    /// fileName guard.
    /// </summary>
    [ContextMenu("Check Cloud State")]
    public void CheckCloudState()
    {
        STEAMX.CheckCloudState();
    }

    [ContextMenu("Delete All Files On Cloud")]
    public void DeleteAllFilesOnCloud()
    {
        STEAMX.DeleteAllFilesOnSteamRemoteStorage();
    }

    [ContextMenu("Compress game save")]
    public void OnCompressButtonClick()
    {
        if (string.IsNullOrEmpty(this.fileName))
        {
            return;
        }
        TestSteamCloudSave.CompressGameSave(this.fileName);
    }

    [ContextMenu("Compress Big game save")]
    public void OnCompressBigButtonClick()
    {
        if (string.IsNullOrEmpty(this.fileName))
        {
            return;
        }
        TestSteamCloudSave.CompressBigGameSave(this.fileName);
    }

    [ContextMenu("Decompress game save")]
    public void OnDecompressButtonClick()
    {
        if (string.IsNullOrEmpty(this.fileName))
        {
            return;
        }
        TestSteamCloudSave.DecompressGameSave(this.fileName);
    }

    /// <summary>
    /// Reads the whole save into memory and builds the header-plus-payload block in one
    /// MemoryStream. It then gzips that block into a second MemoryStream and writes the result to
    /// the compressed file in a single write. A missing source file returns before any output file
    /// is created.
    /// </summary>
    public static void CompressGameSave(string fileName)
    {
        HighStopwatch HighStopwatch = new HighStopwatch();
        HighStopwatch.Begin();
        string path = GameSave.SavePath(fileName);
        // A path ending in "save1.dsv" becomes "save1_compressed", with no extension.
        string path2 = path.Replace(".dsv", "_compressed");
        double num = 0.0;
        double num2 = 0.0;
        if (!File.Exists(path))
        {
            return;
        }
        using (FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read))
        {
            // The long division truncates before the cast, so sizes are whole mebibytes: a 1.9 MiB
            // file counts as 1.
            num = (double)(fileStream.Length / 1048576L);
            byte[] array = new byte[fileStream.Length];
            fileStream.Read(array, 0, (int)fileStream.Length);
            using (FileStream fileStream2 = new FileStream(path2, FileMode.Create, FileAccess.Write))
            {
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    using (BinaryWriter binaryWriter = new BinaryWriter(memoryStream))
                    {
                        // DecompressGameSave reads these fields back in this same order: Int32
                        // zero, name, payload length, payload bytes.
                        binaryWriter.Write(0);
                        binaryWriter.Write(fileName);
                        binaryWriter.Write(array.Length);
                        binaryWriter.Write(array);
                        // Rewinds the block so CopyTo feeds it to the compressor from its first
                        // byte rather than from the end.
                        memoryStream.Position = 0L;
                        using (MemoryStream memoryStream2 = new MemoryStream())
                        {
                            using (GZipStream gzipStream = new GZipStream(memoryStream2, CompressionMode.Compress))
                            {
                                memoryStream.CopyTo(gzipStream);
                            }
                            // Disposing the GZipStream first flushes its last block and footer
                            // into memoryStream2. ToArray still returns the bytes of the closed
                            // MemoryStream.
                            byte[] array2 = memoryStream2.ToArray();
                            fileStream2.Write(array2, 0, array2.Length);
                            num2 = (double)(fileStream2.Length / 1048576L);
                            // Compressed size over original size, as a percentage of whole
                            // mebibytes: 10 MiB down to 3 MiB logs 30.0%.
                            double num3 = num2 / num * 100.0;
                            Debug.Log(string.Format("Game save compressed! Before Size: {0:0.00}MB, After Size: {1:0.00}MB, Compression Rate: {2:0.0}%, time: {3}ms", new object[]
                            {
                            num,
                            num2,
                            num3,
                            HighStopwatch.duration * 1000.0
                            }));
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Same header and gzip steps as CompressGameSave, but the compressed bytes are written in
    /// consecutive pieces of at most chunckSize bytes. The output file therefore holds the same
    /// bytes as the single-write version.
    /// </summary>
    public static void CompressBigGameSave(string fileName)
    {
        HighStopwatch HighStopwatch = new HighStopwatch();
        HighStopwatch.Begin();
        string path = GameSave.SavePath(fileName);
        string path2 = path.Replace(".dsv", "_compressed");
        double num = 0.0;
        double num2 = 0.0;
        if (!File.Exists(path))
        {
            return;
        }
        using (FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read))
        {
            num = (double)(fileStream.Length / 1048576L);
            byte[] array = new byte[fileStream.Length];
            fileStream.Read(array, 0, (int)fileStream.Length);
            using (FileStream fileStream2 = new FileStream(path2, FileMode.Create, FileAccess.Write))
            {
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    using (BinaryWriter binaryWriter = new BinaryWriter(memoryStream))
                    {
                        binaryWriter.Write(0);
                        binaryWriter.Write(fileName);
                        binaryWriter.Write(array.Length);
                        binaryWriter.Write(array);
                        memoryStream.Position = 0L;
                        using (MemoryStream memoryStream2 = new MemoryStream())
                        {
                            using (GZipStream gzipStream = new GZipStream(memoryStream2, CompressionMode.Compress))
                            {
                                memoryStream.CopyTo(gzipStream);
                            }
                            byte[] array2 = memoryStream2.ToArray();
                            // The piece count is the number of full chunks plus one. With
                            // 200,000,000 compressed bytes, 200,000,000 / 99,614,720 = 2.0077
                            // truncates to 2, giving 3 pieces.
                            int num3 = (int)((double)array2.Length / (double)TestSteamCloudSave.chunckSize) + 1;
                            for (int i = 0; i < num3; i++)
                            {
                                // Every piece but the last is full, and the last takes the
                                // remainder: 200,000,000 - 2 × 99,614,720 = 770,560 bytes in the
                                // example. An exact multiple of chunckSize leaves a final piece of
                                // zero bytes, which writes nothing.
                                int num4 = (i < num3 - 1) ? TestSteamCloudSave.chunckSize : (array2.Length - TestSteamCloudSave.chunckSize * i);
                                byte[] array3 = new byte[num4];
                                Array.Copy(array2, i * TestSteamCloudSave.chunckSize, array3, 0, num4);
                                fileStream2.Write(array3, 0, num4);
                            }
                            num2 = (double)(fileStream2.Length / 1048576L);
                            double num5 = num2 / num * 100.0;
                            Debug.Log(string.Format("Game save compressed! Before Size: {0:0.00}MB, After Size: {1:0.00}MB, Compression Rate: {2:0.0}%, time: {3}ms", new object[]
                            {
                            num,
                            num2,
                            num5,
                            HighStopwatch.duration * 1000.0
                            }));
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Opens the "_compressed" file derived from the same save name, gunzips it whole into memory,
    /// then parses the header written by the compress routines. The output name comes from the name
    /// stored in the header, not from the argument.
    /// </summary>
    public static void DecompressGameSave(string fileName)
    {
        HighStopwatch HighStopwatch = new HighStopwatch();
        HighStopwatch.Begin();
        string text = GameSave.SavePath(fileName);
        text = text.Replace(".dsv", "_compressed");
        double num = 0.0;
        double num2 = 0.0;
        if (!File.Exists(text))
        {
            return;
        }
        using (FileStream fileStream = new FileStream(text, FileMode.Open, FileAccess.Read))
        {
            num = (double)(fileStream.Length / 1048576L);
            byte[] array = new byte[fileStream.Length];
            fileStream.Read(array, 0, array.Length);
            using (MemoryStream memoryStream = new MemoryStream(array))
            {
                using (GZipStream gzipStream = new GZipStream(memoryStream, CompressionMode.Decompress))
                {
                    using (MemoryStream memoryStream2 = new MemoryStream())
                    {
                        gzipStream.CopyTo(memoryStream2);
                        memoryStream2.Position = 0L;
                        using (BinaryReader binaryReader = new BinaryReader(memoryStream2))
                        {
                            // Skips the leading zero Int32, the header's first field.
                            binaryReader.ReadInt32();
                            string fileName2 = binaryReader.ReadString();
                            int count = binaryReader.ReadInt32();
                            byte[] array2 = binaryReader.ReadBytes(count);
                            using (FileStream fileStream2 = new FileStream(GameSave.SavePath(fileName2 + "_decompressed"), FileMode.Create, FileAccess.Write))
                            {
                                fileStream2.Write(array2, 0, array2.Length);
                                num2 = (double)(fileStream2.Length / 1048576L);
                                // num is the compressed input here, so this gives compressed over
                                // decompressed, the same direction as the ratio logged on
                                // compression.
                                double num3 = num / num2 * 100.0;
                                Debug.Log(string.Format("Game save decompressed! Before Size: {0:0.00}MB, After Size: {1:0.00}MB, Compression Rate: {2:0.0}%, time: {3}ms", new object[]
                                {
                                num,
                                num2,
                                num3,
                                HighStopwatch.duration * 1000.0
                                }));
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// 95 × 1024 × 1024 = 99,614,720 bytes per piece in CompressBigGameSave.
    /// </summary>
    static int chunckSize   = (int)(95 * 1024 * 1024);
}
