/*
 * Holds one pooled single-hit laser shot and resolves it in TickSkillLogic. Each tick first
 * re-reads beginPos and endPos from the caster and target while they are live and dynamic. A
 * negative life then only counts up toward zero. A non-negative life runs hit resolution, which
 * checks the player's energy shield, then searches near endPos for ground objects if the target is
 * gone, then checks a sphere of radius 197.5 at the origin, and finally spawns particles and
 * applies damage. HandleSkillTargetRemove clears the caster and target ids the skill system lists
 * as removed, and that cleared target id is what triggers the search.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public struct LocalLaserOneShot : IPoolElement
{
    public int id;

    public int astroId;

    public int hitIndex;

    public Vector3 beginPos;

    public Vector3 endPos;

    /// <summary>
    /// Offset from the aimed endPos to the point the shot actually reached. It is zeroed when the
    /// origin sphere is hit.
    /// </summary>
    public Vector3 deltaPos;

    public int damage;

    /// <summary>
    /// Positive before resolution and negated afterwards. For example, life 3 resolves, becomes -3,
    /// and reaches 0 after three counting ticks.
    /// </summary>
    public int life;

    public ETargetTypeMask mask;

    public SkillTargetLocal target;

    public SkillTargetLocal caster;

    /// <summary>
    /// How far past endPos the shot searches and travels when its target is gone. It is stored as
    /// 16 bits.
    /// </summary>
    public int extendedDistWhenMiss;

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

    public void Reset()
    {
        // Returns every field to its default, including id 0.
        this = default(LocalLaserOneShot);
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
            w.Write(this.beginPos.x);
            w.Write(this.beginPos.y);
            w.Write(this.beginPos.z);
            w.Write(this.endPos.x);
            w.Write(this.endPos.y);
            w.Write(this.endPos.z);
            w.Write(this.deltaPos.x);
            w.Write(this.deltaPos.y);
            w.Write(this.deltaPos.z);
            w.Write(this.damage);
            // life, mask and extendedDistWhenMiss are narrowed to 16 bits, so values outside the
            // short range do not survive a round trip.
            w.Write((short)this.life);
            w.Write((short)this.mask);
            w.Write((byte)this.target.type);
            w.Write(this.target.id);
            w.Write((byte)this.caster.type);
            w.Write(this.caster.id);
            w.Write((short)this.extendedDistWhenMiss);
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
            this.beginPos.x = r.ReadSingle();
            this.beginPos.y = r.ReadSingle();
            this.beginPos.z = r.ReadSingle();
            this.endPos.x = r.ReadSingle();
            this.endPos.y = r.ReadSingle();
            this.endPos.z = r.ReadSingle();
            this.deltaPos.x = r.ReadSingle();
            this.deltaPos.y = r.ReadSingle();
            this.deltaPos.z = r.ReadSingle();
            this.damage = r.ReadInt32();
            this.life = r.ReadInt16();
            this.mask = (ETargetTypeMask)r.ReadInt16();
            this.target.type = (ETargetType)r.ReadByte();
            this.target.id = r.ReadInt32();
            this.caster.type = (ETargetType)r.ReadByte();
            this.caster.id = r.ReadInt32();
            this.extendedDistWhenMiss = (int)r.ReadInt16();
        }
    }

    public void HandleSkillTargetRemove(SkillSystem skillSystem)
    {
        // SkillTargetLocal has no astroId, so each one is widened with this shot's astroId before
        // the set lookup. Only the id is cleared, and the type stays.
        HashSet<SkillTarget> removedSkillTargets = skillSystem.removedSkillTargets;
        SkillTarget item = new SkillTarget
        {
            astroId = this.astroId,
            id = this.caster.id,
            type = this.caster.type
        };
        if (removedSkillTargets.Contains(item))
        {
            this.caster.id = 0;
        }
        SkillTarget item2 = new SkillTarget
        {
            astroId = this.astroId,
            id = this.target.id,
            type = this.target.type
        };
        if (removedSkillTargets.Contains(item2))
        {
            this.target.id = 0;
        }
    }

    public void TickSkillLogic(global::SkillSystem skillSystem, global::PlanetFactory[] factories)
    {
        if (this.caster.type == ETargetType.Enemy)
        {
            // Reads the caster's pool entry and moves beginPos only if that entry is live and
            // dynamic; otherwise the last beginPos is kept.
            ref global::EnemyData ptr = ref skillSystem.astroFactories[this.astroId].enemyPool[this.caster.id];
            if (ptr.id > 0 && ptr.dynamic)
            {
                this.beginPos = ptr.pos;
            }
        }
        else if (this.caster.type == ETargetType.Craft)
        {
            ref global::CraftData ptr2 = ref skillSystem.astroFactories[this.astroId].craftPool[this.caster.id];
            if (ptr2.id > 0 && ptr2.dynamic)
            {
                this.beginPos = ptr2.pos;
            }
        }
        else if (this.caster.type == ETargetType.Player)
        {
            // A player caster always fires from playerSkillCastRightL.
            this.beginPos = skillSystem.playerSkillCastRightL;
        }
        // After a target is removed, endPos stays at its last known position.
        if (this.target.id > 0)
        {
            if (this.target.type == ETargetType.Enemy)
            {
                ref global::EnemyData ptr3 = ref skillSystem.astroFactories[this.astroId].enemyPool[this.target.id];
                if (ptr3.id > 0 && ptr3.dynamic)
                {
                    this.endPos = ptr3.pos;
                }
            }
            else if (this.target.type == ETargetType.Craft)
            {
                ref global::CraftData ptr4 = ref skillSystem.astroFactories[this.astroId].craftPool[this.target.id];
                if (ptr4.id > 0 && ptr4.dynamic)
                {
                    this.endPos = ptr4.pos;
                }
            }
            else if (this.target.type == ETargetType.Player)
            {
                this.endPos = skillSystem.playerSkillTargetL;
            }
        }
        // Counting ticks do no resolution, though the positions above are still refreshed.
        if (this.life < 0)
        {
            this.life++;
            return;
        }
        float num = this.endPos.x - this.beginPos.x;
        float num2 = this.endPos.y - this.beginPos.y;
        float num3 = this.endPos.z - this.beginPos.z;
        float num4 = Mathf.Sqrt((num * num) + (num2 * num2) + (num3 * num3));
        // Returns without changing life, so a zero-length shot is tried again next tick.
        if (num4 == 0f)
        {
            return;
        }
        Vector3 normalized = new Vector3(num / num4, num2 / num4, num3 / num4);
        bool flag = (this.mask & global::ETargetTypeMask.Player) != (global::ETargetTypeMask)0;
        // This local copy tracks where the shot really ends. this.endPos keeps the aim point, so
        // deltaPos can be taken from the difference.
        Vector3 endPos = this.endPos;
        global::PlanetFactory planetFactory = skillSystem.astroFactories[this.astroId];
        if (flag)
        {
            global::Mecha mecha = skillSystem.mecha;
            if (mecha.energyShieldEnergy >= mecha.energyShieldEnergyRate)
            {
                global::RCHCPU rchcpu;
                if (global::Phys.RayCastSphere(ref this.beginPos, ref normalized, num4, ref skillSystem.playerSkillTargetL, skillSystem.playerEnergyShieldRadius, out rchcpu))
                {
                    // Effect size comes from damage clamped to 1–2 per 10000, times 1.4. For
                    // example, damage 15000 gives 1.5 × 1.4 = 2.1, and any damage up to 10000
                    // gives 1.4.
                    float num5 = (float)this.damage / 10000f;
                    if (num5 > 2f)
                    {
                        num5 = 2f;
                    }
                    else if (num5 < 1f)
                    {
                        num5 = 1f;
                    }
                    num5 *= 1.4f;
                    // The resist call lowers this.damage itself, so any damage applied later uses
                    // the reduced value. Its result only gates the shield particle.
                    if (skillSystem.MechaEnergyShieldResist(this.caster, this.astroId, ref this.damage))
                    {
                        ref global::ParticleData ptr5 = ref skillSystem.hitEffects[8].Add();
                        // For size 1.4 this is 45 × 2.4 × 0.5 = 54.
                        ptr5.duration = (int)(45f * (1f + num5) * 0.5f);
                        ptr5.astroId = this.astroId;
                        ptr5.pos = rchcpu.point;
                        ptr5.dir = rchcpu.normal;
                        ptr5.vel = skillSystem.playerVelocityL;
                        ptr5.inertia = 0f;
                        ptr5.size = num5;
                    }
                    if (this.hitIndex > 0)
                    {
                        ref global::ParticleData ptr6 = ref skillSystem.hitEffects[this.hitIndex].Add();
                        ptr6.duration = 50;
                        ptr6.astroId = this.astroId;
                        ptr6.pos = rchcpu.point;
                        ptr6.dir = rchcpu.normal;
                        ptr6.vel = skillSystem.playerVelocityL;
                        ptr6.inertia = 1f;
                        ptr6.size = 0.33f;
                    }
                    // A fully absorbed shot ends at the shield point, records the offset, switches
                    // to counting, and deals no damage.
                    if (this.damage == 0)
                    {
                        endPos = rchcpu.point;
                        this.deltaPos = endPos - this.endPos;
                        if (this.life > 0)
                        {
                            this.life = -this.life;
                        }
                        return;
                    }
                }
            }
        }
        // True while the shot has no target, meaning a miss that may be extended.
        bool flag2 = this.target.id == 0;
        if (flag2)
        {
            global::PlanetPhysics planetPhysics = null;
            // Without loaded factory physics there is no search and no extension.
            if (planetFactory.planet.factoryLoaded)
            {
                planetPhysics = planetFactory.planet.physics;
            }
            if (planetPhysics != null)
            {
                // The search centre is endPos moved half the miss distance along the shot, and the
                // radius is that half plus 1, capped at 20. For example, a miss distance of 50
                // puts the centre 25 ahead and gives radius 26, capped to 20.
                float num6 = (float)this.extendedDistWhenMiss * 0.5f;
                Vector3 vector;
                vector.x = this.endPos.x + normalized.x * num6;
                vector.y = this.endPos.y + normalized.y * num6;
                vector.z = this.endPos.z + normalized.z * num6;
                num6 += 1f;
                if (num6 > 20f)
                {
                    num6 = 20f;
                }
                global::NearColliderLogic nearColliderLogic = planetPhysics.nearColliderLogic;
                // Fills the shared skillTargetsInArea buffer, which is cleared again after the
                // loop.
                nearColliderLogic.GetSkillTargetsInArea(ref vector, num6, (int)this.mask);
                SkillTargetLocal[] skillTargetsInArea = nearColliderLogic.skillTargetsInArea;
                int skillTargetsInAreaCount = nearColliderLogic.skillTargetsInAreaCount;
                for (int i = 0; i < skillTargetsInAreaCount; i++)
                {
                    ref SkillTargetLocal ptr = ref skillTargetsInArea[i];
                    Vector3 zero;
                    float num7;
                    int num8;
                    int num9;
                    // Each candidate supplies a position, a rough radius, a collider complexity
                    // and its first collider id, all looked up by model index.
                    if (ptr.type == ETargetType.Entity)
                    {
                        ref global::EntityData ptr2 = ref planetFactory.entityPool[ptr.id];
                        zero = ptr2.pos;
                        num7 = global::SkillSystem.RoughRadiusByModelIndex[(int)ptr2.modelIndex];
                        num8 = (int)global::SkillSystem.ColliderComplexityByModelIndex[(int)ptr2.modelIndex];
                        num9 = (int)ptr2.colliderId;
                    }
                    else if (ptr.type == ETargetType.Vegetable)
                    {
                        ref global::VegeData ptr3 = ref planetFactory.vegePool[ptr.id];
                        zero = ptr3.pos;
                        num7 = global::SkillSystem.RoughRadiusByModelIndex[(int)ptr3.modelIndex];
                        num8 = (int)global::SkillSystem.ColliderComplexityByModelIndex[(int)ptr3.modelIndex];
                        num9 = (int)ptr3.colliderId;
                    }
                    else if (ptr.type == ETargetType.Vein)
                    {
                        ref global::VeinData ptr4 = ref planetFactory.veinPool[ptr.id];
                        zero = ptr4.pos;
                        num7 = global::SkillSystem.RoughRadiusByModelIndex[(int)ptr4.modelIndex];
                        num8 = (int)global::SkillSystem.ColliderComplexityByModelIndex[(int)ptr4.modelIndex];
                        num9 = (int)ptr4.colliderId;
                    }
                    else
                    {
                        // Other target types get radius 0 and are skipped.
                        zero.x = (zero.y = (zero.z = 0f));
                        num7 = 0f;
                        num8 = 0;
                        num9 = 0;
                    }
                    if (num7 > 0f)
                    {
                        // With complexity 0 or no collider, only the rough sphere is tested. Rays
                        // start at the aimed endPos and reach extendedDistWhenMiss.
                        if (num8 == 0 || planetPhysics == null || num9 == 0)
                        {
                            global::RCHCPU rchcpu2;
                            if (global::Phys.RayCastSphere(ref this.endPos, ref normalized, (float)this.extendedDistWhenMiss, ref zero, num7, out rchcpu2))
                            {
                                endPos = rchcpu2.point;
                                // Adding the hit distance lets the later origin-sphere ray cover
                                // the whole extended path.
                                num4 += (float)rchcpu2.dist;
                                // The found object becomes the target. A later candidate that also
                                // hits overwrites endPos and target.
                                this.target = ptr;
                                flag2 = false;
                            }
                        }
                        else if (num8 == 1)
                        {
                            // Complexity 1 uses the single collider's own sphere instead of the
                            // rough one.
                            ref global::ColliderData colliderDataRef = ref planetPhysics.GetColliderDataRef(num9);
                            global::RCHCPU rchcpu3;
                            if (global::Phys.RayCastSphere(ref this.endPos, ref normalized, (float)this.extendedDistWhenMiss, ref colliderDataRef.pos, colliderDataRef.radius, out rchcpu3) && (float)rchcpu3.dist < (float)this.extendedDistWhenMiss)
                            {
                                endPos = rchcpu3.point;
                                num4 += (float)rchcpu3.dist;
                                this.target = ptr;
                                flag2 = false;
                            }
                        }
                        else if (global::Phys.RayCastSphere(ref this.endPos, ref normalized, (float)this.extendedDistWhenMiss, ref zero, num7))
                        {
                            while (num9 > 0)
                            {
                                ref global::ColliderData colliderDataRef2 = ref planetPhysics.GetColliderDataRef(num9);
                                global::RCHCPU rchcpu4;
                                if (colliderDataRef2.shape == global::EColliderShape.Box)
                                {
                                    if (global::Phys.RayCastOBB(this.endPos, normalized, (float)this.extendedDistWhenMiss, colliderDataRef2.ext, colliderDataRef2.pos, colliderDataRef2.q, out rchcpu4) && (float)rchcpu4.dist < (float)this.extendedDistWhenMiss)
                                    {
                                        endPos = rchcpu4.point;
                                        num4 += (float)rchcpu4.dist;
                                        this.target = ptr;
                                        flag2 = false;
                                    }
                                }
                                else if (colliderDataRef2.shape == global::EColliderShape.Sphere)
                                {
                                    if (global::Phys.RayCastSphere(ref this.endPos, ref normalized, (float)this.extendedDistWhenMiss, ref colliderDataRef2.pos, colliderDataRef2.radius, out rchcpu4) && (float)rchcpu4.dist < (float)this.extendedDistWhenMiss)
                                    {
                                        endPos = rchcpu4.point;
                                        num4 += (float)rchcpu4.dist;
                                        this.target = ptr;
                                        flag2 = false;
                                    }
                                }
                                else if (colliderDataRef2.shape == global::EColliderShape.Capsule && global::Phys.RayCastCapsule(this.endPos, normalized, (float)this.extendedDistWhenMiss, colliderDataRef2.pos - colliderDataRef2.ext, colliderDataRef2.pos + colliderDataRef2.ext, colliderDataRef2.radius, out rchcpu4) && (float)rchcpu4.dist < (float)this.extendedDistWhenMiss)
                                {
                                    endPos = rchcpu4.point;
                                    num4 += (float)rchcpu4.dist;
                                    this.target = ptr;
                                    flag2 = false;
                                }
                                // Each collider links to the next, and the walk ends at link 0.
                                num9 = colliderDataRef2.link;
                            }
                        }
                    }
                }
                nearColliderLogic.ClearSkillTargetsInArea();
                if (flag2)
                {
                    // Nothing was found, so the shot flies the full miss distance.
                    endPos += normalized * (float)this.extendedDistWhenMiss;
                    num4 += (float)this.extendedDistWhenMiss;
                }
            }
        }
        global::RCHCPU rchcpu5;
        Vector3 zero2 = Vector3.zero;
        // A hit on this origin sphere overrides any target. It moves endPos to the hit point,
        // clears the target id so no damage is dealt, and zeroes deltaPos.
        if (global::Phys.RayCastSphere(ref this.beginPos, ref normalized, num4, ref zero2, 197.5f, out rchcpu5))
        {
            this.endPos = rchcpu5.point;
            this.target.id = 0;
            this.deltaPos.x = this.deltaPos.y = this.deltaPos.z = 0f;
            if (this.astroId == skillSystem.localAstroId && this.hitIndex > 0)
            {
                ref global::ParticleData ptr5 = ref skillSystem.hitEffects[this.hitIndex].Add();
                ptr5.duration = 50;
                ptr5.astroId = this.astroId;
                ptr5.pos = this.endPos;
                ptr5.dir = rchcpu5.normal;
                ptr5.size = 1f;
            }
            if (this.life > 0)
            {
                this.life = -this.life;
            }
            return;
        }
        this.deltaPos = endPos - this.endPos;
        // Damage and the impact particle need a target, either the original one or one found by
        // the search.
        if (!flag2)
        {
            if (this.astroId == skillSystem.localAstroId && this.hitIndex > 0)
            {
                ref global::ParticleData ptr6 = ref skillSystem.hitEffects[this.hitIndex].Add();
                ptr6.duration = 50;
                ptr6.astroId = this.astroId;
                ptr6.pos = endPos;
                ptr6.dir = normalized;
                skillSystem.GetObjectLVelocity(ref this.target, planetFactory, out ptr6.vel);
                // The particle inherits the target's velocity, fully for the player and at 0.45
                // for anything else.
                ptr6.inertia = ((this.target.type == ETargetType.Player) ? 1f : 0.45f);
                ptr6.size = 1f;
            }
            // Applies this.damage, which may already have been reduced by the shield.
            skillSystem.DamageGroundObjectByLocalCaster(planetFactory, this.damage, 1, ref this.target, ref this.caster);
        }
        // A life already at 0 stays 0, so such a shot resolves again on the next tick.
        if (this.life > 0)
        {
            this.life = -this.life;
        }
    }
}
