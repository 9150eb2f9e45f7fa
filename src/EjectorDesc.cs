/*
 * Simulates a launcher that fires sail bullets into a chosen orbit around the star of its planet.
 * Each tick, InternalUpdate validates the orbit, aims at a point on the orbit circle, rejects
 * shots outside the barrel's elevation band or blocked by nearby bodies, and drives a charge/cool
 * cycle held in direction and time. Completing a charge adds a bullet to the swarm, removes one
 * bullet and its accelerant share from the stock, and counts the consumption. incLevel, the
 * average accelerant per bullet, sets both the charge speed and the power demand through
 * SetPCState. Export writes version 2, and Import fills in defaults for fields that older versions
 * lack.
 */
using System;
using System.IO;
using UnityEngine;

[Serializable]
public struct EjectorComponent
{
    public int id;
    public int entityId;
    public int planetId;
    public int pcId;

    /// <summary>
    /// time counts up toward chargeSpend while charging and down to 0 while cooling. In both phases
    /// it moves by chargeRate per tick, not by 1.
    /// </summary>
    public int direction;
    public int time;
    public bool fired;
    public int chargeSpend;
    public int coldSpend;

    public int bulletId;
    public int bulletCount;
    /// <summary>
    /// The total accelerant points over the whole stock, not a per-bullet value. incLevel divides
    /// it by bulletCount.
    /// </summary>
    public int bulletInc;

    /// <summary>
    /// 0 means no orbit. InternalUpdate resets an out-of-range, mismatched or disabled orbit id to
    /// 0.
    /// </summary>
    public int orbitId;
    public float pivotY;    // pivot ⇒ 砲尾配管のつけ根
    public float muzzleY;   // muzzle ⇒ 砲口

    /* バースト発射フラグ */
    public bool boost;
    /// <summary>
    /// Multiplies the charge rate in boost mode and also caps incLevel.
    /// </summary>
    public const int BOOST_SCALE = 10;

    public Vector3 localPosN;       // 惑星中心を原点とした単位球座標
    public float localAlt;          // 砲口高度

    /* 砲台が真上を向いてるとした時を基準に、今の砲口がどの向きを向いているかをクォータニオンで持つ */
    public Quaternion localRot;

    /// <summary>
    /// Smoothed barrel direction in the launcher's local frame, copied into the animation data on
    /// each tick. When powered with no orbit, it relaxes toward (0,0,1).
    /// </summary>
    public Vector3 localDir;

    /// <summary>
    /// Allocated lazily with six slots. Only slot 0 is written here: it asks for bulletId while
    /// fewer than 20 bullets remain, otherwise it holds 0.
    /// </summary>
    public int[] needs;
    public double targetDist;

    public enum ETargetState
    {
        None = 0,
        OK = 1,
        Blocked = 2,
        AngleLimit = 3
    }

    public ETargetState targetState;

    public int incLevel
    {
        get
        {
            // No stock or no accelerant gives level 0, which also avoids dividing by a zero count.
            if (bulletCount <= 0 || bulletInc <= 0)
            {
                return 0;
            }
            // For example, 45 points over 10 bullets gives 4, while 250 over 10 gives 25, capped
            // to 10.
            int a = bulletInc / bulletCount;
            if (a >= BOOST_SCALE)
            {
                return BOOST_SCALE;
            }
            return a;
        }
    }

    public void Export(BinaryWriter w)
    {
        w.Write(2);
        {
            w.Write(id);
            w.Write(entityId);
            w.Write(planetId);
            w.Write(pcId);

            w.Write(direction);
            w.Write(time);
            w.Write(fired);
            w.Write(chargeSpend);
            w.Write(coldSpend);

            w.Write(bulletId);
            w.Write(bulletCount);
            w.Write(bulletInc);

            w.Write(orbitId);
            w.Write(pivotY);
            w.Write(muzzleY);

            w.Write(boost);
            {
                w.Write(localPosN.x);
                w.Write(localPosN.y);
                w.Write(localPosN.z);
                w.Write(localAlt);

                w.Write(localRot.x);
                w.Write(localRot.y);
                w.Write(localRot.z);
                w.Write(localRot.w);

                w.Write(localDir.x);
                w.Write(localDir.y);
                w.Write(localDir.z);
            }
        }
    }

    public void Import(BinaryReader r)
    {
        // v decides which optional fields exist in the stream: bulletInc from version 1 and boost
        // from version 2. needs, targetDist and targetState are not stored.
        int v = r.ReadInt32();
        {
            id = r.ReadInt32();
            entityId = r.ReadInt32();
            planetId = r.ReadInt32();
            pcId = r.ReadInt32();

            direction = r.ReadInt32();
            time = r.ReadInt32();
            fired = r.ReadBoolean();
            chargeSpend = r.ReadInt32();
            coldSpend = r.ReadInt32();

            bulletId = r.ReadInt32();
            bulletCount = r.ReadInt32();
            if (v >= 1)
            {
                bulletInc = r.ReadInt32();
            }
            else
            {
                bulletInc = 0;
            }

            orbitId = r.ReadInt32();
            pivotY = r.ReadSingle();
            muzzleY = r.ReadSingle();

            if (v >= 2)
            {
                boost = r.ReadBoolean();
            }
            else
            {
                boost = false;
            }

            localPosN.x = r.ReadSingle();
            localPosN.y = r.ReadSingle();
            localPosN.z = r.ReadSingle();
            localAlt = r.ReadSingle();

            localRot.x = r.ReadSingle();
            localRot.y = r.ReadSingle();
            localRot.z = r.ReadSingle();
            localRot.w = r.ReadSingle();

            localDir.x = r.ReadSingle();
            localDir.y = r.ReadSingle();
            localDir.z = r.ReadSingle();
        }
    }

    /* 施設が破棄される時に使う */
    public void SetEmpty()
    {
        id = 0;
        entityId = 0;
        planetId = 0;
        pcId = 0;

        direction = 0;  // 1:充電中, 0:平常中, -1:冷却中
        time = 0;

        fired = false;
        chargeSpend = 0;
        coldSpend = 0;

        bulletId = 0;
        bulletCount = 0;
        bulletInc = 0;

        orbitId = 0;
        pivotY = 0f;
        muzzleY = 0f;

        /* バースト発動フラグ */
        boost = false;

        localPosN = new Vector3(0f, 0f, 0f);
        localAlt = 0f;

        localRot = new Quaternion(0f, 0f, 0f, 0f);
        // The idle direction along local +z is the same pose InternalUpdate relaxes toward when no
        // orbit is set.
        localDir = new Vector3(0f, 0f, 1f);
        needs = null;
        targetDist = 0.0;
        targetState = ETargetState.None;
    }

    /// <summary>
    /// Changing the orbit mid-charge turns the charge into cooling, rescaled to the cooldown
    /// length. For example, time 30 of chargeSpend 60 with coldSpend 120 becomes 60. The product is
    /// taken as long so it can't overflow an int.
    /// </summary>
    public void SetOrbit(int _orbitId)
    {
        orbitId = _orbitId;
        if (direction == 1)
        {
            direction = -1;
            time = (int)((long)time * coldSpend / (long)chargeSpend);
        }
    }

    public void SetPCState(PowerConsumerComponent[] pcPool)
    {
        // Power is requested only while charging or cooling. The demand is 1000 plus the
        // Cargo.powerTable entry for incLevel.
        pcPool[pcId].SetRequiredEnergy(direction != 0, 1000 + Cargo.powerTable[incLevel]);
    }

    /* バースト発動フラグ（ビルドからのインターフェース）*/
    public void SetBoost(bool _boost)
    {
        boost = _boost;
    }

    /// <summary>
    /// Returns 0 when unpowered or when there is no orbit and no power, 1 when powered with no
    /// orbit, 2 with no bullets, 3 when bullets exist but the shot is blocked or out of angle, and
    /// 4 when able to fire. A tick that fires returns that same code.
    /// </summary>
    public uint InternalUpdate(float power, DysonSwarm swarm, AstroData[] astroPoses, AnimData[] animPool, int[] consumeRegister)
    {
        if (needs == null)
        {
            needs = new int[6];
        }

        needs[0] = (bulletCount < 20) ? bulletId : 0;

        // The animation receives localDir before this tick's smoothing, so it shows the previous
        // tick's direction.
        animPool[entityId].prepare_length = localDir.x;
		animPool[entityId].working_length = localDir.y;
		animPool[entityId].power = localDir.z;

        targetState = ETargetState.None;

        if (fired)
        {
			// A shot sets the animation time to 10, which then advances 1/60 per tick. At 11,
			// after 60 ticks, fired clears.
			animPool[entityId].time += 1/60f;

			if (animPool[entityId].time >= 11)
			{
                animPool[entityId].time = 0;
                fired = false;
			}
        }
        else if (direction > 0)
        {
            // While charging or cooling, the animation time is the completed fraction of the
            // phase: positive for charge, negative for cool.
            animPool[entityId].time = (float)time / (float)chargeSpend;
        }
        else if (direction < 0)
        {
            animPool[entityId].time = -(float)time / (float)coldSpend;
        }
        else
        {
            animPool[entityId].time = 0;
        }

        // An orbit id outside the cursor, one whose slot id doesn't match, or a disabled orbit
        // falls back to 0.
        if (orbitId < 0 || orbitId >= swarm.orbitCursor || swarm.orbits[orbitId].id != orbitId || !swarm.orbits[orbitId].enabled)
        {
            orbitId = 0;
        }

        float accScale = (float)Cargo.accTableMilli[incLevel];
        // Power is scaled by 10000 and by 1 plus the acceleration entry. For example, power 1 with
        // accScale 0 gives 10000 per tick, and boost makes it 100000.
        int chargeRate = (int)(power * 10000f * (1f + accScale) + 0.1f);
        if (boost)
        {
            chargeRate *= BOOST_SCALE;
        }

        // With no orbit, a charge in progress turns into cooling and runs down. No aiming or
        // firing happens.
        if (orbitId == 0)
        {
            if (direction == 1)
            {
                time = (int)((long)time * coldSpend / chargeSpend);
                direction = -1;
            }

            if (direction == -1)
            {
                time -= chargeRate;
                if (time <= 0)
                {
                    time = 0;
                    direction = 0;
                }
            }

            if (power >= 0.1f)
            {
                localDir.x = localDir.x * 0.9f;
                localDir.y = localDir.y * 0.9f;
                localDir.z = localDir.z * 0.9f + 0.1f;
                return 1;
            }
            return 0;
        }
        // Below 0.1 power a charge turns into cooling, but an existing cooldown isn't advanced on
        // this tick.
        if (power < 0.1f)
        {
            if (direction == 1)
            {
                time = (int)((long)time * coldSpend / chargeSpend);
                direction = -1;
            }
            return 0;
        }

        uint result = 0;
        targetState = ETargetState.OK;
        bool canAim = true;

        // The star id is the planet id rounded down to a multiple of 100. For example, planet 304
        // gives star 300.
        int starAstroId = planetId / 100 * 100;
        // The muzzle rises as the barrel tilts, because the barrel's extra length is divided by
        // sqrt(1-y²), which is floored at 0.1. For example, pivot 2.6, muzzle 5 and y 0.6 give
        // 2.6+2.4/0.8 = 5.6 above localAlt.
        float muzzleAlt = localAlt + pivotY + (muzzleY - pivotY) / Mathf.Max(0.1f, Mathf.Sqrt(1f - localDir.y * localDir.y));
        Vector3 localMuzzlePos = new Vector3(localPosN.x * muzzleAlt, localPosN.y * muzzleAlt, localPosN.z * muzzleAlt);
        VectorLF3 muzzleUPos = astroPoses[planetId].uPos + Maths.QRotateLF(astroPoses[planetId].uRot, (VectorLF3)localMuzzlePos);
        Quaternion muzzleRot = astroPoses[planetId].uRot * localRot;
        VectorLF3 starUPos = astroPoses[starAstroId].uPos;
        VectorLF3 toStar = starUPos - muzzleUPos;
        // The aim point lies on the orbit circle. The cross product of the orbit's up axis and the
        // star direction gives a direction perpendicular to both, which is scaled to the orbit
        // radius from the star.
        VectorLF3 orbitPoint = starUPos + VectorLF3.Cross((VectorLF3)swarm.orbits[orbitId].up, toStar).normalized * (double)swarm.orbits[orbitId].radius;
        VectorLF3 toTarget = orbitPoint - muzzleUPos;
        targetDist = toTarget.magnitude;
        toTarget.x /= targetDist;
        toTarget.y /= targetDist;
        toTarget.z /= targetDist;
        // The target direction is taken into the muzzle's local frame, so its y measures
        // elevation. localDir moves 10% toward it per tick.
        Vector3 localTargetDir = Maths.QInvRotate(muzzleRot, (Vector3)toTarget);
        localDir.x = localDir.x * 0.9f + localTargetDir.x * 0.1f;
        localDir.y = localDir.y * 0.9f + localTargetDir.y * 0.1f;
        localDir.z = localDir.z * 0.9f + localTargetDir.z * 0.1f;
        // Elevation is accepted only while the local y lies between 0.0872 and 0.866.
        if (localTargetDir.y < 0.08715574 || localTargetDir.y > 0.8660254f)
        {
            targetState = ETargetState.AngleLimit;
            canAim = false;
        }
        bool hasBullet = bulletCount > 0;

        if (hasBullet && canAim)
        {
            // Checks the bodies from star id+1 through planetId+2, skipping the launcher's own
            // planet. Bodies with a radius of 1 or less are ignored.
            for (int i = starAstroId + 1; i <= planetId + 2; i++)
            {
                if (i != planetId)
                {
                    double radius = astroPoses[i].uRadius;
                    if (radius > 1.0)
                    {
                        VectorLF3 toAstro = astroPoses[i].uPos - muzzleUPos;
                        double distSqr = toAstro.x * toAstro.x + toAstro.y * toAstro.y + toAstro.z * toAstro.z;
                        double projection = toAstro.x * toTarget.x + toAstro.y * toTarget.y + toAstro.z * toTarget.z;
                        // Only bodies ahead along the firing line count. perpSqr is the squared
                        // distance from the body's centre to that line, tested against the radius
                        // plus a margin of 120.
                        if (projection > 0.0)
                        {
                            double perpSqr = distSqr - projection * projection;
                            radius += 120.0;
                            if (perpSqr < radius * radius)
                            {
                                canAim = false;
                                targetState = ETargetState.Blocked;
                                break;
                            }
                        }
                    }
                }
            }
        }
        bool canFire = canAim && hasBullet;
        result = (uint)(hasBullet ? (canAim ? 4 : 3) : 2);
        // A charge that loses its shot turns into cooling. An idle launcher that can fire starts
        // charging on the same tick.
        if (direction == 1)
        {
            if (!canFire)
            {
                time = (int)((long)time * coldSpend / chargeSpend);
                direction = -1;
            }
        }
        else if (direction == 0)
        {
            if (canFire)
            {
                direction = 1;
            }
        }
        if (direction == 1)
        {
            time += chargeRate;

            // A full charge launches one bullet. Its flight time is targetDist/5000, and it ends
            // on the orbit point with speed sqrt(gravity/radius) along the orbit's tangent.
            if (time >= chargeSpend)
            {
                fired = true;
                animPool[entityId].time = 10f;

                SailBullet sailBullet = default;
                sailBullet.maxt = (float)(targetDist / 5000.0);
                sailBullet.lBegin = localMuzzlePos;
                sailBullet.uEndVel = (Vector3)(VectorLF3.Cross(orbitPoint - starUPos, (VectorLF3)swarm.orbits[orbitId].up).normalized * System.Math.Sqrt((double)(swarm.dysonSphere.gravity / swarm.orbits[orbitId].radius)));
                sailBullet.uBegin = muzzleUPos;
                sailBullet.uEnd = orbitPoint;
                swarm.AddBullet(sailBullet, orbitId);
                // Removes one bullet's average share of accelerant. For example, 45 over 10
                // bullets removes 4, leaving 41 over 9. An empty stock clears any remainder.
                bulletInc -= bulletInc / bulletCount;
                bulletCount--;
                if (bulletCount == 0)
                {
                    bulletInc = 0;
                }
                // Increments to the shared consumption array are serialized with a lock on the
                // array itself.
                lock (consumeRegister)
                {
                    consumeRegister[this.bulletId]++;
                }
                // Cooldown starts at coldSpend, and the method returns at once, so this tick's
                // cooldown step is skipped.
                time = coldSpend;
                direction = -1;
                return result;
            }
        }
        else if (direction == -1)
        {
            time -= chargeRate;
            if (time <= 0)
            {
                time = 0;
                // When cooling ends, charging restarts at once if a shot is possible.
                direction = (canFire ? 1 : 0);
            }
        }
        else
        {
            time = 0;
        }
        return result;
    }

    /// <summary>
    /// Takes one bullet with its average accelerant share and returns bulletId. For example, 45
    /// points over 10 bullets gives inc 4 and leaves 41 over 9.
    /// </summary>
    public int TakeOneBulletUnsafe(out byte inc)
        {

            inc = (byte)((bulletInc >= 0) ? (bulletInc / bulletCount) : 0);
    
            bulletCount--;
            bulletInc -= (int)inc;
            return bulletId;
        }
}

/// <summary>
/// Holds the settings for a launcher: bullet item id, barrel pivot and muzzle heights, and charge
/// and cool lengths in frames.
/// </summary>
public class EjectorDesc: MonoBehaviour
{
    public int bulletProtoId;

    public float pivotY = 2.6f;

    public float muzzleY = 5f;

    public int chargeFrame = 60;

    public int coldFrame = 60;
}
