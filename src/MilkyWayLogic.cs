/*
 * Runs the galaxy view's lifecycle as a state machine over the flags readyLoad, loading, readyRun
 * and running. Start either resumes a loaded session, replays full data the web client already
 * holds, waits on a pending download, or sends a login. The web client's Notify callbacks move the
 * machine on: they decode received bytes into milkyWayData and milkyWayCache and start running, or
 * fall back to readyLoad with loadErrored set. OnFixedUpdate counts down frame timers that
 * throttle requests and delay the replay of held data. Init must run before Start.
 */
using System;
using System.IO;
using UnityEngine;

public class MilkyWayLogic
{
	public MilkyWayData milkyWayData;
	public MilkyWayCache milkyWayCache;
	public MilkyWayWebClient milkyWayWebClient;
	
	/// <summary>
	/// Frame countdowns that only tick down in OnFixedUpdate while running. A request is allowed
	/// once its counter reaches zero. Because this one starts at 3000, a Start that comes soon
	/// after construction sends no statistic request.
	/// </summary>
	private int updateStatisticColdTime = 3000;
	/// <summary>
	/// Fixed frames left before NotifyRequestDataSucceed decodes data the web client already holds.
	/// Start sets it to 60.
	/// </summary>
	private int synNotifyDelayFrame;
	private int getClusterPlayerColdTime;
	
	public Action onUpdateStatistic;
	public Action onUpdateAllUserDataPlayer;
	public Action<long> onGetClusterPlayer;
	
	/// <summary>
	/// Leaves only readyLoad set and clears every listener, so callbacks must be subscribed after
	/// Init.
	/// </summary>
	public void Init()
	{
		readyLoad = true;
		loading = false;
		readyRun = false;
		loadErrored = false;
		running = false;
		milkyWayData = new MilkyWayData();
		milkyWayData.Init();
		milkyWayCache = new MilkyWayCache();
		milkyWayCache.Init();
		milkyWayWebClient = DSPGame.milkyWayWebClient;
		onUpdateStatistic = null;
		onGetClusterPlayer = null;
		onUpdateAllUserDataPlayer = null;
	}
	public void Free()
	{
		if (milkyWayData != null)
		{
			milkyWayData.Free();
			milkyWayData = null;
		}
		if (milkyWayCache != null)
		{
			milkyWayCache.Free();
			milkyWayCache = null;
		}
		onUpdateStatistic = null;
		onGetClusterPlayer = null;
		onUpdateAllUserDataPlayer = null;
	}

	public bool readyLoad { get; private set; }
	public bool loading { get; private set; }
	public bool readyRun { get; private set; }
	public bool loadErrored { get; private set; }
	public bool running { get; private set; }

	/// <summary>
	/// Returns true only when it changes state, and the order of the checks matters. A session that
	/// was closed into readyRun resumes without reloading. Otherwise, from readyLoad, held full
	/// data is replayed after the delay, a pending full-data request is awaited, or a login is sent
	/// if none is already in flight.
	/// </summary>
	public bool Start()
	{
		if (readyRun)
		{
			readyRun = false;
			running = true;
			OnStart();
			// Resuming refreshes statistics only once the cooldown has expired, then rearms it to
			// 3000 frames.
			if (updateStatisticColdTime <= 0)
			{
				milkyWayWebClient.SendGetStatisticRequest();
				updateStatisticColdTime = 3000;
			}
			Debug.Log("启动银河系！");
			return true;
		}
		if (readyLoad)
		{
			if (milkyWayWebClient.milkyWayfullData != null)
			{
				synNotifyDelayFrame = 60;
				Debug.Log("加载银河系数据！");
				// Passing true sets the splash's target progress to 1, since no download is
				// needed.
				OnLoading(true);
			}
			else if (milkyWayWebClient.fullDataRequest != null)
			{
				readyLoad = false;
				loadErrored = false;
				loading = true;
				Debug.Log("下载银河系数据！");
				OnLoading();
			}
			else if (milkyWayWebClient.loginRequest == null && milkyWayWebClient.SendLoginRequest())
			{
				OnLoading();
			}
			else
			{
				return false;
			}
			// All three load branches reach this point. loading stays true until a Notify method
			// or EndLoading clears it.
			readyLoad = false;
			loadErrored = false;
			loading = true;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Keeps the data loaded and sets readyRun, so the next Start resumes without downloading.
	/// </summary>
	public void Close()
	{
		if (running)
		{
			running = false;
			readyRun = true;
			OnClose();
			Debug.Log("关闭银河系！");
		}
	}

	public void EndLoading()
	{
		if (loading)
		{
			loading = false;
			readyLoad = true;
			loadErrored = false;
			OnEndLoading();
		}
	}

	/// <summary>
	/// Loaded data is dropped only from readyRun. The web client's held full data is cleared in
	/// every case, so a later Start must fetch it again.
	/// </summary>
	public void UnloadData()
	{
		if (readyRun)
		{
			readyRun = false;
			readyLoad = true;
			milkyWayData.Unload();
			milkyWayCache.Clear();
			Debug.Log("卸载银河系数据！");
		}
		milkyWayWebClient.milkyWayfullData = null;
	}

	public void OnFixedUpdate()
	{
		// The pre-decrement fires the notification once, on the frame the counter goes from 1 to
		// 0. After that it runs negative until Start resets it.
		if (--synNotifyDelayFrame == 0)
		{
			NotifyRequestDataSucceed();
		}
		if (running)
		{
			if (updateStatisticColdTime > 0)
			{
				updateStatisticColdTime--;
			}
			if (getClusterPlayerColdTime > 0)
			{
				getClusterPlayerColdTime--;
			}
		}
	}

	private void OnStart()
	{
		// Flares are disabled while the galaxy is shown; OnClose turns them back on.
		FlareLayer component = Camera.main.GetComponent<FlareLayer>();
		if (component != null)
		{
			component.enabled = false;
		}
		if (UIRoot.instance != null)
		{
			UIRoot.instance.OnStartMilkyWay();
		}
	}

	private void OnClose()
	{
		FlareLayer component = Camera.main.GetComponent<FlareLayer>();
		if (component != null)
		{
			component.enabled = true;
		}
		if (UIRoot.instance != null)
		{
			UIRoot.instance.OnCloseMilkyWay();
		}
	}

	private void OnLoading(bool isSync = false)
	{
		if (UIRoot.instance != null)
		{
			UIRoot.instance.OnStartMilkyWayLoading();
		}
		if (isSync && UIMilkyWayLoadingSplash.instance != null)
		{
			UIMilkyWayLoadingSplash.instance.tarProgress = 1f;
		}
	}

	private void OnEndLoading()
	{
		if (UIRoot.instance != null)
		{
			UIRoot.instance.OnEndMilkyWayLoading();
		}
		DSPGame.NotifyOnEndMilkyWayLoading();
	}

	public bool AsyncGetSelfClusterData()
	{
		if (running)
		{
			milkyWayWebClient.SendGetAllUserDataRequest();
			return true;
		}
		return false;
	}

	/// <summary>
	/// Allows at most one request per 60 running frames. It passes seedKey with the fixed arguments
	/// 0 and 10.
	/// </summary>
	public bool AsyncGetClusterPlayerList(long seedKey)
	{
		if (running && getClusterPlayerColdTime <= 0)
		{
			milkyWayWebClient.SendGetClusterPlayerRequest(seedKey, 0, 10);
			getClusterPlayerColdTime = 60;
			return true;
		}
		return false;
	}

	public void AsyncDeleteAllUserData()
	{
		milkyWayWebClient.SendDeleteAllUserDataRequest();
	}

	public void NotifyLoginSucceed()
	{
		if (milkyWayWebClient.fullDataRequest == null && loading)
		{
			loading = false;
			readyLoad = true;
			loadErrored = true;
			OnEndLoading();
		}
	}

	/// <summary>
	/// Any login failure during loading ends the load with loadErrored set and returns to
	/// readyLoad.
	/// </summary>
	public void NotifyLoginErrored(int errorCode)
	{
		if (loading)
		{
			loading = false;
			readyLoad = true;
			loadErrored = true;
			OnEndLoading();
		}
	}

	public void NotifyRequestDataSucceed()
	{
		if (loading)
		{
			loading = false;
			loadErrored = false;
			try
			{
				// Decompressed, the data holds an int32 that is read and discarded, then the
				// top-ten player block, then a galaxy block. milkyWayData.Load reads that block
				// three times, with modes 0, 1 and 2, and the stream is rewound to the same
				// position before each pass.
				using (MemoryStream memoryStream = new MemoryStream(NetUtility.Decompress(DSPGame.milkyWayWebClient.milkyWayfullData)))
				{
					using (BinaryReader binaryReader = new BinaryReader(memoryStream))
					{
						binaryReader.ReadInt32();
						milkyWayCache.LoadTopTenPlayerData(binaryReader);
						long position = memoryStream.Position;
						milkyWayData.Load(binaryReader, 0);
						memoryStream.Seek(position, SeekOrigin.Begin);
						milkyWayData.Load(binaryReader, 1);
						memoryStream.Seek(position, SeekOrigin.Begin);
						milkyWayData.Load(binaryReader, 2);
					}
				}
			}
			catch (Exception ex)
			{
				loadErrored = true;
				Debug.LogError("Load milky way file error!" + ex.Message);
			}
			// On success the logic goes straight to running without passing through readyRun. On
			// failure it returns to readyLoad and ends the loading UI, so Start can retry.
			if (!loadErrored)
			{
				running = true;
				OnStart();
				return;
			}
			readyLoad = true;
			OnEndLoading();
		}
	}

	public void NotifyRequestDataErrored(int errorCode)
	{
		if (loading)
		{
			loading = false;
			readyLoad = true;
			loadErrored = true;
			OnEndLoading();
		}
	}

	/// <summary>
	/// Ignored unless running. Read errors and listener exceptions are both caught inside the try
	/// and only logged; on a read error the listener is not called.
	/// </summary>
	public void NotifyRequestStatisticSucceed(byte[] data)
	{
		if (running)
		{
			try
			{
				using (MemoryStream memoryStream = new MemoryStream(data))
				{
					using (BinaryReader binaryReader = new BinaryReader(memoryStream))
					{
						milkyWayData.LoadStatisticData(binaryReader);
					}
				}
				if (onUpdateStatistic != null)
				{
					onUpdateStatistic();
				}
			}
			catch (Exception ex)
			{
				Debug.LogError("Load statistic data error!\n" + ex.Message);
			}
		}
	}

	public void NotifyRequestAllUserDataSucceed(byte[] data)
	{
		if (running)
		{
			try
			{
				using (MemoryStream memoryStream = new MemoryStream(data))
				{
					using (BinaryReader binaryReader = new BinaryReader(memoryStream))
					{
						milkyWayCache.LoadAllUserData(binaryReader);
					}
				}
				if (this.onUpdateAllUserDataPlayer != null)
				{
					this.onUpdateAllUserDataPlayer();
				}
			}
			catch (Exception ex)
			{
				Debug.LogError("Load all user data error!\n" + ex.Message);
			}
		}
	}

	public void NotifyRequestAllUserDataErrored(int errorCode)
	{
	}

	public void NotifyRequestClusterPlayerSucceed(byte[] data)
	{
		if (running)
		{
			try
			{
				long arg = 0L;
				using (MemoryStream memoryStream = new MemoryStream(data))
				{
					using (BinaryReader binaryReader = new BinaryReader(memoryStream))
					{
						// Listeners receive the value returned by LoadClusterPlayers. If reading
						// throws, they are not called at all.
						arg = milkyWayCache.LoadClusterPlayers(binaryReader);
					}
				}
				if (onGetClusterPlayer != null)
				{
					onGetClusterPlayer(arg);
				}
			}
			catch (Exception ex)
			{
				Debug.LogError("Load cluster player data error!\n" + ex.Message);
			}
		}
	}

	public void NotifyRequestClusterPlayerErrored(int errorCode)
	{
		if (running)
		{
			try
			{
				if (onGetClusterPlayer != null)
				{
					// On failure, listeners receive 0 instead of a value read from the response.
					onGetClusterPlayer(0L);
				}
			}
			catch (Exception ex)
			{
				Debug.LogError("onUpdateClusterPlayer error!\n" + ex.Message);
			}
		}
	}
}
