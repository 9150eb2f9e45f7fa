/*
 * Tracks generator entities in four buckets and sets progress to the number of buckets holding at
 * least one running generator, so progress ranges from 0 to 4. Buckets 0 and 1 hold subId-11
 * generators on the birth planet near the +Y and -Y axes. Bucket 2 holds those on theme-10
 * planets, and bucket 3 those on tidally locked planets that sit on the side away from the star.
 * OnInit fills the buckets from existing factories, and afterwards build and dismantle events for
 * proto 2210 keep them current. Each bucket is a growable array, with eCursor as its used count
 * and eCapacity as its length.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ACH_BroadcastStar : AchievementDeterminator
{
    /// <summary>
    /// Appends a factory and generator pair to a bucket, doubling the array when it is full; for
    /// example, capacity 8 becomes 16 on the ninth entry.
    /// </summary>
    private void AddStar(int index, int entityId, int factoryId)
    {
        if (this.eCursor[index] >= this.eCapacity[index])
        {
            ACH_BroadcastStar.ArtStarInfo[] array = new ACH_BroadcastStar.ArtStarInfo[2 * this.eCapacity[index]];
            Array.Copy(this.artStars[index], array, this.eCapacity[index]);
            this.artStars[index] = array;
            this.eCapacity[index] = 2 * this.eCapacity[index];
        }
        this.artStars[index][this.eCursor[index]].generatorId = entityId;
        this.artStars[index][this.eCursor[index]].factoryId = factoryId;
        this.eCursor[index]++;
    }

    /// <summary>
    /// Removes each matching pair by shifting the later entries down one slot and decrementing the
    /// bucket's count.
    /// </summary>
    private void RemoveStar(int index, int entityId, int factoryId)
    {
        ACH_BroadcastStar.ArtStarInfo[] array = this.artStars[index];
        for (int i = 0; i < this.eCursor[index]; i++)
        {
            if (array[i].generatorId == entityId && array[i].factoryId == factoryId)
            {
                array[i].SetNull();
                // The cleared slot is overwritten by the shift, so live entries stay packed in [0,
                // eCursor).
                Array.Copy(array, i + 1, array, i, this.eCursor[index] - i - 1);
                this.eCursor[index]--;
            }
        }
    }

    protected override bool OnInit()
    {
        if (!base.OnInit())
        {
            return false;
        }
        if (this.gameData == null)
        {
            return false;
        }
        // Four buckets, each starting with room for 8 entries.
        this.artStars = new ACH_BroadcastStar.ArtStarInfo[4][];
        this.eCursor = new int[4];
        this.eCapacity = new int[4];
        for (int i = 0; i < 4; i++)
        {
            this.artStars[i] = new ACH_BroadcastStar.ArtStarInfo[8];
            this.eCursor[i] = 0;
            this.eCapacity[i] = 8;
        }
        PlanetFactory[] factories = this.gameData.factories;
        for (int j = 0; j < this.gameData.factoryCount; j++)
        {
            PlanetFactory planetFactory = factories[j];
            if (planetFactory != null)
            {
                PlanetData planet = planetFactory.planet;
                PowerSystem powerSystem = planetFactory.powerSystem;
                PowerGeneratorComponent[] genPool = planetFactory.powerSystem.genPool;
                for (int k = 1; k < powerSystem.genCursor; k++)
                {
                    // A slot is live when genPool[k].id equals k; only generators with subId 11
                    // are tracked.
                    if (genPool[k].id == k && genPool[k].subId == 11)
                    {
                        // The two pole buckets exclude each other. The same generator can still
                        // also enter bucket 2 or 3, because those checks are independent.
                        if (planet.id == this.gameData.galaxy.birthPlanetId)
                        {
                            if (this.IsPlanetPosInAntarcticCircle(planetFactory.entityPool[genPool[k].entityId].pos))
                            {
                                this.AddStar(0, k, planetFactory.index);
                            }
                            else if (this.IsPlanetPosInArcticCircle(planetFactory.entityPool[genPool[k].entityId].pos))
                            {
                                this.AddStar(1, k, planetFactory.index);
                            }
                        }
                        if (planet.theme == 10)
                        {
                            this.AddStar(2, k, planetFactory.index);
                        }
                        if ((planet.singularity & EPlanetSingularity.TidalLocked) != EPlanetSingularity.None)
                        {
                            // Rotates the local position into world orientation and compares it
                            // with the planet-to-star direction. A dot product below -0.36 means
                            // the generator faces away from the star.
                            VectorLF3 vectorLF = (VectorLF3)(planet.runtimeRotation * planetFactory.entityPool[genPool[k].entityId].pos);
                            VectorLF3 vectorLF2 = planet.star.uPosition - planet.uPosition;
                            if (Vector3.Dot((Vector3)vectorLF.normalized, (Vector3)vectorLF2.normalized) < -0.36)
                            {
                                this.AddStar(3, k, planetFactory.index);
                            }
                        }
                    }
                }
            }
        }
        return true;
    }

    protected override void OnFree()
    {
        this.gameData = null;
        this.artStars = null;
        this.eCursor = null;
        this.eCapacity = null;
    }

    protected override void OnGameTick(long gameTick)
    {
        // Runs once every 300 ticks at an offset of protoId % 300. For example, protoId 1005 runs
        // at ticks 105, 405 and so on.
        if (gameTick % 300L != (long)(this.protoId % 300))
        {
            return;
        }
        long progressVal = 0L;
        for (int i = 0; i < this.eCursor.Length; i++)
        {
            if (this.eCursor[i] > 0)
            {
                // A bucket adds 1 as soon as one generator in it still matches its slot, has fuel
                // loaded and has nonzero strength; the break stops counting that bucket twice.
                for (int j = 0; j < this.eCursor[i]; j++)
                {
                    int factoryId = this.artStars[i][j].factoryId;
                    int generatorId = this.artStars[i][j].generatorId;
                    PowerGeneratorComponent powerGeneratorComponent = this.gameData.factories[factoryId].powerSystem.genPool[generatorId];
                    if (powerGeneratorComponent.id == generatorId && powerGeneratorComponent.curFuelId != 0 && powerGeneratorComponent.currentStrength != 0f)
                    {
                        progressVal += 1L;
                        break;
                    }
                }
            }
        }
        this.SetProgress(progressVal);
        // Stops ticking once the achievement is unlocked, whatever unlocked it.
        if (DSPGame.achievementSystem.IsLocalAchievementUnlocked(this.protoId))
        {
            this.Free();
        }
    }

    protected override void OnRegEvent()
    {
        this.achievementLogic.onBuild += this.OnEntityBuild;
        this.achievementLogic.beforeDismantleEntity += this.BeforeEntityDismantle;
    }

    protected override void OnUnregEvent()
    {
        this.achievementLogic.onBuild -= this.OnEntityBuild;
        this.achievementLogic.beforeDismantleEntity -= this.BeforeEntityDismantle;
    }

    private void OnEntityBuild(int planetId, int protoId, int entityId)
    {
        if (protoId != 2210)
        {
            return;
        }
        this.TryAlterEntity(planetId, entityId, ACH_BroadcastStar.EAlterType.Add);
    }

    private void BeforeEntityDismantle(int planetId, int protoId, int entityId)
    {
        if (protoId != 2210)
        {
            return;
        }
        this.TryAlterEntity(planetId, entityId, ACH_BroadcastStar.EAlterType.Remove);
    }

    /// <summary>
    /// Adds or removes one entity's generator in every bucket whose rule it meets, applying the
    /// same rules as OnInit. It uses the entity's powerGenId so entries match those stored from
    /// genPool indices. Returns true if any bucket applied, and false for a stale entity slot.
    /// </summary>
    private bool TryAlterEntity(int planetId, int entityId, ACH_BroadcastStar.EAlterType type)
    {
        bool result = false;
        PlanetData planetData = this.gameData.galaxy.PlanetById(planetId);
        PlanetFactory factory = planetData.factory;
        if (factory.entityPool[entityId].id != entityId)
        {
            return false;
        }
        int powerGenId = factory.entityPool[entityId].powerGenId;
        if (planetId == this.gameData.galaxy.birthPlanetId)
        {
            if (this.IsPlanetPosInAntarcticCircle(factory.entityPool[entityId].pos))
            {
                if (type == ACH_BroadcastStar.EAlterType.Add)
                {
                    this.AddStar(0, powerGenId, factory.index);
                }
                else if (type == ACH_BroadcastStar.EAlterType.Remove)
                {
                    this.RemoveStar(0, powerGenId, factory.index);
                }
                result = true;
            }
            else if (this.IsPlanetPosInArcticCircle(factory.entityPool[entityId].pos))
            {
                if (type == ACH_BroadcastStar.EAlterType.Add)
                {
                    this.AddStar(1, powerGenId, factory.index);
                }
                else if (type == ACH_BroadcastStar.EAlterType.Remove)
                {
                    this.RemoveStar(1, powerGenId, factory.index);
                }
                result = true;
            }
        }
        if (planetData.theme == 10)
        {
            if (type == ACH_BroadcastStar.EAlterType.Add)
            {
                this.AddStar(2, powerGenId, factory.index);
            }
            else if (type == ACH_BroadcastStar.EAlterType.Remove)
            {
                this.RemoveStar(2, powerGenId, factory.index);
            }
            result = true;
        }
        if ((planetData.singularity & EPlanetSingularity.TidalLocked) != EPlanetSingularity.None)
        {
            VectorLF3 vectorLF = (VectorLF3)(planetData.runtimeRotation * factory.entityPool[entityId].pos);
            VectorLF3 vectorLF2 = planetData.star.uPosition - planetData.uPosition;
            if (Vector3.Dot((Vector3)vectorLF.normalized, (Vector3)vectorLF2.normalized) < -0.36)
            {
                if (type == ACH_BroadcastStar.EAlterType.Add)
                {
                    this.AddStar(3, powerGenId, factory.index);
                }
                else if (type == ACH_BroadcastStar.EAlterType.Remove)
                {
                    this.RemoveStar(3, powerGenId, factory.index);
                }
                result = true;
            }
        }
        return result;
    }

    /// <summary>
    /// True when pos lies within 0.19198622 radians of the +Y axis, because its normalized dot
    /// product with up then exceeds the cosine of that angle.
    /// </summary>
    private bool IsPlanetPosInAntarcticCircle(Vector3 pos)
    {
        Vector3 a = Vector3.up;
        return Vector3.Dot(pos.normalized, a) > Mathf.Cos(0.19198622f);
    }

    /// <summary>
    /// Same test against the -Y axis.
    /// </summary>
    private bool IsPlanetPosInArcticCircle(Vector3 pos)
    {
        Vector3 a = Vector3.down;
        return Vector3.Dot(pos.normalized, a) > Mathf.Cos(0.19198622f);
    }

    /// <summary>
    /// Tracked generators per bucket; the first index is the bucket number, 0 to 3.
    /// </summary>
    private ACH_BroadcastStar.ArtStarInfo[][] artStars;

    private int[] eCursor;

    private int[] eCapacity;

    /// <summary>
    /// One tracked generator: a factory index plus a power generator ID. SetNull sets factoryId to
    /// -1 and generatorId to 0.
    /// </summary>
    private struct ArtStarInfo
    {
        public void SetNull()
        {
            this.factoryId = -1;
            this.generatorId = 0;
        }

        public int factoryId;

        public int generatorId;
    }

    private enum EAlterType
    {
        Add,
        Remove
    }
}
