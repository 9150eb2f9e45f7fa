/*
 * Three test downloads are started from on-screen buttons, each as a coroutine that fetches one
 * configured URL and parses the body with a BinaryReader. Down2 reads a single string, while Down3
 * and Down4 read a counted list of records and log every field. All three assign the same
 * webRequest field, which Update polls to copy progress into downloadProgress.
 */
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

public class TestUrlDownload : MonoBehaviour
{
    /// <summary>
    /// Every download coroutine assigns this, so progress reflects whichever request was started
    /// most recently.
    /// </summary>
    private UnityWebRequest webRequest;

    public string downloadUrl2;

    public string downloadUrl3;

    public string downloadUrl4;
    
    public float downloadProgress;

    /// <summary>
    /// Set by Down2 once its string is read, and cleared by the next Update.
    /// </summary>
    private bool startDownloadZip;

    void Update()
    {
        if (this.webRequest != null)
        {
            this.downloadProgress = this.webRequest.downloadProgress;
        }
        if (this.startDownloadZip)
        {
            this.startDownloadZip = false;
        }
    }

    IEnumerator Down2(string downloadingUrl)
    {
        this.webRequest = UnityWebRequest.Get(downloadingUrl);
        this.webRequest.timeout = 60;
        // Suspends the coroutine until the request completes or reaches the 60-second timeout.
        yield return this.webRequest.SendWebRequest();
        // Only network errors take this branch; any other completed response is parsed from
        // downloadHandler.data as it is.
        if (this.webRequest.isNetworkError)
        {
            Debug.Log("Download Error:" + this.webRequest.error);
        }
        else
        {
            using (MemoryStream memoryStream = new MemoryStream(this.webRequest.downloadHandler.data))
            {
                using (BinaryReader binaryReader = new BinaryReader(memoryStream))
                {
                    // Reads one length-prefixed string, in BinaryWriter's string encoding, from
                    // the start of the body.
                    string utf = binaryReader.ReadString();
                    this.startDownloadZip = true;
                }
            }
        }
        yield break;
    }

    IEnumerator Down3(string downloadingUrl)
    {
        this.webRequest = UnityWebRequest.Get(downloadingUrl);
        this.webRequest.timeout = 60;
        yield return this.webRequest.SendWebRequest();
        if (this.webRequest.isNetworkError)
        {
            Debug.Log("Download Error:" + this.webRequest.error);
        }
        else
        {
            using (MemoryStream memoryStream = new MemoryStream(this.webRequest.downloadHandler.data))
            {
                using (BinaryReader binaryReader = new BinaryReader(memoryStream))
                {
                    // Body layout: an Int32 that is skipped and an Int32 record count. Each record
                    // then holds an Int32 id, a length-prefixed name string, three Int64 values
                    // and an Int32 platform, read in that order.
                    binaryReader.ReadInt32();
                    int num = binaryReader.ReadInt32();
                    for (int i = 0; i < num; i++)
                    {
                        int num2 = binaryReader.ReadInt32();
                        string text = binaryReader.ReadString();
                        long num3 = binaryReader.ReadInt64();
                        long num4 = binaryReader.ReadInt64();
                        long num5 = binaryReader.ReadInt64();
                        int num6 = binaryReader.ReadInt32();
                        Debug.Log("id: " + num2);
                        Debug.Log("userName: " + text);
                        Debug.Log("userId: " + num3);
                        Debug.Log("seed: " + num4);
                        Debug.Log("gen: " + num5);
                        Debug.Log("platform: " + num6);
                    }
                }
            }
        }
        yield break;
    }

    IEnumerator Down4(string downloadingUrl)
    {
        this.webRequest = UnityWebRequest.Get(downloadingUrl);
        this.webRequest.timeout = 60;
        yield return this.webRequest.SendWebRequest();
        if (this.webRequest.isNetworkError)
        {
            Debug.Log("Download Error:" + this.webRequest.error);
        }
        else
        {
            using (MemoryStream memoryStream = new MemoryStream(this.webRequest.downloadHandler.data))
            {
                using (BinaryReader binaryReader = new BinaryReader(memoryStream))
                {
                    // Same layout and logging as Down3; only the URL field it is started with
                    // differs.
                    binaryReader.ReadInt32();
                    int num = binaryReader.ReadInt32();
                    for (int i = 0; i < num; i++)
                    {
                        int num2 = binaryReader.ReadInt32();
                        string text = binaryReader.ReadString();
                        long num3 = binaryReader.ReadInt64();
                        long num4 = binaryReader.ReadInt64();
                        long num5 = binaryReader.ReadInt64();
                        int num6 = binaryReader.ReadInt32();
                        Debug.Log("id: " + num2);
                        Debug.Log("userName: " + text);
                        Debug.Log("userId: " + num3);
                        Debug.Log("seed: " + num4);
                        Debug.Log("gen: " + num5);
                        Debug.Log("platform: " + num6);
                    }
                }
            }
        }
        yield break;
    }

    void OnGUI()
    {
        // Three 100-pixel square buttons in a row at x 100, 210 and 320, leaving 10 pixels between
        // them. Each click starts a new coroutine for its own URL field.
        if (GUI.Button(new Rect(100f, 100f, 100f, 100f), "下载2"))
        {
            base.StartCoroutine(this.Down2(this.downloadUrl2));
        }
        if (GUI.Button(new Rect(210f, 100f, 100f, 100f), "下载3"))
        {
            base.StartCoroutine(this.Down3(this.downloadUrl3));
        }
        if (GUI.Button(new Rect(320f, 100f, 100f, 100f), "下载4"))
        {
            base.StartCoroutine(this.Down4(this.downloadUrl4));
        }
    }
}
