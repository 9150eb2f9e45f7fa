/*
 * Each late frame, copies the skill audio system's holder and instance buffers into public
 * inspector arrays and builds one status line per holder slot in infoPool. When there is no game
 * data or no skill audio, it resets the counters and empties the arrays. AudioStateString turns
 * one audio instance into the state text used in those lines.
 */
using System;
using UnityEngine;

public class TestSkillSFX : MonoBehaviour
{
    public int count;

    public int cursor;

    public SkillSFXHolder[] holderPool;

    public VFAudio[] instPool;

    public string[] infoPool;

    public GUISkin gskin;

    public Texture2D progressTex;

    void Start()
    {
    }
    void LateUpdate()
    {
        GameData data = GameMain.data;
        _ = data?.mainPlayer;
        PlanetFactory planetFactory = (data != null) ? data.localPlanet?.factory : null;
        SpaceSector spaceSector = (data != null) ? data.spaceSector : null;
        SkillSystem skillSystem = (data != null) ? data.spaceSector?.skillSystem : null;
        SkillAudioLogic audio2 = (skillSystem != null) ? skillSystem.audio : null;
        if (audio2 != null)
        {
            // The mirror arrays are reallocated only when the source length changes, so steady
            // frames copy into the same arrays without allocating.
            if (this.holderPool == null || this.holderPool.Length != audio2.holders.buffer.Length)
            {
                this.holderPool = new SkillSFXHolder[audio2.holders.buffer.Length];
            }
            Array.Copy(audio2.holders.buffer, this.holderPool, audio2.holders.buffer.Length);
            if (this.instPool == null || this.instPool.Length != audio2.insts.Length)
            {
                this.instPool = new VFAudio[audio2.insts.Length];
            }
            Array.Copy(audio2.insts, this.instPool, audio2.insts.Length);
            if (this.infoPool == null || this.infoPool.Length != audio2.insts.Length)
            {
                this.infoPool = new string[audio2.insts.Length];
            }
            // instPool and infoPool are indexed by holder slot here, so the holder and instance
            // buffers are expected to have matching lengths.
            for (int i = 0; i < this.holderPool.Length; i++)
            {
                SkillSFXHolder holder = this.holderPool[i];
                // A slot counts as live when its stored id equals its index, and slot 0 never
                // does. For example, volume 0.8 and a playing clip give a line like "[name] T1.25
                // V 80%  Playing [clip] 0.500".
                if (i > 0 && holder.id == i)
                {
                    AudioProto audioProto = LDB.audios.Select(holder.protoId);
                    string text = (audioProto != null) ? audioProto.name : "";
                    this.infoPool[i] = string.Format("[{0}] T{1:0.00} V {2:0%}  {3}", new object[]
                    {
                    text,
                    holder.time,
                    holder.volume,
                    this.AudioStateString(this.instPool[i])
                    });
                }
                else if (this.instPool[i] != null)
                {
                    // An instance sitting in a slot with no live holder is reported as an error,
                    // along with its current audio state.
                    this.infoPool[i] = "Error Inst " + this.AudioStateString(this.instPool[i]);
                }
                else
                {
                    this.infoPool[i] = "";
                }
            }
        }
        else
        {
            this.count = 0;
            this.cursor = 1;
            // Empty arrays are allocated only when the current ones are missing or non-empty, so
            // idle frames allocate nothing.
            if (this.holderPool == null || this.holderPool.Length != 0)
            {
                this.holderPool = new SkillSFXHolder[0];
            }
            if (this.instPool == null || this.instPool.Length != 0)
            {
                this.instPool = new VFAudio[0];
            }
            if (this.infoPool == null || this.infoPool.Length != 0)
            {
                this.infoPool = new string[0];
            }
        }
    }

    /// <summary>
    /// Checks run in order: missing instance, then inactive or disabled source, then playing versus
    /// stopped. The last two show the clip name, blank when there is no clip, and the playback time
    /// to three decimals.
    /// </summary>
    private string AudioStateString(VFAudio _au)
    {
        if (_au == null)
        {
            return "No Inst";
        }
        if (!_au.audioSource.isActiveAndEnabled)
        {
            return "Disabled";
        }
        if (_au.audioSource.isPlaying)
        {
            return string.Format("Playing [{0}] {1:0.000}", (_au.audioSource.clip == null) ? "" : _au.audioSource.clip.name, _au.audioSource.time);
        }
        return string.Format("Stopped [{0}] {1:0.000}", (_au.audioSource.clip == null) ? "" : _au.audioSource.clip.name, _au.audioSource.time);
    }
}
