/*
 * Wraps one AudioSource taken from AudioPool at construction, with its id and live flag.
 */
using UnityEngine;


public class AudioObject
{
    public AudioObject(int _id, AudioData _audata)
    {
        this.id = _id;
        this.live = true;
        this.ausrc = AudioPool.TakeAudio(_audata);
    }

    public int id;

    public bool live;

    public AudioSource ausrc;
}
