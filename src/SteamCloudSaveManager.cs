/*
 * Moves game data between local files and Steam Remote Storage for the current user. Whole save
 * files go up GZip-compressed, in chunks through a write stream, and come back unchanged into a
 * separate _cloud local file. A per-user property file is copied both ways under a name built from
 * AccountData.me.userId. Every public method returns at once, with false where it returns a bool,
 * when PARTNER.STEAMWORKS is false. Two maintenance helpers remain: one deletes every cloud file
 * and one logs the cloud state, quota and file list.
 */
using System;
using System.IO;
using UnityEngine;
using System.IO.Compression;
using Steamworks;

public class SteamCloudSaveManager : MonoBehaviour
{
    //云存档文件后缀名
    public static readonly string CLOUDSAVEEXT = ".zdsv";
    //属性点
    public static readonly string PROPERTY_FILENAME_PRE = "property_";

    //每次写入云端的分块大小
    private static int chunckSize = 99614720;

    void Start()
    {
        if (!PARTNER.STEAMWORKS) return;
    }

    void OnDestroy()
    {
    }

    //清空所有云存档
    public void DeleteAllCloudFiles()
    {
        if (!PARTNER.STEAMWORKS) return;
        // Deletes by index from the last file down, so the remaining indices stay valid while
        // the file count shrinks.
        int val = SteamRemoteStorage.GetFileCount();
        for (int i = val - 1; i >= 0; i--)
        {
            int size = 0;
            // Only the returned file name is used; the size out-parameter is discarded.
            SteamRemoteStorage.FileDelete(SteamRemoteStorage.GetFileNameAndSize(i, out size));
        }
    }

    //强制打开云
    public void ForceEnableClou()
    {
        if (!PARTNER.STEAMWORKS) return;
        SteamRemoteStorage.SetCloudEnabledForApp(true);
    }

    //测试云的状态和文件列表
    public void CheckCloudState()
    {
        if (!PARTNER.STEAMWORKS) return;
        
        // flag gates the quota and file listing below and turns false if either the account-level
        // or the app-level switch is off.
        bool flag = true;
        string result = "";
        if (SteamRemoteStorage.IsCloudEnabledForAccount())
        {
            result += "The user has enabled cloud storage.\r\n";
        }
        else
        {
            result += "The user has disabled cloud storage.\r\n";
            flag = false;
        }
        // The app check only counts as enabled when the account check passed, so with the account
        // switch off this branch always logs the disabled message, whatever the app setting is.
        if ((SteamRemoteStorage.IsCloudEnabledForApp())&&flag)
        {
            result += "Cloud storage in the app configuration is enabled.\r\n";
        }
        else
        {
            result += "You or Valve have disabled cloud storage in the app configuraiton.\r\n";
            flag = false;
        }
        if (flag)
        {
            ulong totalBytes;
            ulong availableBytes;
            SteamRemoteStorage.GetQuota(out totalBytes, out availableBytes);
            result += string.Format("Total storage {0}kB, available storage {1}kB.\r\n", totalBytes, availableBytes);

            int val = SteamRemoteStorage.GetFileCount();
            result += string.Format("Number of files: {0}\r\n", val);
            if (val > 0)
            {
                result += "File List:\r\n";
                for (int i = 0; i < val; i++)
                {
                    int size = 0;
                    string filename = SteamRemoteStorage.GetFileNameAndSize(i, out size);
                    // The Steam timestamp is in Unix seconds; it is turned into a DateTime and
                    // shown in local time.
                    DateTime date = DateTimeOffset.FromUnixTimeSeconds(SteamRemoteStorage.GetFileTimestamp(filename)).DateTime.ToLocalTime();
                    result += string.Format("{0}: {1}; File size: {2}kB; Upload Time: {3}. \r\n", i, filename, size, date);
                }
            }
        }
        Debug.Log(result);
    }

    //压缩存档后分块写入云端
    public bool WriteGameSave(string saveName)
    {
        if (!PARTNER.STEAMWORKS) return false;

        // The named save must exist locally first; GameSave decides where that is.
        if (!GameSave.SaveExist(saveName))
            return false;
        //最低限度检查
        ulong totalBytes;
        ulong availableBytes;
        // availableBytes is compared below against the uncompressed save length, so a save larger
        // than the remaining quota is refused even if its compressed form would fit.
        SteamRemoteStorage.GetQuota(out totalBytes, out availableBytes);
        HighStopwatch stopwatch = new HighStopwatch();
        stopwatch.Begin();
        
        string path = GameSave.SavePath(saveName);
        //打开时理论上应该始终有这样一个File，即存档完成后一定查找的到
        string name= saveName + CLOUDSAVEEXT;
        if (File.Exists(path))
        {
            using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                if(stream.Length> (long)availableBytes)
                {
                    Debug.Log("Remote Storage Quota inadequate");
                    return false;
                }
                // Sizes in MB (bytes divided by 1048576) are kept only for the log line at the
                // end.
                double originalLenth = stream.Length/ 1048576.0;
                byte[] bytes = new byte[stream.Length];
                stream.Read(bytes, 0, (int)stream.Length);
                using (MemoryStream memory = new MemoryStream())
                {
                    // The GZipStream must be disposed before memory.ToArray() so that its final
                    // block is flushed into the MemoryStream.
                    using (GZipStream gzip = new GZipStream(memory, CompressionMode.Compress))
                    {
                        gzip.Write(bytes, 0, bytes.Length);
                    }
                    //获取压缩后buffer引用
                    var compressed = memory.ToArray();

                    // Chunk count is the number of whole chunks plus one. For example, a
                    // 200,000,000-byte compressed buffer gives 200000000 / 99614720 = 2, so 3
                    // chunks: two of 99,614,720 bytes and a last one of 770,560 bytes.
                    int slotCount = (int)(compressed.Length / chunckSize) + 1;

                    //文件写入句柄
                    UGCFileWriteStreamHandle_t handle = SteamRemoteStorage.FileWriteStreamOpen(name);//每次存档文件名要保持一致

                    for (int i = 0; i < slotCount; i++)
                    {
                        // Every chunk but the last has the full chunk size; the last takes
                        // whatever bytes remain after i full chunks.
                        int val = i < slotCount - 1 ? chunckSize : compressed.Length - chunckSize * i;
                        byte[] chunk = new byte[val];
                        Array.Copy(compressed, i * chunckSize, chunk, 0, val);
                        SteamRemoteStorage.FileWriteStreamWriteChunk(handle, chunk, val);
                    }
                    // Closing the stream commits the file under the fixed name saveName +
                    // CLOUDSAVEEXT, so each upload replaces the earlier cloud copy of that save.
                    SteamRemoteStorage.FileWriteStreamClose(handle);
                    //完成压缩
                    double size = (compressed.Length) / 1048576.0;
                    // The rate is the compressed size as a percentage of the original; 40 MB
                    // compressed to 10 MB logs 25.0%. The stopwatch duration is multiplied by 1000
                    // and logged as ms.
                    double rate = (size / originalLenth) * 100f;
                    Debug.Log($"<color=green>Game save compressed! Before Size: {originalLenth:0.00}MB, After Size: {size:0.00}MB, Compression Rate: {rate:0.0}%, time: {stopwatch.duration * 1000.0}ms</color>");
                }
            }
            return true;
        }

        // Reached when no file is found at the save path, even though SaveExist passed.
        return false;
    }

    //从云端读取的存档写到本地的xxx_cloud
    public bool ReadGameSave(string saveName)
    {
        if (!PARTNER.STEAMWORKS) return false;
        string name = saveName + CLOUDSAVEEXT;

        // A missing or empty cloud file returns false and leaves local files untouched.
        if (SteamRemoteStorage.FileExists(name))
        {
            int size = SteamRemoteStorage.GetFileSize(name);
            if (size > 0)
            {
                byte[] buffer = new byte[size];
                SteamRemoteStorage.FileRead(name, buffer, size);
                // The bytes are written exactly as stored, so the local saveName_cloud file holds
                // the GZip data that WriteGameSave uploaded. FileMode.Create replaces any earlier
                // copy.
                using (FileStream stream = new FileStream(GameSave.SavePath(saveName + "_cloud"), FileMode.Create, FileAccess.Write))
                {
                    stream.Write(buffer, 0, buffer.Length);
                    Debug.Log("Cloud save load successfully!");
                }
                return true;
            }
        }
        return false;
    }

    public bool WritePropertyToCloud()
    {
        if (!PARTNER.STEAMWORKS) return false;
        try
        {
            //云属性文件夹
            if (!Directory.Exists(GameConfig.propertyFolder))
                Directory.CreateDirectory(GameConfig.propertyFolder);
            //根据user（不同玩家）储存的属性池文件
            string localPath = GameConfig.propertyFolder + AccountData.me.userId;
            // The local file is the property folder path with the user id appended; its cloud copy
            // is named PROPERTY_FILENAME_PRE plus the same id.
            if (File.Exists(localPath))
            {
                using (FileStream stream = new FileStream(localPath, FileMode.Open, FileAccess.Read))
                {
                    string name = PROPERTY_FILENAME_PRE + AccountData.me.userId;
                    byte[] buffer = new byte[stream.Length];
                    stream.Read(buffer, 0, buffer.Length);
                    // Sent in one FileWrite call, not through the chunked stream used for saves.
                    SteamRemoteStorage.FileWrite(name, buffer, buffer.Length);
                }
            }
            else
            {
                Debug.Log("No Property file!");
                return false;
            }
        }
        catch (Exception e)
        {
            // Any exception from the folder, the file or the Steam call ends here and returns
            // false instead of propagating.
            Debug.LogError("Save to cloud fail!\r\n" + e);
            return false;
        }
        return true;
    }

    public bool ReadPropertyFromCloud()
    {
        if (!PARTNER.STEAMWORKS) return false;
        string name = PROPERTY_FILENAME_PRE + AccountData.me.userId;
        if (SteamRemoteStorage.FileExists(name))
        {
            int size = SteamRemoteStorage.GetFileSize(name);
            // An empty cloud file is treated like a missing one.
            if (size > 0)
            {
                byte[] buffer = new byte[size];
                SteamRemoteStorage.FileRead(name, buffer, size);
                if (!Directory.Exists(GameConfig.propertyFolder))
                    Directory.CreateDirectory(GameConfig.propertyFolder);
                // Overwrites the same local path that WritePropertyToCloud reads, so the two
                // methods round-trip one file.
                using (FileStream stream = new FileStream(GameConfig.propertyFolder + AccountData.me.userId, FileMode.Create, FileAccess.Write))
                {
                    stream.Write(buffer, 0, size);
                    Debug.Log("Cloud property load successfully!");
                }
                // When the property system exists, it reloads from the file just written; when it
                // is null, the file is only written.
                if (DSPGame.propertySystem != null)
                    DSPGame.propertySystem.LoadFromFile();
                return true;
            }
        }
        return false;
    }
}
