/*
 * Pairs an id and live flag with an AudioSource from AudioPoolLF.
 */
using UnityEngine;

public class AudioObjectLF
{
	public int id;

	public bool live;

	public AudioSource ausrc;

	public AudioObjectLF(int _id, AudioDataLF _audata)
	{
		id = _id;
		live = true;
		ausrc = AudioPoolLF.TakeAudio(_audata);
	}
}
