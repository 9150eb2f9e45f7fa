/*
 * Drives load tests of an HTTP service from an on-screen button panel and, optionally, from every
 * fixed step. Each request helper fills a request object from the inspector fields, signs it with
 * NetUtility.Sign, serializes it with JsonUtility and posts it to address:port plus an endpoint
 * path. SuccessCallBack and ErrorCallBack count the outcomes into successNum and failNum. Four
 * helpers post through a fresh child GameObject carrying its own HttpPostByJson component, while
 * SaveByManager hands the same kind of parameters to the static HttpManager.PostByJson. The
 * private offsets idInc and seedInc, advanced in FixedUpdate, shift the user id and seed so that
 * requests from different steps carry different values.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

public class TestHttp : MonoBehaviour
{
    /// <summary>
    /// Base user id: SaveUserData, GetPage and GetTopTen add idInc to it, while SaveByManager sends
    /// it unchanged.
    /// </summary>
    public UInt64 userId = 76561198101820754UL;
    public string userName = "test_user";
    /// <summary>
    /// Base seed: SaveUserData and GetPage add seedInc to it, while SaveByManager sends it
    /// unchanged.
    /// </summary>
    public Int64 seedKey = 5546566606499000L;
    public UInt64 generatingCapacity = 459857129UL;
    public Int64 totalItemSailProduct = 9065678L;
    public Int64 totalSailOnSwarm = 57781L;
    public Int64 totalNodeOnLayer = 1104L;
    public Int64 totalCellOnLayer = 692694L;
    public Int64 totalSailLaunchToDysonSphere = 8059575L;
    public Int64 totalFrameOnLayer = 50L;
    public Int64 totalStructureOnLayer = 1000000L;
    public Int32 dysonSphereCount = 5;
    public string address = "localhost";
    public string port = "10001";
    public string saveUri = "dsp/user/dysonSphereData-save";
    public string getPageUri = "dsp/user/clusterUserPage";
    public string downLoadUri = "dsp/galaxyIndex";
    public string topTenUri = "dsp/user/highlightUserData";
    public string downLoadFilePath = "D:\\galaxyDown";
    /// <summary>
    /// Both timeouts are copied into every HttpConnectParam as responseTimeoutTime and
    /// maxTimeoutTime.
    /// </summary>
    public int responseTimeOut = 20;
    public int fmaxTimeOut = 120;
    /// <summary>
    /// Only the callbacks increase these counters, and only the clear button resets them.
    /// </summary>
    public int successNum = 0, failNum = 0;
    public HttpManager manager;
    /// <summary>
    /// These offsets grow in FixedUpdate while updateReq is set, and the clear button sets them
    /// back to zero.
    /// </summary>
    private ulong idInc = 0UL;
    private Int64 seedInc = 0L;
    /// <summary>
    /// When true, FixedUpdate sends requests on a schedule keyed to the frame count.
    /// </summary>
    public bool updateReq = false;
    public Transform cube;

    private void SuccessCallBack(DownloadHandler handle)
    {
        Debug.Log("Success");
        // Counts each request that reaches the success delegate; the handler's contents are not
        // read.
        successNum++;
    }

    private void ErrorCallBack(DSPWeb.HTTP_ERROR_TYPE type, string errorInfo, int errorCode)
    {
        Debug.Log("type: " + type + " errorInfo: " + errorInfo + " errorCode: " + errorCode);
        // Logs the error kind, message and code, then counts the failure.
        failNum++;
    }

    private void SaveUserData()
    {
        ReqSaveUserData reqSaveUserData = new ReqSaveUserData();
        reqSaveUserData.platform = 1;
        // idInc shifts the id, so requests sent in different fixed steps under updateReq carry
        // different ids.
        reqSaveUserData.userId = userId + idInc;
        reqSaveUserData.userName = userName;
        reqSaveUserData.seedKey = seedKey + seedInc;
        reqSaveUserData.generatingCapacity = generatingCapacity;
        reqSaveUserData.totalItemSailProduct = totalItemSailProduct;
        reqSaveUserData.totalSailOnSwarm = totalSailOnSwarm;
        reqSaveUserData.totalNodeOnLayer = totalNodeOnLayer;
        reqSaveUserData.totalCellOnLayer = totalCellOnLayer;
        reqSaveUserData.totalFrameOnLayer = totalFrameOnLayer;
        reqSaveUserData.totalStructureOnLayer = totalStructureOnLayer;
        reqSaveUserData.totalSailLaunchToDysonSphere = totalSailLaunchToDysonSphere;
        reqSaveUserData.dysonSphereCount = dysonSphereCount;

        // Sign runs after every field is set, and ToJson runs after signing, so the serialized
        // JSON carries a signCode computed from the values actually sent.
        reqSaveUserData.signCode = NetUtility.Sign(reqSaveUserData);

        string jsonObj = JsonUtility.ToJson(reqSaveUserData);

        // Each request gets its own child GameObject with a new HttpPostByJson component, so a
        // 500-request click adds 500 children under this object.
        GameObject dataObj = new GameObject();
        dataObj.transform.parent = this.transform;
        DSPWeb.HttpPostByJson httpPost = dataObj.AddComponent<DSPWeb.HttpPostByJson>();
        DSPWeb.HttpConnectParam httpConnectParam = new DSPWeb.HttpConnectParam();
        httpConnectParam.url = "http://" + address + ":" + port + "/" + saveUri;
        httpConnectParam.SetTextData(jsonObj);
        httpConnectParam.successDelegate = new DSPWeb.HttpRequestSuccessDelegate(SuccessCallBack);
        httpConnectParam.errorDelegate = new DSPWeb.HttpRequestErrorDelegate(this.ErrorCallBack);
        httpConnectParam.responseTimeoutTime = responseTimeOut;
        httpConnectParam.maxTimeoutTime = fmaxTimeOut;
        // Each request gets its own DownloadHandlerBuffer, so no handler is shared between
        // requests.
        httpConnectParam.downloadHandler = new DownloadHandlerBuffer();
        httpPost.SetConnectInfo(httpConnectParam);
        httpPost.SendRequest();
    }

    private void GetPage()
    {
        ReqGetClusterPlayerList reqGetClusterPlayerList = new ReqGetClusterPlayerList();
        reqGetClusterPlayerList.platform = 1;
        // The page request uses the same offset id and seed as SaveUserData, so in any one step
        // both requests name the same pairing.
        reqGetClusterPlayerList.userId = userId + idInc;
        reqGetClusterPlayerList.seedKey = seedKey + seedInc;


        reqGetClusterPlayerList.signCode = NetUtility.Sign(reqGetClusterPlayerList);

        string jsonObj = JsonUtility.ToJson(reqGetClusterPlayerList);

        GameObject dataObj = new GameObject();
        dataObj.transform.parent = this.transform;
        DSPWeb.HttpPostByJson httpPost = dataObj.AddComponent<DSPWeb.HttpPostByJson>();
        DSPWeb.HttpConnectParam httpConnectParam = new DSPWeb.HttpConnectParam();
        httpConnectParam.url = "http://" + address + ":" + port + "/" + getPageUri;
        httpConnectParam.SetTextData(jsonObj);
        httpConnectParam.successDelegate = new DSPWeb.HttpRequestSuccessDelegate(SuccessCallBack);
        httpConnectParam.errorDelegate = new DSPWeb.HttpRequestErrorDelegate(this.ErrorCallBack);
        httpConnectParam.responseTimeoutTime = responseTimeOut;
        httpConnectParam.maxTimeoutTime = fmaxTimeOut;
        httpConnectParam.downloadHandler = new DownloadHandlerBuffer();
        httpPost.SetConnectInfo(httpConnectParam);
        httpPost.SendRequest();
    }

    private void GetTopTen(){
        ReqGetHighlightClusterData reqGetHighlightClusterData = new ReqGetHighlightClusterData();
        // Unlike the other requests, only userId is filled in before signing.
        reqGetHighlightClusterData.userId = userId + idInc;

        reqGetHighlightClusterData.signCode = NetUtility.Sign(reqGetHighlightClusterData);

        string jsonObj = JsonUtility.ToJson(reqGetHighlightClusterData);

        GameObject dataObj = new GameObject();
        dataObj.transform.parent = this.transform;
        DSPWeb.HttpPostByJson httpPost = dataObj.AddComponent<DSPWeb.HttpPostByJson>();
        DSPWeb.HttpConnectParam httpConnectParam = new DSPWeb.HttpConnectParam();
        httpConnectParam.url = "http://" + address + ":" + port + "/" + topTenUri;
        httpConnectParam.SetTextData(jsonObj);
        httpConnectParam.successDelegate = new DSPWeb.HttpRequestSuccessDelegate(SuccessCallBack);
        httpConnectParam.errorDelegate = new DSPWeb.HttpRequestErrorDelegate(this.ErrorCallBack);
        httpConnectParam.responseTimeoutTime = responseTimeOut;
        httpConnectParam.maxTimeoutTime = fmaxTimeOut;
        httpConnectParam.downloadHandler = new DownloadHandlerBuffer();
        httpPost.SetConnectInfo(httpConnectParam);
        httpPost.SendRequest();
    }

    private void DownLoadGalaxyIndex()
    {
        ReqForSign reqForSign = new ReqForSign();
        // The current UTC tick count is the only payload field, so the value being signed comes
        // from the clock rather than from the inspector.
        reqForSign.signNumber = System.DateTime.UtcNow.Ticks;

        reqForSign.signCode = NetUtility.Sign(reqForSign);

        string jsonObj = JsonUtility.ToJson(reqForSign);

        GameObject dataObj = new GameObject();
        dataObj.transform.parent = this.transform;
        DSPWeb.HttpPostByJson httpPost = dataObj.AddComponent<DSPWeb.HttpPostByJson>();
        DSPWeb.HttpConnectParam httpConnectParam = new DSPWeb.HttpConnectParam();
        httpConnectParam.url = "http://" + address + ":" + port + "/" + downLoadUri;
        httpConnectParam.SetTextData(jsonObj);
        httpConnectParam.successDelegate = new DSPWeb.HttpRequestSuccessDelegate(SuccessCallBack);
        httpConnectParam.errorDelegate = new DSPWeb.HttpRequestErrorDelegate(this.ErrorCallBack);
        httpConnectParam.responseTimeoutTime = responseTimeOut;
        httpConnectParam.maxTimeoutTime = fmaxTimeOut;
        httpConnectParam.downloadHandler = new DownloadHandlerBuffer();
        httpPost.SetConnectInfo(httpConnectParam);
        httpPost.SendRequest();
    }

    /// <summary>
    /// Sends the same save payload as SaveUserData, but without the idInc and seedInc offsets and
    /// without a per-request GameObject; delivery is left to HttpManager.
    /// </summary>
    private void SaveByManager(){
        ReqSaveUserData reqSaveUserData = new ReqSaveUserData();
        reqSaveUserData.platform = 1;
        reqSaveUserData.userId = userId;
        reqSaveUserData.userName = userName;
        reqSaveUserData.seedKey = seedKey;
        reqSaveUserData.generatingCapacity = generatingCapacity;
        reqSaveUserData.totalItemSailProduct = totalItemSailProduct;
        reqSaveUserData.totalSailOnSwarm = totalSailOnSwarm;
        reqSaveUserData.totalNodeOnLayer = totalNodeOnLayer;
        reqSaveUserData.totalCellOnLayer = totalCellOnLayer;
        reqSaveUserData.totalFrameOnLayer = totalFrameOnLayer;
        reqSaveUserData.totalStructureOnLayer = totalStructureOnLayer;
        reqSaveUserData.totalSailLaunchToDysonSphere = totalSailLaunchToDysonSphere;
        reqSaveUserData.dysonSphereCount = dysonSphereCount;

        reqSaveUserData.signCode = NetUtility.Sign(reqSaveUserData);

        string jsonObj = JsonUtility.ToJson(reqSaveUserData);

        DSPWeb.HttpConnectParam httpConnectParam = new DSPWeb.HttpConnectParam();
        // The save payload is posted to the saveUri endpoint here.
        httpConnectParam.url = "http://" + address + ":" + port + "/" + saveUri;
        httpConnectParam.SetTextData(jsonObj);
        httpConnectParam.successDelegate = new DSPWeb.HttpRequestSuccessDelegate(SuccessCallBack);
        httpConnectParam.errorDelegate = new DSPWeb.HttpRequestErrorDelegate(this.ErrorCallBack);
        httpConnectParam.responseTimeoutTime = responseTimeOut;
        httpConnectParam.maxTimeoutTime = fmaxTimeOut;
        httpConnectParam.downloadHandler = new DownloadHandlerBuffer();

        HttpManager.PostByJson(httpConnectParam);
    }

    /// <summary>
    /// GUI.Button returns true only on the click event, so one click fires one batch even though
    /// OnGUI runs several times per frame.
    /// </summary>
    private void OnGUI()
    {
        // The buttons are 200 by 100 pixels in a grid, with columns at x 0, 200, 400 and 600 and
        // rows at y 0 and 100.
        if (GUI.Button(new Rect(0, 0, 200, 100), "save data"))
        {
            // All 500 requests in a batch use the same offsets, because idInc and seedInc change
            // only in FixedUpdate.
            for (int i = 0;i < 500;i++){
                this.SaveUserData();
            }
        }

        if (GUI.Button(new Rect(0, 100, 200, 100), "get page"))
        {
            for (int i = 0;i < 500;i++){
                this.GetPage();
            }
        }

        if (GUI.Button(new Rect(200, 0, 200, 100), "download"))
        {
            for (int i = 0;i < 500;i++){
                this.DownLoadGalaxyIndex();
            }
        }

        if (GUI.Button(new Rect(200, 100, 200, 100), "topten"))
        {
            for (int i = 0;i < 500;i++){
                this.GetTopTen();
            }
        }

        if (GUI.Button(new Rect(400, 0, 200, 100), "save by manager"))
        {
            this.SaveByManager();
        }

        if (GUI.Button(new Rect(400, 100, 200, 100), "three req"))
        {
            // Runs 300 rounds of three requests each, 900 in total, interleaving the download,
            // save and page endpoints.
            for (int i = 0;i < 300;i++){
                this.DownLoadGalaxyIndex();
                this.SaveUserData();
                this.GetPage();
            }
        }

        if (GUI.Button(new Rect(600, 0, 200, 100), "succes and fail num"))
        {

            // Logs the success count first, then the failure count.
            Debug.Log(this.successNum + "  " + this.failNum);
        }

        if (GUI.Button(new Rect(600, 100, 200, 100), "clear succes and fail"))
        {
            this.successNum = 0;
            this.failNum = 0;
            // Clearing the offsets as well makes the next requests go back to the base userId and
            // seedKey.
            this.idInc = 0UL;
            this.seedInc = 0L;
            Debug.Log(this.successNum + "  " + this.failNum);
        }
    }


    void FixedUpdate()
    {
        // frameCount runs from 0 to 49, and the modulo checks below decide how many of every 50
        // frames send each request: 25 for download and page, 17 for top ten (0, 3, ..., 48), and
        // 5 for save (0, 10, 20, 30, 40).
        int frameCount = Time.frameCount % 50;
        // Time.deltaTime in FixedUpdate is the fixed step, so the cube turns 40 degrees per second
        // of simulated time about the (1,1,1) axis.
        cube.Rotate(new Vector3(1, 1, 1), 40 * Time.deltaTime);

        // The schedule keys on the rendered Time.frameCount, so fixed steps that fall in the same
        // frame pick the same requests.
        if(updateReq){
            this.idInc++;
            this.seedInc += 300000000L;

            // idInc wraps to 0 once it passes 999000000, which bounds the id offset.
            if(this.idInc > 999000000UL){
                this.idInc = 0UL ;
            }

            // After 333300 steps of 300000000, seedInc reaches 99990000000000, which is not
            // greater than the limit; step 333301 brings it to 99990300000000, and it wraps to 0.
            if(this.seedInc > 99990000000000L){
                this.seedInc = 0L;
            }

            if(frameCount % 2 == 0)
            {
                this.DownLoadGalaxyIndex();
                this.GetPage();
            }

            if(frameCount % 3 == 0)
            {
                this.GetTopTen();
            }

            if(frameCount % 10 == 0)
            {
                this.SaveUserData();
            }
        }
    }

}
