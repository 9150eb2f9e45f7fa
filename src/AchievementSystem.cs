/*
 * Keeps a per-account table of achievement states keyed by id, applies unlocks and progress coming
 * from gameplay, mirrors them to whichever store platform PARTNER selects, and persists them to a
 * per-account file. Init must run first: it builds one default state per table row, and loading
 * only overwrites entries already present. Start then loads or creates the file and pulls platform
 * unlocks, and OnFixedUpdate periodically syncs both ways and writes delayed saves. Every local
 * change raises onAchievementChange through NotifyAchievementChange. The file holds the exported
 * table wrapped in a signature from MD5F.Compute, GZip compression and a transform keyed by the
 * user id.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using NGPT;

public class AchievementSystem
{
    /// <summary>
    /// Seconds of fixed time since the last platform sync; OnFixedUpdate syncs once this exceeds 30
    /// and then zeroes it.
    /// </summary>
    private float lastSyncTime = 0;
    /// <summary>
    /// Set by UnlockAchievement and cleared by every SaveToFile call; progress changes alone do not
    /// set it.
    /// </summary>
    private bool achDirty = false;
    /// <summary>
    /// Seconds since the last unlock. Each unlock resets it to 0, so a save waits until more than
    /// one second passes with no new unlock, which batches a burst of unlocks into one write.
    /// </summary>
    private float lastAchChangeTime;

    public enum EAchievementLoadError
    {
        NoError = 0,
        DecryptError = 1,
        DecompressError = 2,
        SignCheckError = 3,
        AccountInfoError = 4,
        NoSaveFile = 5,
        ExceptionError = 99,
    }
    /// <summary>
    /// Result of the last load. Import sets the decrypt, sign and account codes without throwing,
    /// so LoadFromFile can return true while this holds one of them.
    /// </summary>
    public EAchievementLoadError loadError { get; private set; }

    public enum EAchievementSaveError
    {
        NoError = 0,
        ExceptionError = 99,
    }
    /// <summary>
    /// Reset to NoError at the start of every save and set to ExceptionError when writing throws.
    /// </summary>
    public EAchievementSaveError saveError { get; private set; }

    /// <summary>
    /// Keyed by achievement id. Init fills it with one entry per table row, and loading and every
    /// lookup here only touch ids already present.
    /// </summary>
    public Dictionary<int, AchievementState> achievements;

    public Action<int> onAchievementChange;
    public Action onAllAchievementReset;

    /// <summary>
    /// Platform calls are made only when the current account data is present.
    /// </summary>
    public bool syncPlatformActive { get { return AccountData.me.isNull == false; } }

    /// <summary>
    /// Listener exceptions are caught and logged, so a faulty subscriber cannot abort the unlock,
    /// progress change or reset that raised the event.
    /// </summary>
    public void NotifyAchievementChange(int achieveId)
    {
        try
        {
            if (this.onAchievementChange != null) { this.onAchievementChange(achieveId); }
        }
        catch (Exception ex)
        {
            Debug.LogError("Achievement Change Call Back Error: \r\n" + ex.ToString());
        }
    }
    public void NotifyAllAchievementReset()
    {
        try
        {
            if (this.onAllAchievementReset != null) { this.onAllAchievementReset(); }
        }
        catch (Exception ex)
        {
            Debug.LogError("All Achievement Reset Call Back Error: \r\n" + ex.ToString());
        }
    }

    /// <summary>
    /// Unlocks are ignored in sandbox games, for unknown ids, and for achievements that forbid
    /// property use once the current history has used a banned property. An already unlocked entry
    /// is left as is, so repeated calls neither change its tick nor notify again.
    /// </summary>
    public void UnlockAchievement(int achieveId, long curTick = 0L)
    {
        if (GameMain.data != null && GameMain.data.gameDesc.isSandboxMode) { return; }

        AchievementProto proto = LDB.achievements.Select(achieveId);
        if (proto == null) { return; }

        var hist = GameMain.history;
        if (hist != null && proto.AllowUseProperty == false && hist.hasUsedPropertyBanAchievement) { return; }

        if (achievements.ContainsKey(achieveId))
        {
            AchievementState achievement = achievements[achieveId];
            if (achievement.unlocked == false)
            {
                achievement.Unlock(curTick);
                // The modified state is stored back into the dictionary, the pattern used for
                // every AchievementState change in this class.
                achievements[achieveId] = achievement;
                achDirty = true;
                // Marks the table for a delayed save instead of writing now. OnFixedUpdate writes
                // it after more than one second passes with no further unlock.
                lastAchChangeTime = 0;
                if (proto != null) { UnlockPlatformAchievement(proto); }
                NotifyAchievementChange(achieveId);
            }
        }
    }

    /// <summary>
    /// Reads local state only; the platform is not queried.
    /// </summary>
    public bool IsLocalAchievementUnlocked(int achieveId)
    {
        return (achievements.ContainsKey(achieveId) && achievements[achieveId].unlocked);
    }

    /// <summary>
    /// Returns 0 for unknown ids, the same tick a locked entry gets from Init.
    /// </summary>
    public long GetUnlockTick(int achieveId)
    {
        if (achievements.ContainsKey(achieveId)) { return achievements[achieveId].unlockTick; }
        return 0L;
    }


    /// <summary>
    /// Negative values and unchanged raw values are ignored, and unlocked entries are frozen.
    /// Progress is rounded down to a multiple of ProgressChangeStep by integer division: with a
    /// step of 10, 47 becomes 47 / 10 * 10 = 40. The rounded value is rejected if it is lower than
    /// the stored one, unless the table allows decreases. Unlike an unlock, a progress change does
    /// not mark the table dirty; it reaches the file with the next save made by another path.
    /// </summary>
    public void SetAchievementProgress(int achieveId, long progress, long curTick = 0L)
    {
        if (progress < 0L) { return; }
        if (achievements.ContainsKey(achieveId))
        {
            AchievementState achievement = this.achievements[achieveId];
            // This compares the raw value before rounding, so a value that rounds to the stored
            // one still reaches SetProgress.
            if (progress == achievement.progressValue) { return; }

            AchievementProto proto = LDB.achievements.Select(achieveId);
            if (proto == null) { return; }

            if (achievement.unlocked == false)
            {
                progress = progress / proto.ProgressChangeStep * proto.ProgressChangeStep;
                if (proto.AllowDecrease == false && progress < achievement.progressValue) { return; }
                achievement.SetProgress(progress, curTick);
                this.achievements[achieveId] = achievement;
                // The platform receives either progress or only an unlock, depending on the
                // proto's SyncPlatformProgress flags.
                SetPlatformAchievementProgress(proto, progress);
                NotifyAchievementChange(achieveId);
            }
        }
    }

    /// <summary>
    /// Returns -1 for unknown ids, so callers can tell them apart from a real progress of 0.
    /// </summary>
    public long GetLocalAchievementProgressValue(int achieveId)
    {
        if (achievements.ContainsKey(achieveId)) { return achievements[achieveId].progressValue; }
        return -1L;
    }

    public long GetAchievementTargetValue(int achieveId)
    {
        if (achievements.ContainsKey(achieveId)) { return achievements[achieveId].targetValue; }
        return -1L;
    }

    /// <summary>
    /// Resets one entry and saves at once, then passes the id to the running scenario's
    /// achievementLogic if a scenario exists. Platform state is not touched here.
    /// </summary>
    public void ResetAchievement(int achieveId)
    {
        if (achievements.ContainsKey(achieveId))
        {
            AchievementState achievement = achievements[achieveId];
            achievement.ResetState();
            achievements[achieveId] = achievement;
            NotifyAchievementChange(achieveId);
            SaveToFile();

            if (GameMain.gameScenario != null)
            {
                GameMain.gameScenario.achievementLogic.NotifyResetAchievement(achieveId);
            }
        }
    }

    /// <summary>
    /// Resets every local entry and saves once after the loop. It then resets all Steam or Rail
    /// achievements, raises the all-reset event after the per-id events, and notifies the scenario.
    /// </summary>
    public void ResetAllAchievement()
    {
        int count = achievements.Count;
        // Keys are copied first because writing through the indexer while enumerating the
        // dictionary would invalidate the enumerator.
        int[] keyArray = new int[count];
        achievements.Keys.CopyTo(keyArray, 0);
        for (int i = 0; i < keyArray.Length; i++)
        {
            AchievementState achievement = achievements[keyArray[i]];
            achievement.ResetState();
            achievements[keyArray[i]] = achievement;
            NotifyAchievementChange(achievement.id);
        }
        SaveToFile();

        ResetAllPlatformAchievement();
        NotifyAllAchievementReset();

        if (GameMain.gameScenario != null)
        {
            GameMain.gameScenario.achievementLogic.NotifyResetAllAchievement();
        }
    }


    /// <summary>
    /// The pull runs one way and only adds unlocks: a platform unlock marks the local entry
    /// unlocked, with Unlock called without a tick. Local unlocks and all progress are left alone,
    /// and the file is rewritten only if at least one entry changed. XGP is not queried here.
    /// </summary>
    public void PullAchievementsFromPlatform()
    {
        if (syncPlatformActive)
        {
            bool updateRecord = false;
            int count = achievements.Count;
            int[] keyArray = new int[count];
            achievements.Keys.CopyTo(keyArray, 0);
            for (int i = 0; i < keyArray.Length; i++)
            {
                AchievementProto proto = LDB.achievements.Select(keyArray[i]);
                if (proto != null)
                {
                    AchievementState achievement = achievements[keyArray[i]];
                    if (PARTNER.STEAMWORKS)
                    {
                        if (achievement.unlocked == false && STEAMX.IsAchievementUnlocked(proto.PlatformSID))
                        {
                            achievement.Unlock();
                            achievements[keyArray[i]] = achievement;
                            updateRecord = true;
                        }
                    }
                    else if (PARTNER.RAILWORKS)
                    {
                        if (achievement.unlocked == false && RAILX.IsAchievementUnlocked(proto.PlatformSID))
                        {
                            achievement.Unlock();
                            achievements[keyArray[i]] = achievement;
                            updateRecord = true;
                        }
                    }
                }
            }
            if (updateRecord == true)
            {
                SaveToFile();
            }
        }
    }

    /// <summary>
    /// The push runs one way. For Steam and Rail nothing is sent once the platform already reports
    /// the achievement unlocked. A local unlock is sent as an unlock, or, on Rail with the WeGame
    /// flag, as progress equal to TargetValue. Locked entries send progress only when that
    /// platform's flag is set, the platform value is above 0 and the local value is higher: local
    /// 40 over platform 25 is sent, but nothing is sent while the platform reads 0.
    /// </summary>
    public void SyncAchievementsToPlatform()
    {
        if (syncPlatformActive)
        {
            foreach (KeyValuePair<int, AchievementState> kv in achievements)
            {
                AchievementProto proto = LDB.achievements.Select(kv.Key);
                if (proto != null)
                {
                    if (PARTNER.STEAMWORKS)
                    {
                        if (STEAMX.IsAchievementUnlocked(proto.PlatformSID) == false)
                        {
                            if (kv.Value.unlocked == true)
                            {
                                STEAMX.UnlockAchievement(proto.PlatformSID);
                            }
                            else if ((proto.SyncPlatformProgress & ESyncPlatform.Steam) != 0)
                            {
                                int steamProgressValue = STEAMX.GetAchievementProgress(proto.SteamStatSID);
                                if (steamProgressValue > 0 && kv.Value.progressValue > steamProgressValue)
                                {
                                    STEAMX.SetAchievementProgress(proto.SteamStatSID, (int)kv.Value.progressValue);
                                }
                            }
                        }
                    }
                    else if (PARTNER.RAILWORKS)
                    {
                        if (RAILX.IsAchievementUnlocked(proto.PlatformSID) == false)
                        {
                            if (kv.Value.unlocked == true)
                            {
                                if ((proto.SyncPlatformProgress & ESyncPlatform.WeGame) != 0)
                                {
                                    RAILX.SetAchievementProgress(proto.PlatformSID, (int)proto.TargetValue);
                                }
                                else
                                {
                                    RAILX.UnlockAchievement(proto.PlatformSID);
                                }
                            }
                            else if ((proto.SyncPlatformProgress & ESyncPlatform.WeGame) != 0)
                            {
                                int steamProgressValue = RAILX.GetAchievementProgress(proto.SteamStatSID);
                                if (steamProgressValue > 0 && kv.Value.progressValue > steamProgressValue)
                                {
                                    RAILX.SetAchievementProgress(proto.SteamStatSID, (int)kv.Value.progressValue);
                                }
                            }
                        }
                    }
                    else if (PARTNER.XGPWORKS)
                    {
                        // XGP receives every entry on each pass as a percentage. Unlocked entries
                        // send 100, others send progressValue * 100 / targetValue, so 40 of 160
                        // gives 25, rounded down by integer division.
                        if (kv.Value.unlocked == true)
                        {
                            XGPX.AddTask(proto.XGPSID, 100);
                        }
                        else
                        {
                            XGPX.AddTask(proto.XGPSID, (int)(kv.Value.progressValue * 100 / kv.Value.targetValue));
                        }
                    }
                }
            }
            // Called once, after the loop has queued all entries through AddTask.
            if (PARTNER.XGPWORKS)
            {
                XGPX.BeginStoreStats();
            }
        }
    }


    /// <summary>
    /// Called only from UnlockAchievement, after the local state has changed.
    /// </summary>
    private void UnlockPlatformAchievement(AchievementProto proto)
    {
        if (syncPlatformActive)
        {
            if (PARTNER.STEAMWORKS) { STEAMX.UnlockAchievement(proto.PlatformSID); }
            else if (PARTNER.RAILWORKS) { RAILX.UnlockAchievement(proto.PlatformSID); }
            else if (PARTNER.XGPWORKS) { XGPX.UnlockAchievement(proto.XGPSID); }
        }
    }
    /// <summary>
    /// When the platform's progress flag is set, the rounded value is sent as progress; for XGP it
    /// becomes a 0–100 percentage, so 30 of 120 gives 25. Without the flag, the platform only
    /// receives an unlock once progress reaches TargetValue. The local entry is not unlocked by
    /// this method.
    /// </summary>
    private void SetPlatformAchievementProgress(AchievementProto proto, long progress)
    {
        if (syncPlatformActive)
        {
            if (PARTNER.STEAMWORKS)
            {
                if ((proto.SyncPlatformProgress & ESyncPlatform.Steam) != 0)
                {
                    STEAMX.SetAchievementProgress(proto.SteamStatSID, (int)progress);
                }
                else if (progress >= proto.TargetValue)
                {
                    STEAMX.UnlockAchievement(proto.PlatformSID);
                }
            }
            else if (PARTNER.RAILWORKS)
            {
                if ((proto.SyncPlatformProgress & ESyncPlatform.WeGame) != 0)
                {
                    RAILX.SetAchievementProgress(proto.PlatformSID, (int)progress);
                }
                else if (progress >= proto.TargetValue)
                {
                    RAILX.UnlockAchievement(proto.PlatformSID);
                }
            }
            else if (PARTNER.XGPWORKS)
            {
                if ((proto.SyncPlatformProgress & ESyncPlatform.XGP) != 0)
                {
                    XGPX.SetAchievementProgress(proto.XGPSID, (int)(progress * 100 / proto.TargetValue));
                }
                else if (progress >= proto.TargetValue)
                {
                    XGPX.UnlockAchievement(proto.XGPSID);
                }
            }
        }
    }
    /// <summary>
    /// Has no effect on XGP, and unlike the other platform calls it does not check
    /// syncPlatformActive.
    /// </summary>
    private void ResetAllPlatformAchievement()
    {
        if (PARTNER.STEAMWORKS) { STEAMX.ResetAllAchievement(); }
        else if (PARTNER.RAILWORKS) { RAILX.ResetAllAchievement(); }
    }


    /// <summary>
    /// Builds the default table from LDB.achievements: one entry per proto with its TargetValue,
    /// zero progress, locked, tick 0. It also clears both error codes. It must run before Start,
    /// since loading only updates ids already in the table.
    /// </summary>
    public void Init()
    {
        achDirty = false;
        this.loadError = EAchievementLoadError.NoError;
        this.saveError = EAchievementSaveError.NoError;

        achievements = new Dictionary<int, AchievementState>();
        achievements.Clear();

        AchievementProto[] dataArray = LDB.achievements.dataArray;
        foreach (AchievementProto proto in dataArray)
        {
            AchievementState achievement = new AchievementState(proto.ID, proto.TargetValue, 0L, false, 0L);
            achievements.Add(proto.ID, achievement);
        }
    }

    /// <summary>
    /// Saves through End before dropping the table, so the last state is written while the table
    /// still exists.
    /// </summary>
    public void Free()
    {
        End();
        achievements = null;
        this.onAchievementChange = null;
    }

    /// <summary>
    /// A missing or unreadable file is replaced by a save of the current table. Platform unlocks
    /// are pulled only if the load or that save succeeded. On XGP a push follows at once, because
    /// OnFixedUpdate never syncs there.
    /// </summary>
    public void Start()
    {
        bool load = true;
        if (LoadFromFile() == false)
        {
            load = SaveToFile();
        }
        if (load == true) { PullAchievementsFromPlatform(); }
        if (PARTNER.XGPWORKS) { SyncAchievementsToPlatform(); }
    }

    public void End()
    {
        this.SaveToFile();
    }

    /// <summary>
    /// Both counters advance by Time.fixedDeltaTime on each call. Every 30 seconds, builds other
    /// than XGP pull and then push; the pull comes first so platform unlocks are merged before
    /// local state is sent. A pending unlock save is written once more than one second has passed
    /// since the last unlock.
    /// </summary>
    public void OnFixedUpdate()
    {
        if (lastSyncTime > 30)
        {
            lastSyncTime = 0;
            if (!PARTNER.XGPWORKS)
            {
                PullAchievementsFromPlatform();
                SyncAchievementsToPlatform();
            }
        }
        if (achDirty && lastAchChangeTime > 1)
        {
            SaveToFile();
        }
        lastSyncTime += Time.fixedDeltaTime;
        lastAchChangeTime += Time.fixedDeltaTime;
    }

    /// <summary>
    /// Outside the menu demo, clears the progress of locked multi-step achievements (target above
    /// 1) whose table entry has ClearWhenLoad, so such progress starts from 0 each time a game
    /// begins. It then pushes to the platform unless running on XGP.
    /// </summary>
    public void OnGameBegin()
    {
        if (!DSPGame.IsMenuDemo)
        {
            int count = achievements.Count;
            int[] keyArray = new int[count];
            achievements.Keys.CopyTo(keyArray, 0);
            for (int i = 0; i < keyArray.Length; i++)
            {
                AchievementState achievement = achievements[keyArray[i]];
                if (achievement.targetValue > 1L && !achievement.unlocked)
                {
                    AchievementProto proto = LDB.achievements.Select(achievement.id);
                    if (proto != null && proto.ClearWhenLoad)
                    {
                        achievement.SetProgress(0L, 0L);
                        achievements[keyArray[i]] = achievement;
                    }
                }
            }
        }
        if (!PARTNER.XGPWORKS) { SyncAchievementsToPlatform(); }
    }

    public void OnGameEnd()
    {
        SaveToFile();
    }

    public void NotifyBeforeGameSave()
    {
        SaveToFile();
    }

    /// <summary>
    /// Writes to a file in GameConfig.achievementFolder named from the account's platform and user
    /// id, replacing any previous file. achDirty is cleared before writing, so OnFixedUpdate does
    /// not retry a failed write. On failure the method returns false and leaves ExceptionError in
    /// saveError.
    /// </summary>
    bool SaveToFile()
    {
        achDirty = false;
        this.saveError = EAchievementSaveError.NoError;
        try
        {
            if (!System.IO.Directory.Exists(GameConfig.achievementFolder))
            {
                System.IO.Directory.CreateDirectory(GameConfig.achievementFolder);
            }
            using (FileStream file = new FileStream(GameConfig.achievementFolder + AccountData.me.platform + "_" + AccountData.me.userId, FileMode.Create, FileAccess.Write))
            {
                using (BinaryWriter writer = new BinaryWriter(file))
                {
                    writer.Write((int)0); // save file version (useless)
                    this.Export(writer);
                }
            }
            return true;
        }
        catch (Exception e)
        {
            this.saveError = EAchievementSaveError.ExceptionError;
            Debug.LogError("Achievement save fail!\n" + e);
            return false;
        }
    }

    /// <summary>
    /// Returns false for a missing file or a thrown exception. On an exception the table is rebuilt
    /// to Init defaults, discarding anything Import had applied before it failed. Import's own
    /// checks set loadError and return early without throwing, leaving the table unchanged, and
    /// this method still returns true.
    /// </summary>
    bool LoadFromFile()
    {
        loadError = EAchievementLoadError.NoError;
        try
        {
            if (!System.IO.Directory.Exists(GameConfig.achievementFolder))
            {
                System.IO.Directory.CreateDirectory(GameConfig.achievementFolder);
            }
            string fileName = GameConfig.achievementFolder + AccountData.me.platform + "_" + AccountData.me.userId;
            if (System.IO.File.Exists(fileName))
            {
                using (FileStream file = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                {
                    using (BinaryReader reader = new BinaryReader(file))
                    {
                        int saveFileVer = reader.ReadInt32(); // saveFileVer useless
                        this.Import(reader);
                    }
                }
            }
            else
            {
                loadError = EAchievementLoadError.NoSaveFile;
                Debug.Log("No achievement save file!\n");
                return false;
            }
            return true;
        }
        catch (Exception e)
        {
            loadError = EAchievementLoadError.ExceptionError;
            achievements.Clear();
            {
                AchievementProto[] dataArray = LDB.achievements.dataArray;
                foreach (AchievementProto proto in dataArray)
                {
                    AchievementState achievement = new AchievementState(proto.ID, proto.TargetValue, 0L, false, 0L);
                    achievements.Add(proto.ID, achievement);
                }
            }
            Debug.LogError("Achievement load fail!\n" + e);
            return false;
        }
    }

    /// <summary>
    /// Output layout: int 0, the code returned by Kit.EncryptDecrypt, the byte count, then the
    /// transformed bytes. Before the transform, those bytes are the GZip of a string signature from
    /// MD5F.Compute, the payload length and the payload. The payload is int 0, platform, user id,
    /// entry count and each state's Export. Import undoes these steps in reverse order.
    /// </summary>
    void Export(BinaryWriter w)
    {
        using (MemoryStream ms1 = new MemoryStream())
        {
            using (BinaryWriter w1 = new BinaryWriter(ms1))
            {
                w1.Write(0); // 文件版本号

                w1.Write((int)AccountData.me.platform);
                w1.Write(AccountData.me.userId);

                w1.Write(achievements.Count);
                foreach (KeyValuePair<int, AchievementState> kv in achievements)
                {
                    kv.Value.Export(w1);
                }
                // 压缩
                using (MemoryStream ms2 = new MemoryStream())
                {
                    using (BinaryWriter w2 = new BinaryWriter(ms2))
                    {
                        byte[] data1 = ms1.ToArray();
                        var sign = MD5F.Compute(data1);
                        w2.Write(sign);
                        w2.Write(data1.Length);
                        w2.Write(data1);
                        // Rewinds ms2 so CopyTo reads the signed block from its start, not from
                        // the end where writing left the position.
                        ms2.Position = 0;
                        using (MemoryStream ms3 = new MemoryStream())
                        {
                            // The GZipStream is disposed before ms3.ToArray so that its remaining
                            // compressed data and footer are flushed into ms3.
                            using (System.IO.Compression.GZipStream compressed = new System.IO.Compression.GZipStream(ms3, System.IO.Compression.CompressionMode.Compress))
                            {
                                ms2.CopyTo(compressed);
                            }
                            byte[] data2 = ms3.ToArray();
                            // Transforms the data in place with a key derived from the user id.
                            // Import applies the same call and compares its returned code with the
                            // one stored next.
                            int retCode = Kit.EncryptDecrypt(GetUserIdHashKey(), data2);
                            w.Write((int)0); // 校验及加密版本号
                            w.Write(retCode);
                            w.Write(data2.Length);
                            w.Write(data2);
                            return;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Reads what Export wrote, after LoadFromFile has already read the leading version int. Each
    /// failed check sets loadError, logs and returns before any entry is changed. Only ids already
    /// in the table are updated; other ids in the file are skipped.
    /// </summary>
    void Import(BinaryReader r)
    {
        int saveFileVer = r.ReadInt32(); // 文件版本号, 暂时没用

        int encryptCode = r.ReadInt32(); // 校验及加密版本号

        int dataLen = r.ReadInt32();
        byte[] data2 = r.ReadBytes(dataLen);
        int decryptCode = Kit.EncryptDecrypt(GetUserIdHashKey(), data2);
        if (decryptCode != encryptCode)
        {
            loadError = EAchievementLoadError.DecryptError;
            Debug.LogError(String.Format("Import error! Decrypt code wrong! encCode:{0} decCode{1}", encryptCode, decryptCode));
            return;
        }

        using (MemoryStream ms3 = new MemoryStream(data2))
        {
            using (System.IO.Compression.GZipStream compressed = new System.IO.Compression.GZipStream(ms3, System.IO.Compression.CompressionMode.Decompress))
            {
                using (MemoryStream ms2 = new MemoryStream())
                {
                    using (BinaryReader r2 = new BinaryReader(ms2))
                    {
                        compressed.CopyTo(ms2);
                        // Rewinds so the reader starts at the signature; CopyTo left the position
                        // at the end.
                        ms2.Position = 0;

                        // check sign
                        var sign1 = r2.ReadString();
                        int dataLen1 = r2.ReadInt32();
                        byte[] data1 = r2.ReadBytes(dataLen1);
                        var sign2 = MD5F.Compute(data1);
                        if (sign1 != sign2)
                        {
                            loadError = EAchievementLoadError.SignCheckError;
                            Debug.LogError(String.Format("Import error! Sign check wrong! sign:{0} resign:{1}", sign1, sign2));
                            return;
                        }

                        using (MemoryStream ms1 = new MemoryStream(data1))
                        {
                            using (BinaryReader r1 = new BinaryReader(ms1))
                            {

                                int fileVer = r1.ReadInt32();
                                int platform = r1.ReadInt32();
                                ulong userId = r1.ReadUInt64();
                                // A file from another platform or user id is rejected even when
                                // its signature is valid.
                                if (platform != (int)AccountData.me.platform || userId != AccountData.me.userId)
                                {
                                    loadError = EAchievementLoadError.AccountInfoError;
                                    Debug.LogError(String.Format("Import error! Sign check wrong! sign:{0} resign:{1}", sign1, sign2));
                                    return;
                                }

                                int achCount = r1.ReadInt32();
                                for (int i = 0; i < achCount; i++)
                                {
                                    AchievementState achievement = new AchievementState();
                                    achievement.Import(r1);
                                    if (achievements.ContainsKey(achievement.id))
                                    {
                                        // targetValue 是配置表里带下来的，避免以前存档里的出问题了极端情况下在这里纠正
                                        achievement.targetValue = achievements[achievement.id].targetValue;
                                        // Clamps stored progress at or above the target. An
                                        // unlocked entry with target 100 and stored progress 150
                                        // keeps 100, while a locked one with 100 or more is reset
                                        // to progress 0 and tick 0.
                                        if (achievement.progressValue >= achievement.targetValue) { achievement.progressValue = achievement.targetValue; if (!achievement.unlocked) { achievement.progressValue = 0; achievement.unlockTick = 0; } }
                                        achievements[achievement.id] = achievement;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }


    /// <summary>
    /// The key is the low 16 bits of the user id XOR bits 32–47. For user id 0x0000000100000003
    /// that is 0x0003 ^ 0x0001 = 0x0002. Changing this changes the key used for every existing
    /// file.
    /// </summary>
    uint GetUserIdHashKey()
    {
        return (uint)(((AccountData.me.userId & 0xFFFFU) ^ ((AccountData.me.userId >> 32) & 0xFFFFU)));
    }
}
