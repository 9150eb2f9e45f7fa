/*
 * Holds the state of one pooled continuous laser beam and advances it once per logic tick. Start
 * and Stop only set a fade value, and TickSkillLogic ramps it toward 1 or toward 0. While fade is
 * positive, each tick recomputes the beam. It clips the beam against the player's energy shield
 * and against a sphere of radius 198.5 at the origin. When the beam's astroId is the local one, it
 * keeps a looping hit particle and a sound alive. If nothing blocked the beam, it damages the
 * target. Export and Import use one field order and must be changed together.
 */
using System.IO;
using UnityEngine;

public struct LocalLaserContinuous : IPoolElement
{
    /// <summary>
    /// Pool slot id, where 0 means an empty slot. Export and Import write only this value when it
    /// is not positive.
    /// </summary>
    public int id;

    public int astroId;

    /// <summary>
    /// Index into skillSystem.hitEffects that picks the particle pool, where 0 means no hit effect.
    /// </summary>
    public int hitIndex;
    /// <summary>
    /// Id of the live particle in that pool, or 0 when there is none.
    /// </summary>
    public int hitId;
    /// <summary>
    /// Holder id in skillSystem.audio. Export does not write it and Import does not read it.
    /// </summary>
    public int sfxId;

    public Vector3 beginPos;

    public Vector3 endPos;

    /// <summary>
    /// Where the beam ends this tick: endPos, or the point where it hit the shield or the origin
    /// sphere.
    /// </summary>
    public Vector3 finalPos;

    public int damage;

    /// <summary>
    /// Scales damage before rounding, and also sets the sound's volume.
    /// </summary>
    public float damageScale;

    /// <summary>
    /// A positive value means fading in, a negative value means fading out, and 0 means off.
    /// </summary>
    public float fade;

    public ETargetTypeMask mask;

    public SkillTargetLocal target;

    public SkillTargetLocal caster;

    public int ID
    {
        get
        {
            return this.id;
        }
        set
        {
            this.id = value;
        }
    }

    /// <summary>
    /// Returns every field to its default, including id 0, which frees the slot.
    /// </summary>
    public void Reset()
    {
        this = default(LocalLaserContinuous);
    }

    public void Export(BinaryWriter w)
    {
        // Leading zero byte, which Import reads and discards.
        w.Write((byte)0);
        w.Write(this.id);
        if (this.id > 0)
        {
            w.Write(this.astroId);
            w.Write(this.hitIndex);
            w.Write(this.hitId);
            w.Write(this.beginPos.x);
            w.Write(this.beginPos.y);
            w.Write(this.beginPos.z);
            w.Write(this.endPos.x);
            w.Write(this.endPos.y);
            w.Write(this.endPos.z);
            w.Write(this.finalPos.x);
            w.Write(this.finalPos.y);
            w.Write(this.finalPos.z);
            w.Write(this.damage);
            w.Write(this.damageScale);
            w.Write(this.fade);
            // The mask is narrowed to 16 bits and both target types to one byte, so Import must
            // read the same widths.
            w.Write((short)this.mask);
            w.Write((byte)this.target.type);
            w.Write(this.target.id);
            w.Write((byte)this.caster.type);
            w.Write(this.caster.id);
        }
    }

    public void Import(BinaryReader r)
    {
        r.ReadByte();
        this.id = r.ReadInt32();
        if (this.id > 0)
        {
            this.astroId = r.ReadInt32();
            this.hitIndex = r.ReadInt32();
            this.hitId = r.ReadInt32();
            this.beginPos.x = r.ReadSingle();
            this.beginPos.y = r.ReadSingle();
            this.beginPos.z = r.ReadSingle();
            this.endPos.x = r.ReadSingle();
            this.endPos.y = r.ReadSingle();
            this.endPos.z = r.ReadSingle();
            this.finalPos.x = r.ReadSingle();
            this.finalPos.y = r.ReadSingle();
            this.finalPos.z = r.ReadSingle();
            this.damage = r.ReadInt32();
            this.damageScale = r.ReadSingle();
            this.fade = r.ReadSingle();
            this.mask = (ETargetTypeMask)r.ReadInt16();
            this.target.type = (ETargetType)r.ReadByte();
            this.target.id = r.ReadInt32();
            this.caster.type = (ETargetType)r.ReadByte();
            this.caster.id = r.ReadInt32();
        }
    }

    public void Start()
    {
        // A small positive fade enters the fade-in branch. From 0.01 it reaches 1 after four ticks
        // (0.27, 0.53, 0.79, then 1.05 clamped to 1).
        this.fade = 0.01f;
    }

    public void Stop(global::SkillSystem skillSystem)
    {
        // Fading out from -1 at 0.167 per tick reaches 0 on the sixth tick.
        this.fade = -1f;
        if (this.hitId > 0 && this.hitIndex > 0)
        {
            ref global::ParticleData ptr = ref skillSystem.hitEffects[this.hitIndex].buffer[this.hitId];
            if (ptr.id > 0)
            {
                // Gives the particle, which was created with duration -1, a finite end ten steps
                // after its current time.
                ptr.duration = ptr.time + 10;
            }
            this.hitId = 0;
        }
        if (this.sfxId > 0)
        {
            global::SkillAudioLogic audio = skillSystem.audio;
            // The cursor bound and the id match confirm that the holder slot still belongs to this
            // beam before it is removed.
            if (audio.holders.cursor > this.sfxId && audio.holders.buffer[this.sfxId].id == this.sfxId)
            {
                audio.RemoveAudio(this.sfxId);
                this.sfxId = 0;
            }
        }
    }

    public void TickSkillLogic(global::SkillSystem skillSystem, global::PlanetFactory[] factories)
    {
        // Fade advances before anything else, and a fade of exactly 0 stays unchanged.
        if (this.fade > 0f)
        {
            this.fade += 0.26f;
            if (this.fade >= 1f)
            {
                this.fade = 1f;
            }
        }
        else if (this.fade < 0f)
        {
            this.fade += 0.167f;
            if (this.fade >= 0f)
            {
                this.fade = 0f;
            }
        }
        // An off or fading-out beam does no clipping, effects or damage.
        if (this.fade <= 0f)
        {
            return;
        }
        // Clipping starts again from endPos every tick.
        this.finalPos = this.endPos;
        float num = this.endPos.x - this.beginPos.x;
        float num2 = this.endPos.y - this.beginPos.y;
        float num3 = this.endPos.z - this.beginPos.z;
        float num4 = Mathf.Sqrt((num * num) + (num2 * num2) + (num3 * num3));
        // A zero-length beam stops here, after the fade update but before any damage.
        if (num4 == 0f)
        {
            return;
        }
        Vector3 normalized = new Vector3(num / num4, num2 / num4, num3 / num4);
        bool flag = (this.mask & global::ETargetTypeMask.Player) != (global::ETargetTypeMask)0;
        // Rounds to the nearest integer. For example, damage 10 at scale 1.26 gives 12.6 + 0.5 =
        // 13.1, which truncates to 13.
        int num5 = (int)((float)this.damage * this.damageScale + 0.5f);
        bool flag2 = false;
        global::RCHCPU hitInfo;
        if (flag)
        {
            global::Mecha mecha = skillSystem.mecha;
            // The shield is tested only when it holds at least one rate's worth of energy.
            // MechaEnergyShieldResist may lower num5 through the ref, and only a full absorb to 0
            // stops the beam at the shield.
            if (mecha.energyShieldEnergy >= mecha.energyShieldEnergyRate && global::Phys.RayCastSphere(ref this.beginPos, ref normalized, num4, ref skillSystem.playerSkillTargetL, skillSystem.playerEnergyShieldRadius, out hitInfo))
            {
                skillSystem.MechaEnergyShieldResist(this.caster, this.astroId, ref num5);
                if (num5 == 0)
                {
                    this.finalPos = hitInfo.point;
                    flag2 = true;
                }
            }
        }
        Vector3 zero = Vector3.zero;
        // A hit on this origin sphere also shortens the beam and blocks damage. Because it is
        // assigned after the shield point, it replaces that point if both hit.
        if (global::Phys.RayCastSphere(ref this.beginPos, ref normalized, num4, ref zero, 198.5f, out hitInfo))
        {
            this.finalPos = hitInfo.point;
            flag2 = true;
        }
        // Particles and sound only exist for the local astroId, but damage below is applied either
        // way.
        if (this.astroId == skillSystem.localAstroId)
        {
            if (this.hitIndex > 0)
            {
                if (this.hitId == 0)
                {
                    ref global::ParticleData ptr = ref skillSystem.hitEffects[this.hitIndex].Add();
                    // Duration -1 keeps the particle alive until Stop sets an end. Its direction
                    // points back along the beam.
                    ptr.duration = -1;
                    ptr.astroId = this.astroId;
                    ptr.pos = this.finalPos;
                    ptr.dir = -normalized;
                    ptr.size = 1f;
                    this.hitId = ptr.id;
                }
                else
                {
                    ref global::ParticleData ptr2 = ref skillSystem.hitEffects[this.hitIndex].buffer[this.hitId];
                    if (ptr2.id > 0)
                    {
                        // The particle follows finalPos only while its slot is still live.
                        ptr2.pos = this.finalPos;
                    }
                }
            }
            if (this.sfxId == 0)
            {
                // The first tick with a sound creates the holder at beginPos and keeps its id.
                ref global::SkillSFXHolder ptr3 = ref skillSystem.audio.AddPlanetAudio(302, 2f, this.astroId, this.beginPos);
                this.sfxId = ptr3.id;
            }
            else
            {
                global::SkillAudioLogic audio = skillSystem.audio;
                bool flag3 = false;
                if (audio.holders.cursor > this.sfxId)
                {
                    ref global::SkillSFXHolder ptr4 = ref audio.holders.buffer[this.sfxId];
                    if (ptr4.id == this.sfxId)
                    {
                        flag3 = true;
                        // Resets the holder's time each tick. SyncInstArray is called before insts
                        // is indexed by sfxId.
                        ptr4.time = 0f;
                        audio.SyncInstArray();
                        VFAudio vfaudio = audio.insts[this.sfxId];
                        if (vfaudio != null && vfaudio.isPlaying)
                        {
                            // Volume is 0.6 times the damage scale, capped at 1.5. For example, a
                            // scale of 2 gives 1.2, and a scale of 3 gives 1.8, which is capped to
                            // 1.5.
                            vfaudio.volumeMultiplier = Mathf.Min(1.5f, this.damageScale * 0.6f);
                            vfaudio.fadeOutDuration = 0.2f;
                        }
                    }
                }
                if (!flag3)
                {
                    // If the holder has gone, clearing the id makes the next tick add a new sound.
                    this.sfxId = 0;
                }
            }
        }
        if (!flag2)
        {
            global::PlanetFactory factory = skillSystem.astroFactories[this.astroId];
            // Uses the rounded and possibly shield-reduced num5.
            skillSystem.DamageGroundObjectByLocalCaster(factory, num5, 10, ref this.target, ref this.caster);
        }
    }
}
