/*
 * Holds one record of ids, two positions and rotations, a hash, requirement fields and a parameter
 * list, and serializes it in a versioned binary form. Export always writes version 4, and Import
 * reads older versions by skipping the fields those versions lack. The parameter helpers treat the
 * first paramCount entries of a reusable array as live and zero the slots after them.
 */
using System;
using System.IO;
using UnityEngine;

public struct PrebuildData
{
    public int id;

    public short protoId;

    public short modelIndex;

    public int ruinId;

    public Vector3 pos;

    public Quaternion rot;

    public Vector3 pos2;

    public Quaternion rot2;

    public SimpleHash hash;

    public int hashAddress;

    public int modelId;

    public int colliderId;

    public int extraInfoId;

    public bool isDestroyed;

    public int itemRequired;

    public int grade;

    public short pickOffset;

    public short insertOffset;

    public int recipeId;

    public int filterId;

    public int warningId;

    public bool isWarningSetted;

    public int[] parameters;

    public int paramCount;

    /// <summary>
    /// Zeroes the fields but keeps an allocated parameters array, only clearing its contents, so
    /// the array can be reused.
    /// </summary>
    public void SetNull()
    {
        id = 0;
        protoId = 0;
        modelIndex = 0;
        ruinId = 0;
        pos.x = 0f;
        pos.y = 0f;
        pos.z = 0f;
        rot.x = 0f;
        rot.y = 0f;
        rot.z = 0f;
        rot.w = 0f;
        pos2.x = 0f;
        pos2.y = 0f;
        pos2.z = 0f;
        rot2.x = 0f;
        rot2.y = 0f;
        rot2.z = 0f;
        rot2.w = 0f;
        modelId = 0;
        colliderId = 0;
        extraInfoId = 0;
        isDestroyed = false;
        itemRequired = 0;
        pickOffset = 0;
        insertOffset = 0;
        recipeId = 0;
        filterId = 0;
        warningId = 0;
        isWarningSetted = false;
        hash.SetEmpty();
        hashAddress = 0;
        paramCount = 0;
        if (parameters != null)
        {
            Array.Clear(parameters, 0, parameters.Length);
        }
    }

    public void Export(BinaryWriter w)
    {
        // Version byte checked by Import; a record with id zero is written as just this byte and
        // the id.
        w.Write((byte)4);
        w.Write(id);
        if (id == 0)
        {
            return;
        }
        w.Write(protoId);
        w.Write(modelIndex);
        w.Write(ruinId);
        w.Write(pos.x);
        w.Write(pos.y);
        w.Write(pos.z);
        w.Write(rot.x);
        w.Write(rot.y);
        w.Write(rot.z);
        w.Write(rot.w);
        w.Write(pos2.x);
        w.Write(pos2.y);
        w.Write(pos2.z);
        w.Write(rot2.x);
        w.Write(rot2.y);
        w.Write(rot2.z);
        w.Write(rot2.w);
        w.Write(hash.bits);
        w.Write(hashAddress);
        w.Write(isDestroyed);
        w.Write(itemRequired);
        w.Write(pickOffset);
        w.Write(insertOffset);
        w.Write(recipeId);
        w.Write(filterId);
        w.Write(warningId);
        w.Write(extraInfoId);
        w.Write(isWarningSetted);
        // A null array is written as a zero count whatever paramCount holds.
        if (parameters != null)
        {
            w.Write(paramCount);
            for (int i = 0; i < paramCount; i++)
            {
                w.Write(parameters[i]);
            }
        }
        else
        {
            w.Write(0);
        }
    }

    public void Import(BinaryReader r)
    {
        byte b = r.ReadByte();
        id = r.ReadInt32();
        // From version 1 on, a zero id ends the record; a version 0 record is read in full even
        // when its id is zero.
        if (b >= 1 && id == 0)
        {
            return;
        }
        protoId = r.ReadInt16();
        modelIndex = r.ReadInt16();
        // Fields added in later versions are read only when the version byte is high enough;
        // otherwise they keep their current values, except isDestroyed, which falls back to false.
        if (b >= 4)
        {
            ruinId = r.ReadInt32();
        }
        pos.x = r.ReadSingle();
        pos.y = r.ReadSingle();
        pos.z = r.ReadSingle();
        rot.x = r.ReadSingle();
        rot.y = r.ReadSingle();
        rot.z = r.ReadSingle();
        rot.w = r.ReadSingle();
        pos2.x = r.ReadSingle();
        pos2.y = r.ReadSingle();
        pos2.z = r.ReadSingle();
        rot2.x = r.ReadSingle();
        rot2.y = r.ReadSingle();
        rot2.z = r.ReadSingle();
        rot2.w = r.ReadSingle();
        if (b >= 4)
        {
            hash.bits = r.ReadUInt32();
            hashAddress = r.ReadInt32();
        }
        if (b >= 3)
        {
            isDestroyed = r.ReadBoolean();
        }
        else
        {
            isDestroyed = false;
        }
        itemRequired = r.ReadInt32();
        pickOffset = r.ReadInt16();
        insertOffset = r.ReadInt16();
        recipeId = r.ReadInt32();
        filterId = r.ReadInt32();
        if (b >= 2)
        {
            warningId = r.ReadInt32();
        }
        if (b >= 4)
        {
            extraInfoId = r.ReadInt32();
            isWarningSetted = r.ReadBoolean();
        }
        paramCount = r.ReadInt32();
        // A zero or negative count leaves the existing parameters array untouched; a positive one
        // replaces it with an array of exactly that length.
        if (paramCount > 0)
        {
            parameters = new int[paramCount];
            for (int i = 0; i < paramCount; i++)
            {
                parameters[i] = r.ReadInt32();
            }
        }
    }

    public void InitParametersArray(int cnt)
    {
        // A zero count only resets paramCount and does not clear the array.
        if (cnt == 0)
        {
            paramCount = 0;
            return;
        }
        // Reuses an array that is large enough and clears all of it; for example, length 8 with
        // cnt 5 keeps the array and zeroes all eight slots.
        if (parameters == null || parameters.Length < cnt)
        {
            parameters = new int[cnt];
        }
        paramCount = cnt;
        Array.Clear(parameters, 0, parameters.Length);
    }

    /// <summary>
    /// Removes zero entries from the first paramCount slots by shifting later ones left, then
    /// clears the tail; for example, [3,0,5] with count 3 becomes [3,5,0] with count 2.
    /// </summary>
    public void ArrageParametersArray()
    {
        if (parameters == null)
        {
            return;
        }
        int num = 0;
        while (num < paramCount)
        {
            // The index is not advanced after a removal, so the value shifted into this slot is
            // tested next.
            if (parameters[num] == 0)
            {
                paramCount--;
                if (paramCount - num > 0)
                {
                    Array.Copy(parameters, num + 1, parameters, num, paramCount - num);
                }
            }
            else
            {
                num++;
            }
        }
        if (parameters.Length - paramCount > 0)
        {
            Array.Clear(parameters, paramCount, parameters.Length - paramCount);
        }
    }

    /// <summary>
    /// Expects index below paramCount; it is not range-checked here.
    /// </summary>
    public void RemoveParameterFromArray(int index)
    {
        if (parameters == null)
        {
            return;
        }
        parameters[index] = 0;
        paramCount--;
        // Shifts later entries over the removed slot; for example, [3,7,5] with index 0 becomes
        // [7,5,5], and the tail clear then gives [7,5,0] with count 2.
        if (paramCount - index > 0)
        {
            Array.Copy(parameters, index + 1, parameters, index, paramCount - index);
        }
        if (parameters.Length - paramCount > 0)
        {
            Array.Clear(parameters, paramCount, parameters.Length - paramCount);
        }
    }
}
