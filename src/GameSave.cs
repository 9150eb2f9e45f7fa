/*
 * Writes the running game to a binary save file and reads such files back, either fully into the
 * live game data or only as far as the header, game description or property data. Every file
 * written here starts with the tag "VFSAVE", then an Int64 total length patched in after writing,
 * then a versioned header. The full readers step through that header field by field, with the same
 * version checks, before they reach the game body. Any change to the write order in
 * SaveCurrentGame must therefore be mirrored in every reader. AutoSave rotates four autosave slots
 * through a temporary file. Each file name passes through CommonUtils.ValidFileName and gains the
 * save folder and the extension.
 */
using System;
using System.IO;
using System.Runtime.ExceptionServices;
using UnityEngine;

//
// Manages real save IO operation
//
public static class GameSave
{
    public const int dataSeperator = 2119973658;

    /// <summary>
    /// Extension appended to every save name; the FullName fields below are the slot names with it
    /// already added.
    /// </summary>
    public static readonly string saveExt = ".dsv";
    /// <summary>
    /// Autosaves are first written under this name and renamed into slot 0 only after the write
    /// succeeds; LoadCurrentGameInResource also overwrites and deletes a file of this name as
    /// scratch space.
    /// </summary>
    public static readonly string AutoSaveTmp = "_autosave_tmp";
    public static readonly string AutoSave0 = "_autosave_0";
    public static readonly string AutoSave1 = "_autosave_1";
    public static readonly string AutoSave2 = "_autosave_2";
    public static readonly string AutoSave3 = "_autosave_3";
    public static readonly string LastExit = "_lastexit_";
    public static readonly string AutoSave0FullName = "_autosave_0.dsv";
    public static readonly string AutoSave1FullName = "_autosave_1.dsv";
    public static readonly string AutoSave2FullName = "_autosave_2.dsv";
    public static readonly string AutoSave3FullName = "_autosave_3.dsv";
    public static readonly string LastExitFullName = "_lastexit_.dsv";

    public static bool dontSaveToLastExit = false;

    /// <summary>
    /// Writes the current game to folder + name + ".dsv", replacing any file of that name, and
    /// returns false when there is no game or the write throws. The pre-save notifications run
    /// first, each in its own try, so a failure there is only logged and the save still goes ahead.
    /// </summary>
    public static bool SaveCurrentGame(string saveName)
    {
        // The counters are reset before the stopwatch starts, so the stats and saveTimeCost cover
        // only this save.
        PerformanceMonitor.ResetStatistics();
        PerformanceMonitor.ResetForSaving();
        HighStopwatch saveWatch = new HighStopwatch();
        saveWatch.Begin();

        if (DSPGame.Game == null)
        {
            Debug.LogError("No game to save");
            return false;
        }

        // The header below stores whatever bytes gameData.screenShot holds at write time, or a
        // zero length when it is null.
        GameCamera.CaptureSaveScreenShot();

        saveName = CommonUtils.ValidFileName(saveName);
        string fullName = GameConfig.gameSaveFolder + saveName + saveExt;

        try
        {
            if (DSPGame.achievementSystem != null)
            {
                DSPGame.achievementSystem.NotifyBeforeGameSave();
            }
        }
        catch (Exception e)
        {
            Debug.LogError("Achievement save error when save game!\n" + e);
        }
        try
        {
            if (DSPGame.propertySystem != null)
            {
                DSPGame.propertySystem.NotifyBeforeGameSave();
            }
        }
        catch (Exception e)
        {
            Debug.LogError("Property save error when save game!\n" + e);
        }
        try
        {
            if (GameMain.gameScenario != null)
            {
                GameMain.gameScenario.NotifyBeforeGameSave();
            }
            // The upload-login request is sent only when the abnormal-data check reports nothing
            // abnormal; an exception here is logged under the same message as the scenario
            // notification.
            if (GameMain.data.abnormalData.NothingAbnormal())
            {
                DSPGame.milkyWayWebClient.SendUploadLoginRequest();
            }
        }
        catch (Exception e)
        {
            Debug.LogError("Upload and check error when save game!\n" + e);
        }

        try
        {
            // FileMode.Create truncates an existing file, and FileShare.None blocks other opens
            // until both using blocks dispose the stream.
            using (FileStream fs = new FileStream(fullName, FileMode.Create, FileAccess.Write, FileShare.None))
            using (BinaryWriter bw = new BinaryWriter(fs))
            {
                PerformanceMonitor.BeginStream(fs);
                PerformanceMonitor.BeginData(ESaveDataEntry.Total);
                PerformanceMonitor.BeginData(ESaveDataEntry.Header);

                GameData gameData = GameMain.data;

                // The writer's default UTF-8 encoding stores each of these ASCII chars in one
                // byte, so the length field that follows starts at byte offset 6.
                bw.Write('V');
                bw.Write('F');
                bw.Write('S');
                bw.Write('A');
                bw.Write('V');
                bw.Write('E');

                // The length is written as 0 and patched at the end. If the write throws before
                // the patch, the file keeps 0 here, and every loader rejects it because its real
                // size differs.
                long fileLength = 0L;
                bw.Write(fileLength); // set to 0 for now
                // Readers accept version 4 and up, and they read account data from version 5, the
                // Build int and UTC time from 6, and the two mode flags from 7. Write order after
                // this: the flags, four version ints, the game tick, the UTC ticks, the screenshot
                // length and bytes, the account data, the summed energy value, then the game body.
                bw.Write(7); // header version
                bw.Write(gameData.gameDesc.isSandboxMode);
                bw.Write(gameData.gameDesc.isPeaceMode);
                bw.Write(GameConfig.gameVersion.Major);
                bw.Write(GameConfig.gameVersion.Minor);
                bw.Write(GameConfig.gameVersion.Release);
                bw.Write(GameConfig.gameVersion.Build);
                bw.Write(GameMain.gameTick);
                // ReadHeader rebuilds a DateTime from these ticks and marks it UTC for header
                // version 6 and later.
                long utcTicks = DateTime.UtcNow.Ticks;
                bw.Write(utcTicks);
                // A null screenshot is stored as length 0 with no bytes, and readers then skip
                // nothing.
                if (gameData.screenShot != null)
                {
                    int length = gameData.screenShot.Length;
                    bw.Write(length);
                    bw.Write(gameData.screenShot, 0, length);
                }
                else
                {
                    bw.Write(0);
                }

                // Sums energyGenCurrentTick over the non-null spheres as ulong; for example,
                // spheres with 1000 and 250 plus one null slot give 1250. Readers read this value
                // back as the ulong after the account data.
                DysonSphere[] spheres = gameData.dysonSpheres;
                ulong energyGenCurrentTickForSaveOutput = 0UL;
                int sphereCount = spheres.Length;
                for (int i = 0; i < sphereCount; i++)
                {
                    if (spheres[i] != null)
                    {
                        energyGenCurrentTickForSaveOutput += (ulong)spheres[i].energyGenCurrentTick;
                    }
                }

                gameData.account.Export(bw);
                bw.Write(energyGenCurrentTickForSaveOutput);

                // The game body must stay the last thing written before the length patch, because
                // readers parse it straight after the header.
                gameData.Export(bw);

                PerformanceMonitor.EndData(ESaveDataEntry.Total);

                // LAST!!! Make fileLength correct
                long pos = bw.BaseStream.Position;
                // Position after the last write equals the file length; for example, a save ending
                // at Position 5000000 stores 5000000 in bytes 6 to 13, so fs.Length matches on
                // load.
                bw.BaseStream.Seek(6, SeekOrigin.Begin);
                bw.Write(pos);

                PerformanceMonitor.EndStream();

            }

            // The stopwatch is read after the using blocks, so the duration includes flushing and
            // closing the file.
            double duration = saveWatch.duration;
            PerformanceMonitor.saveTimeCost = duration;

            Debug.Log("Game save file wrote, time cost: " + duration + "s");

            // The leaderboard upload runs only after a successful write; an exception from it is
            // caught below, and the method then returns false even though the file is complete.
            STEAMX.UploadScoreToLeaderboard(GameMain.data);
            return true;
        }
        catch (Exception e)
        {
            // The data stats are reset and false is returned, while the partly written file stays
            // on disk with its zero length field.
            PerformanceMonitor.ResetDataStats();
            Debug.LogException(e);
            return false;
        }
    }

    /// <summary>
    /// Saves into the temp name and rotates the slots only when that save succeeded. Exceptions
    /// from File.Delete or File.Move are not caught here and reach the caller.
    /// </summary>
    public static bool AutoSave()
    {
        if(SaveCurrentGame(AutoSaveTmp))
        {
            string tmpName = GameConfig.gameSaveFolder + AutoSaveTmp + saveExt;
            string name0 = GameConfig.gameSaveFolder + AutoSave0 + saveExt;
            string name1 = GameConfig.gameSaveFolder + AutoSave1 + saveExt;
            string name2 = GameConfig.gameSaveFolder + AutoSave2 + saveExt;
            string name3 = GameConfig.gameSaveFolder + AutoSave3 + saveExt;

            // Slots shift from the oldest down: slot 3 is deleted, then 2 becomes 3, 1 becomes 2,
            // 0 becomes 1, and the temp file becomes 0. Working in this order frees each File.Move
            // target just before it is needed, since Move throws when the target exists. With all
            // four slots present, the old slot 3 is lost; with only slot 0 present, it becomes
            // slot 1.
            if (File.Exists(tmpName))
            {
                if (File.Exists(name3))
                    File.Delete(name3);
                if (File.Exists(name2))
                    File.Move(name2, name3);
                if (File.Exists(name1))
                    File.Move(name1, name2);
                if (File.Exists(name0))
                    File.Move(name0, name1);
                File.Move(tmpName, name0);
            }
            return true;
        }
        else
        {
            // On failure only GlobalObject.SaveOpCounter is called and false is returned; the
            // slots are left untouched.
            GlobalObject.SaveOpCounter();
        }
        return false;
    }

    /// <summary>
    /// Writes to the fixed last-exit name, which IsLastExitLatestAndValid compares against the
    /// autosave slots.
    /// </summary>
    public static bool SaveAsLastExit()
    {
        return SaveCurrentGame(LastExit);
    }

    /// <summary>
    /// Loads a bundled save from Resources path "Saves/&lt;index&gt;" by copying its bytes into the
    /// autosave temp file and loading that file. Returns false when there is no game or no such
    /// asset. The temp file is deleted after the load, whatever its result.
    /// </summary>
    public static bool LoadCurrentGameInResource(int index)
    {
        if (DSPGame.Game == null)
        {
            Debug.LogError("No game to load");
            return false;
        }
        TextAsset textAsset = Resources.Load<TextAsset>("Saves/" + index.ToString());
        if (textAsset == null)
        {
            return false;
        }

        string tmpName = GameConfig.gameSaveFolder + AutoSaveTmp + GameSave.saveExt;
        using (FileStream fs = new FileStream(tmpName, FileMode.Create, FileAccess.Write))
        {
            fs.Write(textAsset.bytes, 0, textAsset.bytes.Length);
        }

        bool result = LoadCurrentGame(AutoSaveTmp);
        File.Delete(tmpName);
        return result;
    }

    /// <summary>
    /// The attribute lets the catch below also receive corrupted-state exceptions such as access
    /// violations, on runtimes that honor it, so they are logged and reported as false. On success
    /// the live game data is replaced by the file's body.
    /// </summary>
    [HandleProcessCorruptedStateExceptions]
    public static bool LoadCurrentGame(string saveName)
    {
        PerformanceMonitor.ResetForLoading();
        HighStopwatch loadWatch = new HighStopwatch();
        loadWatch.Begin();

        if (DSPGame.Game == null)
        {
            Debug.LogError("No game to load");
            return false;
        }

        saveName = CommonUtils.ValidFileName(saveName);
        string fullName = GameConfig.gameSaveFolder + saveName + saveExt;
        if (!File.Exists(fullName))
        {
            Debug.LogError("Game save not exist");
            return false;
        }

        try
        {
            using (FileStream fs = new FileStream(fullName, FileMode.Open, FileAccess.Read))
            using (BinaryReader br = new BinaryReader(fs))
            {
                PerformanceMonitor.BeginStream(fs);
                PerformanceMonitor.BeginData(ESaveDataEntry.Total);
                PerformanceMonitor.BeginData(ESaveDataEntry.Header);

                // The && chain stops at the first char that does not match, so a file without the
                // tag fails after as little as one read.
                if (!(br.ReadChar() == 'V' && br.ReadChar() == 'F' && br.ReadChar() == 'S' && br.ReadChar() == 'A' && br.ReadChar() == 'V' && br.ReadChar() == 'E'))
                {
                    Debug.LogError("Invalid game save file");
                    return false;
                }
                else if (fs.Length != br.ReadInt64())
                {
                    // Reached when the stored length differs from the real size, for example when
                    // a write failed before the length patch or the file was cut short.
                    Debug.LogError("Incomplete game save");
                    return false;
                }

                int headerVersion = br.ReadInt32();
                // This loader needs version 4 or later, while ReadHeader and
                // ReadHeaderAndDescAndProperty accept version 1 and up.
                if (headerVersion < 4)
                {
                    Debug.LogError("Game save is too old");
                    return false;
                }

                // Each skip below follows the writer's order, and the version checks keep older
                // layouts aligned. A version 5 file has no mode flags and no Build int, so reading
                // it as version 7 would shift every later field.
                if (headerVersion >= 7)
                {
                    br.ReadBoolean(); // game desc isSandboxMode
                    br.ReadBoolean(); // game desc isPeaceMode
                }

                br.ReadInt32(); // game save version
                br.ReadInt32();
                br.ReadInt32();
                if (headerVersion >= 6)
                {
                    br.ReadInt32();
                }

                br.ReadInt64(); // game tick
                br.ReadInt64(); // save time

                // The screenshot is skipped with a seek instead of being read, since loading does
                // not need it.
                int imageLength = br.ReadInt32();
                if (imageLength > 0)
                {
                    fs.Seek(imageLength, SeekOrigin.Current);
                }

                // The account data is parsed into AccountData.NULL only to move past it, and the
                // ulong after it is discarded; both are absent below version 5.
                if (headerVersion >= 5)
                {
                    AccountData.NULL.Import(br);
                    br.ReadUInt64(); // clusterGeneration
                }

                // The stream now sits at the start of the body written by gameData.Export, which
                // this call reads into the live game.
                GameMain.data.Import(br);

                PerformanceMonitor.EndData(ESaveDataEntry.Total);
                PerformanceMonitor.EndStream();

                double duration = loadWatch.duration;
                PerformanceMonitor.loadTimeCost = duration;

                Debug.Log("Game loaded, time cost: " + duration + "s");
                return true;
            }
        }
        catch(Exception ex)
        {
            PerformanceMonitor.ResetDataStats();
            Debug.LogException(ex);
            return false;
        }
    }

    /// <summary>
    /// Reads only the game description. It steps through the header the same way LoadCurrentGame
    /// does, then GameData.ImportGameDesc parses from the start of the game body. Returns null for
    /// a missing file, a wrong tag, a length mismatch or a version below 4. It also returns null
    /// after any exception, which is logged. No running game is required.
    /// </summary>
    public static GameDesc LoadGameDesc(string saveName)
    {
        saveName = CommonUtils.ValidFileName(saveName);
        string fullName = GameConfig.gameSaveFolder + saveName + saveExt;
        if (!File.Exists(fullName))
        {
            return null;
        }

        try
        {
            using (FileStream fs = new FileStream(fullName, FileMode.Open, FileAccess.Read))
            using (BinaryReader br = new BinaryReader(fs))
            {
                if (!(br.ReadChar() == 'V' && br.ReadChar() == 'F' && br.ReadChar() == 'S' && br.ReadChar() == 'A' && br.ReadChar() == 'V' && br.ReadChar() == 'E'))
                {
                    return null;
                }
                else if (fs.Length != br.ReadInt64())
                {
                    return null;
                }

                int headerVersion = br.ReadInt32();
                if(headerVersion < 4)
                {
                    return null;
                }

                if (headerVersion >= 7)
                {
                    br.ReadBoolean(); // game desc isSandboxMode
                    br.ReadBoolean(); // game desc isPeaceMode
                }

                br.ReadInt32(); // game save version
                br.ReadInt32();
                br.ReadInt32();
                if (headerVersion >= 6)
                {
                    br.ReadInt32();
                }

                br.ReadInt64(); // game tick
                br.ReadInt64(); // save time

                int imageLength = br.ReadInt32();
                if (imageLength > 0)
                {
                    fs.Seek(imageLength, SeekOrigin.Current);
                }

                if (headerVersion >= 5)
                {
                    AccountData.NULL.Import(br);
                    br.ReadUInt64(); // clusterGeneration
                }

                GameDesc desc = GameData.ImportGameDesc(br);

                return desc;
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
            return null;
        }
    }

    /// <summary>
    /// A null or empty name returns false before ValidFileName runs; otherwise only the file's
    /// existence is checked, not its contents.
    /// </summary>
    public static bool SaveExist(string saveName)
    {
        if (string.IsNullOrEmpty(saveName))
        {
            return false;
        }

        saveName = CommonUtils.ValidFileName(saveName);
        return File.Exists(GameConfig.gameSaveFolder + saveName + saveExt);
    }

    /// <summary>
    /// Builds the same path that the save and load methods use, without checking that the file
    /// exists.
    /// </summary>
    public static string SavePath(string saveName)
    {
        saveName = CommonUtils.ValidFileName(saveName);
        return GameConfig.gameSaveFolder + saveName + saveExt;
    }

    /// <summary>
    /// Returns true when there is no last-exit file at all, and false when its header cannot be
    /// read. It also returns false when any autosave slot has a later save time; for example, a
    /// last exit at 10:00 and autosave 2 at 10:05 gives false. Missing or unreadable autosave slots
    /// are ignored.
    /// </summary>
    public static bool IsLastExitLatestAndValid()
    {
        if (!SaveExist(LastExit))
        {
            return true;
        }

        string[] names = new string[] { AutoSave0, AutoSave1, AutoSave2, AutoSave3 };

        DateTime lastExitTime;
        ReadHeader(LastExit, false, out GameSaveHeader lastExitHeader);
        if (lastExitHeader != null)
        {
            lastExitTime = lastExitHeader.saveTime;
        }
        else
        {
            return false;
        }

        for (int i = 0; i < 4; i++)
        {
            ReadHeader(names[i], false, out GameSaveHeader autoSaveHeader);
            if (autoSaveHeader != null && autoSaveHeader.saveTime > lastExitTime)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Fills header from the file's header fields, or leaves it null when the name is null, the
    /// file is missing, the tag or length differs, the version is below 1, or anything throws. The
    /// image bytes are read only when readImage is true; otherwise they are skipped with a seek.
    /// </summary>
    public static void ReadHeader(string saveName, bool readImage, out GameSaveHeader header)
    {
        header = null;
        if (saveName == null)
        {
            return;
        }

        saveName = CommonUtils.ValidFileName(saveName);
        string fullName = GameConfig.gameSaveFolder + saveName + saveExt;
        if (!File.Exists(fullName))
        {
            return;
        }

        try
        {
            // The object exists before reading so its fields can be filled in place; every
            // rejection path and the catch reset it to null, so callers get either null or a
            // header read through the account block.
            header = new GameSaveHeader();

            using (FileStream fs = new FileStream(fullName, FileMode.Open, FileAccess.Read))
            using (BinaryReader br = new BinaryReader(fs))
            {
                if (!(br.ReadChar() == 'V' && br.ReadChar() == 'F' && br.ReadChar() == 'S' && br.ReadChar() == 'A' && br.ReadChar() == 'V' && br.ReadChar() == 'E'))
                {
                    header = null;
                    return;
                }

                long length = fs.Length;

                header.fileSize = br.ReadInt64();
                if (length != header.fileSize)
                {
                    header = null;
                    return;
                }

                header.headerVersion = br.ReadInt32();
                if (header.headerVersion < 1)
                {
                    header = null;
                    return;
                }

                if (header.headerVersion >= 7)
                {
                    br.ReadBoolean(); // game desc isSandboxMode
                    br.ReadBoolean(); // game desc isPeaceMode
                }

                header.lastSaveVersion.Major = br.ReadInt32();
                header.lastSaveVersion.Minor = br.ReadInt32();
                header.lastSaveVersion.Release = br.ReadInt32();
                if (header.headerVersion >= 6)
                {
                    header.lastSaveVersion.Build = br.ReadInt32();
                }

                header.gameTick = br.ReadInt64();
                long utcTicks = br.ReadInt64();
                // new DateTime() is tick 0, so adding the stored ticks rebuilds the instant that
                // was written. Version 6 and later are labelled UTC and older files Local; the
                // label changes only Kind, not the ticks.
                header.saveTime = (new DateTime()).AddTicks(utcTicks);

                if (header.headerVersion >= 6)
                {
                    header.saveTime = DateTime.SpecifyKind(header.saveTime, DateTimeKind.Utc);
                }
                else
                {
                    header.saveTime = DateTime.SpecifyKind(header.saveTime, DateTimeKind.Local);
                }

                if (readImage)
                {
                    int imageLength = br.ReadInt32();
                    if (imageLength > 0)
                    {
                        header.themeImage = br.ReadBytes(imageLength);
                    }
                }
                else
                {
                    int imageLength = br.ReadInt32();
                    if (imageLength > 0)
                    {
                        br.BaseStream.Seek(imageLength, SeekOrigin.Current);
                    }
                }

                // Below version 5 there is no account block, so the header gets AccountData.NULL
                // and a clusterGeneration of 0.
                if (header.headerVersion >= 5)
                {
                    header.accountData.Import(br);
                    header.clusterGeneration = br.ReadUInt64();
                }
                else
                {
                    header.accountData = AccountData.NULL;
                    header.clusterGeneration = 0;
                }
            }
        }
        catch (Exception)
        {
            header = null;
        }
    }

    /// <summary>
    /// Takes a full path, unlike the other readers, and reads only the two mode flags after the
    /// tag, the length and the version, without checking the length. A missing file, a wrong tag, a
    /// version below 7 or any exception leaves sandbox off and peace on.
    /// </summary>
    public static void ReadModes(string fullPath, out bool isSandboxMode, out bool isPeaceMode)
    {
        isSandboxMode = false;
        isPeaceMode = true;
        if (!File.Exists(fullPath))
        {
            return;
        }

        try
        {
            using (FileStream fs = new FileStream(fullPath, FileMode.Open, FileAccess.Read))
            using (BinaryReader br = new BinaryReader(fs))
            {
                if (!(br.ReadChar() == 'V' && br.ReadChar() == 'F' && br.ReadChar() == 'S' && br.ReadChar() == 'A' && br.ReadChar() == 'V' && br.ReadChar() == 'E'))
                {
                    return;
                }
                br.ReadInt64(); // file length
                int headerVersion = br.ReadInt32();
                if(headerVersion >= 7)
                {
                    isSandboxMode = br.ReadBoolean();
                    isPeaceMode = br.ReadBoolean();
                }
            }
        }
        catch (Exception)
        {
            isSandboxMode = false;
            isPeaceMode = true;
        }
    }

    /// <summary>
    /// Steps through the header exactly as ReadHeader does, then reads both the game description
    /// and the property data from the game body. All three outputs are null after any rejection or
    /// exception.
    /// </summary>
    public static void ReadHeaderAndDescAndProperty(string saveName, bool readImage, out GameSaveHeader header, out GameDesc desc, out ClusterPropertyData property)
    {
        header = null;
        desc = null;
        property = null;
        if (saveName == null)
        {
            return;
        }

        saveName = CommonUtils.ValidFileName(saveName);
        string fullName = GameConfig.gameSaveFolder + saveName + saveExt;
        if (!File.Exists(fullName))
        {
            return;
        }

        try
        {
            header = new GameSaveHeader();

            using (FileStream fs = new FileStream(fullName, FileMode.Open, FileAccess.Read))
            using (BinaryReader br = new BinaryReader(fs))
            {
                if (!(br.ReadChar() == 'V' && br.ReadChar() == 'F' && br.ReadChar() == 'S' && br.ReadChar() == 'A' && br.ReadChar() == 'V' && br.ReadChar() == 'E'))
                {
                    header = null;
                    return;
                }

                long length = fs.Length;

                header.fileSize = br.ReadInt64();
                if (length != header.fileSize)
                {
                    header = null;
                    return;
                }

                header.headerVersion = br.ReadInt32();
                if (header.headerVersion < 1)
                {
                    header = null;
                    return;
                }

                if (header.headerVersion >= 7)
                {
                    br.ReadBoolean(); // game desc isSandboxMode
                    br.ReadBoolean(); // game desc isPeaceMode
                }

                header.lastSaveVersion.Major = br.ReadInt32();
                header.lastSaveVersion.Minor = br.ReadInt32();
                header.lastSaveVersion.Release = br.ReadInt32();
                if (header.headerVersion >= 6)
                {
                    header.lastSaveVersion.Build = br.ReadInt32();
                }

                header.gameTick = br.ReadInt64();
                long utcTicks = br.ReadInt64();
                header.saveTime = (new DateTime()).AddTicks(utcTicks);

                if (header.headerVersion >= 6)
                {
                    header.saveTime = DateTime.SpecifyKind(header.saveTime, DateTimeKind.Utc);
                }
                else
                {
                    header.saveTime = DateTime.SpecifyKind(header.saveTime, DateTimeKind.Local);
                }

                if (readImage)
                {
                    int imageLength = br.ReadInt32();
                    if (imageLength > 0)
                    {
                        header.themeImage = br.ReadBytes(imageLength);
                    }
                }
                else
                {
                    int imageLength = br.ReadInt32();
                    if (imageLength > 0)
                    {
                        br.BaseStream.Seek(imageLength, SeekOrigin.Current);
                    }
                }

                if (header.headerVersion >= 5)
                {
                    header.accountData.Import(br);
                    header.clusterGeneration = br.ReadUInt64();
                }
                else
                {
                    header.accountData = AccountData.NULL;
                    header.clusterGeneration = 0;
                }

                // Both imports read from the start of the game body, so the position is saved here
                // and restored after the first one. Without the reset, the property read would
                // start where the description ended.
                long p = br.BaseStream.Position;

                desc = GameData.ImportGameDesc(br);

                br.BaseStream.Position = p;

                property = GameData.ImportGamePropertyData(br);
            }
        }
        catch (Exception)
        {
            header = null;
            desc = null;
            property = null;
        }
    }
}
