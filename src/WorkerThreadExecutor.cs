/*
 * Runs one worker's share of a parallel simulation tick. The caller fills each part's public input
 * fields, then threadMissionOrders selects which parts ComputerThread runs. Every worker holds the
 * same thread count and its own index. Each part uses these either to slice a shared index range
 * with CalculateMissionIndex or to pass them to the subsystems' own parallel tick methods. Each
 * finished part sets its AutoResetEvent, and after the mask is cleared allMissionCompleteEvent is
 * set last. Exceptions are caught and recorded in errorMessage and hasErrorMessage, and the
 * PartFree methods drop the per-tick references.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Runtime.CompilerServices;
using UnityEngine;

public class WorkerThreadExecutor
    {
        /// <summary>
        /// This is the number of workers sharing each part. Every worker must hold the same value,
        /// or the slices they compute overlap or leave gaps.
        /// </summary>
        public int usedThreadCnt;
        /// <summary>
        /// This worker's zero-based position among usedThreadCnt workers. It chooses which slice,
        /// factory or bucket this worker handles.
        /// </summary>
        public int curThreadIdx;
        /// <summary>
        /// Only the most recent error is kept, because every catch overwrites it. Earlier failures
        /// in the same tick are lost unless they are read in between.
        /// </summary>
        public string errorMessage = "";
        /// <summary>
        /// Bit mask of the parts to run: 16 before-power, 32 power, 8 assembler, 64 lab output, 4
        /// transport, 2 inserter, 512 cargo paths, 128 present cargo paths, 1 trash, 256 rocket.
        /// </summary>
        public uint threadMissionOrders;
        /// <summary>
        /// Each completion event starts signaled and is set again after its part finishes. As an
        /// AutoResetEvent it releases one waiter and then resets itself.
        /// </summary>
        public AutoResetEvent beforePowerCompleteEvent;
        public AutoResetEvent powerSystemCompleteEvent;
        public AutoResetEvent inserterCompleteEvent;
        public AutoResetEvent stationCompleteEvent;
        public AutoResetEvent assemblerCompleteEvent;
        public AutoResetEvent labOutput2NextCompleteEvent;
        public AutoResetEvent cargoPathsCompleteEvent;
        public AutoResetEvent presentCargoPathsCompleteEvent;
        public AutoResetEvent trashCompleteEvent;
        public AutoResetEvent rocketCompleteEvent;
        public AutoResetEvent allMissionCompleteEvent;
        /// <summary>
        /// Delegate to ComputerThread, created once in the constructor and reused for every
        /// dispatch instead of being built per call.
        /// </summary>
        public WaitCallback computerThreadCallBack;

        /// <summary>
        /// Set together with errorMessage by every catch. Only the constructor sets it back to
        /// false.
        /// </summary>
        public bool hasErrorMessage;
        public WorkerThreadExecutor(int _usedThreadCnt, int _curThreadIdx)
        {
            usedThreadCnt = _usedThreadCnt;
            curThreadIdx = _curThreadIdx;
            threadMissionOrders = 0U;
            // Starting signaled lets a wait made before the first dispatch return at once.
            beforePowerCompleteEvent = new AutoResetEvent(true);
            powerSystemCompleteEvent = new AutoResetEvent(true);
            inserterCompleteEvent = new AutoResetEvent(true);
            stationCompleteEvent = new AutoResetEvent(true);
            assemblerCompleteEvent = new AutoResetEvent(true);
            labOutput2NextCompleteEvent = new AutoResetEvent(true);
            cargoPathsCompleteEvent = new AutoResetEvent(true);
            presentCargoPathsCompleteEvent = new AutoResetEvent(true);
            trashCompleteEvent = new AutoResetEvent(true);
            rocketCompleteEvent = new AutoResetEvent(true);
            allMissionCompleteEvent = new AutoResetEvent(true);
            computerThreadCallBack = new WaitCallback(ComputerThread);
            errorMessage = "";
            hasErrorMessage = false;
        }

        public void ResetUsedThreadCnt(int _usedThreadCnt)
        {
            // Refuses the change while a mask is pending or running. The parts read usedThreadCnt
            // during execution, and changing it here would shift this worker's slices but not the
            // others'.
            if (threadMissionOrders != 0)
            {
                return;
            }
            usedThreadCnt = _usedThreadCnt;
        }

        /// <summary>
        /// Runs the selected parts in this fixed order, which differs from bit order. An exception
        /// that escapes a part skips every later part and its event. Even then the mask is cleared
        /// and allMissionCompleteEvent is still set.
        /// </summary>
        public void ComputerThread(object state = null)
        {
            try
            {
                if ((threadMissionOrders & 16U) > 0U)
                {
                    BeforePowerPartExecute();
                    beforePowerCompleteEvent.Set();
                }
                if ((threadMissionOrders & 32U) > 0U)
                {
                    PowerSystemPartExecute();
                    powerSystemCompleteEvent.Set();
                }
                if ((threadMissionOrders & 8U) > 0U)
                {
                    AssemblerPartExecute();
                    assemblerCompleteEvent.Set();
                }
                if ((threadMissionOrders & 64U) > 0U)
                {
                    LabOutput2NextPartExecute();
                    labOutput2NextCompleteEvent.Set();
                }
                if ((threadMissionOrders & 4U) > 0U)
                {
                    TransportPartExecute();
                    // Bit 4 runs the transport part but signals stationCompleteEvent.
                    stationCompleteEvent.Set();
                }
                if ((threadMissionOrders & 2U) > 0U)
                {
                    InserterPartExecute();
                    inserterCompleteEvent.Set();
                }
                if ((threadMissionOrders & 512U) > 0U)
                {
                    CargoPathsPartExecute();
                    cargoPathsCompleteEvent.Set();
                }
                if ((threadMissionOrders & 128U) > 0U)
                {
                    PresentCargoPathsPartExecute();
                    presentCargoPathsCompleteEvent.Set();
                }
                if ((threadMissionOrders & 1U) > 0U)
                {
                    TrashPartExecute();
                    trashCompleteEvent.Set();
                }
                if ((threadMissionOrders & 256U) > 0U)
                {
                    RocketPartExecute();
                    rocketCompleteEvent.Set();
                }
            }
            catch (Exception ex)
            {
                errorMessage = "Thread Error Exception!!! Thread idx:" + curThreadIdx + " Compute Function error:" + ex;
                hasErrorMessage = true;
            }
            // Cleared before the final signal, so that ResetUsedThreadCnt accepts a new count once
            // a waiter sees completion.
            threadMissionOrders = 0U;
            allMissionCompleteEvent.Set();

        }

        /// <summary>
        /// Clears the factory and sphere references of the listed parts only. Trash and the test
        /// physics arrays have their own Free methods, which this does not call.
        /// </summary>
        public void Free()
        {
            BeforePowerPartFree();
            PowerSystemPartFree();
            AssemblerPartFree();
            LabOutput2NextPartFree();
            TransportPartFree();
            InserterPartFree();
            CargoPathsPartFree();
            PresentCargoPathsPartFree();
            RocketPartFree();
        }

        /// <summary>
        /// Splits totalMissionCnt items into chunks of ceil(total/threads) items, raised to at
        /// least _minimumMissionCnt. Thread k gets the k-th chunk as a half-open range shifted by
        /// _missionStartIdx. It returns false for non-positive counts, an index outside [0,
        /// threads), or a thread past the last chunk.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool CalculateMissionIndex(int _missionStartIdx, int _totalMissionCnt, int _usedThreadCnt, int _curThreadIdx,
            int _minimumMissionCnt, out int _start, out int _end)
        {
            _start = 0;
            _end = 0;
            if (_totalMissionCnt <= 0 || _usedThreadCnt <= 0 || _curThreadIdx < 0 || _curThreadIdx >= _usedThreadCnt || _minimumMissionCnt <= 0)
            {
                return false;
            }
            // This is ceiling division: 1000 items over 4 threads give 999/4+1 = 250 items per
            // chunk.
            int num = (_totalMissionCnt - 1) / _usedThreadCnt + 1;
            num = ((num > _minimumMissionCnt) ? num : _minimumMissionCnt);
            // Counts the chunks actually needed. With 100 items, 8 threads and a minimum of 64,
            // the chunk size is 64 and only 2 chunks exist, so threads 2 to 7 return false.
            int num2 = (_totalMissionCnt - 1) / num + 1;
            if (_curThreadIdx >= num2)
            {
                return false;
            }
            int num3 = num * _curThreadIdx;
            int num4 = num;
            // Trims the last chunk. In the 100-item case thread 1 starts at 64, and its 64 items
            // are cut to 36, ending at 100.
            if (num3 + num4 > _totalMissionCnt)
            {
                num4 = _totalMissionCnt - num3;
            }
            _start = num3 + _missionStartIdx;
            _end = num3 + num4 + _missionStartIdx;
            return true;
        }

        /// <summary>
        /// Same split as the overload above, without an offset, so ranges start at zero.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool CalculateMissionIndex(int _totalMissionCnt, int _usedThreadCnt, int _curThreadIdx,
            int _minimumMissionCnt, out int _start, out int _end)
        {
            _start = 0;
            _end = 0;
            if (_totalMissionCnt <= 0 || _usedThreadCnt <= 0 || _curThreadIdx < 0 || _curThreadIdx >= _usedThreadCnt || _minimumMissionCnt <= 0)
            {
                return false;
            }
            int num = (_totalMissionCnt - 1) / _usedThreadCnt + 1;
            num = ((num > _minimumMissionCnt) ? num : _minimumMissionCnt);
            int num2 = (_totalMissionCnt - 1) / num + 1;
            if (_curThreadIdx >= num2)
            {
                return false;
            }
            int num3 = num * _curThreadIdx;
            int num4 = num;
            if (num3 + num4 > _totalMissionCnt)
            {
                num4 = _totalMissionCnt - num3;
            }
            _start = num3;
            _end = num3 + num4;
            return true;
        }

        /// <summary>
        /// Inputs for the assembler part. The local planet decides which factory counts as active,
        /// and only the first assemblerFactoryCnt entries are ticked.
        /// </summary>
        public PlanetData assemblerLocalPlanet;
        public PlanetFactory[] assemblerFactories;
        public int assemblerFactoryCnt;
        public long assemblerTime;
        /// <summary>
        /// Drops the references so factories are not held between ticks; the count and time fields
        /// are left as they are.
        /// </summary>
        public void AssemblerPartFree()
        {
            assemblerLocalPlanet = null;
            assemblerFactories = null;
        }

        /// <summary>
        /// Every worker walks all factories and passes its thread count and index on to the factory
        /// system's tick methods. The final 4 is passed unchanged.
        /// </summary>
        public void AssemblerPartExecute()
        {
            if (assemblerFactories == null)
            {
                return;
            }
            for (int i = 0; i < assemblerFactoryCnt; i++)
            {
                // isActive is true only for the factory whose planet is the local planet.
                bool isActive = this.assemblerLocalPlanet == this.assemblerFactories[i].planet;
                // The two ticks have separate try blocks, so a failing assembler tick still lets
                // the lab produce tick run, and later factories run either way.
                try
                {
                    if (this.assemblerFactories[i].factorySystem != null)
                    {
                        this.assemblerFactories[i].factorySystem.GameTick(this.assemblerTime, isActive, this.usedThreadCnt, this.curThreadIdx, 4);
                    }
                }
                catch (Exception ex)
                {
                    this.errorMessage = "Thread Error Exception!!! Thread idx:" + this.curThreadIdx + " Assembler Factory idx:" + i + " Assembler gametick " + ex.ToString();
                    this.hasErrorMessage = true;
                }
                try
                {
                    if (this.assemblerFactories[i].factorySystem != null)
                    {
                        this.assemblerFactories[i].factorySystem.GameTickLabProduceMode(this.assemblerTime, isActive, this.usedThreadCnt, this.curThreadIdx, 4);
                    }
                }
                catch (Exception ex2)
                {
                    this.errorMessage = "Thread Error Exception!!! Thread idx:" + this.curThreadIdx + " Lab Produce Factory idx:" + i + " lab produce gametick " + ex2.ToString();
                    this.hasErrorMessage = true;
                }
            }
        }

        public PlanetData beforePowerLocalPlanet;
        public PlanetFactory[] beforePowerFactories;
        public int beforePowerFactoryCnt;
        public long beforePowerTime;
        public void BeforePowerPartFree()
        {
            beforePowerLocalPlanet = null;
            beforePowerFactories = null;
        }

        /// <summary>
        /// Each factory's factory system, cargo traffic, transport and defense system get their
        /// before-power tick in that order. Each call has its own try, so one failing subsystem
        /// does not stop the rest, and null subsystems are skipped.
        /// </summary>
        public void BeforePowerPartExecute()
        {
            if (beforePowerFactories == null)
            {
                return;
            }
            for (int i = 0; i < beforePowerFactoryCnt; i++)
            {
                bool isActive = (beforePowerLocalPlanet == beforePowerFactories[i].planet);
                try
                {
                    if (beforePowerFactories[i].factorySystem != null)
                    {
                        beforePowerFactories[i].factorySystem.ParallelGameTickBeforePower(beforePowerTime, isActive, usedThreadCnt, curThreadIdx, 4);
                    }
                }
                catch (Exception ex)
                {
                    errorMessage = "Thread Error Exception!!! Thread idx:" + curThreadIdx + " Before Power Factory idx:" + i + " factorySystem gametick " + ex;
                    hasErrorMessage = true;
                }
                try
                {
                    if (beforePowerFactories[i].cargoTraffic != null)
                    {
                        beforePowerFactories[i].cargoTraffic.ParallelGameTickBeforePower(beforePowerTime, isActive, usedThreadCnt, curThreadIdx, 4);
                    }
                }
                catch (Exception ex2)
                {
                    errorMessage = "Thread Error Exception!!! Thread idx:" + curThreadIdx + " Before Power Factory idx:" + i + " cargoTraffic gametick " + ex2;
                    hasErrorMessage = true;
                }
                try
                {
                    if (beforePowerFactories[i].transport != null)
                    {
                        beforePowerFactories[i].transport.ParallelGameTickBeforePower(beforePowerTime, isActive, usedThreadCnt, curThreadIdx, 2);
                    }
                }
                catch (Exception ex3)
                {
                    errorMessage = "Thread Error Exception!!! Thread idx:" + curThreadIdx + " Before Power Factory idx:" + i + " transport gametick " + ex3;
                    hasErrorMessage = true;
                }
                try
                {
                    if (beforePowerFactories[i].defenseSystem != null)
                    {
                        beforePowerFactories[i].defenseSystem.ParallelGameTickBeforePower(beforePowerTime, isActive, usedThreadCnt, curThreadIdx, 2);
                    }
                }
                catch (Exception ex4)
                {
                    errorMessage = "Thread Error Exception!!! Thread idx:" + curThreadIdx + " Before Power Factory idx:" + i + " defenseSystem gametick " + ex4;
                    hasErrorMessage = true;
                }
            }
        }

        public PlanetData cargoPathsLocalPlanet;
        public PlanetFactory[] cargoPathsFactories;
        public int cargoPathsFactoryCnt;
        public long cargoPathsTime;
        public void CargoPathsPartFree()
        {
            cargoPathsLocalPlanet = null;
            cargoPathsFactories = null;
        }

        /// <summary>
        /// Each factory's cargo traffic runs its path tick with this worker's thread count and
        /// index. No time or local planet is passed, so the active flag computed here does not
        /// affect the call.
        /// </summary>
        public void CargoPathsPartExecute()
        {
            if (cargoPathsFactories == null)
            {
                return;
            }
            for (int i = 0; i < cargoPathsFactoryCnt; i++)
            {
                bool actived = (cargoPathsLocalPlanet == cargoPathsFactories[i].planet);
                try
                {
                    if (cargoPathsFactories[i].cargoTraffic != null)
                    {
                        cargoPathsFactories[i].cargoTraffic.CargoPathsGameTickAsync(usedThreadCnt, curThreadIdx, 32);
                    }
                }
                catch (Exception ex2)
                {
                    errorMessage = "Thread Error Exception!!! Thread idx:" + curThreadIdx + " Cargo Paths Update Factory idx:" + i + " CargoPaths Update gametick " + ex2;
                    hasErrorMessage = true;
                }
            }
        }

        public PlanetData inserterLocalPlanet;
        public PlanetFactory[] inserterFactories;
        public int inserterFactoryCnt;
        public long inserterTime;
        public void InserterPartFree()
        {
            inserterLocalPlanet = null;
            inserterFactories = null;
        }

        // 将inserter分配到WorkerThread的方法
        public void InserterPartExecute()
        {
            if (inserterFactories == null)
            {
                return;
            }
            int inserterTotalCnt = 0;
            // Total across factories. For example, cursors 100, 50 and 200 give 350; with 4
            // workers the chunk is 349/4+1 = 88, so worker 1 gets the global range 88 to 176.
            for (int i = 0; i < inserterFactoryCnt; i++)
            {
                inserterTotalCnt += inserterFactories[i].factorySystem.inserterCursor;
            }
            int minMissionCnt = 64;
            int threadIdxStart;
            int threadIdxEnd;
            bool inserterMissionCalculated = CalculateMissionIndex(inserterTotalCnt, usedThreadCnt, curThreadIdx, minMissionCnt, out threadIdxStart, out threadIdxEnd);
            if (!inserterMissionCalculated)
            {
                return;
            }
            int factoryStartIdx = 0;
            int inserterIdxStart = 0;
            // Finds the first factory whose cumulative end passes the range start, and
            // inserterIdxStart becomes that factory's global offset. For worker 1 above, factory 0
            // ends at 100 > 88, so the scan stops at factory 0 with offset 0.
            for (int i = 0; i < inserterFactoryCnt; i++)
            {
                int sumInserterCnt = inserterIdxStart + inserterFactories[i].factorySystem.inserterCursor;
                if (sumInserterCnt <= threadIdxStart)
                {
                    inserterIdxStart = sumInserterCnt;
                    continue;
                }
                factoryStartIdx = i;
                break;
            }
            for (int i = factoryStartIdx; i < inserterFactoryCnt; i++)
            {
                bool isActiveFactory = (inserterLocalPlanet == inserterFactories[i].planet);
                // Subtracting the factory's global offset converts the global range into this
                // factory's local indices.
                int missionStart = threadIdxStart - inserterIdxStart;
                int missionEnd = threadIdxEnd - inserterIdxStart;
                // If more work remains than this factory has left after missionStart, the factory
                // is ticked up to its cursor and the start moves to the next factory's offset. In
                // the example, 88 > 100-88, so factory 0 runs 88 to 100, factory 1 runs 0 to 50,
                // and factory 2 gets 0 to 26, 88 in total.
                if (threadIdxEnd - threadIdxStart > inserterFactories[i].factorySystem.inserterCursor - missionStart)
                {
                    try
                    {  //将这个星球系统的插入器总数高位之间的插入器进行GameTick
                        inserterFactories[i].factorySystem.GameTickInserters(inserterTime, isActiveFactory, missionStart, inserterFactories[i].factorySystem.inserterCursor);
                        inserterIdxStart += inserterFactories[i].factorySystem.inserterCursor;
                        threadIdxStart = inserterIdxStart;
                        continue;
                    }
                    catch (Exception ex)
                    {
                        errorMessage = "Thread Error Exception!!! Thread idx:" + curThreadIdx + " Inserter Factory idx:" + i + " Inserter first gametick total cursor: " + inserterFactories[i].factorySystem.inserterCursor + "  Start & End: " + missionStart + "/" + inserterFactories[i].factorySystem.inserterCursor + "  " + ex;
                        hasErrorMessage = true;
                        continue;
                    }
                }
                try
                {
                    inserterFactories[i].factorySystem.GameTickInserters(inserterTime, isActiveFactory, missionStart, missionEnd); //将剩余数量的插入器调度完
                }
                catch (Exception ex2)
                {
                    errorMessage = "Thread Error Exception!!! Thread idx:" + curThreadIdx + " Inserter Factory idx:" + i + " Inserter second gametick total cursor: " + inserterFactories[i].factorySystem.inserterCursor + "  Start & End: " + missionStart + "/" + missionEnd + "  " + ex2;
                    hasErrorMessage = true;
                }
                // The range is used up here, so no later factory is touched.
                break;
            }
        }

        public PlanetData labOutput2NextLocalPlanet;
        public PlanetFactory[] labOutput2NextFactories;
        public int labOutput2NextFactoryCnt;
        public long labOutput2NextTime;
        public void LabOutput2NextPartFree()
        {
            labOutput2NextLocalPlanet = null;
            labOutput2NextFactories = null;
        }

        /// <summary>
        /// Each factory system forwards lab outputs with this worker's thread count and index. The
        /// final 30 is passed unchanged.
        /// </summary>
        public void LabOutput2NextPartExecute()
        {
            if (labOutput2NextFactories == null)
            {
                return;
            }
            for (int i = 0; i < labOutput2NextFactoryCnt; i++)
            {
                bool isActive = labOutput2NextLocalPlanet == labOutput2NextFactories[i].planet;
                try
                {
                    if (labOutput2NextFactories[i].factorySystem != null)
                    {
                        labOutput2NextFactories[i].factorySystem.GameTickLabOutputToNext(labOutput2NextTime, isActive, usedThreadCnt, curThreadIdx, 30);
                    }
                }
                catch (Exception ex5)
                {
                    errorMessage = "Thread Error Exception!!! Thread idx:" + curThreadIdx + " LabOutput2Next Factory idx:" + i + " LabOutput2Next gametick " + ex5;
                    hasErrorMessage = true;
                }
            }
        }

        public PlanetData powerSystemLocalPlanet;
        /// <summary>
        /// List order defines phase ownership in PowerSystemPartExecute, so every worker must see
        /// the same list.
        /// </summary>
        public List<PlanetFactory> powerSystemFactories;
        public int powerSystemFactoryCnt;
        public long powerSystemTime;
        public void PowerSystemPartFree()
        {
            powerSystemLocalPlanet = null;
            powerSystemFactories = null;
        }

        /// <summary>
        /// Balances whole power systems across workers by weight. Phase 1 gives worker k factory k.
        /// Phase 2 deals the remaining factories to workers from the highest index downward, each
        /// worker's bucket starting with the weight of its phase 1 factory. Every worker replays
        /// the same deal from the shared weights, so all agree on each factory's owner without
        /// communicating, and each ticks only its own factories.
        /// </summary>
        public void PowerSystemPartExecute()
        {
            if (powerSystemFactories == null)
            {
                return;
            }
            int totalPowerSystemWeight = 0;
            int maxPowerSystemWeight = 0;
            for (int i = 0; i < powerSystemFactoryCnt; i++)
            {
                if (powerSystemFactories[i].powerSystem != null)
                {
                    int currPowerSystemTicks = powerSystemFactories[i].powerSystem.GetPowerSystemWeight();
                    totalPowerSystemWeight += currPowerSystemTicks;
                    maxPowerSystemWeight = Math.Max(maxPowerSystemWeight, currPowerSystemTicks);
                }
            }
            // The bucket cap is the larger of the even share plus one and the heaviest single
            // system. Weights 10, 5, 8, 4, 3, 6 over 3 workers give max(36/3+1, 10) = 13.
            maxPowerSystemWeight = Math.Max((int)(totalPowerSystemWeight / usedThreadCnt) + 1, maxPowerSystemWeight);
            //Phase 1
            if (curThreadIdx < powerSystemFactoryCnt)
            {
                try
                {
                    if (powerSystemFactories[curThreadIdx].powerSystem != null)
                    {
                        int currPowerSystemTicks = powerSystemFactories[curThreadIdx].powerSystem.GetPowerSystemWeight();
                        bool isActive = (powerSystemLocalPlanet == powerSystemFactories[curThreadIdx].planet);
                        powerSystemFactories[curThreadIdx].powerSystem.GameTick(powerSystemTime, isActive, true);
                    }
                }
                catch (Exception ex2)
                {
                    errorMessage = "Thread Error Exception!!! Thread idx:" + curThreadIdx + " Power System Factory idx: Positive Loop " + ex2;
                    hasErrorMessage = true;
                }
            }

            //Phase 2
            if (usedThreadCnt >= powerSystemFactoryCnt)
            {
                return;
            }
            int taskEquallyDivideIdx = usedThreadCnt - 1;
            // Phase 2 reads powerSystem without a null check on every factory from index
            // usedThreadCnt-1 onward, so it requires those to be non-null.
            int taskWeightRecord = powerSystemFactories[taskEquallyDivideIdx].powerSystem.GetPowerSystemWeight();
            for (int i = usedThreadCnt; i < powerSystemFactoryCnt; i++)
            {
                // The bucket index only decreases, so a worker above it can receive no further
                // factories.
                if (curThreadIdx > taskEquallyDivideIdx)
                {
                    break;
                }
                int currTaskWeight = powerSystemFactories[i].powerSystem.GetPowerSystemWeight();
                // The cap is tested before adding, so a bucket can go over it by one factory. In
                // the example, worker 2 starts at 8 and takes 4 and 3 to reach 15. At the next
                // factory 15 > 13, so the bucket moves to worker 1, restarts at 5 and takes 6, for
                // 11.
                if (taskWeightRecord > maxPowerSystemWeight)
                {
                    taskEquallyDivideIdx--;
                    taskWeightRecord = powerSystemFactories[taskEquallyDivideIdx].powerSystem.GetPowerSystemWeight();
                }
                taskWeightRecord += currTaskWeight;
                // Only the owner ticks the factory; the other workers just advance the same
                // bookkeeping.
                if (taskEquallyDivideIdx == curThreadIdx)
                {
                    try
                    {
                        if (powerSystemFactories[i].powerSystem != null)
                        {
                            bool isActive = (powerSystemLocalPlanet == powerSystemFactories[i].planet);
                            powerSystemFactories[i].powerSystem.GameTick(powerSystemTime, isActive, true);
                        }
                    }
                    catch (Exception ex3)
                    {
                        errorMessage = "Thread Error Exception!!! Thread idx:" + curThreadIdx + " Power System Factory idx:" + i + " Reverse Loop " + ex3;
                        hasErrorMessage = true;
                    }
                }
            }
        }

        public PlanetData presentCargoPathsLocalPlanet;
        public PlanetFactory[] presentCargoPathsFactories;
        public int presentCargoPathsFactoryCnt;
        public long presentCargoPathsTime;
        public void PresentCargoPathsPartFree()
        {
            presentCargoPathsLocalPlanet = null;
            presentCargoPathsFactories = null;
        }

        /// <summary>
        /// Each factory's cargo traffic presents its paths with the active flag for the local
        /// planet, this worker's thread count and index, and a final 1.
        /// </summary>
        public void PresentCargoPathsPartExecute()
        {
            if (presentCargoPathsFactories == null)
            {
                return;
            }
            for (int i = 0; i < presentCargoPathsFactoryCnt; i++)
            {
                bool isAct = presentCargoPathsLocalPlanet == presentCargoPathsFactories[i].planet;
                try
                {
                    if (presentCargoPathsFactories[i].cargoTraffic != null)
                    {
                        presentCargoPathsFactories[i].cargoTraffic.PresentCargoPathsAsync(isAct, usedThreadCnt, curThreadIdx, 1);
                    }
                }
                catch (Exception ex6)
                {
                    errorMessage = "Thread Error Exception!!! Thread idx:" + curThreadIdx + " Present Cargo Paths Factory idx:" + i + " PresentCargoPaths gametick " + ex6;
                    hasErrorMessage = true;
                }
            }
        }

        public DysonSphere[] rocketDysonSpheres;
        public int rocketDysonSpheresLength;
        public void RocketPartFree()
        {
            rocketDysonSpheres = null;
            // Zeroing the length means a new array assigned later also needs its length set, or
            // nothing is ticked.
            rocketDysonSpheresLength = 0;
        }

        /// <summary>
        /// Each non-null sphere runs its rocket tick with this worker's thread count and index.
        /// Entries at or beyond rocketDysonSpheresLength are ignored.
        /// </summary>
        public void RocketPartExecute()
        {
            if (rocketDysonSpheres == null)
            {
                return;
            }
            for (int i = 0; i < rocketDysonSpheresLength; i++)
            {
                try
                {
                    if (rocketDysonSpheres[i] != null)
                    {
                        rocketDysonSpheres[i].RocketGameTick(usedThreadCnt, curThreadIdx, 24);
                    }
                }
                catch (Exception ex)
                {
                    errorMessage = "Thread Error Exception!!! Thread idx:" + curThreadIdx + " Rocket idx:" + i + " Rocket gametick " + ex;
                    hasErrorMessage = true;
                }
            }
        }

        /// <summary>
        /// Each worker updates a disjoint slice of this shared array, so no element is written by
        /// two workers.
        /// </summary>
        public MultithreadTestPhysicsObject[] firstTestPhyObjs;
        public float firstTestDt;
        public const int MIN_FIRST_PHYOBJ_MISSION_COUNT = 500;
        public void FirstTestPhyObjsFree()
        {
            firstTestPhyObjs = null;
        }

        // 将TestPhysicsObjs分配到WorkerThread的方法
        public void FirstTestPhyObjsExecute()
        {
            if (firstTestPhyObjs == null)
            {
                return;
            }
            int threadIdxStart;
            int threadIdxEnd;
            bool isCalculated = CalculateMissionIndex(0, firstTestPhyObjs.Length, usedThreadCnt, curThreadIdx, MIN_FIRST_PHYOBJ_MISSION_COUNT, out threadIdxStart, out threadIdxEnd);
            if (!isCalculated)
                return;
            for (int i = threadIdxStart; i < threadIdxEnd; i++)
            {
                    firstTestPhyObjs[i].InternalUpdate(firstTestDt); //这里并行计算TestPhysicsObj
            }
        }

        public MultithreadTestPhysicsObject[] secondTestPhyObjs;
        public float secondTestDt;
        public const int MIN_SECOND_PHYOBJ_MISSION_COUNT = 500;
        public void SecondTestPhyObjsFree()
        {
            secondTestPhyObjs = null;
        }
        /// <summary>
        /// Same slicing and update as the first set, over secondTestPhyObjs with secondTestDt.
        /// </summary>
        public void SecondTestPhyObjsExecute()
        {
            if (secondTestPhyObjs == null)
            {
                return;
            }
            int threadIdxStart;
            int threadIdxEnd;
            bool isCalculated = CalculateMissionIndex(0, secondTestPhyObjs.Length, usedThreadCnt, curThreadIdx, MIN_SECOND_PHYOBJ_MISSION_COUNT, out threadIdxStart, out threadIdxEnd);
            if (!isCalculated)
                return;
            for (int i = threadIdxStart; i < threadIdxEnd; i++)
            {
                    secondTestPhyObjs[i].InternalUpdate(secondTestDt);
            }
        }

        public MultithreadTestPhysicsObject[] thirdTestPhyObjs;
        public float thirdTestDt;
        public const int MIN_THIRD_PHYOBJ_MISSION_COUNT = 500;
        public void ThirdTestPhyObjsFree()
        {
            thirdTestPhyObjs = null;
        }
        /// <summary>
        /// Same slicing and update as the first set, over thirdTestPhyObjs with thirdTestDt.
        /// </summary>
        public void ThirdTestPhyObjsExecute()
        {
            if (thirdTestPhyObjs == null)
            {
                return;
            }
            int threadIdxStart;
            int threadIdxEnd;
            bool isCalculated = CalculateMissionIndex(0, thirdTestPhyObjs.Length, usedThreadCnt, curThreadIdx, MIN_THIRD_PHYOBJ_MISSION_COUNT, out threadIdxStart, out threadIdxEnd);
            if (!isCalculated)
                return;
            for (int i = threadIdxStart; i < threadIdxEnd; i++)
            {
                    thirdTestPhyObjs[i].InternalUpdate(thirdTestDt);
            }
        }

        public MultithreadTestPhysicsObject[] fourthTestPhyObjs;
        public float fourthTestDt;
        public const int MIN_FOURTH_PHYOBJ_MISSION_COUNT = 500;
        public void FourthTestPhyObjsFree()
        {
            fourthTestPhyObjs = null;
        }

        /// <summary>
        /// Same slicing and update as the first set, over fourthTestPhyObjs with fourthTestDt.
        /// </summary>
        public void FourthTestPhyObjsExecute()
        {
            if (fourthTestPhyObjs == null)
            {
                return;
            }
            int threadIdxStart;
            int threadIdxEnd;
            bool isCalculated = CalculateMissionIndex(0, fourthTestPhyObjs.Length, usedThreadCnt, curThreadIdx, MIN_FOURTH_PHYOBJ_MISSION_COUNT, out threadIdxStart, out threadIdxEnd);
            if (!isCalculated)
                return;
            for (int i = threadIdxStart; i < threadIdxEnd; i++)
            {
                    fourthTestPhyObjs[i].InternalUpdate(fourthTestDt);
            }
        }

        public PlanetData transportLocalPlanet;
        public List<PlanetFactory> transportFactories;
        public int transportFactoryCnt;
        public long transportTime;
        public void TransportPartFree()
        {
            transportLocalPlanet = null;
            transportFactories = null;
        }

        /// <summary>
        /// Uses the same two-phase weighted deal as the power part. Here the weights come from each
        /// transport's workerThreadWeight and the tick is transport.GameTick. Phase 2 likewise
        /// requires non-null transports.
        /// </summary>
        public void TransportPartExecute()
        {
            if (transportFactories == null)
            {
                return;
            }
            int totalTransportWeight = 0;
            int maxTransportWeight = 0;
            for (int i = 0; i < transportFactoryCnt; i++)
            {
                if (transportFactories[i].transport != null)
                {
                    int currTransportTicks = transportFactories[i].transport.workerThreadWeight;
                    totalTransportWeight += currTransportTicks;
                    maxTransportWeight = Math.Max(maxTransportWeight, currTransportTicks);
                }
            }
            maxTransportWeight = Math.Max((int)(totalTransportWeight / usedThreadCnt) + 1, maxTransportWeight);
            //Phase 1
            if (curThreadIdx < transportFactoryCnt)
            {
                try
                {
                    if (transportFactories[curThreadIdx].transport != null)
                    {
                        int currTransportTicks = transportFactories[curThreadIdx].transport.workerThreadWeight;
                        bool isActive = (transportLocalPlanet == transportFactories[curThreadIdx].planet);
                        transportFactories[curThreadIdx].transport.GameTick(transportTime, isActive, true);
                    }
                }
                catch (Exception ex2)
                {
                    errorMessage = "Thread Error Exception!!! Thread idx:" + curThreadIdx + " transport Factory idx: Positive Loop " + ex2;
                    hasErrorMessage = true;
                }
            }

            //Phase 2
            if (usedThreadCnt >= transportFactoryCnt)
            {
                return;
            }
            int taskEquallyDivideIdx = usedThreadCnt - 1;
            int taskWeightRecord = transportFactories[taskEquallyDivideIdx].transport.workerThreadWeight;
            for (int i = usedThreadCnt; i < transportFactoryCnt; i++)
            {
                if (curThreadIdx > taskEquallyDivideIdx)
                {
                    break;
                }
                int currTaskWeight = transportFactories[i].transport.workerThreadWeight;
                if (taskWeightRecord > maxTransportWeight)
                {
                    taskEquallyDivideIdx--;
                    taskWeightRecord = transportFactories[taskEquallyDivideIdx].transport.workerThreadWeight;
                }
                taskWeightRecord += currTaskWeight;
                if (taskEquallyDivideIdx == curThreadIdx)
                {
                    try
                    {
                        if (transportFactories[i].transport != null)
                        {
                            bool isActive = (transportLocalPlanet == transportFactories[i].planet);
                            transportFactories[i].transport.GameTick(transportTime, isActive, true);
                        }
                    }
                    catch (Exception ex3)
                    {
                        errorMessage = "Thread Error Exception!!! Thread idx:" + curThreadIdx + " transport Factory idx:" + i + " Reverse Loop " + ex3;
                        hasErrorMessage = true;
                    }
                }
            }
        }

        /// <summary>
        /// Both pools are read through trashContainer on every access, and index i addresses the
        /// same trash in both.
        /// </summary>
        public TrashObject[] objPool => trashContainer.trashObjPool;

        public TrashData[] dataPool => trashContainer.trashDataPool;
        public TrashContainer trashContainer;
        /// <summary>
        /// Ids are used directly as indices here. An id of 0 in landPlanetId or nearStarId means no
        /// body.
        /// </summary>
        public AstroData[] astroPoses;
        public int localPlanetId;
        /// <summary>
        /// Star that trash with no tracked star may adopt; see Gravity.
        /// </summary>
        public int testStarId;
        public double testStarGravity;
        /// <summary>
        /// Observer frame in which objPool's rPos and rRot are expressed.
        /// </summary>
        public VectorLF3 relativePos;
        public Quaternion relativeRot;
        /// <summary>
        /// Time step used both for position integration and for applying the averaged acceleration.
        /// </summary>
        public double dt;

        public void TrashPartFree()
        {
            trashContainer = null;
            astroPoses = null;
        }

        /// <summary>
        /// Splits trash slots up to trashCursor across workers, with at least 64 per worker. Each
        /// live slot either flies freely under Gravity or is carried with the planet it landed on.
        /// It then spins, and its pose is recomputed relative to the observer frame.
        /// </summary>
        public void TrashPartExecute()
        {
            if (trashContainer == null)
            {
                return;
            }
            int threadIdxStart;
            int threadIdxEnd;
            int minTrashMissionCnt = 64;
            bool isCalculated = CalculateMissionIndex(0, trashContainer.trashCursor, usedThreadCnt, curThreadIdx, minTrashMissionCnt,
                out threadIdxStart, out threadIdxEnd);
            if (!isCalculated)
            {
                return;
            }
            for (int i = threadIdxStart; i < threadIdxEnd; i++)
            {
                // Slots with no item are empty and are skipped.
                if (this.objPool[i].item <= 0)
                {
                    continue;
                }
                // A positive expire counts down once per tick, and on the tick it reaches zero the
                // slot is not moved. An expire of zero means there is no countdown.
                if (this.objPool[i].expire > 0)
                {
                    this.objPool[i].expire--;
                    if (this.objPool[i].expire == 0)
                    {
                        continue;
                    }
                }
                int num = this.dataPool[i].landPlanetId;
                // A landPlanetId of 0 means free flight: position takes an explicit step with the
                // current velocity, then Gravity updates the velocity for the next tick.
                if (num == 0)
                {
                    this.dataPool[i].uPos.x = this.dataPool[i].uPos.x + this.dataPool[i].uVel.x * this.dt;
                    this.dataPool[i].uPos.y = this.dataPool[i].uPos.y + this.dataPool[i].uVel.y * this.dt;
                    this.dataPool[i].uPos.z = this.dataPool[i].uPos.z + this.dataPool[i].uVel.z * this.dt;
                    // A false return, when the trash is inside the star or inside a body whose
                    // collision radius is over 600, skips the spin and pose updates for this tick.
                    if (!this.Gravity(ref this.dataPool[i]))
                    {
                        continue;
                    }
                }
                else
                {
                    // Landed trash keeps its planet-frame position and follows the planet's
                    // current rotation and position.
                    this.dataPool[i].uPos = Maths.QRotate(this.astroPoses[num].uRot, this.dataPool[i].lPos) + this.astroPoses[num].uPos;
                }
                // Spins 1 degree per tick around uAgl, since Unity's AngleAxis takes degrees.
                this.dataPool[i].uRot = Quaternion.AngleAxis(1f, this.dataPool[i].uAgl) * this.dataPool[i].uRot;
                // Position and rotation are both taken into the observer frame by the inverse of
                // relativeRot.
                this.objPool[i].rPos = Maths.QInvRotateLF(this.relativeRot, this.dataPool[i].uPos - this.relativePos);
                this.objPool[i].rRot = Quaternion.Inverse(this.relativeRot) * this.dataPool[i].uRot;
            }
        }

        /// <summary>
        /// Updates the trash velocity from nearby bodies and may bounce it off a planet, land it,
        /// or change the star it tracks. With a tracked star, up to eight ids after the star are
        /// checked; without one, the test star may be adopted. It returns false when the trash is
        /// inside the star, or inside a body whose collision radius is over 600.
        /// </summary>
        public bool Gravity(ref TrashData trash)
        {
            bool result = true;
            trash.nearPlanetId = 0;
            VectorLF3 vectorLF = VectorLF3.zero;
            int num = trash.nearStarId;
            if (num > 0)
            {
                double num2 = 0.0;
                VectorLF3 zero = VectorLF3.zero;
                bool flag = false;
                // Scans ids num+1 to num+8 and stops early at the first entry with a radius below
                // 1.
                int num3 = num + 1;
                while (num3 <= num + 8)
                {
                    double uradius = (double)this.astroPoses[num3].uRadius;
                    if (uradius < 1.0)
                    {
                        break;
                    }
                    VectorLF3 vectorLF2;
                    vectorLF2.x = this.astroPoses[num3].uPos.x - trash.uPos.x;
                    vectorLF2.y = this.astroPoses[num3].uPos.y - trash.uPos.y;
                    vectorLF2.z = this.astroPoses[num3].uPos.z - trash.uPos.z;
                    double num4 = Math.Sqrt(vectorLF2.x * vectorLF2.x + vectorLF2.y * vectorLF2.y + vectorLF2.z * vectorLF2.z);
                    // Ratio of radius to distance. A body only counts between 0.05 and 1.5, so it
                    // is neither too far away nor far inside.
                    double num5 = uradius / num4;
                    if (!(num5 > 1.5) && !(num5 < 0.05))
                    {
                        double num6 = 1.0;
                        // Within 800 the weight grows tenfold for every 150 closer: 650 gives 10,
                        // 500 gives 100. Such a body also becomes nearPlanetId and turns off the
                        // star's pull.
                        if (num4 < 800.0)
                        {
                            num6 = Math.Pow(10.0, (800.0 - num4) / 150.0);
                            flag = true;
                            trash.nearPlanetId = num3;
                        }
                        // The collision shell is 0.35 above the surface, or 0.15 for the local
                        // planet when within 210.
                        double num7 = uradius + 0.35;
                        if (num3 == this.localPlanetId && num4 < 210.0)
                        {
                            num7 = uradius + 0.15;
                        }
                        if (num4 < num7)
                        {
                            if (num7 > 600.0)
                            {
                                result = false;
                            }
                            else
                            {
                                VectorLF3 vectorLF9 = -vectorLF2;
                                VectorLF3 vectorLF3 = Maths.QInvRotateLF(this.astroPoses[num3].uRot, vectorLF9);
                                // Velocity of the surface point under the trash. Its planet-frame
                                // position is carried to next tick's rotation and position, and
                                // the displacement is scaled by 60.
                                vectorLF = (Maths.QRotateLF(this.astroPoses[num3].uRotNext, vectorLF3) + this.astroPoses[num3].uPosNext - trash.uPos) * 60.0;
                                VectorLF3 vectorLF4 = trash.uVel - vectorLF;
                                VectorLF3 normalized = vectorLF9.normalized;
                                VectorLF3 vectorLF5 = normalized;
                                // Above a relative speed of 1 the trash bounces; otherwise it
                                // lands.
                                if (vectorLF4.magnitude > 1.0)
                                {
                                    // num9 is minus the component of the relative velocity along
                                    // the outward normal. So vectorLF6 is the reversed normal part
                                    // and vectorLF7 the tangential part.
                                    double num9 = -vectorLF5.x * vectorLF4.x - vectorLF5.y * vectorLF4.y - vectorLF5.z * vectorLF4.z;
                                    VectorLF3 vectorLF6 = vectorLF5 * num9;
                                    VectorLF3 vectorLF7 = vectorLF4 + vectorLF6;
                                    // The trash is set 0.005 outside the shell. Its new velocity
                                    // keeps 35% of the reversed normal part and 92.5% of the
                                    // tangential part, plus the surface velocity.
                                    trash.uPos = this.astroPoses[num3].uPos + normalized * (num7 + 0.005);
                                    trash.uVel = vectorLF6 * (double)0.35f + vectorLF7 * (double)0.925f + vectorLF;
                                }
                                else
                                {
                                    // Landing stores the planet-frame position so TrashPartExecute
                                    // can carry the trash along with the planet.
                                    trash.landPlanetId = num3;
                                    trash.uPos = this.astroPoses[num3].uPos + normalized * (num7 + 0.005);
                                    trash.uVel = VectorLF3.zero;
                                    trash.lPos = vectorLF3;
                                }
                            }
                        }
                        // vectorLF2 is not normalized and has length num4, so the pull has
                        // magnitude 50·ratio²·weight, toward the body.
                        double num10 = 50.0 * num5 * num5 * num6 / num4;
                        zero.x += vectorLF2.x * num10;
                        zero.y += vectorLF2.y * num10;
                        zero.z += vectorLF2.z * num10;
                        num2 += num6;
                    }
                    num3++;
                }
                // Star gravity applies only when no body was within 800. It adds
                // nearStarGravity/d² toward the star, with weight 1.
                if (!flag)
                {
                    double uradius2 = (double)this.astroPoses[num].uRadius;
                    VectorLF3 vectorLF8;
                    vectorLF8.x = this.astroPoses[num].uPos.x - trash.uPos.x;
                    vectorLF8.y = this.astroPoses[num].uPos.y - trash.uPos.y;
                    vectorLF8.z = this.astroPoses[num].uPos.z - trash.uPos.z;
                    double num11 = vectorLF8.x * vectorLF8.x + vectorLF8.y * vectorLF8.y + vectorLF8.z * vectorLF8.z;
                    double num12 = Math.Sqrt(num11);
                    double num13 = (double)trash.nearStarGravity / num12 / num11;
                    zero.x += vectorLF8.x * num13;
                    zero.y += vectorLF8.y * num13;
                    zero.z += vectorLF8.z * num13;
                    num2 += 1.0;
                    // Beyond 2,400,000 the star stops being tracked; inside the star's radius the
                    // result is false.
                    if (num12 > 2400000.0)
                    {
                        trash.nearPlanetId = 0;
                        trash.nearStarId = 0;
                        trash.nearStarGravity = 0.0;
                    }
                    else if (num12 < uradius2)
                    {
                        result = false;
                    }
                }
                // Accelerations are averaged by total weight. num2 is at least 1 here, because
                // either the star added 1 or a body within 800 added a weight above 1.
                double num14 = this.dt / num2;
                trash.uVel.x = trash.uVel.x + zero.x * num14;
                trash.uVel.y = trash.uVel.y + zero.y * num14;
                trash.uVel.z = trash.uVel.z + zero.z * num14;
            }
            else if (this.testStarId > 0)
            {
                VectorLF3 vector5 = new VectorLF3(this.astroPoses[this.testStarId].uPos.x - trash.uPos.x, this.astroPoses[this.testStarId].uPos.y - trash.uPos.y, this.astroPoses[this.testStarId].uPos.z - trash.uPos.z);
                // The test star is adopted when the squared distance is below 4e12, that is within
                // 2,000,000. The velocity is not changed on this tick.
                if (vector5.x * vector5.x + vector5.y * vector5.y + vector5.z * vector5.z < 4000000000000.0)
                {
                    trash.nearStarId = this.testStarId;
                    trash.nearStarGravity = this.testStarGravity;
                }
            }
            return result;
        }
    }
