/*
 * Holds one triggered abnormality: its prototype id, the tick it fired on, and its evidence
 * numbers. The binary form is a 0 byte, the id as one byte, and then, only when the id is
 * positive, the tick, an evidence count and the evidence values. ToMessageString and ToDebugString
 * fill the prototype's detail template with up to 20 evidence values, using -1 for any missing
 * value. Both show the time as hours:minutes:seconds at 60 ticks per second.
 */
using System.IO;
/// <summary>
/// 异常数据
/// </summary>
public struct AbnormalityRuntimeData
{
    public AbnormalityRuntimeData(int _protoId, long _trigTime, long[] _evidences)
    {
        this.protoId = _protoId;
        this.triggerTime = _trigTime;
        this.evidences = _evidences;
    }

    public int protoId;

    public long[] evidences;

    public long triggerTime;

    public void Import(BinaryReader r)
    {
        // Leading byte: Export always writes 0, and Import reads it and ignores it.
        r.ReadByte();
        // The id is stored in one byte, so only ids 0 to 255 survive a round trip. An id of 300
        // would be written as 44.
        this.protoId = (int)r.ReadByte();
        // An id of 0 marks an empty record: nothing more is read, and triggerTime and evidences
        // keep their previous values.
        if (this.protoId > 0)
        {
            this.triggerTime = r.ReadInt64();
            int num = r.ReadInt32();
            this.evidences = new long[num];
            for (int i = 0; i < num; i++)
            {
                this.evidences[i] = r.ReadInt64();
            }
        }
    }

    public void Export(BinaryWriter w)
    {
        w.Write((byte)0);
        w.Write((byte)this.protoId);
        if (this.protoId > 0)
        {
            w.Write(this.triggerTime);
            // Null evidence is written as a count of 0, so after Import it becomes an empty array,
            // not null.
            if (this.evidences != null)
            {
                w.Write(this.evidences.Length);
                for (int i = 0; i < this.evidences.Length; i++)
                {
                    w.Write(this.evidences[i]);
                }
                return;
            }
            w.Write(0);
        }
    }

    public string ToMessageString()
    {
        AbnormalityProto abnormalityProto = LDB.abnormalities.Select(this.protoId);
        // An unknown id gives an empty message instead of throwing.
        if (abnormalityProto == null)
        {
            return "";
        }
        string text = abnormalityProto.AbnormalityDetail;
        if (this.evidences != null)
        {
            int num = this.evidences.Length;
            // Exactly 20 arguments are passed, so the template can use {0} to {19}. Evidence past
            // index 19 never appears.
            text = string.Format(text, new object[]
            {
                (num > 0) ? this.evidences[0] : -1L,
                (num > 1) ? this.evidences[1] : -1L,
                (num > 2) ? this.evidences[2] : -1L,
                (num > 3) ? this.evidences[3] : -1L,
                (num > 4) ? this.evidences[4] : -1L,
                (num > 5) ? this.evidences[5] : -1L,
                (num > 6) ? this.evidences[6] : -1L,
                (num > 7) ? this.evidences[7] : -1L,
                (num > 8) ? this.evidences[8] : -1L,
                (num > 9) ? this.evidences[9] : -1L,
                (num > 10) ? this.evidences[10] : -1L,
                (num > 11) ? this.evidences[11] : -1L,
                (num > 12) ? this.evidences[12] : -1L,
                (num > 13) ? this.evidences[13] : -1L,
                (num > 14) ? this.evidences[14] : -1L,
                (num > 15) ? this.evidences[15] : -1L,
                (num > 16) ? this.evidences[16] : -1L,
                (num > 17) ? this.evidences[17] : -1L,
                (num > 18) ? this.evidences[18] : -1L,
                (num > 19) ? this.evidences[19] : -1L
            });
        }
        // Ticks to seconds at 60 per second. For example, 226800 ticks gives 3780 seconds, 63
        // minutes and 1 hour, shown as 01:03:00.
        long num2 = this.triggerTime / 60L;
        long num3 = num2 / 60L;
        long num4 = num3 / 60L;
        string text2 = string.Format("{0:00}:{1:00}:{2:00}", num4, num3 % 60L, num2 % 60L);
        // The labels and the prototype's tip text go through Localization, while the filled detail
        // text is used as it is.
        return string.Format(Localization.Translate("异常类型冒号") + "{0}\n" +
            Localization.Translate("异常时间冒号") + "{1}\n" +
            Localization.Translate("异常日志冒号") + "{2}\n" +
            Localization.Translate("异常反馈说明")
            , new object[]
        {
            Localization.Translate(abnormalityProto.TipDesc),
            text2,
            text
        });
    }

    /// <summary>
    /// Same formatting as ToMessageString, plus leftover ticks and the untranslated prototype name,
    /// for log output.
    /// </summary>
    public string ToDebugString()
    {
        AbnormalityProto abnormalityProto = LDB.abnormalities.Select(this.protoId);
        string text = abnormalityProto.AbnormalityDetail;
        if (this.evidences != null)
        {
            int num = this.evidences.Length;
            text = string.Format(text, new object[]
            {
                (num > 0) ? this.evidences[0] : -1L,
                (num > 1) ? this.evidences[1] : -1L,
                (num > 2) ? this.evidences[2] : -1L,
                (num > 3) ? this.evidences[3] : -1L,
                (num > 4) ? this.evidences[4] : -1L,
                (num > 5) ? this.evidences[5] : -1L,
                (num > 6) ? this.evidences[6] : -1L,
                (num > 7) ? this.evidences[7] : -1L,
                (num > 8) ? this.evidences[8] : -1L,
                (num > 9) ? this.evidences[9] : -1L,
                (num > 10) ? this.evidences[10] : -1L,
                (num > 11) ? this.evidences[11] : -1L,
                (num > 12) ? this.evidences[12] : -1L,
                (num > 13) ? this.evidences[13] : -1L,
                (num > 14) ? this.evidences[14] : -1L,
                (num > 15) ? this.evidences[15] : -1L,
                (num > 16) ? this.evidences[16] : -1L,
                (num > 17) ? this.evidences[17] : -1L,
                (num > 18) ? this.evidences[18] : -1L,
                (num > 19) ? this.evidences[19] : -1L
            });
        }
        long num2 = this.triggerTime / 60L;
        long num3 = num2 / 60L;
        long num4 = num3 / 60L;
        // The fourth field is the tick within the current second, triggerTime % 60.
        string text2 = string.Format("{0:00}:{1:00}:{2:00} {3:00}ticks", new object[]
        {
            num4,
            num3 % 60L,
            num2 % 60L,
            this.triggerTime % 60L
        });
        return string.Format("异常类型:{0} -- 异常时间:{1} -- 异常详情:{2}", abnormalityProto.name, text2, text);
    }
}
