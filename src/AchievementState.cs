/*
 * Stores one achievement's progress, target and unlock state, and reads and writes it with a
 * versioned layout.
 */
using System.IO;
using UnityEngine;

/// <summary>
/// A struct, so methods such as SetProgress change only the instance they are called on, never a
/// copy held elsewhere.
/// </summary>
public struct AchievementState
{
    public AchievementState(int _id, long _tarVal, long _progVal = 0L, bool _unlocked = false, long _unlockTick = 0L)
    {
        this.id = _id;
        this.targetValue = _tarVal;
        this.progressValue = _progVal;
        this.unlocked = _unlocked;
        this.unlockTick = _unlockTick;
    }

    public void Unlock(long _unlockTick = 0L)
    {
        // Unlocking pins progress to the target.
        this.progressValue = this.targetValue;
        this.unlocked = true;
        this.unlockTick = _unlockTick;
    }

    /// <summary>
    /// Clamps negative progress to 0, and unlocks with the given tick on reaching the target. With
    /// target 100, pVal 120 stores 120, then Unlock sets 100. Once unlocked, any call just pins
    /// progress to the target.
    /// </summary>
    public void SetProgress(long pVal, long _unlockTick)
    {
        if (!this.unlocked)
        {
            if (pVal < 0L)
            {
                pVal = 0L;
            }
            this.progressValue = pVal;
            if (this.progressValue >= this.targetValue)
            {
                this.Unlock(_unlockTick);
                return;
            }
        }
        else
        {
            this.progressValue = this.targetValue;
        }
    }

    /// <summary>
    /// Keeps id and targetValue; only progress and unlock data are reset.
    /// </summary>
    public void ResetState()
    {
        this.progressValue = 0L;
        this.unlocked = false;
        this.unlockTick = 0L;
    }

    public void Export(BinaryWriter w)
    {
        // Version 1 adds unlockTick after the unlocked flag.
        w.Write(1);
        w.Write(this.id);
        w.Write(this.progressValue);
        w.Write(this.targetValue);
        w.Write(this.unlocked);
        w.Write(this.unlockTick);
    }

    public void Import(BinaryReader r)
    {
        int num = r.ReadInt32();
        this.id = r.ReadInt32();
        this.progressValue = r.ReadInt64();
        this.targetValue = r.ReadInt64();
        this.unlocked = r.ReadBoolean();
        // Version-0 data has no tick, so an unlocked state read from it gets unlockTick 1 and
        // stays nonzero.
        if (num >= 1)
        {
            this.unlockTick = r.ReadInt64();
            return;
        }
        if (this.unlocked)
        {
            this.unlockTick = 1L;
        }
    }

    public int id;

    public long progressValue;

    public long targetValue;

    public bool unlocked;

    public long unlockTick;
}
