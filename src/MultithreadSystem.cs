/*
 * Splits each simulation tick into stages that a fixed set of worker executors run on the .NET
 * thread pool, and keeps the main thread in step with them. Init and ResetUsedThreadCnt choose the
 * worker count, clamp it to the thread pool and build the executors. Each Prepare method copies
 * one stage's inputs into every active executor and sets that stage's bit in missionOrders.
 * Schedule then resets the wait events and queues one work item per executor. The per-stage
 * Complete methods and Complete block on those events, and Complete clears missionOrders so the
 * next tick starts from an empty mask.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using Random = System.Random;

public class MultithreadSystem
{
	/// <summary>
	/// Requested worker count; 0 means use the processor count, and any value that ends up at 1 or
	/// less leaves the system disabled.
	/// </summary>
	public static int usedThreadCntSetting;
	/// <summary>
	/// Hard cap on workers, and also the number of executors always allocated, so
	/// ResetUsedThreadCnt can raise the count without building new ones.
	/// </summary>
	public const int MAX_THREAD_COUNT = 128;

	/// <summary>
	/// Number of executors that actually receive work; only updated when the system ends up
	/// enabled.
	/// </summary>
	public int usedThreadCnt;
	public WorkerThreadExecutor[] workerThreadExecutors;
	/// <summary>
	/// Bitmask of stages prepared for the next Schedule: 1 trash, 2 inserter, 4 transport, 8
	/// assembler, 16 before-power, 32 power system, 64 lab output, 128 present cargo paths, 256
	/// rocket, 512 cargo paths.
	/// </summary>
	public uint missionOrders;
	public bool isRevThreadBeforePowerCompleteSignal;
	/// <summary>
	/// Each isRev flag is true while its stage has no outstanding work; Schedule clears it, and the
	/// matching Complete method sets it again after waiting.
	/// </summary>
	public bool isRevThreadPowerSystemCompleteSignal;
	public bool isRevThreadAssemblerCompleteSignal;
	public bool isRevThreadLabOutput2NextCompleteSignal;
	public bool isRevThreadTransportCompleteSignal;
	public bool isRevThreadInserterCompleteSignal;
	public bool isRevThreadCargoPathsCompleteSignal;
	public bool isRevThreadPresentCargoPathsCompleteSignal;
	public bool isRevThreadTrashCompleteSignal;
	public bool isRevThreadRocketCompleteSignal;
	/// <summary>
	/// Gates the whole cycle: while false, a batch is in flight, so Prepare and Schedule calls are
	/// ignored until Complete has run.
	/// </summary>
	public bool isRevAllThreadCompleteSignal;
	public bool multithreadSystemEnable;

	//////////////////////
	// Multithread Init //
	//////////////////////
	public static int defaultThreadCnt
	{
		get
		{
			// Same value Init falls back to when the setting is 0.
			return SystemInfo.processorCount;
		}
	}

	public MultithreadSystem()
	{
		// Stays disabled until Init succeeds, so every other method returns at once before that.
		multithreadSystemEnable = false;
	}

	//Init MultithreadSystem Function
	public bool Init()
	{
		// Example: setting 0 on an 8-core machine gives 8; setting 1 gives 0 and disables; setting
		// 200 is capped to 128.
		int usingThreadCount = usedThreadCntSetting;
		if(usingThreadCount == 0)
		{
			usingThreadCount = SystemInfo.processorCount;
		}
		if(usingThreadCount <= 1)
		{
			usingThreadCount = 0;
		}
		if(usingThreadCount > MAX_THREAD_COUNT)
		{
			usingThreadCount = MAX_THREAD_COUNT;
		}
		multithreadSystemEnable = usingThreadCount > 1;
		if(multithreadSystemEnable)
		{
			int workerThreadCnt, ioThreadCnt;
			ThreadPool.GetMaxThreads(out workerThreadCnt, out ioThreadCnt);
			// The pool must allow at least as many workers as queued items, otherwise later items
			// wait for earlier ones and the per-stage waits stretch out.
			if(workerThreadCnt < usingThreadCount)
			{
				bool result = ThreadPool.SetMaxThreads(usingThreadCount, ioThreadCnt);
				if(!result)
				{
					// If the larger limit is refused, fall back to the pool's current worker limit
					// and re-apply it; if even that fails, drop to 1, which disables the system
					// below.
					usingThreadCount = workerThreadCnt;

					if(!ThreadPool.SetMaxThreads(workerThreadCnt, ioThreadCnt))
					{
						usingThreadCount = 1;
					}
				}
			}
		}
		// Recomputed because the thread-pool fallback can lower the count to 1.
		multithreadSystemEnable = usingThreadCount > 1;
		if(multithreadSystemEnable)
		{
			//Create Variable
			missionOrders = 0x0000000;
			// All signals start true so the first Complete or Prepare call does not wait on events
			// that were never armed.
			isRevThreadBeforePowerCompleteSignal = true;
			isRevThreadPowerSystemCompleteSignal = true;
			isRevThreadAssemblerCompleteSignal = true;
			isRevThreadLabOutput2NextCompleteSignal = true;
			isRevThreadTransportCompleteSignal = true;
			isRevThreadInserterCompleteSignal = true;
			isRevThreadCargoPathsCompleteSignal = true;
			isRevThreadPresentCargoPathsCompleteSignal = true;
			isRevThreadTrashCompleteSignal = true;
			isRevThreadRocketCompleteSignal = true;
			isRevAllThreadCompleteSignal = true;

			//Create Worker Thread
			workerThreadExecutors = new WorkerThreadExecutor[MAX_THREAD_COUNT];
			// All 128 executors are built regardless of the chosen count; each gets the active
			// count and its own index, which it can use to pick its share of the work.
			for (int j = 0; j < MAX_THREAD_COUNT; j++)
			{
				workerThreadExecutors[j] = new WorkerThreadExecutor(usingThreadCount, j);
			}
			 
			usedThreadCnt = usingThreadCount;
		}

		return multithreadSystemEnable;
	}

	//Free MultithreadSystem Function
	public void Free()
	{
		if(multithreadSystemEnable)
		{
			// Drains any batch still running so no worker touches an executor while it is being
			// freed.
			Complete();

			//Destroy Worker Thread
			for (int j = 0; j < MAX_THREAD_COUNT; j++)
			{
				workerThreadExecutors[j].Free();
			}
			workerThreadExecutors = null;

			//Destroy Variable
			multithreadSystemEnable = false;
		}
	}

	/// <summary>
	/// Applies a changed usedThreadCntSetting at runtime, reusing the executors built by Init.
	/// </summary>
	public void ResetUsedThreadCnt()
	{
		//If the system is not open, it directly calls init to open it.
		if(!multithreadSystemEnable)
		{
			Init();
			return;
		}

		// Workers must be idle before their count changes, because each executor's share of work
		// depends on it.
		Complete();

		int usingThreadCount = usedThreadCntSetting;
		if(usingThreadCount == 0)
		{
			usingThreadCount = SystemInfo.processorCount;
		}
		if(usingThreadCount <= 1)
		{
			usingThreadCount = 0;
		}
		if(usingThreadCount > MAX_THREAD_COUNT)
		{
			usingThreadCount = MAX_THREAD_COUNT;
		}
		// Same clamping and thread-pool checks as Init; if the result is 1 or less the system
		// turns off but the executors and usedThreadCnt are left as they were.
		multithreadSystemEnable = usingThreadCount > 1;
		if(multithreadSystemEnable)
		{
			int workerThreadCnt, ioThreadCnt;
			ThreadPool.GetMaxThreads(out workerThreadCnt, out ioThreadCnt);
			if(workerThreadCnt < usingThreadCount)
			{
				bool result = ThreadPool.SetMaxThreads(usingThreadCount, ioThreadCnt);
				if(!result)
				{
					usingThreadCount = workerThreadCnt;

					if(!ThreadPool.SetMaxThreads(workerThreadCnt, ioThreadCnt))
					{
						usingThreadCount = 1;
					}
				}
			}
		}
		multithreadSystemEnable = usingThreadCount > 1;
		if(multithreadSystemEnable)
		{
			//Reset Worker Thread
			for (int j = 0; j < MAX_THREAD_COUNT; j++)
			{
				// Every executor, not only the active ones, learns the new count, so any later
				// increase up to 128 works without rebuilding.
				workerThreadExecutors[j].ResetUsedThreadCnt(usingThreadCount);
			}
			 
			usedThreadCnt = usingThreadCount;			
		}
	}

	//Schedule MultithreadSystem Function
	public void Schedule()
	{
		try
		{
			if(!multithreadSystemEnable)
			{return;}
			// A new batch is only started after Complete has collected the previous one.
			if(!isRevAllThreadCompleteSignal)
			{return;}

			// Each requested stage's flag is cleared so its Complete method knows it must wait;
			// stages not requested keep true and their Complete call returns at once.
			if((missionOrders & 16u) > 0)
			{
				isRevThreadBeforePowerCompleteSignal = false;
			}
			if((missionOrders & 32u) > 0)
			{
				isRevThreadPowerSystemCompleteSignal = false;
			}
			if((missionOrders & 8u) > 0)
			{
				isRevThreadAssemblerCompleteSignal = false;
			}
			if((missionOrders & 64u) > 0)
			{
				isRevThreadLabOutput2NextCompleteSignal = false;
			}
			if((missionOrders & 4u) > 0)
			{
				isRevThreadTransportCompleteSignal = false;
			}
			if((missionOrders & 2u) > 0)
			{
				isRevThreadInserterCompleteSignal = false;
			}
			if((missionOrders & 512u) > 0)
			{
				isRevThreadCargoPathsCompleteSignal = false;
			}
			if((missionOrders & 128u) > 0)
			{
				isRevThreadPresentCargoPathsCompleteSignal = false;
			}
			if((missionOrders & 1u) > 0)
			{
				isRevThreadTrashCompleteSignal = false;
			}
			if((missionOrders & 256u) > 0)
			{
				isRevThreadRocketCompleteSignal = false;
			}

			// With an empty mask nothing is queued and the all-complete flag stays true, so
			// Complete returns without waiting.
			if(missionOrders != 0u)
			{
				isRevAllThreadCompleteSignal = false;

				// For each worker, the events for the requested stages and its all-mission event are
				// reset before its work item is queued. If the order were reversed, a worker could finish and signal,
				// and a late Reset would then erase that signal, leaving the main thread waiting
				// on WaitOne with no end.
				for (int j = 0; j < usedThreadCnt; j++)
				{
					if((missionOrders & 16u) > 0)
					{
						workerThreadExecutors[j].beforePowerCompleteEvent.Reset();
					}
					if((missionOrders & 32u) > 0)
					{
						workerThreadExecutors[j].powerSystemCompleteEvent.Reset();
					}
					if((missionOrders & 8u) > 0)
					{
						workerThreadExecutors[j].assemblerCompleteEvent.Reset();
					}
					if((missionOrders & 64u) > 0)
					{
						workerThreadExecutors[j].labOutput2NextCompleteEvent.Reset();
					}
					if((missionOrders & 4u) > 0)
					{
						workerThreadExecutors[j].stationCompleteEvent.Reset();
					}
					if((missionOrders & 2u) > 0)
					{
						workerThreadExecutors[j].inserterCompleteEvent.Reset();
					}
					if((missionOrders & 512u) > 0)
					{
						workerThreadExecutors[j].cargoPathsCompleteEvent.Reset();
					}
					if((missionOrders & 128u) > 0)
					{
						workerThreadExecutors[j].presentCargoPathsCompleteEvent.Reset();
					}
					if((missionOrders & 1u) > 0)
					{
						workerThreadExecutors[j].trashCompleteEvent.Reset();
					}
					if((missionOrders & 256u) > 0)
					{
						workerThreadExecutors[j].rocketCompleteEvent.Reset();
					}
					workerThreadExecutors[j].allMissionCompleteEvent.Reset();
					// Each active executor gets exactly one work item; its own threadMissionOrders
					// decides which stages it runs.
					ThreadPool.QueueUserWorkItem(workerThreadExecutors[j].computerThreadCallBack);
				}
			}
		}
		catch(Exception e)
		{
			// Exceptions are logged rather than thrown, so a failure here does not stop the
			// caller's frame loop.
			UnityEngine.Debug.LogError("Thread Schedule Error Exception: " + e);
		}
	}

	/// <summary>
	/// Every active executor receives the same array reference and count; the executors themselves
	/// decide which factories each index handles.
	/// </summary>
	public void PrepareBeforePowerFactoryData(PlanetData _localPlanet, PlanetFactory[] _factories, int _FactoryCnt, long _time)
	{
		if(!multithreadSystemEnable)
		{return;}
		// Skipped while a batch is running so inputs are not replaced under working threads.
		if(!isRevAllThreadCompleteSignal)
		{return;}

		for (int j = 0; j < usedThreadCnt; j++)
		{
			workerThreadExecutors[j].beforePowerLocalPlanet = _localPlanet;
			workerThreadExecutors[j].beforePowerFactories = _factories;
			workerThreadExecutors[j].beforePowerFactoryCnt = _FactoryCnt;
			workerThreadExecutors[j].beforePowerTime = _time;
			// The bit is set both on the executor, which selects what it runs, and on
			// missionOrders, which Schedule reads.
			workerThreadExecutors[j].threadMissionOrders |= 16u;
		}
		missionOrders |= 16u;
	}

	//PreBeforePowerComplete
	public void BeforePowerComplete()
	{
		// Blocks until every active executor signals this stage; a second call returns at once
		// because the flag was set true after the first wait.
		if(!multithreadSystemEnable)
		{return;}
		
		if(!isRevThreadBeforePowerCompleteSignal)
		{
			for (int j = 0; j < usedThreadCnt; j++)
			{
				workerThreadExecutors[j].beforePowerCompleteEvent.WaitOne();
			}

			isRevThreadBeforePowerCompleteSignal = true;
		}
	}

	public void PreparePowerSystemFactoryData(PlanetData _localPlanet, PlanetFactory[] _factories, int _factoryCnt, long _time, Player _Player)
	{
		if(!multithreadSystemEnable)
		{return;}
		if(!isRevAllThreadCompleteSignal)
		{return;}

		// Only factories with a power system are passed on, so the executors get
		// sortedFactories.Count, not _factoryCnt.
		List<PlanetFactory> sortedFactories = new List<PlanetFactory>();
		for (int i = 0; i < _factoryCnt; i++)
		{
			if(_factories[i].powerSystem != null)
			{
				// Weights are recalculated and the player position is stamped from
				// GameMain.mainPlayer before sorting, so the sort and the workers see current
				// values.
				_factories[i].powerSystem.CalculatePowerSystemWeight();
				_factories[i].powerSystem.multithreadPlayerPos = GameMain.mainPlayer.position;
				sortedFactories.Add(_factories[i]);
			}
		}
		// Sorts by weight in descending order: returning 1 when x is lighter puts x later.
		// Example: weights 3, 7, 5 become 7, 5, 3. Equal weights may end in any order.
		sortedFactories.Sort((PlanetFactory x, PlanetFactory y) => 
		{
			if (x.powerSystem.GetPowerSystemWeight() < y.powerSystem.GetPowerSystemWeight())
			{
				return 1;
			}
			if (x.powerSystem.GetPowerSystemWeight() == y.powerSystem.GetPowerSystemWeight())
			{
				return 0;
			}
			return -1;
		});

		for (int j = 0; j < usedThreadCnt; j++)
		{
			workerThreadExecutors[j].powerSystemLocalPlanet = _localPlanet;
			// A fresh list is built per call, so executors share this tick's list and never see a
			// later tick's list.
			workerThreadExecutors[j].powerSystemFactories = sortedFactories;
			workerThreadExecutors[j].powerSystemFactoryCnt = sortedFactories.Count;
			workerThreadExecutors[j].powerSystemTime = _time;
			workerThreadExecutors[j].threadMissionOrders |= 32u;
		}
		missionOrders |= 32u;
	}

	//PrePowerSystemComplete
	public void PowerSystemComplete()
	{
		if(!multithreadSystemEnable)
		{return;}
		
		if(!isRevThreadPowerSystemCompleteSignal)
		{
			for (int j = 0; j < usedThreadCnt; j++)
			{
				workerThreadExecutors[j].powerSystemCompleteEvent.WaitOne();
			}

			isRevThreadPowerSystemCompleteSignal = true;
		}
	}

	//PrePareAssemblerFactoryData
	public void PrepareAssemblerFactoryData(PlanetData _localPlanet, PlanetFactory[] _factories, int _FactoryCnt, long _time)
	{
		if(!multithreadSystemEnable)
		{return;}
		if(!isRevAllThreadCompleteSignal)
		{return;}

		for (int j = 0; j < usedThreadCnt; j++)
		{
			workerThreadExecutors[j].assemblerLocalPlanet = _localPlanet;
			workerThreadExecutors[j].assemblerFactories = _factories;
			workerThreadExecutors[j].assemblerFactoryCnt = _FactoryCnt;
			workerThreadExecutors[j].assemblerTime = _time;
			workerThreadExecutors[j].threadMissionOrders |= 8u;
		}
		missionOrders |= 8u;
	}

	//PreAssembler
	public void AssemblerComplete()
	{
		if(!multithreadSystemEnable)
		{return;}
		
		if(!isRevThreadAssemblerCompleteSignal)
		{
			for (int j = 0; j < usedThreadCnt; j++)
			{
				workerThreadExecutors[j].assemblerCompleteEvent.WaitOne();
			}

			isRevThreadAssemblerCompleteSignal = true;
		}
	}

	//PrePareLabOutput2NextData
	public void PrepareLabOutput2NextData(PlanetData _localPlanet, PlanetFactory[] _factories, int _FactoryCnt, long _time)
	{
		if(!multithreadSystemEnable)
		{return;}
		if(!isRevAllThreadCompleteSignal)
		{return;}

		for (int j = 0; j < usedThreadCnt; j++)
		{
			workerThreadExecutors[j].labOutput2NextLocalPlanet = _localPlanet;
			workerThreadExecutors[j].labOutput2NextFactories = _factories;
			workerThreadExecutors[j].labOutput2NextFactoryCnt = _FactoryCnt;
			workerThreadExecutors[j].labOutput2NextTime = _time;
			workerThreadExecutors[j].threadMissionOrders |= 64u;
		}
		missionOrders |= 64u;
	}

	//PreLabOutput2NextComplete
	public void LabOutput2NextComplete()
	{
		if(!multithreadSystemEnable)
		{return;}
		
		if(!isRevThreadLabOutput2NextCompleteSignal)
		{
			for (int j = 0; j < usedThreadCnt; j++)
			{
				workerThreadExecutors[j].labOutput2NextCompleteEvent.WaitOne();
			}

			isRevThreadLabOutput2NextCompleteSignal = true;
		}
	}

	//PreTransport
	public void PrepareTransportData(PlanetData _localPlanet, PlanetFactory[] _factories, int _transportFactoryCnt, long _time)
	{
		if(!multithreadSystemEnable)
		{return;}
		if(!isRevAllThreadCompleteSignal)
		{return;}

		// Same filter-and-sort pattern as the power system, using transport.workerThreadWeight,
		// heaviest first.
		List<PlanetFactory> sortedFactories = new List<PlanetFactory>();
		for (int i = 0; i < _transportFactoryCnt; i++)
		{
			if(_factories[i].transport != null)
			{
				_factories[i].transport.multithreadPlayerPos = GameMain.mainPlayer.position;
				sortedFactories.Add(_factories[i]);
			}
		}
		sortedFactories.Sort((PlanetFactory x, PlanetFactory y) => 
		{
			if (x.transport.workerThreadWeight < y.transport.workerThreadWeight)
			{
				return 1;
			}
			if (x.transport.workerThreadWeight == y.transport.workerThreadWeight)
			{
				return 0;
			}
			return -1;
		});

		for (int j = 0; j < usedThreadCnt; j++)
		{
			workerThreadExecutors[j].transportLocalPlanet = _localPlanet;
			workerThreadExecutors[j].transportFactories = sortedFactories;
			workerThreadExecutors[j].transportFactoryCnt = sortedFactories.Count;
			workerThreadExecutors[j].transportTime = _time;
			workerThreadExecutors[j].threadMissionOrders |= 4u;
		}
		missionOrders |= 4u;
	}

	//PreTransportComplete
	public void TransportComplete()
	{
		if(!multithreadSystemEnable)
		{return;}
		
		if(!isRevThreadTransportCompleteSignal)
		{
			for (int j = 0; j < usedThreadCnt; j++)
			{
				// The transport stage signals through the executor's station event.
				workerThreadExecutors[j].stationCompleteEvent.WaitOne();
			}

			isRevThreadTransportCompleteSignal = true;
		}
	}

	//PreInserterData
	public void PrepareInserterData(PlanetData _localPlanet, PlanetFactory[] _factories, int _inserterFactoryCnt, long _time)
	{
		if(!multithreadSystemEnable)
		{return;}
		if(!isRevAllThreadCompleteSignal)
		{return;}

		for (int j = 0; j < usedThreadCnt; j++)
		{
			workerThreadExecutors[j].inserterLocalPlanet = _localPlanet;
			workerThreadExecutors[j].inserterFactories = _factories;
			workerThreadExecutors[j].inserterFactoryCnt = _inserterFactoryCnt;
			workerThreadExecutors[j].inserterTime = _time;
			workerThreadExecutors[j].threadMissionOrders |= 2u;
		}
		missionOrders |= 2u;
	}

	//PreInserterComplete
	public void InserterComplete()
	{
		if(!multithreadSystemEnable)
		{return;}
		
		if(!isRevThreadInserterCompleteSignal)
		{
			for (int j = 0; j < usedThreadCnt; j++)
			{
				workerThreadExecutors[j].inserterCompleteEvent.WaitOne();
			}

			isRevThreadInserterCompleteSignal = true;
		}
	}

	//PreCargoPathsData
	public void PrepareCargoPathsData(PlanetData _localPlanet, PlanetFactory[] _factories, int _FactoryCnt, long _time)
	{
		if(!multithreadSystemEnable)
		{return;}
		if(!isRevAllThreadCompleteSignal)
		{return;}

		for (int j = 0; j < usedThreadCnt; j++)
		{
			workerThreadExecutors[j].cargoPathsLocalPlanet = _localPlanet;
			workerThreadExecutors[j].cargoPathsFactories = _factories;
			workerThreadExecutors[j].cargoPathsFactoryCnt = _FactoryCnt;
			workerThreadExecutors[j].cargoPathsTime = _time;
			workerThreadExecutors[j].threadMissionOrders |= 512u;
		}
		missionOrders |= 512u;
	}

	//PreCargoPathsComplete
	public void CargoPathsComplete()
	{
		if(!multithreadSystemEnable)
		{return;}
		
		if(!isRevThreadCargoPathsCompleteSignal)
		{
			for (int j = 0; j < usedThreadCnt; j++)
			{
				workerThreadExecutors[j].cargoPathsCompleteEvent.WaitOne();
			}

			isRevThreadCargoPathsCompleteSignal = true;
		}
	}

	//PrePresentCargoPathsData
	public void PreparePresentCargoPathsData(PlanetData _localPlanet, PlanetFactory[] _factories, int _FactoryCnt, long _time)
	{
		if(!multithreadSystemEnable)
		{return;}
		if(!isRevAllThreadCompleteSignal)
		{return;}

		for (int j = 0; j < usedThreadCnt; j++)
		{
			workerThreadExecutors[j].presentCargoPathsLocalPlanet = _localPlanet;
			workerThreadExecutors[j].presentCargoPathsFactories = _factories;
			workerThreadExecutors[j].presentCargoPathsFactoryCnt = _FactoryCnt;
			workerThreadExecutors[j].presentCargoPathsTime = _time;
			workerThreadExecutors[j].threadMissionOrders |= 128u;
		}
		missionOrders |= 128u;
	}

	//PrePresentCargoPathsComplete
	public void PresentCargoPathsComplete()
	{
		if(!multithreadSystemEnable)
		{return;}
		
		if(!isRevThreadPresentCargoPathsCompleteSignal)
		{
			for (int j = 0; j < usedThreadCnt; j++)
			{
				workerThreadExecutors[j].presentCargoPathsCompleteEvent.WaitOne();
			}

			isRevThreadPresentCargoPathsCompleteSignal = true;
		}
	}

	//PreTrashData
	public void PrepareTrashData(TrashContainer trashContainer, AstroData[] astroPoses, int localPlanetId, int testStarId, double testStarGravity, VectorLF3 relativePos, Quaternion relativeRot, double dt)
	{
		if(!multithreadSystemEnable)
		{return;}
		if(!isRevAllThreadCompleteSignal)
		{return;}

		// Trash inputs are scene-wide values rather than factory arrays; all executors get the
		// same container and frame values.
		for (int j = 0; j < usedThreadCnt; j++)
		{
			workerThreadExecutors[j].trashContainer = trashContainer;
			workerThreadExecutors[j].astroPoses = astroPoses;
			workerThreadExecutors[j].localPlanetId = localPlanetId;
			workerThreadExecutors[j].testStarId = testStarId;
			workerThreadExecutors[j].testStarGravity = testStarGravity;
			workerThreadExecutors[j].relativePos = relativePos;
			workerThreadExecutors[j].relativeRot = relativeRot;
			workerThreadExecutors[j].dt = dt;
			workerThreadExecutors[j].threadMissionOrders |= 1u;
		}
		missionOrders |= 1u;
	}

	//PreTrashComplete
	public void TrashComplete()
	{
		if(!multithreadSystemEnable)
		{return;}
		
		if(!isRevThreadTrashCompleteSignal)
		{
			for (int j = 0; j < usedThreadCnt; j++)
			{
				workerThreadExecutors[j].trashCompleteEvent.WaitOne();
			}

			isRevThreadTrashCompleteSignal = true;
		}
	}

	//PreRocketerData
	public void PrepareRocketFactoryData(DysonSphere[] _dysonSpheres, int _dysonSpheresLength)
	{
		if(!multithreadSystemEnable)
		{return;}
		if(!isRevAllThreadCompleteSignal)
		{return;}

		// Only the sphere array and its length are passed; the rocket stage takes no time value.
		for (int j = 0; j < usedThreadCnt; j++)
		{
			workerThreadExecutors[j].rocketDysonSpheres = _dysonSpheres;
			workerThreadExecutors[j].rocketDysonSpheresLength = _dysonSpheresLength;
			workerThreadExecutors[j].threadMissionOrders |= 256u;
		}
		missionOrders |= 256u;
	}

	//PreRocketerComplete
	public void RocketComplete()
	{
		if(!multithreadSystemEnable)
		{return;}
		
		if(!isRevThreadRocketCompleteSignal)
		{
			for (int j = 0; j < usedThreadCnt; j++)
			{
				workerThreadExecutors[j].rocketCompleteEvent.WaitOne();
			}

			isRevThreadRocketCompleteSignal = true;
		}
	}

	//Complete MultithreadSystem Function
	public void Complete()
	{
		try
		{
			if(!multithreadSystemEnable)
			{return;}
			
			//Pre Complete Mission
			BeforePowerComplete();
			PowerSystemComplete();
			AssemblerComplete();
			LabOutput2NextComplete();
			TransportComplete();
			InserterComplete();
			CargoPathsComplete();
			PresentCargoPathsComplete();
			TrashComplete();
			RocketComplete();
			
			if(!isRevAllThreadCompleteSignal)
			{
				for (int j = 0; j < usedThreadCnt; j++)
				{
					// The all-mission event is waited on last, so any error an executor recorded
					// is complete before it is read and logged here.
					workerThreadExecutors[j].allMissionCompleteEvent.WaitOne();
					if(workerThreadExecutors[j].hasErrorMessage)
					{
						UnityEngine.Debug.LogError(workerThreadExecutors[j].errorMessage);
						// Cleared so the same error is not logged again on the next Complete.
						workerThreadExecutors[j].hasErrorMessage = false;
					}
				}

				isRevAllThreadCompleteSignal = true;
			}

			// Cleared even when no batch was scheduled, which also drops any bits prepared since
			// the last Schedule.
			missionOrders = 0x0000000;
		}
		catch(Exception e)
		{
			UnityEngine.Debug.LogError("Thread Complete Error Exception: " + e);
		}
	}

	//////////////////////
	// ST Jobs          //
	//////////////////////
	public void PrepareFirstPhyObjsData(MultithreadTestPhysicsObject[] phyObjs, float dt)
	{
		if(!multithreadSystemEnable)
		{return;}
		if(!isRevAllThreadCompleteSignal)
		{return;}

		for (int j = 0; j < usedThreadCnt; j++)
		{
			workerThreadExecutors[j].firstTestPhyObjs = phyObjs;
			workerThreadExecutors[j].firstTestDt = dt;
			// Bit 2 is the inserter bit, so its event and flag are armed by Schedule and
			// InserterComplete waits for it.
			workerThreadExecutors[j].threadMissionOrders |= 2u;
		}
		missionOrders |= 2u;
	}

	public void PrepareSecondPhyObjsData(MultithreadTestPhysicsObject[] phyObjs, float dt)
	{
		if(!multithreadSystemEnable)
		{return;}
		if(!isRevAllThreadCompleteSignal)
		{return;}

		for (int j = 0; j < usedThreadCnt; j++)
		{
			workerThreadExecutors[j].secondTestPhyObjs = phyObjs;
			workerThreadExecutors[j].secondTestDt = dt;
			// Bit 4 is the transport bit, so TransportComplete waits on the station event for this
			// stage.
			workerThreadExecutors[j].threadMissionOrders |= 4u;
		}
		missionOrders |= 4u;
	}

	public void PrepareThirdPhyObjsData(MultithreadTestPhysicsObject[] phyObjs, float dt)
	{
		if(!multithreadSystemEnable)
		{return;}
		if(!isRevAllThreadCompleteSignal)
		{return;}

		for (int j = 0; j < usedThreadCnt; j++)
		{
			workerThreadExecutors[j].thirdTestPhyObjs = phyObjs;
			workerThreadExecutors[j].thirdTestDt = dt;
			// Bit 8 is the assembler bit, so AssemblerComplete waits for this stage.
			workerThreadExecutors[j].threadMissionOrders |= 8u;
		}
		missionOrders |= 8u;
	}

	public void PrepareFourthPhyObjsData(MultithreadTestPhysicsObject[] phyObjs, float dt)
	{
		if(!multithreadSystemEnable)
		{return;}
		if(!isRevAllThreadCompleteSignal)
		{return;}

		for (int j = 0; j < usedThreadCnt; j++)
		{
			workerThreadExecutors[j].fourthTestPhyObjs = phyObjs;
			workerThreadExecutors[j].fourthTestDt = dt;
			// Bit 1 is the trash bit, so TrashComplete waits for this stage.
			workerThreadExecutors[j].threadMissionOrders |= 1u;
		}
		missionOrders |= 1u;
	}
}
