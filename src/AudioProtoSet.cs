/*
 * Defines audio records and a table that finds them by Name as well as by ID. Preload fills the
 * clip slots from Resources, trying a localized path first when Localized is set and falling back
 * to the plain one. IntRange is a small serializable start/end pair, used here for the mix limit.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

[Serializable]
public class AudioProto : Proto
{
	public float Volume;
	public float Pitch;
	public float PitchRandomness;
	public IntRange MixLimit;
	public float SpatialBlend;
	public bool Loop;
	public bool Localized;
	public bool BypassEffect;
	public string ClipPath;
	public int ClipCount;

    [NonSerialized]
    public AudioClip[] audioClipGroup;
    [NonSerialized]
    public AudioClip audioClip;

	public const int kAttackAlarmID = 161;

	public const int kEnergyWarningID = 167;

	/// <summary>
	/// Slot 0 loads ClipPath and also sets audioClip, and slot i loads ClipPath-i, so ClipPath "a"
	/// with ClipCount 3 loads "a", "a-1" and "a-2". A ClipCount of 0 leaves audioClip unassigned.
	/// </summary>
	public void Preload()
	{
		var postfix = "";
		if (Localized)
		{
			postfix = Localization.Translate("AudioResPostfix");
		}


        audioClipGroup = new AudioClip[ClipCount];
        for (int i = 0; i < ClipCount; i++)
        {
            if (i == 0)
            {
                if (Localized)
                {
                    audioClip = Resources.Load<AudioClip>(ClipPath + postfix);
                    // A missing localized clip falls back to the path without the postfix.
                    if (audioClip == null)
                    {
                        audioClip = Resources.Load<AudioClip>(ClipPath);
                    }
                }
                else
                {
                    audioClip = Resources.Load<AudioClip>(ClipPath);

                }
                audioClipGroup[0] = audioClip;
            }
            else
            {
                var ClipPath2 = $"{ClipPath}-{i}";

                if (Localized)
                {
                    audioClipGroup[i] = Resources.Load<AudioClip>(ClipPath2 + postfix);
                    if (audioClipGroup[i] == null)
                    {
                        audioClipGroup[i] = Resources.Load<AudioClip>(ClipPath2);
                    }
                }
                else
                {
                    audioClipGroup[i] = Resources.Load<AudioClip>(ClipPath2);
                }
            }
        }
	}
}

[Serializable]
public struct IntRange
{
	public int start;
	public int end;
	
	public bool isZero
	{
		get
		{
			return this.start == 0 && this.end == 0;
		}
	}
	
	/// <summary>
	/// The result can be negative: start 5 and end 2 give -3.
	/// </summary>
	public int length
	{
		get
		{
			return this.end - this.start;
		}
	}
}

public class AudioProtoSet : ProtoSet<AudioProto>
{
	private Dictionary<string, int> nameIndices;

	public override void OnAfterDeserialize()
	{
		base.OnAfterDeserialize();
		nameIndices = new Dictionary<string, int>();
		for(int i = 0; i < this.dataArray.Length; i++)
		{
			// Duplicate names keep the last index, and the base call builds the ID map first.
			nameIndices[dataArray[i].Name] = i;
		}
	}

	public AudioProto this[string str]
	{
		get
		{
			// Returns null for names that are not in the table.
			if(nameIndices.ContainsKey(str))
			{
				return this.dataArray[nameIndices[str]];
			}
			return null;
		}
	}
}
