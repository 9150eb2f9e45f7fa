/*
 * Keeps AudioSources from AudioPoolLF in a dictionary by id and sweeps them each tick: every live
 * flag is cleared, the ray pass runs, and each entry still not live has its AudioSource returned
 * to the pool and is removed. Init must run before GameTick; Free returns every remaining source.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpaceAudioLogic
{
	public SpaceSector sector { get; private set; }

	private AudioContainerLF[] auChunks;

	private int[] activeAuHashes;

	private int activeAuHashCount;

	private Dictionary<int, AudioObjectLF> audioObjs;

	private List<int> _delList = new List<int>(100);

	public void Init(SpaceSector _sector)
	{
		sector = _sector;
		auChunks = sector.audio.auChunks;
		// Holds up to 768 block hashes; MarkActivePos adds each hash at most once.
		activeAuHashes = new int[768];
		activeAuHashCount = 0;
		audioObjs = new Dictionary<int, AudioObjectLF>();
	}

	public void Free()
	{
		activeAuHashes = null;
		activeAuHashCount = 0;
		foreach (KeyValuePair<int, AudioObjectLF> audioObj in audioObjs)
		{
			if (audioObj.Value != null && audioObj.Value.ausrc != null)
			{
				AudioPoolLF.PutAudio(audioObj.Value.ausrc);
			}
		}
		audioObjs.Clear();
		audioObjs = null;
	}

	public void RefreshAudiosOnArrayChange()
	{
		RefreshAudiosLive();
		ActiveAudiosByMovementRay();
		DeleteDeadAudios();
	}

	private void RefreshAudiosLive()
	{
		foreach (KeyValuePair<int, AudioObjectLF> audioObj in audioObjs)
		{
			audioObj.Value.live = false;
		}
	}

	private void DeleteDeadAudios()
	{
		// Keys are collected first because a Dictionary cannot be changed while being enumerated.
		_delList.Clear();
		foreach (KeyValuePair<int, AudioObjectLF> audioObj in audioObjs)
		{
			if (!audioObj.Value.live)
			{
				_delList.Add(audioObj.Key);
			}
		}
		foreach (int del in _delList)
		{
			AudioPoolLF.PutAudio(audioObjs[del].ausrc);
			audioObjs[del].ausrc = null;
			audioObjs.Remove(del);
		}
		_delList.Clear();
	}

	/// <summary>
	/// Linear search; returns 0 when no entry holds this AudioSource.
	/// </summary>
	public int FindAudioId(AudioSource ausrc)
	{
		foreach (KeyValuePair<int, AudioObjectLF> audioObj in audioObjs)
		{
			if (audioObj.Value.ausrc == ausrc)
			{
				return audioObj.Value.id;
			}
		}
		return 0;
	}

	private void MarkActivePos(int astroId)
	{
		int hash = SectorAudio.HashAuBlock(astroId);
		for (int i = 0; i < activeAuHashCount; i++)
		{
			if (activeAuHashes[i] == hash)
			{
				return;
			}
		}
		activeAuHashes[activeAuHashCount++] = hash;
	}

	public void GameTick()
	{
		RefreshAudiosLive();
		ActiveAudiosByMovementRay();
		DeleteDeadAudios();
	}

	private void ActiveAudiosByRay(Ray ray, float distance)
	{
	}

	private void ActiveAudiosByMovementRay()
	{
		Ray ray = default(Ray);
		float distance = 0f;
		ActiveAudiosByRay(ray, distance);
	}
}
