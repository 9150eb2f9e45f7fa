/*
 * Keeps a per-user ledger of how many of each item every cluster, keyed by a 64-bit seed, has
 * produced and consumed, and saves it to a file named after the user id. Every per-seed read,
 * write or add goes through GetClusterData, which creates a missing cluster record on the spot.
 * Writers set a dirty flag that GameTick uses to save at most once per 3600 ticks, while
 * NotifyBeforeGameSave saves every time. The Realize methods check the available balance, record
 * the consumption, then move items into the main player's package. Init must run before any other
 * call, because propertyDatas is null until then.
 */
using System;
using System.Collections.Generic;
using System.IO;
using NGPT;
using UnityEngine;

public class PropertySystem
{
    /// <summary>
    /// Holds at most one record per seed key in normal use, since GetClusterData only appends on a
    /// miss; it is null before Init and after Free.
    /// </summary>
    public List<ClusterPropertyData> propertyDatas;

    /// <summary>
    /// Set by every Set and Add call and cleared at the start of SaveToFile, even when that save
    /// then fails.
    /// </summary>
    private bool propertyDirty;

    private const int MAX = 2000000000;

    /// <summary>
    /// Scans the whole list without breaking, so if two records ever share a key the later one is
    /// returned; on a miss a new record is initialized with the key and appended, so even read-only
    /// callers grow the list.
    /// </summary>
    public ClusterPropertyData GetClusterData(long seedKey)
    {
        ClusterPropertyData clusterPropertyData = null;
        for (int i = 0; i < this.propertyDatas.Count; i++)
        {
            if (this.propertyDatas[i].seedKey == seedKey)
            {
                clusterPropertyData = this.propertyDatas[i];
            }
        }
        if (clusterPropertyData == null)
        {
            ClusterPropertyData clusterPropertyData2 = new ClusterPropertyData();
            clusterPropertyData2.Init(seedKey);
            this.propertyDatas.Add(clusterPropertyData2);
            clusterPropertyData = clusterPropertyData2;
        }
        return clusterPropertyData;
    }

    /// <summary>
    /// Net balance over every cluster, production minus consumption, with no clamping: cluster A
    /// producing 10 and consuming 3 plus cluster B producing 5 gives 12.
    /// </summary>
    public int GetItemTotalProperty(int itemId)
    {
        int num = 0;
        for (int i = 0; i < this.propertyDatas.Count; i++)
        {
            ClusterPropertyData clusterPropertyData = this.propertyDatas[i];
            num += clusterPropertyData.GetItemProduction(itemId);
            num -= clusterPropertyData.GetItemConsumption(itemId);
        }
        return num;
    }

    /// <summary>
    /// Sums production alone over every cluster; consumption is not subtracted.
    /// </summary>
    public int GetItemTotalProduction(int itemId)
    {
        int num = 0;
        for (int i = 0; i < this.propertyDatas.Count; i++)
        {
            ClusterPropertyData clusterPropertyData = this.propertyDatas[i];
            num += clusterPropertyData.GetItemProduction(itemId);
        }
        return num;
    }

    /// <summary>
    /// Sums consumption alone over every cluster, the counterpart of GetItemTotalProduction.
    /// </summary>
    public int GetItemTotalConsumption(int itemId)
    {
        int num = 0;
        for (int i = 0; i < this.propertyDatas.Count; i++)
        {
            ClusterPropertyData clusterPropertyData = this.propertyDatas[i];
            num += clusterPropertyData.GetItemConsumption(itemId);
        }
        return num;
    }

    /// <summary>
    /// A cluster may not draw on what it produced itself: with a net total of 12 and 10 produced by
    /// this cluster, the result is 2. The non-formal and sandbox checks run only when a scenario
    /// exists, and any result at or below zero comes back as 0.
    /// </summary>
    public int GetItemAvaliableProperty(long seedKey, int itemId)
    {
        ClusterPropertyData clusterData = this.GetClusterData(seedKey);
        int num = this.GetItemTotalProperty(itemId) - clusterData.GetItemProduction(itemId);
        if (GameMain.gameScenario != null)
        {
            if (!GameMain.gameScenario.propertyLogic.isSelfFormalGame)
            {
                num = 0;
            }
            if (GameMain.data.gameDesc.isSandboxMode)
            {
                num = 0;
            }
        }
        if (num <= 0)
        {
            return 0;
        }
        return num;
    }

    /// <summary>
    /// Unlike GetItemAvaliableProperty, this keeps the cluster's own production in the count and
    /// applies only the sandbox check, not the formal-game one.
    /// </summary>
    public int GetItemAvaliablePropertyForRespawn(long seedKey, int itemId)
    {
        ClusterPropertyData clusterData = this.GetClusterData(seedKey);
        int num = this.GetItemTotalProperty(itemId);
        if (GameMain.gameScenario != null && GameMain.data.gameDesc.isSandboxMode)
        {
            num = 0;
        }
        if (num <= 0)
        {
            return 0;
        }
        return num;
    }

    /// <summary>
    /// Never creates a record: when no cluster has this game's seed yet, it returns the raw net
    /// total with no clamping and no scenario checks; otherwise it defers to the seed overload.
    /// </summary>
    public int GetItemAvaliableProperty(GameDesc gameDesc, int itemId)
    {
        long seedKey = gameDesc.seedKey64;
        for (int i = 0; i < this.propertyDatas.Count; i++)
        {
            if (this.propertyDatas[i].seedKey == seedKey)
            {
                return this.GetItemAvaliableProperty(seedKey, itemId);
            }
        }
        return this.GetItemTotalProperty(itemId);
    }

    public int GetItemProduction(long seedKey, int itemId)
    {
        return this.GetClusterData(seedKey).GetItemProduction(itemId);
    }

    public int GetItemConsumption(long seedKey, int itemId)
    {
        return this.GetClusterData(seedKey).GetItemConsumption(itemId);
    }

    /// <summary>
    /// Clamps count into 0..2000000000 before storing, so -5 is stored as 0 and 3000000000-style
    /// inputs cap at the limit.
    /// </summary>
    public void SetItemProduction(long seedKey, int itemId, int count)
    {
        ClusterPropertyData clusterData = this.GetClusterData(seedKey);
        if (count > 2000000000)
        {
            count = 2000000000;
        }
        if (count <= 0)
        {
            count = 0;
        }
        clusterData.SetItemProduction(itemId, count);
        this.propertyDirty = true;
    }

    /// <summary>
    /// Same clamping as SetItemProduction, applied to the consumption side.
    /// </summary>
    public void SetItemConsumption(long seedKey, int itemId, int count)
    {
        ClusterPropertyData clusterData = this.GetClusterData(seedKey);
        if (count > 2000000000)
        {
            count = 2000000000;
        }
        if (count <= 0)
        {
            count = 0;
        }
        clusterData.SetItemConsumption(itemId, count);
        this.propertyDirty = true;
    }

    /// <summary>
    /// Passes count through without clamping; whatever limits apply come from
    /// ClusterPropertyData.AddItemProduction.
    /// </summary>
    public void AddItemProduction(long seedKey, int itemId, int count)
    {
        this.GetClusterData(seedKey).AddItemProduction(itemId, count);
        this.propertyDirty = true;
    }

    /// <summary>
    /// Also used by the Realize methods to record what they spend.
    /// </summary>
    public void AddItemConsumption(long seedKey, int itemId, int count)
    {
        this.GetClusterData(seedKey).AddItemConsumption(itemId, count);
        this.propertyDirty = true;
    }

    /// <summary>
    /// Returns silently when the available balance is below count; a count of zero or less passes
    /// that check but does nothing. Consumption is recorded for the whole count before the package
    /// add, and any part the package cannot hold is only reported through the popup.
    /// </summary>
    public void RealizePropertyToInventory(long seedKey, int itemId, int count)
    {
        if (this.GetItemAvaliableProperty(seedKey, itemId) < count)
        {
            return;
        }
        Player mainPlayer = GameMain.mainPlayer;
        if (count > 0)
        {
            this.AddItemConsumption(seedKey, itemId, count);
            GameMain.data.history.AddPropertyItemConsumption(itemId, count, true);
            // TryAddItemToPackage returns how many were placed, so with count 100 and 80 placed,
            // num2 is 20 and the popup reports 20.
            int num = mainPlayer.TryAddItemToPackage(itemId, count, 0, true, 0, false);
            int num2 = count - num;
            if (num2 > 0)
            {
                ItemProto itemProto = LDB.items.Select(itemId);
                if (itemProto != null)
                {
                    UIRealtimeTip.Popup(string.Format(Localization.Translate("背包已满未添加"), num2, itemProto.name), true, 0);
                }
            }
            if (num > 0)
            {
                UIItemup.Up(itemId, num);
            }
            // The production stat uses the full count, not just the number placed in the package.
            mainPlayer.mecha.AddProductionStat(itemId, count, mainPlayer.nearestFactory);
        }
    }

    /// <summary>
    /// Spends count units of 6006 and grants count of each of the first five matrixIds, so 10 units
    /// yield 10 of each, 50 items in total. Each item gets its own overflow popup, pickup effect
    /// and production stat.
    /// </summary>
    public void Realize6006AsVariousMatrixToInventory(long seedKey, int count)
    {
        if (this.GetItemAvaliableProperty(seedKey, 6006) < count)
        {
            return;
        }
        Player mainPlayer = GameMain.mainPlayer;
        if (count > 0)
        {
            this.AddItemConsumption(seedKey, 6006, count);
            GameMain.data.history.AddPropertyItemConsumption(6006, count, true);
            for (int i = 0; i < 5; i++)
            {
                int num = mainPlayer.TryAddItemToPackage(PropertySystem.matrixIds[i], count, 0, true, 0, false);
                int num2 = count - num;
                if (num2 > 0)
                {
                    ItemProto itemProto = LDB.items.Select(PropertySystem.matrixIds[i]);
                    if (itemProto != null)
                    {
                        UIRealtimeTip.Popup(string.Format(Localization.Translate("背包已满未添加"), num2, itemProto.name), true, 0);
                    }
                }
                if (num > 0)
                {
                    UIItemup.Up(PropertySystem.matrixIds[i], num);
                }
                mainPlayer.mecha.AddProductionStat(PropertySystem.matrixIds[i], count, mainPlayer.nearestFactory);
            }
        }
    }

    /// <summary>
    /// Spends count units of 6006 and grants count * rate of itemId; with count 3 and rate 20, 60
    /// items are offered to the package. The balance check compares against count, not the
    /// multiplied amount.
    /// </summary>
    public void Realize6006AsOtherItemToInventory(long seedKey, int itemId, int count, int rate)
    {
        if (this.GetItemAvaliableProperty(seedKey, 6006) < count)
        {
            return;
        }
        Player mainPlayer = GameMain.mainPlayer;
        if (count > 0)
        {
            this.AddItemConsumption(seedKey, 6006, count);
            GameMain.data.history.AddPropertyItemConsumption(6006, count, true);
            int num = count * rate;
            int num2 = mainPlayer.TryAddItemToPackage(itemId, num, 0, true, 0, false);
            int num3 = num - num2;
            if (num3 > 0)
            {
                ItemProto itemProto = LDB.items.Select(itemId);
                if (itemProto != null)
                {
                    UIRealtimeTip.Popup(string.Format(Localization.Translate("背包已满未添加"), num3, itemProto.name), true, 0);
                }
            }
            if (num2 > 0)
            {
                UIItemup.Up(itemId, num2);
            }
            mainPlayer.mecha.AddProductionStat(itemId, num, mainPlayer.nearestFactory);
        }
    }

    /// <summary>
    /// Starts an empty ledger with the dirty flag cleared; Free followed by Init is how a failed
    /// load resets state.
    /// </summary>
    public void Init()
    {
        this.propertyDirty = false;
        this.propertyDatas = new List<ClusterPropertyData>();
    }

    /// <summary>
    /// Frees each non-null record and nulls its slot before clearing, leaving propertyDatas null
    /// until Init runs again.
    /// </summary>
    public void Free()
    {
        this.propertyDirty = false;
        if (this.propertyDatas != null)
        {
            for (int i = 0; i < this.propertyDatas.Count; i++)
            {
                if (this.propertyDatas[i] != null)
                {
                    this.propertyDatas[i].Free();
                    this.propertyDatas[i] = null;
                }
            }
            this.propertyDatas.Clear();
            this.propertyDatas = null;
        }
    }

    /// <summary>
    /// If loading returns false (no file, empty file or exception), writes the current in-memory
    /// ledger so the file exists afterwards.
    /// </summary>
    public void OnGameBegin()
    {
        if (!this.LoadFromFile())
        {
            this.SaveToFile();
        }
    }

    /// <summary>
    /// Autosaves only when something changed, on ticks that are positive multiples of 3600.
    /// </summary>
    public void GameTick(long tick)
    {
        if (this.propertyDirty && tick > 0L && tick % 3600L == 0L)
        {
            this.SaveToFile();
        }
    }

    /// <summary>
    /// Saves whether or not the dirty flag is set.
    /// </summary>
    public void NotifyBeforeGameSave()
    {
        this.SaveToFile();
    }

    /// <summary>
    /// Same load-or-create sequence as OnGameBegin.
    /// </summary>
    public void Start()
    {
        if (!this.LoadFromFile())
        {
            this.SaveToFile();
        }
    }

    /// <summary>
    /// Writes a leading int 0 and then Export's layered data to propertyFolder plus the user id,
    /// creating the folder if needed. Because the dirty flag is cleared first, a failed save is not
    /// retried by GameTick unless another change sets it again; failures are logged and return
    /// false.
    /// </summary>
    private bool SaveToFile()
    {
        this.propertyDirty = false;
        try
        {
            if (!Directory.Exists(GameConfig.propertyFolder))
            {
                Directory.CreateDirectory(GameConfig.propertyFolder);
            }
            // OpenOrCreate opens an existing file without truncating it and writes from offset 0.
            using (FileStream fileStream = new FileStream(GameConfig.propertyFolder + AccountData.me.userId, FileMode.OpenOrCreate, FileAccess.Write))
            {
                using (BinaryWriter binaryWriter = new BinaryWriter(fileStream))
                {
                    binaryWriter.Write(0);
                    this.Export(binaryWriter);
                }
            }
        }
        catch (Exception ex)
        {
            Debug.LogError("Property save fail!\n" + ex);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Returns true only when the file exists, is non-empty and reads without throwing. Import's
    /// own check failures return normally, so this still returns true and the ledger stays as it
    /// was. An exception resets the ledger through Free and Init and returns false; a missing file
    /// logs and returns false.
    /// </summary>
    public bool LoadFromFile()
    {
        try
        {
            if (!Directory.Exists(GameConfig.propertyFolder))
            {
                Directory.CreateDirectory(GameConfig.propertyFolder);
            }
            string text = GameConfig.propertyFolder + AccountData.me.userId;
            if (File.Exists(text))
            {
                using (FileStream fileStream = new FileStream(text, FileMode.Open, FileAccess.Read))
                {
                    if (fileStream.Length <= 0L)
                    {
                        return false;
                    }
                    using (BinaryReader binaryReader = new BinaryReader(fileStream))
                    {
                        // Skips the leading int that SaveToFile writes ahead of Export's data.
                        binaryReader.ReadInt32();
                        this.Import(binaryReader);
                    }
                }
                return true;
            }
            Debug.Log("No Property file!");
        }
        catch (Exception ex)
        {
            this.Free();
            this.Init();
            Debug.LogError("Property load fail!\r\n" + ex);
            return false;
        }
        return false;
    }

    /// <summary>
    /// Builds three layers: an inner payload (int 0, platform, user id, record count, each record's
    /// Export_Main), a middle block (signature string of the inner bytes, their length, the bytes),
    /// and the outer fields written to w (int 0, the code returned by EncryptDecrypt, length,
    /// transformed middle bytes). Import must read them in this exact order.
    /// </summary>
    private void Export(BinaryWriter w)
    {
        using (MemoryStream memoryStream = new MemoryStream())
        {
            using (BinaryWriter binaryWriter = new BinaryWriter(memoryStream))
            {
                binaryWriter.Write(0);
                binaryWriter.Write((int)AccountData.me.platform);
                binaryWriter.Write(AccountData.me.userId);
                binaryWriter.Write(this.propertyDatas.Count);
                for (int i = 0; i < this.propertyDatas.Count; i++)
                {
                    this.propertyDatas[i].Export_Main(binaryWriter);
                }
                using (MemoryStream memoryStream2 = new MemoryStream())
                {
                    using (BinaryWriter binaryWriter2 = new BinaryWriter(memoryStream2))
                    {
                        byte[] array = memoryStream.ToArray();
                        string value = MD5F.Compute(array);
                        binaryWriter2.Write(value);
                        binaryWriter2.Write(array.Length);
                        binaryWriter2.Write(array);
                        memoryStream2.Position = 0L;
                        byte[] array2 = memoryStream2.ToArray();
                        // The same array2 is written afterwards, and Import runs the same call on
                        // the bytes it reads and then parses them directly, so the call works on
                        // the array in place; its return value is stored as a check code.
                        int value2 = Kit.EncryptDecrypt(this.GetUserIdHashKey(), array2, 0, 0);
                        w.Write(0);
                        w.Write(value2);
                        w.Write(array2.Length);
                        w.Write(array2);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Undoes Export layer by layer, checking that the returned code matches the stored one, that
    /// the signature matches a fresh one over the payload, and that the stored user id is the
    /// current account's. Any mismatch logs and returns with propertyDatas left as it was.
    /// </summary>
    private void Import(BinaryReader r)
    {
        r.ReadInt32();
        int encCode = r.ReadInt32();
        int count = r.ReadInt32();
        byte[] array = r.ReadBytes(count);
        int num = Kit.EncryptDecrypt(this.GetUserIdHashKey(), array, 0, 0);
        if (num != encCode)
        {
            Debug.LogError(string.Format("Import error! Decrypt code wrong! encCode:{0} decCode{1}", encCode, num));
            return;
        }
        using (MemoryStream memoryStream = new MemoryStream(array))
        {
            using (BinaryReader binaryReader = new BinaryReader(memoryStream))
            {
                memoryStream.Position = 0L;
                string text = binaryReader.ReadString();
                int count2 = binaryReader.ReadInt32();
                byte[] array2 = binaryReader.ReadBytes(count2);
                string text2 = MD5F.Compute(array2);
                if (text != text2)
                {
                    Debug.LogError(string.Format("Import error! Sign check wrong! sign:{0} resign:{1}", text, text2));
                    return;
                }
                using (MemoryStream memoryStream2 = new MemoryStream(array2))
                {
                    using (BinaryReader binaryReader2 = new BinaryReader(memoryStream2))
                    {
                        // Skips the leading 0 and the platform int written by Export.
                        binaryReader2.ReadInt32();
                        binaryReader2.ReadInt32();
                        ulong num2 = binaryReader2.ReadUInt64();
                        if (num2 != AccountData.me.userId)
                        {
                            Debug.LogError(string.Format("Import error! Sign check wrong! sign:{0} resign:{1}", text, text2));
                        }
                        else
                        {
                            // The ledger is replaced only after all three checks have passed.
                            this.propertyDatas = new List<ClusterPropertyData>();
                            int num3 = binaryReader2.ReadInt32();
                            for (int i = 0; i < num3; i++)
                            {
                                ClusterPropertyData clusterPropertyData = new ClusterPropertyData();
                                clusterPropertyData.Import_Main(binaryReader2);
                                this.propertyDatas.Add(clusterPropertyData);
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// XORs the low 16 bits of the user id with bits 32 to 47: for 0x0001000200000003, 0x0003 ^
    /// 0x0002 gives key 1.
    /// </summary>
    private uint GetUserIdHashKey()
    {
        return (uint)((AccountData.me.userId & 65535UL) ^ (AccountData.me.userId >> 32 & 65535UL));
    }

    /// <summary>
    /// itemIds, itemNames and glowColors each have six entries in the same order.
    /// </summary>
    public static int[] itemIds = new int[]
    {
        6001,
        6002,
        6003,
        6004,
        6005,
        6006
    };

    public static string[] itemNames = new string[]
    {
        "电磁协议",
        "能量协议",
        "结构协议",
        "信息协议",
        "引力协议",
        "宇宙协议"
    };

    public static Color[] glowColors = new Color[]
    {
        new Color32(49, 128, 231, byte.MaxValue),
        new Color32(245, 120, 89, byte.MaxValue),
        new Color32(229, 140, 44, byte.MaxValue),
        new Color32(132, 80, 253, byte.MaxValue),
        new Color32(111, 180, 31, byte.MaxValue),
        new Color32(157, 171, 190, byte.MaxValue)
    };

    /// <summary>
    /// Realize6006AsVariousMatrixToInventory reads only indices 0 to 4, so the last entry, 6006, is
    /// never granted there.
    /// </summary>
    public static int[] matrixIds = new int[]
    {
        6001,
        6002,
        6003,
        6004,
        6005,
        6006
    };

    public static int[] productIds = new int[]
    {
        6001,
        6002,
        6003,
        6004,
        6005,
        6006
    };
}
