/*
 * Per-drone state with a per-tick flight routine for drones that launch from an eject point, fly
 * to a build or repair target, work there, and fly back. InternalUpdate switches on stage: 1 eases
 * the drone from ejectPos to initialVector, 2 checks the target and flies to targetPos, 3 spends
 * repair energy or waits, and 4 flies back to ejectPos. The return value tells the caller what
 * happened: -1 means the target is gone, 1 means the work is finished or the drone is home, and 0
 * means keep updating. InternalUpdate never moves a drone from stage 3 to stage 4 itself. The two
 * overloads share this logic and differ only in the energy store they draw from. Export and Import
 * write and read every field after a leading header int.
 */
using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Pooled drone record. ID mirrors id for the pool interface, and Reset zeroes every field. A reset
/// drone therefore has stage 0, which matches no branch, so InternalUpdate does nothing and returns
/// 0.
/// </summary>
public struct DroneComponent : IPoolElement
{
    public int id;
    public int craftId;
    public int owner;
    /// <summary>
    /// The values InternalUpdate uses are 1 (launch), 2 (outbound), 3 (at target) and 4 (return).
    /// Any other value leaves the drone untouched.
    /// </summary>
    public int stage;
    public int priority;

    /// <summary>
    /// Launch interpolation in [0,1]. Stages 2 and 4 reset it to 0 on each tick.
    /// </summary>
    public float progress;
    public int movement;
    /// <summary>
    /// The sign selects the target kind. A negative value indexes prebuildPool by its negation, a
    /// positive value indexes entityPool, and 0 means there is no object.
    /// </summary>
    public int targetObjectId;
    public Vector3 targetPos;
    public Vector3 initialVector;

    public const int NONE = 0;
    public const int CONSTRUCT = 1;
    public const int REPAIR = 2;

    public int ID { get => id; set => id = value; }

    public void Reset() {
        this = default;
    }

    /// <summary>
    /// Advances one drone by dt using the mecha's double energy. Each draw is subtracted from
    /// mechaEnergy and also from the mechaEnergyChange accumulator. energyRatio stays 1 unless a
    /// stage 3 repair runs short of energy. ejectPos is passed by ref, so stage 4 reads the
    /// caller's current value.
    /// </summary>
    public int InternalUpdate(
        ref CraftData craft,
        PlanetFactory factory,
        ref Vector3 ejectPos,
        float droneSpeed,
        float dt,
        ref double mechaEnergy,
        ref double mechaEnergyChange,
        double flyEnergyRate,
        double repairEnergyCost,
        out float energyRatio)
    {
        energyRatio = 1;
        // The position is saved before moving so that the new velocity can come from the real
        // displacement this tick.
        var oldPos = (Vector3)craft.pos;

        var prebuildPool = factory.prebuildPool;
        var entityPool = factory.entityPool;

        if (stage == 1) {
            // The launch rate is droneSpeed*0.35 clamped to 1..3. For example, droneSpeed 4 gives
            // rate 1.4, so launch ends after about 0.71 of accumulated dt.
            progress += dt * Mathf.Clamp(droneSpeed * 0.35f, 1, 3);
            if (progress >= 1) {
                progress = 1;
                stage = 2;
            }
            // Cubic ease-out: progress 0.5 gives t = 1-0.125 = 0.875. The drone leaves fast and
            // slows as it nears initialVector.
            float t = 1 - (1 - progress) * (1 - progress) * (1 - progress);

            craft.pos = (VectorLF3)Vector3.Lerp(ejectPos, initialVector, t);
            craft.rot = Quaternion.LookRotation(initialVector-ejectPos);
        }
        else if (stage == 2) {
            // check target, destroyed if non-existed
            if (targetObjectId < 0) {
                // The negated id must lie inside prebuildPool. An out-of-range id is asserted and
                // then treated like a missing target.
                if (-targetObjectId >= prebuildPool.Length) {
                    Assert.CannotBeReached($"targetPrebuild is {-targetObjectId} while length is {prebuildPool.Length}");
                    return -1;
                }
                // An empty prebuild slot or a destroyed prebuild ends the flight with -1 before
                // the drone moves.
                if (prebuildPool[-targetObjectId].id == 0) {
                    return -1;
                }
                if (prebuildPool[-targetObjectId].isDestroyed) {
                    return -1;
                }
            }
            else if (targetObjectId > 0) {
                // An entity target must still exist and still have combat stats. If either id is
                // 0, the method returns -1.
                if (entityPool[targetObjectId].id == 0) {
                    return -1;
                }
                if (entityPool[targetObjectId].combatStatId == 0) {
                    return -1;
                }
            }

            progress = 0;
            float dx = (float)craft.pos.x;
            float dy = (float)craft.pos.y;
            float dz = (float)craft.pos.z;
            var delta = new Vector3(targetPos.x - dx, targetPos.y - dy, targetPos.z - dz);
            // r0 and r1 are the distances of the drone and the target from the coordinate origin.
            // l is the straight-line distance between them.
            float r0 = (float)Math.Sqrt(dx*dx + dy*dy + dz*dz);
            float r1 = (float)Math.Sqrt(targetPos.x*targetPos.x + targetPos.y*targetPos.y + targetPos.z*targetPos.z);
            float l = (float)Math.Sqrt(delta.x*delta.x + delta.y*delta.y + delta.z*delta.z);
            // Within 0.5 the drone counts as arrived. It enters stage 3 without moving this tick.
            if (l < 0.5f) {
                stage = 3;
                return 0;
            } else {
                // With no energy the drone stays in place, but the arrival check above still runs
                // every tick.
                if (mechaEnergy > 0) {
                    float pathWithin = droneSpeed * dt;
                    double energyCost = pathWithin * flyEnergyRate;
                    mechaEnergyChange -= energyCost;
                    // When energy can't cover the whole step, distance is scaled by the affordable
                    // fraction. For example, a cost of 10 with 4 energy left moves 40% of
                    // droneSpeed*dt and spends exactly 4.
                    if (mechaEnergy < energyCost) {
                        float r = (float)(mechaEnergy / energyCost);
                        pathWithin *= r;
                        energyCost = mechaEnergy;
                    }
                    mechaEnergy -= energyCost;

                    // a is the share of the remaining chord covered this tick. It is capped at 1,
                    // so the drone never passes the target along the chord.
                    float a = pathWithin / l;
                    if (a > 1) a = 1;
                    var deltaNormalized = new Vector3(delta.x * a, delta.y * a, delta.z * a);
                    // Altitude is steered separately from the chord. r2 estimates the time to
                    // arrival and is floored at 0.0333 to bound the rate. dr closes the radius gap
                    // in proportion. For example, r0 100, r1 110, l 20, speed 10 and dt 0.5 give
                    // r2 2 and dr 2.5.
                    float r2 = l / droneSpeed;
                    if (r2 < 0.03333333f) r2 = 0.03333333f;
                    float dr = (r1 - r0) / r2 * dt;

                    craft.pos.x += deltaNormalized.x;
                    craft.pos.y += deltaNormalized.y;
                    craft.pos.z += deltaNormalized.z;
                    // Stepping along the chord and then rescaling to radius r0+dr keeps the path
                    // curving around the origin instead of cutting inside it.
                    craft.pos = craft.pos.normalized * (r0 + dr);
                    // Velocity and heading come from the actual displacement this tick, rescaled
                    // to droneSpeed.
                    craft.vel = ((Vector3)craft.pos - oldPos).normalized * droneSpeed;
                    craft.rot = Quaternion.LookRotation(craft.vel);
                }
            }
        }
        else if (stage == 3) {
            // A construction drone waits here and returns 0 every tick. This method takes no
            // further action for it.
            if (targetObjectId < 0) { // construct
                return 0;
            }
            else if (targetObjectId > 0) { // repair
                // Repair draws repairEnergyCost on each tick. On a shortfall, energyRatio becomes
                // the affordable fraction and all remaining energy is spent. For example, a cost
                // of 50 with 20 left gives a ratio of 0.4.
                double cost = repairEnergyCost;
                if (mechaEnergy < repairEnergyCost) {
                    energyRatio = (float)(mechaEnergy / cost);
                    cost = mechaEnergy;
                }
                mechaEnergy -= cost;
                mechaEnergyChange -= cost;
                // Rolls the drone about its forward axis by 5*energyRatio degrees per tick, so it
                // turns more slowly when short of energy.
                craft.rot = Quaternion.AngleAxis(-5 * energyRatio, Maths.Forward(craft.rot)) * craft.rot;
            }
            else {
                // Stage 3 with no target object (id 0) reports completion.
                return 1;
            }
        }
        else if (stage == 4) {
            progress = 0;
            // targetPos is overwritten with ejectPos on every tick, so the return leg always heads
            // for the current eject position.
            targetPos = ejectPos;
            float dx = (float)craft.pos.x;
            float dy = (float)craft.pos.y;
            float dz = (float)craft.pos.z;
            var delta = new Vector3(targetPos.x - dx, targetPos.y - dy, targetPos.z - dz);
            float r0 = (float)Math.Sqrt(dx*dx + dy*dy + dz*dz);
            float r1 = (float)Math.Sqrt(targetPos.x*targetPos.x + targetPos.y*targetPos.y + targetPos.z*targetPos.z);
            float l = (float)Math.Sqrt(delta.x*delta.x + delta.y*delta.y + delta.z*delta.z);
            // Back within 0.5 of ejectPos, the method returns 1 without moving.
            if (l < 0.5f) {
                return 1;
            } else {

                // Uses the same energy-limited chord-and-radius step as the outbound flight in
                // stage 2.
                if (mechaEnergy > 0) {
                    float pathWithin = droneSpeed * dt;
                    double energyCost = pathWithin * flyEnergyRate;
                    mechaEnergyChange -= energyCost;
                    if (mechaEnergy < energyCost) {
                        float r = (float)(mechaEnergy / energyCost);
                        pathWithin *= r;
                        energyCost = mechaEnergy;
                    }
                    mechaEnergy -= energyCost;

                    float a = pathWithin / l;
                    if (a > 1) a = 1;
                    var deltaNormalized = new Vector3(delta.x * a, delta.y * a, delta.z * a);
                    float r2 = l / droneSpeed;
                    if (r2 < 0.03333333f) r2 = 0.03333333f;
                    float dr = (r1 - r0) / r2 * dt;

                    craft.pos.x += deltaNormalized.x;
                    craft.pos.y += deltaNormalized.y;
                    craft.pos.z += deltaNormalized.z;
                    craft.pos = craft.pos.normalized * (r0 + dr);
                    craft.vel = ((Vector3)craft.pos - oldPos).normalized * droneSpeed;
                    craft.rot = Quaternion.LookRotation(craft.vel);
                }
            }
        }
        return 0;
    }

    /// <summary>
    /// Same stage logic as the overload above, but it pays from a whole-number energy store passed
    /// by ref and keeps no change accumulator. Costs are truncated when subtracted, so a cost of
    /// 2.7 removes 2.
    /// </summary>
    public int InternalUpdate(
        ref CraftData craft,
        PlanetFactory factory,
        Vector3 ejectPos,
        float droneSpeed,
        float dt,
        ref long energy,
        double flyEnergyRate,
        double repairEnergyCost,
        out float energyRatio)
    {
        energyRatio = 1;
        var oldPos = (Vector3)craft.pos;

        var prebuildPool = factory.prebuildPool;
        var entityPool = factory.entityPool;

        if (stage == 1) {
            progress += dt * Mathf.Clamp(droneSpeed * 0.35f, 1, 3);
            if (progress >= 1) {
                progress = 1;
                stage = 2;
            }
            float t = 1 - (1 - progress) * (1 - progress) * (1 - progress);

            craft.pos = (VectorLF3)Vector3.Lerp(ejectPos, initialVector, t);
            craft.rot = Quaternion.LookRotation(initialVector-ejectPos);
        }
        else if (stage == 2) {
            // check target, destroyed if non-existed
            if (targetObjectId < 0) {
                if (-targetObjectId >= prebuildPool.Length) {
                    Assert.CannotBeReached($"targetPrebuild is {-targetObjectId} while length is {prebuildPool.Length}");
                    return -1;
                }
                if (prebuildPool[-targetObjectId].id == 0) {
                    return -1;
                }
                if (prebuildPool[-targetObjectId].isDestroyed) {
                    return -1;
                }
            }
            else if (targetObjectId > 0) {
                if (entityPool[targetObjectId].id == 0) {
                    return -1;
                }
                if (entityPool[targetObjectId].combatStatId == 0) {
                    return -1;
                }
            }

            progress = 0;
            float dx = (float)craft.pos.x;
            float dy = (float)craft.pos.y;
            float dz = (float)craft.pos.z;
            var delta = new Vector3(targetPos.x - dx, targetPos.y - dy, targetPos.z - dz);
            float r0 = (float)Math.Sqrt(dx*dx + dy*dy + dz*dz);
            float r1 = (float)Math.Sqrt(targetPos.x*targetPos.x + targetPos.y*targetPos.y + targetPos.z*targetPos.z);
            float l = (float)Math.Sqrt(delta.x*delta.x + delta.y*delta.y + delta.z*delta.z);
            if (l < 0.5f) {
                stage = 3;
                return 0;
            } else {
                if (energy > 0) {
                    float pathWithin = droneSpeed * dt;
                    double energyCost = pathWithin * flyEnergyRate;
                    if (energy < energyCost) {
                        // energy/energyCost divides a long by a double, so the fraction isn't
                        // truncated. For example, 3 energy against a cost of 7.5 moves 40% of the
                        // step.
                        float r = (float)(energy / energyCost);
                        pathWithin *= r;
                        energyCost = energy;
                    }
                    energy -= (long)energyCost;

                    float a = pathWithin / l;
                    if (a > 1) a = 1;
                    var deltaNormalized = new Vector3(delta.x * a, delta.y * a, delta.z * a);
                    float r2 = l / droneSpeed;
                    if (r2 < 0.03333333f) r2 = 0.03333333f;
                    float dr = (r1 - r0) / r2 * dt;

                    craft.pos.x += deltaNormalized.x;
                    craft.pos.y += deltaNormalized.y;
                    craft.pos.z += deltaNormalized.z;
                    craft.pos = craft.pos.normalized * (r0 + dr);
                    craft.vel = ((Vector3)craft.pos - oldPos).normalized * droneSpeed;
                    craft.rot = Quaternion.LookRotation(craft.vel);
                }
            }
        }
        else if (stage == 3) {
            if (targetObjectId < 0) { // construct
                return 0;
            }
            else if (targetObjectId > 0) { // repair
                float cost = (float)repairEnergyCost;
                if (energy < repairEnergyCost) {
                    // The shortfall ratio is computed in float. For example, 20 energy against a
                    // cost of 50 gives 0.4, and then the remaining 20 is spent.
                    energyRatio = (float)energy / cost;
                    cost = (float)energy;
                }
                energy -= (long)cost;
                craft.rot = Quaternion.AngleAxis(-5 * energyRatio, Maths.Forward(craft.rot)) * craft.rot;
            }
            else {
                return 1;
            }
        }
        else if (stage == 4) {
            progress = 0;
            targetPos = (Vector3)ejectPos;
            float dx = (float)craft.pos.x;
            float dy = (float)craft.pos.y;
            float dz = (float)craft.pos.z;
            var delta = new Vector3(targetPos.x - dx, targetPos.y - dy, targetPos.z - dz);
            float r0 = (float)Math.Sqrt(dx*dx + dy*dy + dz*dz);
            float r1 = (float)Math.Sqrt(targetPos.x*targetPos.x + targetPos.y*targetPos.y + targetPos.z*targetPos.z);
            float l = (float)Math.Sqrt(delta.x*delta.x + delta.y*delta.y + delta.z*delta.z);
            if (l < 0.5f) {
                return 1;
            } else {
                if (energy > 0) {
                    float pathWithin = droneSpeed * dt;
                    double energyCost = pathWithin * flyEnergyRate;
                    if (energy < energyCost) {
                        float r = (float)(energy / energyCost);
                        pathWithin *= r;
                        energyCost = energy;
                    }
                    energy -= (long)energyCost;

                    float a = pathWithin / l;
                    if (a > 1) a = 1;
                    var deltaNormalized = new Vector3(delta.x * a, delta.y * a, delta.z * a);
                    float r2 = l / droneSpeed;
                    if (r2 < 0.03333333f) r2 = 0.03333333f;
                    float dr = (r1 - r0) / r2 * dt;

                    craft.pos.x += deltaNormalized.x;
                    craft.pos.y += deltaNormalized.y;
                    craft.pos.z += deltaNormalized.z;
                    craft.pos = craft.pos.normalized * (r0 + dr);
                    craft.vel = ((Vector3)craft.pos - oldPos).normalized * droneSpeed;
                    craft.rot = Quaternion.LookRotation(craft.vel);
                }
            }
        }
        return 0;
    }

    /// <summary>
    /// Writes a 0 header and then every field in declaration order, with each vector as three
    /// floats. Import reads the same order and ignores the header value.
    /// </summary>
    public void Export(BinaryWriter w)
        {
            w.Write(0);
            w.Write(id);
            w.Write(craftId);
            w.Write(owner);
            w.Write(stage);
            w.Write(priority);
            w.Write(progress);
            w.Write(movement);
            w.Write(targetObjectId);
            w.Write(targetPos.x);
            w.Write(targetPos.y);
            w.Write(targetPos.z);
            w.Write(initialVector.x);
            w.Write(initialVector.y);
            w.Write(initialVector.z);
        }

        public void Import(BinaryReader r)
        {
            r.ReadInt32();
            id=r.ReadInt32();
            craftId = r.ReadInt32();
            owner = r.ReadInt32();
            stage = r.ReadInt32();
            priority = r.ReadInt32();
            progress = r.ReadSingle();
            movement = r.ReadInt32();
            targetObjectId = r.ReadInt32();
            targetPos.x = r.ReadSingle();
            targetPos.y = r.ReadSingle();
            targetPos.z = r.ReadSingle();
            initialVector.x = r.ReadSingle();
            initialVector.y = r.ReadSingle();
            initialVector.z = r.ReadSingle();
        }

}

public class DroneDesc : MonoBehaviour
{
}
