/*
 * Holds per-game statistics: production and kill statistics objects plus a 300-frame history of
 * tech hash counts. Init must run before ticking or Import, because Import builds fresh statistics
 * objects from the stored gameData. Each frame, PrepareTick clears the frame counter, GameTick
 * forwards the time, and AfterTick pushes the counter into the history. Export and Import handle a
 * version int, then the history, production and kill data.
 */
using System;
using System.IO;

public class GameStatData
{
    public GameData gameData;

    public ProductionStatistics production;

    public KillStatistics kill;

    public int techHashedThisFrame;

    public int[] techHashedHistory;//300帧hash统计

    public int techHashedRecorded;

    private const int kTechHashedHistoryLen = 300;

    /// <summary>
    /// Moves the history one slot toward the end, dropping the oldest entry at index 299, and
    /// stores this frame's count at index 0; Array.Copy handles the overlapping ranges.
    /// techHashedRecorded counts frames up to a cap of 300, so after 450 frames it reads 300.
    /// </summary>
    public void RecordTechHashed()
    {
        Array.Copy(techHashedHistory, 0, techHashedHistory, 1, kTechHashedHistoryLen - 1);
        techHashedHistory[0] = techHashedThisFrame;
        techHashedRecorded++;
        if (techHashedRecorded > kTechHashedHistoryLen)
        {
            techHashedRecorded = kTechHashedHistoryLen;
        }
    }
    /// <summary>
    /// Sum of the newest ten entries; after Init the frames not yet recorded are 0, so early in a
    /// game this covers fewer than ten real frames.
    /// </summary>
    public int techHashedFor10Frames
    {
        get
        {
            return techHashedHistory[0] +
                techHashedHistory[1] +
                techHashedHistory[2] +
                techHashedHistory[3] +
                techHashedHistory[4] +
                techHashedHistory[5] +
                techHashedHistory[6] +
                techHashedHistory[7] +
                techHashedHistory[8] +
                techHashedHistory[9];
        }
    }

    public void Init(GameData _gameData)
    {
        this.gameData = _gameData;

        this.production = new ProductionStatistics();
        this.production.Init(this.gameData);

        this.kill = new KillStatistics();
        this.kill.Init(this.gameData);

        this.techHashedHistory = new int[kTechHashedHistoryLen];
        this.techHashedRecorded = 0;
    }

    public void Free()
    {
        if (this.production != null)
        {
            this.production.Free();
            this.production = null;
        }
        if (this.kill != null)
        {
            this.kill.Free();
            this.kill = null;
        }
        if (this.techHashedHistory != null)
        {
            this.techHashedHistory = null;
            this.techHashedRecorded = 0;
        }
    }

    public void SetForNewGame()
    {
    }

    public void PrepareTick()
    {
        this.production.PrepareTick();
        this.kill.PrepareTick();
        this.techHashedThisFrame = 0;
    }

    public void GameTick(long time)
    {
        this.production.GameTick(time);
        this.kill.GameTick(time);
    }

    public void AfterTick()
    {
        this.production.AfterTick();
        this.kill.AfterTick();
        RecordTechHashed();
    }

    public void Export(BinaryWriter w)
    {
        w.Write(1);//版本号
        // The length is written so Import can size the array from the file rather than from the
        // constant.
        w.Write(this.techHashedHistory.Length);
        for (int i = 0; i < this.techHashedHistory.Length; i++)
        {
            w.Write(this.techHashedHistory[i]);
        }
        this.production.Export(w);
        this.kill.Export(w);
    }

    /// <summary>
    /// Version 0 data has no kill block, so kill keeps its freshly initialized state; production
    /// data is always read. techHashedRecorded is not restored here.
    /// </summary>
    public void Import(BinaryReader r)
    {
        int version = r.ReadInt32();
        int techHashedLen = r.ReadInt32();
        this.techHashedHistory = new int[techHashedLen];
        for (int i = 0; i < techHashedLen; i++) this.techHashedHistory[i] = r.ReadInt32();
        this.production = new ProductionStatistics();
        this.production.Init(this.gameData);
        this.production.Import(r);
        this.kill = new KillStatistics();
        this.kill.Init(this.gameData);
        if (version >= 1) this.kill.Import(r);
    }
}
