/*
 * Hatred entries that pair a target with a hatred value. HatredTarget packs its target into one
 * int: bits 26 and up hold the type, bit 25 marks space, and the low 25 bits hold the object id,
 * which the properties and GetSkillTarget unpack. EnemyHatredTarget keeps astro id, id and value
 * in separate fields. Its HateTarget methods add to or set the value under a cap. It exports as a
 * leading 0 byte followed by three ints.
 */
using System.IO;

[System.Serializable]
public struct HatredTarget
{
    public int target;

    public int value;

    /// <summary>
    /// For example, target = (3 &lt;&lt; 26) | (1 &lt;&lt; 25) | 42 gives type 3, isSpace true and
    /// objectId 42; objectType and targetType read the same bits as two different enums.
    /// </summary>
    public EObjectType objectType { get { return (EObjectType)(target >> 26); } }

    public ETargetType targetType { get { return (ETargetType)(target >> 26); } }

    public int objectId { get { return target & ((1 << 25) - 1); } }

    public bool isSpace { get { return (target & 1 << 25) > 0; } }

    public bool isLocal { get { return (target & 1 << 25) == 0; } }

    /// <summary>
    /// An entry counts as null when either field is zero; notNull requires both to be positive.
    /// </summary>
    public bool notNull { get { return target > 0 && value > 0; } }

    public bool isNull { get { return target == 0 || value == 0; } }

    public void SetNull()
    {
        this.target = 0;
        this.value = 0;
    }

    public SkillTargetLocal skillTargetLocal
    {
        get
        {
            SkillTargetLocal result;
            result.type = (ETargetType)(target >> 26);
            result.id = target & ((1 << 25) - 1);
            return result;
        }
    }

    /// <summary>
    /// Space targets get astroId 0, and local targets get the given planet id.
    /// </summary>
    public SkillTarget GetSkillTarget(int localPlanetId)
    {
        SkillTarget result;
        result.type = (ETargetType)(target >> 26);
        result.id = target & ((1 << 25) - 1);
        result.astroId = (target & 1 << 25) > 0 ? 0 : localPlanetId;
        return result;
    }

    public override string ToString()
    {
        return string.Format("({0}, {1} , {2}, {3})", this.targetType.ToString(), this.isSpace ? "Space" : "Local", this.objectId, this.value);
    }
}


[System.Serializable]
public struct EnemyHatredTarget
{
    public int astroId;

    public int id;

    public int value;

    public bool notNull { get { return id > 0 && value > 0; } }
    public bool isNull { get { return id == 0 || value == 0; } }

    /// <summary>
    /// Space when astroId is 0 or above 1000000, and only when the id is positive.
    /// </summary>
    public bool isSpace { get { return (astroId == 0 || astroId > 1000000) && id > 0; } }

    public void SetNull()
    {
        this.astroId = 0;
        this.id = 0;
        this.value = 0;
    }

    public SkillTarget skillTarget
    {
        get
        {
            SkillTarget result;
            result.type = ETargetType.Enemy;
            result.id = id;
            result.astroId = astroId;
            return result;
        }
    }

    /// <summary>
    /// Adding 0 does nothing. Otherwise num is the current value plus _value for Add, or _value
    /// alone for any other op. A positive _value that would push num past _maxValue raises value to
    /// the cap only if it is below it: value 90, cap 100, add 20 gives 100, while value 150 stays
    /// 150. Other results apply directly, so 150 plus -10 gives 140.
    /// </summary>
    public void HateTarget(int _value, int _maxValue, EHatredOperation op)
    {
        if (op == EHatredOperation.Add && _value == 0)
        {
            return;
        }
        int num = op == EHatredOperation.Add ? this.value + _value : _value;
        if (num > _maxValue && _value > 0)
        {
            if (value < _maxValue) value = _maxValue;
        }
        else
        {
            this.value = num;
        }
    }

    /// <summary>
    /// Same value rule, but it first stores the astro id and id, which change even when the value
    /// is capped; a zero _id makes the call do nothing.
    /// </summary>
    public void HateTarget(int _astroId, int _id, int _value, int _maxValue, EHatredOperation op)
    {
        if ((op == EHatredOperation.Add && _value == 0) || _id == 0)
        {
            return;
        }
        this.astroId = _astroId;
        this.id = _id;
        int num = op == EHatredOperation.Add ? this.value + _value : _value;
        if (num > _maxValue && _value > 0)
        {
            if (value < _maxValue) value = _maxValue;
        }
        else
        {
            this.value = num;
        }
    }

    public void Export(BinaryWriter w)
    {
        // Import reads and discards this leading 0 byte before the three ints.
        w.Write((byte)0);
        w.Write(this.astroId);
        w.Write(this.id);
        w.Write(this.value);
    }

    public void Import(BinaryReader r)
    {
        r.ReadByte();
        this.astroId = r.ReadInt32();
        this.id = r.ReadInt32();
        this.value = r.ReadInt32();
    }
}
