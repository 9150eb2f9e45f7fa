/*
 * Talks to the Milky Way web service over HTTP GET. It logs in to get a login key and a download
 * id, fetches the shared galaxy data, uploads a signed summary of the player's Dyson spheres,
 * sends periodic performance reports, and issues leaderboard query and delete requests. Each
 * request is an HttpConnectParam whose URL carries every argument in its query string, handed to
 * HttpManager.GetByUrl. Results come back through the On...Succeed and On...Errored callbacks,
 * which log and mostly forward to DSPGame.milkyWayLogic or the UI. Both login paths store loginKey
 * and fullDataUrl, and the download, signed upload and delete requests read them later, so those
 * requests depend on a prior successful login. Update drives upload and report timing once started
 * is set, and Init must run before login timing so the random interval offset is set.
 */
using System;
using DSPWeb;
using UnityEngine;

public class MilkyWayWebClient
{
    /// <summary>
    /// Key returned by login, used in upload and delete signatures; it stays 0 until a login
    /// response parses.
    /// </summary>
    public int loginKey;
    /// <summary>
    /// Numeric id returned by login and placed in the download path as "download/{id}".
    /// </summary>
    public long fullDataUrl;
    /// <summary>
    /// Cached full galaxy payload; while it is non-null, a successful login does not start another
    /// download.
    /// </summary>
    public byte[] milkyWayfullData;
    /// <summary>
    /// Gates Update: until it is set, no upload or report checks run.
    /// </summary>
    public bool started;
    /// <summary>
    /// Consecutive failures of the plain login; it resets to 0 on success and limits quick retries
    /// to the first five failures.
    /// </summary>
    private int loginErrorCount;
    /// <summary>
    /// These timestamps start far in the past so the first check of each period is not held back by
    /// an earlier send.
    /// </summary>
    private double lastLoginTime = -100000.0;
    private double lastUploadTime = -100000.0;
    private double lastReportTime = -100000.0;
    private System.Random random;
    /// <summary>
    /// Drawn once in Init from [0, 1) and kept, so one client's login interval stays fixed for its
    /// lifetime.
    /// </summary>
    private double fixedRandom0;
    public HttpUrlGet loginRequest;
    public HttpUrlGet fullDataRequest;
    public HttpUrlGet uploadRequest;
    private string[] commaSeperator = new string[1] { "," };
    public static string galaxyServerAddress = Environment.GetEnvironmentVariable("MILKYWAY_SERVER") ?? "http://203.0.113.10/";
    public static string loginHeaderApi = "login/header";
    public static string uploadApi = "upload/record";
    public static string downloadFeedbackApi = "login/downloadfeedback";
    public static string uxReportApi = "ux/report";
    public static string getStatisticApi = "query/statisticdata";
    public static string getHighlightPlayerApi = "query/alluserdata";
    public static string getClusterUserPageApi = "query/clusteruserpage";
    public static string deleteAllUserData = "query/deletealluserdata";

    /// <summary>
    /// Seconds between logins, from 850 up to just under 950. For example, fixedRandom0 = 0.37
    /// gives 887 s. Before Init runs it is 850.
    /// </summary>
    private double loginInterval => 850.0 + fixedRandom0 * 100.0;

    private double uploadInterval => 300.0;

    private double reportInterval => 300.0;

    /// <summary>
    /// Wall-clock seconds: ToOADate gives days as a double, a fixed day count is subtracted, and
    /// the remainder times 86400 is seconds. Callers only compare differences of it against the
    /// intervals.
    /// </summary>
    private double time => (System.DateTime.UtcNow.ToOADate() - 44217.0) * 86400.0;

    /// <summary>
    /// Upload is allowed only when the option is not Ban, a non-demo game is running, the signed-in
    /// account is non-null and not Standalone, that account owns the loaded game, and the game is
    /// not in sandbox mode.
    /// </summary>
    private bool canUploadGame
    {
      get
      {
        return DSPGame.globalOption.dataUploadToMilkyWay != EUploadDataToMilkyWay.Ban && GameMain.data != null && (!GameMain.instance.isMenuDemo && GameMain.isRunning) && (!AccountData.me.isNull && AccountData.me.platform != ESalePlatform.Standalone && (GameMain.data.account == AccountData.me && !GameMain.data.gameDesc.isSandboxMode));
      }
    }

    /// <summary>
    /// Reports are sent only from a running, non-demo game that is not paused, not
    /// fullscreen-paused and not showing a fullscreen GUI.
    /// </summary>
    private bool canReportUx
    {
      get
      {
        return GameMain.data != null && !GameMain.instance.isMenuDemo && (GameMain.isRunning && !GameMain.isPaused) && (!GameMain.isFullscreenPaused && !VFInput.inFullscreenGUI);
      }
    }

    public void Init()
    {
      this.random = new System.Random(Environment.TickCount);
      this.fixedRandom0 = this.random.NextDouble();
    }

    public void Free()
    {
    }

    public bool SendLoginRequest()
    {
      // The timestamp is taken before the account checks, so an ineligible account still waits a
      // full loginInterval before the next attempt.
      this.lastLoginTime = this.time;
      ulong userId = AccountData.me.userId;
      // Rejects user id 0 and any platform value at or below Standalone in the enum's order.
      if (userId <= 0UL || AccountData.me.platform <= ESalePlatform.Standalone)
        return false;
      HttpConnectParam httpConnectParam = new HttpConnectParam();
      httpConnectParam.url = string.Format("{0}{1}?user_id={2}", new object[3]
      {
        MilkyWayWebClient.galaxyServerAddress,
        MilkyWayWebClient.loginHeaderApi,
        userId
      });
      httpConnectParam.downloadHandler = new UnityEngine.Networking.DownloadHandlerBuffer();
      httpConnectParam.successDelegate = new HttpRequestSuccessDelegate(this.OnLoginSucceed);
      httpConnectParam.errorDelegate = new HttpRequestErrorDelegate(this.OnLoginErrored);
      httpConnectParam.responseTimeoutTime = 30;
      httpConnectParam.maxTimeoutTime = 120;
      this.loginRequest = HttpManager.GetByUrl(httpConnectParam);
      return true;
    }

    /// <summary>
    /// Separate login used only to refresh loginKey before uploading; its success handler goes on
    /// to SendUploadRecordRequest.
    /// </summary>
    public bool SendUploadLoginRequest()
    {
      // Own throttle of 119 s, independent of uploadInterval. lastUploadTime is set before the
      // eligibility checks, so a rejected call also uses up the window.
      if (time - this.lastUploadTime <= 119.0)
        return false;
      this.lastUploadTime = time;
      ulong userId = AccountData.me.userId;
      if (userId <= 0UL || AccountData.me.platform <= ESalePlatform.Standalone || !canUploadGame)
        return false;
      HttpConnectParam httpConnectParam = new HttpConnectParam();
      httpConnectParam.url = string.Format("{0}{1}?user_id={2}", new object[3]
      {
        MilkyWayWebClient.galaxyServerAddress,
        MilkyWayWebClient.loginHeaderApi,
        AccountData.me.userId
      });
      httpConnectParam.downloadHandler = new UnityEngine.Networking.DownloadHandlerBuffer();
      httpConnectParam.successDelegate = new HttpRequestSuccessDelegate(this.OnUploadLoginSucceed);
      httpConnectParam.errorDelegate = new HttpRequestErrorDelegate(this.OnUploadLoginErrored);
      httpConnectParam.responseTimeoutTime = 30;
      httpConnectParam.maxTimeoutTime = 120;
      // Shares the loginRequest field with the plain login, so whichever was sent last is the one
      // the success handlers check and read reqTime from.
      this.loginRequest = HttpManager.GetByUrl(httpConnectParam);
      return true;
    }

    public void SendFullDataDownloadRequest()
    {
      // Any non-null fullDataRequest makes this return without sending, including one stored by
      // the query requests further down.
      if (this.fullDataRequest != null)
        return;
      HttpConnectParam httpConnectParam = new HttpConnectParam();
      httpConnectParam.url = string.Format("{0}download/{1}", new object[2]
      {
        MilkyWayWebClient.galaxyServerAddress,
        this.fullDataUrl
      });
      httpConnectParam.downloadHandler = new UnityEngine.Networking.DownloadHandlerBuffer();
      httpConnectParam.successDelegate = new HttpRequestSuccessDelegate(this.OnFullDataSucceed);
      httpConnectParam.errorDelegate = new HttpRequestErrorDelegate(this.OnFullDataErrored);
      // Progress is reported straight to the loading splash while the payload downloads.
      httpConnectParam.progressDelegate = new HttpProgressNotifyDelegate(UIMilkyWayLoadingSplash.LoadingProgressCallBack);
      httpConnectParam.responseTimeoutTime = 60;
      httpConnectParam.maxTimeoutTime = 300;
      this.fullDataRequest = HttpManager.GetByUrl(httpConnectParam);
    }

    /// <summary>
    /// Fire-and-forget: no callbacks. result is the byte count on success or 0 on failure, and
    /// time_cost is the request time.
    /// </summary>
    public void SendDownloadFeedback(int result, double time_cost)
    {
      HttpConnectParam httpConnectParam = new HttpConnectParam();
      httpConnectParam.url = string.Format("{0}{1}?user_id={2}&result={3}&time_cost={4}", (object) MilkyWayWebClient.galaxyServerAddress, (object) MilkyWayWebClient.downloadFeedbackApi, (object) AccountData.me.userId, (object) result, (object) time_cost);
      httpConnectParam.downloadHandler = new UnityEngine.Networking.DownloadHandlerBuffer();
      httpConnectParam.responseTimeoutTime = 60;
      httpConnectParam.maxTimeoutTime = 300;
      HttpManager.GetByUrl(httpConnectParam);
    }

    public void SendUploadRecordRequest(GameData gameData)
    {
      // Uploads only the signed-in player's own non-Standalone game, and re-checks canUploadGame
      // because it is also reached from the login callback.
      if (!canUploadGame || AccountData.me.isNull || (gameData.account.isNull || gameData.account != AccountData.me) || gameData.account.platform == ESalePlatform.Standalone)
        return;
      ulong num1 = 0;
      int num2 = 0;
      int num3 = 0;
      int num4 = 0;
      long num5 = 0;
      int num6 = 0;
      long num7 = 0;
      // Totals over all non-null spheres: generation this tick, swarm sails, nodes, frames, cell
      // points and structure points. num2 counts spheres with positive generation.
      foreach (DysonSphere dysonSphere in gameData.dysonSpheres)
      {
        if (dysonSphere != null)
        {
          num1 += (ulong) dysonSphere.energyGenCurrentTick;
          num5 += (long) dysonSphere.swarm.sailCount;
          num3 += dysonSphere.totalConstructedNodeCount;
          num4 += dysonSphere.totalConstructedFrameCount;
          num7 += dysonSphere.totalConstructedCellPoint;
          num6 += dysonSphere.totalConstructedStructurePoint;
          if (dysonSphere.energyGenCurrentTick > 0L)
            ++num2;
        }
      }
      // Nothing is sent when total generation is zero. lastUploadTime is advanced only past this
      // point, so an idle save keeps the earlier timestamp.
      if (num1 <= 0UL)
        return;
      this.lastUploadTime = this.time;
      FactoryProductionStat[] factoryStatPool = gameData.statistics.production.factoryStatPool;
      long num8 = 0;
      long num9 = 0;
      long num10 = 0;
      long num11 = 0;
      long num12 = 0;
      long num13 = 0;
      long num14 = 0;
      long num15 = 0;
      long num16 = 0;
      long num17 = 0;
      long num18 = 0;
      long num19 = 0;
      long num20 = 0;
      float miningCostRate = gameData.history.miningCostRate;
      int num21 = 0;
      // For each factory, the production index of each listed item id is looked up in
      // productIndices and total[6] is added. Item 1503 uses total[13] instead.
      for (int index = 0; index < factoryStatPool.Length; ++index)
      {
        if (factoryStatPool[index] != null)
        {
          ProductStat[] productPool = factoryStatPool[index].productPool;
          if (productPool != null)
          {
            int idx = factoryStatPool[index].productIndices[6001];
            if (productPool[idx] != null)
              num8 += productPool[idx].total[6];
            idx = factoryStatPool[index].productIndices[6002];
            if (productPool[idx] != null)
              num9 += productPool[idx].total[6];
            idx = factoryStatPool[index].productIndices[6003];
            if (productPool[idx] != null)
              num10 += productPool[idx].total[6];
            idx = factoryStatPool[index].productIndices[6004];
            if (productPool[idx] != null)
              num11 += productPool[idx].total[6];
            idx = factoryStatPool[index].productIndices[6005];
            if (productPool[idx] != null)
              num12 += productPool[idx].total[6];
            idx = factoryStatPool[index].productIndices[6006];
            if (productPool[idx] != null)
              num13 += productPool[idx].total[6];
            idx = factoryStatPool[index].productIndices[1304];
            if (productPool[idx] != null)
              num14 += productPool[idx].total[6];
            idx = factoryStatPool[index].productIndices[1404];
            if (productPool[idx] != null)
              num15 += productPool[idx].total[6];
            idx = factoryStatPool[index].productIndices[1125];
            if (productPool[idx] != null)
              num16 += productPool[idx].total[6];
            idx = factoryStatPool[index].productIndices[1126];
            if (productPool[idx] != null)
              num17 += productPool[idx].total[6];
            idx = factoryStatPool[index].productIndices[1501];
            if (productPool[idx] != null)
              num18 += productPool[idx].total[6];
            idx = factoryStatPool[index].productIndices[1503];
            if (productPool[idx] != null)
              num19 += productPool[idx].total[13];
            idx = factoryStatPool[index].productIndices[11901];
            if (productPool[idx] != null)
              num20 += productPool[idx].total[6];
          }
        }
      }
      long clusterSeedKey = gameData.GetClusterSeedKey();
      long userId = (long) gameData.account.userId;
      byte num22 = (byte) gameData.account.platform;
      string userName = gameData.account.userName;
      long num23 = (long) num1;
      int num24 = num2;
      int num25 = num3;
      int num26 = num4;
      long num27 = num5;
      int num28 = num6;
      long num29 = num7;
      // Evidence string: "0x" plus the build number and the {16} argument, followed by
      // "n<id>x<value>" pairs for each total. Key 20001 is the mining cost rate times 1,000,000
      // with no decimals, so a rate of 0.8 becomes 800000.
      string num30 = string.Format("0x{15}{16}n6001x{0}n6002x{1}n6003x{2}n6004x{3}n6005x{4}n6006x{5}n1304x{6}n1404x{7}n1125x{8}n1126x{9}n1501x{10}n1503x{11}n11901x{12}n20001x{13:0}n99999x{14}", (object) num8, (object) num9, (object) num10, (object) num11, (object) num12, (object) num13, (object) num14, (object) num15, (object) num16, (object) num17, (object) num18, (object) num19, (object) num20, (object) (miningCostRate * 1000000f), (object) num21, (object) GameConfig.gameVersion.Build, (object) 0);
      // 1 only when the option is Anonymous, otherwise 0.
      byte num31 = DSPGame.globalOption.dataUploadToMilkyWay != EUploadDataToMilkyWay.Anonymous ? (byte) 0 : (byte) 1;
      // MD5 of the twelve upload values joined by "+", with loginKey last. The same values appear
      // in the query string, so any change to one must be made in both format strings.
      string str1 = MD5F.Compute(string.Format("{0}+{1}+{2}+{3}+{4}+{5}+{6}+{7}+{8}+{9}+{10}+{11}", (object) clusterSeedKey, (object) userId, (object) num22, (object) num23, (object) num24, (object) num25, (object) num26, (object) num27, (object) num28, (object) num29, (object) num30, (object) this.loginKey));
      HttpConnectParam httpConnectParam = new HttpConnectParam();
      // Only userName is URL-escaped. The other arguments are numbers or the evidence string,
      // which holds digits and the letters x and n.
      httpConnectParam.url = string.Format("{0}{1}?seed={2}&user_id={3}&platform={4}&user_name={5}&cluster_generation={6}&dyson_sphere_count={7}&dyson_node_count={8}&dyson_frame_count={9}&total_sail={10}&total_sp={11}&total_cp={12}&evidence={13}&is_anonymous={14}&login_key={15}&signature={16}", (object) MilkyWayWebClient.galaxyServerAddress, (object) MilkyWayWebClient.uploadApi, (object) clusterSeedKey, (object) userId, (object) num22, (object) Uri.EscapeDataString(userName), (object) num23, (object) num24, (object) num25, (object) num26, (object) num27, (object) num28, (object) num29, (object) num30, (object) num31, (object) this.loginKey, (object) str1);
      httpConnectParam.downloadHandler = new UnityEngine.Networking.DownloadHandlerBuffer();
      httpConnectParam.successDelegate = new HttpRequestSuccessDelegate(this.OnUploadSucceed);
      httpConnectParam.errorDelegate = new HttpRequestErrorDelegate(this.OnUploadErrored);
      // Only an overall timeout is set here; no separate response timeout is given.
      httpConnectParam.maxTimeoutTime = 30;
      this.uploadRequest = HttpManager.GetByUrl(httpConnectParam);
    }

    public void SendReportRequest()
    {
      if (!canReportUx)
        return;
      this.lastReportTime = this.time;
      // With no signed-in user id, the galaxy seed plus 10000000000 is sent as user_id instead.
      // The next check drops the report only if that sum is zero.
      long num1 = (long) AccountData.me.userId;
      if (num1 == 0L)
        num1 = GameMain.data.gameDesc.galaxySeed + 10000000000L;
      if (num1 == 0L)
        return;
      long userId = (long) GameMain.data.account.userId;
      int build = GameConfig.gameVersion.Build;
      long gameTick = GameMain.gameTick;
      double timeSinceStart = GlobalObject.timeSinceStart;
      int opCounter = GlobalObject.opCounter;
      // Index 1 holds the total CPU time; indices 2 to 42 are the per-entry breakdown below.
      // Values are multiplied by 1000 before formatting.
      double num2 = PerformanceMonitor.timeCostsShowing[1] * 1000.0;
      string str1 = "";
      // Threads in use, capped at the processor count.
      int val2 = Math.Min(GameMain.multithreadSystem.usedThreadCnt, SystemInfo.processorCount);
      long num3 = PerformanceMonitor.dataLengths[1];
      string str2 = "";
      // Rounds half up by adding 0.5 before truncation, so 59.6 fps becomes 60.
      int num4 = (int) ((double) FPSController.averageFPS + 0.5);
      int num5 = (int) ((double) FPSController.averageUPS + 0.5);
      // Appends "Name-time|" for each CPU entry above 0.0001, naming it by its ECpuWorkEntry
      // value. For example, 0.25 becomes "Name-0.2500|".
      for (int index = 2; index < 43; ++index)
      {
        double num6 = PerformanceMonitor.timeCostsShowing[index] * 1000.0;
        if (num6 > 0.0001)
        {
          string str3 = ((ECpuWorkEntry) index).ToString() + "-" + num6.ToString("0.0000");
          string str4 = str3 + "|";
          str1 += str4;
        }
      }
      // Same scheme for save-data lengths at indices 2 to 38, each nonzero length written as a
      // whole number.
      for (int index = 2; index < 39; ++index)
      {
        long dataLength = PerformanceMonitor.dataLengths[index];
        if (dataLength > 0L)
        {
          string str5 = ((ESaveDataEntry) index).ToString() + "-" + dataLength.ToString("0");
          string str6 = str5 + "|";
          str2 += str6;
        }
      }
      HttpConnectParam httpConnectParam = new HttpConnectParam();
      httpConnectParam.url = string.Format("{0}{1}?user_id={2}&owner_id={3}&version={4}&game_tick={5}&game_time={6:0.00}&game_exp={7}&cpu_time={8:0.0000}&cpu_detail={9}&thread_count={10}&data_len={11}&data_detail={12}&fps={13}&ups={14}&pwd=YOUR_REPORT_PASSWORD", (object) MilkyWayWebClient.galaxyServerAddress, (object) MilkyWayWebClient.uxReportApi, (object) num1, (object) userId, (object) build, (object) gameTick, (object) timeSinceStart, (object) opCounter, (object) num2, (object) str1, (object) val2, (object) num3, (object) str2, (object) num4, (object) num5);
      httpConnectParam.downloadHandler = new UnityEngine.Networking.DownloadHandlerBuffer();
      httpConnectParam.responseTimeoutTime = 60;
      httpConnectParam.maxTimeoutTime = 120;
      HttpManager.GetByUrl(httpConnectParam);
    }

    /// <summary>
    /// The statistic, all-user and cluster-page queries pass the raw response bytes to
    /// milkyWayLogic unparsed. All of them overwrite fullDataRequest.
    /// </summary>
    public void SendGetStatisticRequest()
    {
      HttpConnectParam httpConnectParam = new HttpConnectParam();
      httpConnectParam.url = string.Format("{0}{1}?user_id={2}&platform={3}", (object) MilkyWayWebClient.galaxyServerAddress, (object) MilkyWayWebClient.getStatisticApi, (object) (long) AccountData.me.userId, (object) (int) AccountData.me.platform);
      httpConnectParam.downloadHandler = new UnityEngine.Networking.DownloadHandlerBuffer();
      httpConnectParam.successDelegate = new HttpRequestSuccessDelegate(this.OnGetStatisticSucceed);
      // This query has no error delegate, so a failure reaches no callback here.
      httpConnectParam.responseTimeoutTime = 30;
      httpConnectParam.maxTimeoutTime = 120;
      this.fullDataRequest = HttpManager.GetByUrl(httpConnectParam);
    }

    public void SendGetAllUserDataRequest()
    {
      HttpConnectParam httpConnectParam = new HttpConnectParam();
      httpConnectParam.url = string.Format("{0}{1}?user_id={2}&platform={3}", (object) MilkyWayWebClient.galaxyServerAddress, (object) MilkyWayWebClient.getHighlightPlayerApi, (object) (long) AccountData.me.userId, (object) (int) AccountData.me.platform);
      httpConnectParam.downloadHandler = new UnityEngine.Networking.DownloadHandlerBuffer();
      httpConnectParam.successDelegate = new HttpRequestSuccessDelegate(this.OnGetAllUserDataSucceed);
      httpConnectParam.errorDelegate = new HttpRequestErrorDelegate(this.OnGetAllUserDataErrored);
      httpConnectParam.responseTimeoutTime = 30;
      httpConnectParam.maxTimeoutTime = 120;
      this.fullDataRequest = HttpManager.GetByUrl(httpConnectParam);
    }

    /// <summary>
    /// seedKey, pageIndex and pageSize go into the URL unchanged, with no range checks.
    /// </summary>
    public void SendGetClusterPlayerRequest(long seedKey, int pageIndex, int pageSize)
    {
      HttpConnectParam httpConnectParam = new HttpConnectParam();
      httpConnectParam.url = string.Format("{0}{1}?seed={2}&page_index={3}&page_size={4}&user_id={5}&platform={6}", (object) MilkyWayWebClient.galaxyServerAddress, (object) MilkyWayWebClient.getClusterUserPageApi, (object) seedKey, (object) pageIndex, (object) pageSize, (object) (long) AccountData.me.userId, (object) (int) AccountData.me.platform);
      httpConnectParam.downloadHandler = new UnityEngine.Networking.DownloadHandlerBuffer();
      httpConnectParam.successDelegate = new HttpRequestSuccessDelegate(this.OnGetClusterUserPageSucceed);
      httpConnectParam.errorDelegate = new HttpRequestErrorDelegate(this.OnGetClusterUserPageErrored);
      httpConnectParam.responseTimeoutTime = 30;
      httpConnectParam.maxTimeoutTime = 120;
      this.fullDataRequest = HttpManager.GetByUrl(httpConnectParam);
    }

    public void SendDeleteAllUserDataRequest()
    {
      HttpConnectParam httpConnectParam = new HttpConnectParam();
      long userId = (long) AccountData.me.userId;
      int platform = (int) AccountData.me.platform;
      // Signature is MD5 of "userId+platform+loginKey". For example, 42, platform 3 and key 7 hash
      // "42+3+7".
      string str = MD5F.Compute(string.Format("{0}+{1}+{2}", (object) userId, (object) platform, (object) this.loginKey));
      httpConnectParam.url = string.Format("{0}{1}?user_id={2}&platform={3}&login_key={4}&signature={5}", (object) MilkyWayWebClient.galaxyServerAddress, (object) MilkyWayWebClient.deleteAllUserData, (object) userId, (object) platform, (object) this.loginKey, (object) str);
      httpConnectParam.downloadHandler = new UnityEngine.Networking.DownloadHandlerBuffer();
      httpConnectParam.successDelegate = new HttpRequestSuccessDelegate(this.OnDeleteAllUserDataSucceed);
      httpConnectParam.errorDelegate = new HttpRequestErrorDelegate(this.OnDeleteAllUserDataErrored);
      // Shorter timeouts than the other requests: 10 s for a response and 20 s overall.
      httpConnectParam.responseTimeoutTime = 10;
      httpConnectParam.maxTimeoutTime = 20;
      this.fullDataRequest = HttpManager.GetByUrl(httpConnectParam);
    }

    public void OnLoginSucceed(UnityEngine.Networking.DownloadHandler handler)
    {
      // Ignores a callback that arrives after loginRequest has been cleared.
      if (!(this.loginRequest != null))
        return;
      UnityEngine.Debug.Log((object) ("Milky Way login succeed, request time = " + this.loginRequest.reqTime.ToString("0.000")));
      this.loginErrorCount = 0;
      // Expects "key,id". For example, "123,456" sets loginKey 123 and fullDataUrl 456. A field
      // that fails to parse is set to 0 by TryParse, and fewer than two fields keep the old
      // values.
      string[] strArray = handler.text.Split(this.commaSeperator, StringSplitOptions.RemoveEmptyEntries);
      if (strArray.Length >= 2)
      {
        int.TryParse(strArray[0], out this.loginKey);
        long.TryParse(strArray[1], out this.fullDataUrl);
      }
      // Downloads only when both values are positive and no payload is cached yet. milkyWayLogic
      // is notified of the login either way.
      if (this.loginKey > 0 && this.fullDataUrl > 0L && this.milkyWayfullData == null)
        this.SendFullDataDownloadRequest();
      DSPGame.milkyWayLogic.NotifyLoginSucceed();
    }

    public void OnLoginErrored(HTTP_ERROR_TYPE errorType, string errorInfo, int errorCode)
    {
      ++this.loginErrorCount;
      UnityEngine.Debug.LogError((object) "Milky Way login error!");
      // For the first five consecutive failures, lastLoginTime is backdated so that time minus
      // lastLoginTime is loginInterval minus 10, and CheckLoginPeriod retries about 10 s later.
      // After that, the full interval applies.
      if (this.loginErrorCount <= 5)
        this.lastLoginTime = this.time - this.loginInterval + 10.0;
      DSPGame.milkyWayLogic.NotifyLoginErrored(errorCode);
    }

    public void OnUploadLoginSucceed(UnityEngine.Networking.DownloadHandler handler)
    {
      if (!(this.loginRequest != null))
        return;
      UnityEngine.Debug.Log((object) ("Milky Way login (for upload) succeed, request time = " + this.loginRequest.reqTime.ToString("0.000")));
      string[] strArray = handler.text.Split(this.commaSeperator, StringSplitOptions.RemoveEmptyEntries);
      if (strArray.Length >= 2)
      {
        // Same parsing as OnLoginSucceed, but loginErrorCount is left alone and no download is
        // started.
        int.TryParse(strArray[0], out this.loginKey);
        long.TryParse(strArray[1], out this.fullDataUrl);
      }
      // Uploads the currently loaded game only with a positive key and id while uploading is still
      // allowed.
      if (this.loginKey <= 0 || this.fullDataUrl <= 0L || !this.canUploadGame)
        return;
      this.SendUploadRecordRequest(GameMain.data);
    }

    public void OnUploadLoginErrored(HTTP_ERROR_TYPE errorType, string errorInfo, int errorCode)
    {
      UnityEngine.Debug.LogError((object) "Milky Way login error! (for upload)");
    }

    public void OnFullDataSucceed(UnityEngine.Networking.DownloadHandler handler)
    {
      if (!(this.fullDataRequest != null))
        return;
      // A payload of 20 bytes or fewer counts as a failure, and it is reported to milkyWayLogic
      // with code -1.
      if (handler.data.Length > 20)
      {
        UnityEngine.Debug.Log((object) ("Milky Way full data download succeed! request time = " + this.fullDataRequest.reqTime.ToString("0.000")));
        this.milkyWayfullData = handler.data;
        UnityEngine.Debug.Log((object) (this.milkyWayfullData.Length.ToString("N0") + " bytes downloaded."));
        // Feedback carries the byte count and request time; failures send 0.
        this.SendDownloadFeedback(this.milkyWayfullData.Length, this.fullDataRequest.reqTime);
        DSPGame.milkyWayLogic.NotifyRequestDataSucceed();
      }
      else
      {
        UnityEngine.Debug.LogError((object) "Milky Way full data download error! data is wrong!");
        this.SendDownloadFeedback(0, this.fullDataRequest.reqTime);
        DSPGame.milkyWayLogic.NotifyRequestDataErrored(-1);
      }
    }

    public void OnFullDataErrored(HTTP_ERROR_TYPE errorType, string errorInfo, int errorCode)
    {
      UnityEngine.Debug.LogError((object) "Milky Way full data download error!");
      if (!(this.fullDataRequest != null))
        return;
      this.SendDownloadFeedback(0, this.fullDataRequest.reqTime);
      DSPGame.milkyWayLogic.NotifyRequestDataErrored(errorCode);
    }

    public void OnUploadSucceed(UnityEngine.Networking.DownloadHandler handler)
    {
      if (!(this.uploadRequest != null))
        return;
      int result = -1;
      // Text that is not an integer is treated as result -1.
      if (!int.TryParse(handler.text, out result))
        result = -1;
      // Result codes 0 and 20 count as accepted. Any other code is only logged as a warning, with
      // no retry here.
      if (result == 0 || result == 20)
      {
        UnityEngine.Debug.Log((object) ("Update cluster record:  Result code = " + (object) result + " ; Request time = " + this.uploadRequest.reqTime.ToString("0.000")));
        DSPGame.UnloadMilkyWay();
        // The unload happens before this check, so it runs even without a scenario.
        if (GameMain.gameScenario == null)
          return;
        GameMain.gameScenario.NotifyOnUploadMilkyWay();
      }
      else
        UnityEngine.Debug.LogWarning((object) ("Update cluster record:  Result code = " + (object) result + " ; Request time = " + this.uploadRequest.reqTime.ToString("0.000")));
    }

    public void OnUploadErrored(HTTP_ERROR_TYPE errorType, string errorInfo, int errorCode)
    {
      UnityEngine.Debug.LogError((object) "Update cluster record: Network Error");
    }

    public void OnGetStatisticSucceed(UnityEngine.Networking.DownloadHandler handler)
    {
      DSPGame.milkyWayLogic.NotifyRequestStatisticSucceed(handler.data);
    }

    public void OnGetAllUserDataSucceed(UnityEngine.Networking.DownloadHandler handler)
    {
      DSPGame.milkyWayLogic.NotifyRequestAllUserDataSucceed(handler.data);
    }

    public void OnGetAllUserDataErrored(HTTP_ERROR_TYPE errorType, string errorInfo, int errorCode)
    {
      DSPGame.milkyWayLogic.NotifyRequestAllUserDataErrored(errorCode);
    }

    public void OnGetClusterUserPageSucceed(UnityEngine.Networking.DownloadHandler handler)
    {
      DSPGame.milkyWayLogic.NotifyRequestClusterPlayerSucceed(handler.data);
    }

    public void OnGetClusterUserPageErrored(HTTP_ERROR_TYPE errorType, string errorInfo, int errorCode)
    {
      DSPGame.milkyWayLogic.NotifyRequestClusterPlayerErrored(errorCode);
    }

    public void OnDeleteAllUserDataSucceed(UnityEngine.Networking.DownloadHandler handler)
    {
      // Each delete outcome is shown in the option window only when a UI root exists: true on
      // success, false on error.
      if (!(UIRoot.instance != null))
        return;
      UIRoot.instance.optionWindow.ClearOwnDataFormMilkyWay(true);
    }

    public void OnDeleteAllUserDataErrored(HTTP_ERROR_TYPE errorType, string errorInfo, int errorCode)
    {
      if (!(UIRoot.instance != null))
        return;
      UIRoot.instance.optionWindow.ClearOwnDataFormMilkyWay(false);
    }

    /// <summary>
    /// Only upload and report timing run here; CheckLoginPeriod is public and has to be called
    /// separately.
    /// </summary>
    public void Update(float dt)
    {
      if (!this.started)
        return;
      this.CheckUploadPeriod();
      this.CheckReportPeriod();
    }

    public void CheckLoginPeriod()
    {
      // Strict comparison: a login is sent only once more than loginInterval seconds have passed.
      if (time - this.lastLoginTime <= this.loginInterval)
        return;
      this.SendLoginRequest();
    }

    public void CheckUploadPeriod()
    {
      // The upload login sent from here applies its own 119 s throttle as well.
      if (time - this.lastUploadTime <= this.uploadInterval || !canUploadGame)
        return;
      this.SendUploadLoginRequest();
    }

    public void CheckReportPeriod()
    {
      if (time - this.lastReportTime <= this.reportInterval || !canReportUx)
        return;
      try
      {
        // When the autosave interval is under 110 s, reports go out whenever the period has
        // elapsed. Otherwise they are kept away from saves.
        if ((double) UIAutoSave.autoSaveTime < 110.0)
        {
          this.SendReportRequest();
        }
        else
        {
          // Ticks since the last save, divided by 60, give seconds. For example, with autosave at
          // 300 s and 6000 ticks since the save, num1 = 100 and num2 = 200, so the report is sent.
          float num1 = (float) (GameMain.gameTick - UIAutoSave.lastSaveTick) * 1f / 60f;
          float num2 = UIAutoSave.autoSaveTime - num1;
          // Skips when a save was 80 s ago or less, or the next one is 20 s away or less.
          // lastReportTime is not advanced, so the next Update tries again.
          if ((double) num1 <= 80.0 || (double) num2 <= 20.0)
            return;
          this.SendReportRequest();
        }
      }
      catch
      {
      }
    }
}
