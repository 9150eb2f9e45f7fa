/*
 * Tutorial entry holding text, a video path and determinator settings; Preload loads the clip from
 * Resources and logs an error when a named video is missing.
 */
using System;
using UnityEngine;
using UnityEngine.Video;

[Serializable]
public class TutorialProto : Proto
{
  public string PreText;
  public string PostText;
  public string Video;
  public string DeterminatorName;
  public long[] DeterminatorParams;
  public VideoClip videoclip { get; private set; }

    public void Preload()
    {
        if (!string.IsNullOrEmpty(this.Video))
        {
            videoclip = Resources.Load<VideoClip>(Video);
            // videoclip stays null when the load fails.
            if (null == videoclip)
            {
                Debug.LogError("未找到视频：" + Name);
            }
        }
        else
        {
            videoclip = null;
        }
    }
    }
