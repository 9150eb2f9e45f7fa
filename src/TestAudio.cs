/*
 * Each frame after updates, logs the attached AudioSource's clip name, volume and playback
 * position, and while it plays draws a scene-view trail plotting time on x against volume on z.
 * Segments alternate red and yellow and last as long as the clip; the frame counter restarts the
 * trail whenever playback stops.
 */
using UnityEngine;

public class TestAudio : MonoBehaviour
{
    AudioSource au;
    private Vector3 lastSpot = Vector3.zero;
    private int frame;

    void Awake()
    {
        au = GetComponent<AudioSource>();
    }

    // Start is called before the first frame update
    void Start()
    {
        
    }

    void LateUpdate()
    {
        if (au == null)
            au = GetComponent<AudioSource>();

        if (au == null)
            return;

        if (!au.isActiveAndEnabled)
            return;

        double audioTime = 0;

        if (au.clip != null)
        {
            // Converts the sample position to seconds, e.g. sample 22050 of 88200 in a 2 s clip
            // gives 0.5.
            audioTime = (double)au.timeSamples / au.clip.samples * au.clip.length;
            
        }

        Debug.Log(string.Format("{0}: vol = {1:0.0000}  time = {2:0.0000}", 
            au.clip == null ? "none" :  au.clip.name, au.volume, audioTime));
        
        Debug.DrawLine(Vector3.zero, Vector3.forward * 1f);
        Debug.DrawLine(Vector3.zero, Vector3.right * 10f);

        Debug.DrawLine(Vector3.forward, Vector3.forward + Vector3.right * 10f);
        if (au.isPlaying)
        {
            Vector3 thisSpot = new Vector3((float)audioTime, 0, au.volume);
 
            if (frame > 0)
            {
                Debug.DrawLine(lastSpot, thisSpot, frame % 2 == 0 ? Color.red : Color.yellow, au.clip.length);
            }

            ++frame;
            lastSpot = thisSpot;
        }
        else
        {
            frame = 0;
        }

        
    }
}
