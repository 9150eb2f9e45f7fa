/*
 * Defines advisor tip records; Preload translates the script and, when a voice is named, takes its
 * clip from the audio table and copies its samples into a buffer.
 */
using UnityEngine;

[System.Serializable]
public class AdvisorTipProto : Proto
{
	public int Priority;
	public string Script;
	public string Voice;
	public float MinLength;
	public float MaxLength;
	public string DeterminatorName;
	public long[] DeterminatorParams;	
	
	public string script { get; private set; }
	public AudioClip auclip { get; private set; }

	public float[] samples { get; private set; }
    
    public void Preload()
	{
		this.script = Localization.Translate(this.Script);
		if (!string.IsNullOrEmpty(this.Voice))
		{
            // Uses the audioClip set in AudioProto.Preload, which must run first or the clip stays
            // null.
            AudioProto audioProto = LDB.audios[this.Voice];
            if(audioProto != null)
            {
                this.auclip = audioProto.audioClip;
            }
			
			if (this.auclip == null)
			{
				Debug.LogError("未找到配音：" + this.script);
			}
			if (this.auclip != null)
			{
				// The buffer holds every channel's samples, so a clip of 1000 samples in 2
				// channels needs 2000 floats.
				this.samples = new float[this.auclip.samples * this.auclip.channels];
				this.auclip.GetData(this.samples, 0);
			}
			else
			{
				this.samples = new float[0];
			}
		}
		else
		{
			this.auclip = null;
		}
	}
}

public class AdvisorTipProtoSet : ProtoSet<AdvisorTipProto>
{
}
