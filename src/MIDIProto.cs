/*
 * Holds MIDI pitch-mapping data in which each Key is a reference pitch paired with the KeyRange of
 * pitches it covers. Preload only validates the data and logs errors without stopping. GetKeyIndex
 * and GetKeyInfo map an incoming pitch to the range that holds it, and fall back to the first or
 * last entry when the pitch lies outside all ranges.
 */
using System;
using UnityEngine;

[Serializable]
public class MIDIProto : Proto
{
    public bool Instrument;

    public int StandardKey; //1-108

    public int[] PitchRange; //x 音调范围
    public int[] Key; //y

    public Vector2[] KeyRange; // 多少Key到多少Key => x y -》 音调范围下限映射区间

    public int Volume; // 0-100

    public float Length;

    public float FadeInDuration; //单位是秒
    public float FadeOutDuration; //单位是秒


    //数据检测
    public void Preload()
    {
        //key音和key音范围数组"必须1 1"对应
        if (Key.Length != KeyRange.Length) Debug.LogError("Key音数组与Key音范围数组长度不匹配");

        if (Key.Length == 0 || KeyRange.Length == 0) Debug.LogError("Key音数组与Key音范围数组长度为0");

        for (int i = 0; i < Key.Length; i++)
        {

            //Key音在这个1-108范围内
            if (Key[i] <= 0 || Key[i] > 108) Debug.LogError("Key音" + Key[i] + "不在Pitch范围内 1-108");

            //Key音必须要落在Key音范围内
            if (Key[i] < KeyRange[i].x || Key[i] > KeyRange[i].y) Debug.LogError("Key音不在Key音范围内");


            //后一个Key音，必须大于前一个
            if (i > 0)
            {
                // Keys must rise strictly, so [40,60] passes, while [60,60] or [60,40] logs an
                // error.
                if (Key[i - 1] >= Key[i])
                    Debug.LogError("当前Key音 idx：" + (i - 1) + " 大于等于Key音 idx：" + i +
                                   "，违反规则，Key音索引靠后的Key，必须大于前一个Key音");
            }

            //group之间必须错开
            for (int j = 0; j < KeyRange.Length; j++)
            {
                // No Key may sit inside another group's range: with KeyRange (30,50),(46,70) and
                // Key [40,48], Key 48 lies in range 0 and is reported.
                if (i != j && Key[i] >= KeyRange[j].x && Key[i] <= KeyRange[j].y)
                {
                    Debug.LogError("当前Key音 idx：" + i + "错误的落在了 KeyRange idx：" + j + "的范围内");
                }
            }
        }

        //音量区间检测
        if (Volume <= 0 || Volume > 100) Debug.LogError("Volume" + Volume + "不在Volume范围内 1-100");
    }


    /// <summary>
    /// Assumes KeyRange is ascending, so its first and last entries bound every pitch. With ranges
    /// (30,50),(51,70), pitch 20 gives 0 and false, 55 gives 1 and true, and 80 gives 1 and false.
    /// An empty KeyRange throws here.
    /// </summary>
    public bool GetKeyIndex(byte _pitch, out int _keyIdx)
    {
        //低于最低范围
        if (_pitch < KeyRange[0].x)
        {
            _keyIdx = 0;
            return false;
        }

        //高于最高范围
        if (_pitch > KeyRange[KeyRange.Length - 1].y)
        {
            _keyIdx = KeyRange.Length - 1;

            return false;
        }

        for (int i = 0; i < KeyRange.Length; i++)
        {
            if (_pitch >= KeyRange[i].x && _pitch <= KeyRange[i].y)
            {
                _keyIdx = i;
                return true;
            }
        }

        // Reached only for a pitch in a gap between ranges, e.g. 55 with ranges (30,50),(60,70).
        _keyIdx = 0;
        return false;
    }

    /// <summary>
    /// Runs the same search as GetKeyIndex but outputs the Key and its range, so both outputs are
    /// filled even when false is returned.
    /// </summary>
    public bool GetKeyInfo(byte _pitch, out int _key, out Vector2 _keyRange)
    {
        //低于最低范围
        if (_pitch < KeyRange[0].x)
        {
            _key = Key[0];
            _keyRange = KeyRange[0];

            return false;
        }

        //高于最高范围
        if (_pitch > KeyRange[KeyRange.Length - 1].y)
        {
            _key = Key[KeyRange.Length - 1];
            _keyRange = KeyRange[KeyRange.Length - 1];

            return false;
        }

        for (int i = 0; i < KeyRange.Length; i++)
        {
            if (_pitch >= KeyRange[i].x && _pitch <= KeyRange[i].y)
            {
                _key = Key[i];
                _keyRange = KeyRange[i];
                return true;
            }
        }

        _key = Key[0];
        _keyRange = KeyRange[0];
        return false;
    }
}
