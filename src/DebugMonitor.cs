/*
 * Lets a developer pick a belt monitor in the loaded factory by clicking it, then drives that
 * monitor and the speaker on the same entity from inspector fields every frame. Update goes on
 * only when a local planet with a loaded factory and a raycast exist. It then updates the selected
 * entity id, pushes debugMonitorSetting into the monitor and copies the monitor's resulting state
 * into monitorInfos. It does the same with debugSpeakerSetting and speakerInfos. The boolean
 * fields act as one-shot buttons: Update acts on each one and clears it, and the selection is
 * dropped when the local factory changes.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

public class DebugMonitor : MonoBehaviour
{
    /// <summary>
    /// Entity id of the selected monitor, where 0 means none; it indexes factory.entityPool, so it
    /// only has meaning for lastFactory.
    /// </summary>
    public int targetMonitorEntityId;
    public DebugMonitorSetting debugMonitorSetting;
    public MonitorInfos monitorInfos;
    public DebugSpeakerSetting debugSpeakerSetting;
    public SpeakerInfos speakerInfos;
    /// <summary>
    /// bPlayOneShot, bPlay and bStop are one-shot triggers that Update consumes only while the
    /// selected entity has a speaker.
    /// </summary>
    public bool bPlayOneShot;
    public bool bPlay;
    public bool bStop;
    [Header("Monitor 有货物响")]
    public bool bSwitchMonitorMode10;
    [Header("Monitor 没货物响")]
    public bool bSwitchMonitorMode11;
    [Header("Monitor 大于流量响")]
    public bool bSwitchMonitorMode23;
    [Header("Monitor 小于流量响")]
    public bool bSwitchMonitorMode25;
    /// <summary>
    /// Factory seen on the last frame, kept to detect a planet change so a stale entity id is not
    /// used against another factory's pools.
    /// </summary>
    private PlanetFactory lastFactory;
    public void Update()
    {
        if (GameMain.localPlanet == null)
            return;
        if (!GameMain.localPlanet.factoryLoaded)
            return;
        Player mainPlayer = GameMain.mainPlayer;
        PlayerController controller = mainPlayer.controller;
        if (controller.cmd.raycast == null)
            return;
        PlanetFactory factory = GameMain.localPlanet.factory;
        // Entity ids belong to one factory, so a switch of local planet clears the selection; on
        // the first frame lastFactory is null and nothing is cleared.
        if (this.lastFactory != null && this.lastFactory != factory)
            this.targetMonitorEntityId = 0;
        this.lastFactory = factory;
        MonitorComponent[] monitorPool = factory.cargoTraffic.monitorPool;
        SpeakerComponent[] speakerPool = factory.digitalSystem.speakerPool;
        // A release of the left, right or middle button over an entity that has a monitor selects
        // it; clicks on other entities keep the previous selection.
        int id = controller.cmd.raycast.castEntity.id;
        if (id > 0 && (Input.GetMouseButtonUp(0) || Input.GetMouseButtonUp(1) || Input.GetMouseButtonUp(2)) && factory.entityPool[id].monitorId > 0)
            this.targetMonitorEntityId = id;
        if (this.targetMonitorEntityId > 0)
        {
            int monitorId = factory.entityPool[this.targetMonitorEntityId].monitorId;
            if (monitorId > 0)
            {
                // The flags are checked in this order, so when several are set in one frame the
                // last one wins: bSwitchMonitorMode10 and bSwitchMonitorMode25 together leave mode
                // 2 and operator 5.
                if (this.bSwitchMonitorMode10)
                {
                    this.debugMonitorSetting.mode = 1;
                    this.debugMonitorSetting.modeOperator = 0;
                    this.bSwitchMonitorMode10 = false;
                }
                if (this.bSwitchMonitorMode11)
                {
                    this.debugMonitorSetting.mode = 1;
                    this.debugMonitorSetting.modeOperator = 1;
                    this.bSwitchMonitorMode11 = false;
                }
                if (this.bSwitchMonitorMode23)
                {
                    this.debugMonitorSetting.mode = 2;
                    this.debugMonitorSetting.modeOperator = 3;
                    this.bSwitchMonitorMode23 = false;
                }
                if (this.bSwitchMonitorMode25)
                {
                    this.debugMonitorSetting.mode = 2;
                    this.debugMonitorSetting.modeOperator = 5;
                    this.bSwitchMonitorMode25 = false;
                }
                // These writes run every frame while a monitor is selected, so any change made to
                // this monitor elsewhere is replaced by debugMonitorSetting on the next frame; the
                // belt id is kept and only the offset is replaced.
                monitorPool[monitorId].SetTargetBelt(monitorPool[monitorId].targetBeltId, this.debugMonitorSetting.offset);
                monitorPool[monitorId].SetTargetCargoBytes(this.debugMonitorSetting.targetCargoBytes);
                // The period is set only when it differs, so SetPeriodTickCount is not called on
                // every frame.
                if (monitorPool[monitorId].curPeriodTickCount != this.debugMonitorSetting.periodTickCount)
                    monitorPool[monitorId].SetPeriodTickCount(this.debugMonitorSetting.periodTickCount);
                // The byte cast keeps the low 8 bits, so an inspector value of 300 becomes 44.
                monitorPool[monitorId].passColorId = (byte)this.debugMonitorSetting.passColorId;
                monitorPool[monitorId].failColorId = (byte)this.debugMonitorSetting.failColorId;
                monitorPool[monitorId].SetMonitorMode((byte)this.debugMonitorSetting.mode);
                monitorPool[monitorId].SetPassOperator((byte)this.debugMonitorSetting.modeOperator);
                // Read back after the writes, so monitorInfos shows what the component holds once
                // its setters ran, along with live values such as cargo speed and alarm state.
                MonitorComponent monitorComponent = monitorPool[monitorId];
                this.monitorInfos.id = monitorComponent.id;
                this.monitorInfos.targetBeltId = monitorComponent.targetBeltId;
                this.monitorInfos.offset = monitorComponent.offset;
                this.monitorInfos.targetCargoBytes = monitorComponent.targetCargoBytes;
                this.monitorInfos.periodTickCount = monitorComponent.curPeriodTickCount;
                this.monitorInfos.successColorId = monitorComponent.passColorId;
                this.monitorInfos.failColorId = monitorComponent.failColorId;
                this.monitorInfos.cargoSpeed = monitorComponent.GetCargoSpeed();
                this.monitorInfos.preheatSampleTick = monitorComponent.prewarmSampleTick;
                this.monitorInfos.mode = monitorComponent.alarmMode;
                this.monitorInfos.modeOperator = monitorComponent.passOperator;
                this.monitorInfos.isAlarming = monitorComponent.isSpeakerAlarming;
            }
            // The speaker is looked up on the same entity whether or not the monitor lookup
            // succeeded; with no speaker the rest of the method is skipped, including the play and
            // stop triggers.
            int speakerId = factory.entityPool[this.targetMonitorEntityId].speakerId;
            if (speakerId <= 0)
                return;
            // Each speaker property is compared first and its setter called only when the
            // inspector value differs, so a setter runs once per change instead of every frame;
            // timeElapseForever maps to isInstrument.
            if (speakerPool[speakerId].tone != (byte)this.debugSpeakerSetting.tone)
                speakerPool[speakerId].SetTone(this.debugSpeakerSetting.tone);
            if (speakerPool[speakerId].volume != (byte)this.debugSpeakerSetting.volume)
                speakerPool[speakerId].SetVolume(this.debugSpeakerSetting.volume);
            if (speakerPool[speakerId].pitch != (byte)this.debugSpeakerSetting.pitch)
                speakerPool[speakerId].SetPitch(this.debugSpeakerSetting.pitch);
            if (speakerPool[speakerId].length != this.debugSpeakerSetting.length)
                speakerPool[speakerId].SetLength(this.debugSpeakerSetting.length);
            if (speakerPool[speakerId].repeat != this.debugSpeakerSetting.repeat)
                speakerPool[speakerId].SetRepeat(this.debugSpeakerSetting.repeat);
            if (speakerPool[speakerId].isInstrument != this.debugSpeakerSetting.timeElapseForever)
                speakerPool[speakerId].isInstrument = this.debugSpeakerSetting.timeElapseForever;
            // Both fade durations go through one setter, so a change to either one sends both
            // values.
            if (speakerPool[speakerId].fadeInDuration != this.debugSpeakerSetting.fadeInDuration || speakerPool[speakerId].fadeOutDuration != this.debugSpeakerSetting.fadeOutDuration)
                speakerPool[speakerId].SetFadeDuration(this.debugSpeakerSetting.fadeInDuration, this.debugSpeakerSetting.fadeOutDuration);
            SpeakerComponent speakerComponent = speakerPool[speakerId];
            this.speakerInfos.id = speakerComponent.id;
            this.speakerInfos.tone = speakerComponent.tone;
            this.speakerInfos.volume = speakerComponent.volume;
            this.speakerInfos.pitch = speakerComponent.pitch;
            this.speakerInfos.length = speakerComponent.length;
            this.speakerInfos.repeat = speakerComponent.repeat;
            this.speakerInfos.timeElapseForever = speakerComponent.isInstrument;
            this.speakerInfos.fadeInDuration = speakerComponent.fadeInDuration;
            this.speakerInfos.fadeOutDuration = speakerComponent.fadeOutDuration;
            this.speakerInfos.volumeFade = speakerComponent.volumeFade;
            this.speakerInfos.fadeTarget = speakerComponent.fadeTarget;
            this.speakerInfos.time = speakerComponent.time;
            this.speakerInfos.audioId = speakerComponent.audioId;
            this.speakerInfos.oneShotAudioId = speakerComponent.oneShotAudioId;
            // The triggers run in the order one-shot, play, stop, so if all three are set in one
            // frame Stop is the last call.
            if (this.bPlayOneShot)
            {
                speakerPool[speakerId].PlayOneShot();
                this.bPlayOneShot = false;
            }
            if (this.bPlay)
            {
                speakerPool[speakerId].Play(ESpeakerPlaybackOrigin.Begin, 0.0f);
                this.bPlay = false;
            }
            if (!this.bStop)
                return;
            speakerPool[speakerId].Stop();
            this.bStop = false;
        }
    }
}
