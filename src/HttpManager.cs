/*
 * Starts HTTP sessions as child objects of one manager placed in the scene. Awake stores the live
 * component in a static field. Each static request method checks the parameters, creates a child
 * GameObject named "Http Session", adds a JSON POST or URL GET component, hands it the parameters
 * and calls SendRequest. The manager must be awake before any request; otherwise the parent lookup
 * throws, the new object is destroyed and null is returned.
 */
using DSPWeb;
using System;
using UnityEngine;

public class HttpManager : MonoBehaviour
{
    private static HttpManager instance;

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        instance = null;
    }

    /// <summary>
    /// Rejects null parameters and any whose response or maximum timeout is zero or negative; both
    /// timeouts must be positive.
    /// </summary>
    private static bool IsRequestInfoValid(HttpConnectParam requestInfo)
    {
        if (requestInfo == null)
        {
            return false;
        }

        if (requestInfo.responseTimeoutTime <= 0 || requestInfo.maxTimeoutTime <= 0)
        {
            return false;
        }

        return true;
    }

    public static HttpPostByJson PostByJson(HttpConnectParam requestInfo)
    {
        if (!IsRequestInfoValid(requestInfo))
        {
            return null;
        }

        GameObject httpObj = null;
        try
        {
            httpObj = new GameObject();
            httpObj.transform.parent = instance.transform;
            httpObj.name = "Http Session";
            HttpPostByJson httpSpJson = httpObj.AddComponent<HttpPostByJson>();
            httpSpJson.SetConnectInfo(requestInfo);
            HttpPostByJson httpSession = httpSpJson.SendRequest() as HttpPostByJson;
            // Uses Unity's object truth test, where a null or destroyed session counts as false;
            // the empty holder object is then destroyed so no orphan stays under the manager.
            if (!httpSession)
            {
                GameObject.Destroy(httpObj);
            }

            return httpSession;
        }
        catch (Exception)
        {
            if (httpObj != null)
            {
                GameObject.Destroy(httpObj);
            }
            return null;
        }
    }

    public static HttpUrlGet GetByUrl(HttpConnectParam requestInfo)
    {
        if (!IsRequestInfoValid(requestInfo))
        {
            return null;
        }

        GameObject httpObj = null;
        try
        {
            httpObj = new GameObject();
            httpObj.transform.parent = instance.transform;
            httpObj.name = "Http Session";

            HttpUrlGet httpSpGet = httpObj.AddComponent<HttpUrlGet>();
            httpSpGet.SetConnectInfo(requestInfo);

            HttpUrlGet httpSession = httpSpGet.SendRequest() as HttpUrlGet;
            if (httpSession == null)
            {
                GameObject.Destroy(httpObj);
            }

            return httpSession;
        }
        catch (Exception)
        {
            if (httpObj != null)
            {
                GameObject.Destroy(httpObj);
            }

            return null;
        }
    }
}
