using System.IO;
using UnityEngine;

/// <summary>
/// A speaker: plays its tone's note at a pitch, volume and length when a monitor or the player
/// triggers it. PlanetAudio plays the sound from this state: a new audioId starts the note again,
/// a new oneShotAudioId plays it once on the side.
/// </summary>
public struct SpeakerComponent
{
	public int id;

	public int entityId;

	public bool active;

	public byte tone;

	public int MIDIId;

	public byte volume;

	public byte pitch;

	public float speed;

	public float length;

	public bool repeat;

	public int repeatTimes;

	public bool isInstrument;

	public float fadeInDuration;

	public float fadeOutDuration;

	public float volumeFade;

	public float fadeTarget;

	public float falloffRadius0;

	public float falloffRadius1;

	public float powerRatio;

	public bool playing;

	public float time;

	public int audioId;

	public int oneShotAudioId;

	/// <summary>
	/// A new speaker plays the first tone at full volume and middle pitch for one second.
	/// </summary>
	public void Init(int _id, int _entityId)
	{
		this = default(SpeakerComponent);
		this.id = _id;
		this.entityId = _entityId;
		this.active = true;
		this.volume = 80;
		this.length = 1f;
		this.powerRatio = 1f;
		this.volumeFade = 1f;
		this.fadeTarget = 1f;
		this.falloffRadius0 = 20f;
		this.falloffRadius1 = 80f;
		this.SetTone(1);
		this.SetPitch(60);
	}

	public void SetTone(int _tone)
	{
		this.tone = (byte)_tone;
		this.MIDIId = _tone;
		MIDIProto midi = LDB.MIDIs.Select(this.MIDIId);
		this.isInstrument = midi != null && midi.Instrument;
		this.RefreshSpeed();
	}

	public void SetVolume(int _volume)
	{
		this.volume = (byte)Mathf.Clamp(_volume, 0, 100);
	}

	public void SetPitch(int _pitch)
	{
		this.pitch = (byte)Mathf.Clamp(_pitch, 0, 127);
		this.RefreshSpeed();
	}

	/// <summary>
	/// The clip of the pitch's key range plays faster or slower by a semitone ratio to reach the pitch.
	/// </summary>
	private void RefreshSpeed()
	{
		this.speed = 1f;
		MIDIProto midi = LDB.MIDIs.Select(this.MIDIId);
		if (midi != null && midi.KeyRange != null && midi.KeyRange.Length > 0 && midi.Key != null && midi.Key.Length >= midi.KeyRange.Length)
		{
			midi.GetKeyInfo(this.pitch, out int key, out Vector2 _);
			this.speed = Mathf.Pow(2f, (this.pitch - key) / 12f);
		}
	}

	public void SetLength(float _length)
	{
		this.length = Mathf.Max(_length, 0f);
	}

	public void SetRepeat(bool _repeat)
	{
		this.repeat = _repeat;
	}

	public void SetFadeDuration(float _fadeIn, float _fadeOut)
	{
		this.fadeInDuration = Mathf.Max(_fadeIn, 0f);
		this.fadeOutDuration = Mathf.Max(_fadeOut, 0f);
	}

	public void SetFalloffRadius(float _radius0, float _radius1)
	{
		this.falloffRadius0 = _radius0;
		this.falloffRadius1 = (_radius1 < _radius0) ? _radius0 : _radius1;
	}

	public void SetPowerRatio(float _powerRatio)
	{
		this.powerRatio = Mathf.Clamp01(_powerRatio);
	}

	/// <summary>
	/// Starts the note again from the origin plus offset; Current keeps a note already playing.
	/// </summary>
	public void Play(ESpeakerPlaybackOrigin origin, float offset)
	{
		if (origin == ESpeakerPlaybackOrigin.Current && this.playing)
		{
			this.time += offset;
			return;
		}
		this.time = offset;
		this.playing = true;
		this.repeatTimes = 0;
		this.audioId++;
		this.fadeTarget = 1f;
		this.volumeFade = (this.fadeInDuration > 0f) ? 0f : 1f;
	}

	public void PlayOneShot()
	{
		this.oneShotAudioId++;
	}

	public void Stop()
	{
		this.playing = false;
		this.fadeTarget = 0f;
	}

	/// <summary>
	/// Moves time and the volume fade on by one tick; a note past its length starts over when it
	/// repeats, and otherwise stops.
	/// </summary>
	public void GameTick(float dt)
	{
		if (!this.playing)
		{
			this.volumeFade = 0f;
			return;
		}
		this.time += dt;
		float fade = (this.fadeTarget > this.volumeFade) ? this.fadeInDuration : this.fadeOutDuration;
		this.volumeFade = (fade > 0f) ? Mathf.MoveTowards(this.volumeFade, this.fadeTarget, dt / fade) : this.fadeTarget;
		if (this.time >= this.length)
		{
			if (this.repeat && this.length > 0f)
			{
				this.time -= this.length;
				this.repeatTimes++;
			}
			else
			{
				this.Stop();
			}
		}
	}

	public void Export(BinaryWriter w)
	{
		w.Write((byte)0);
		w.Write(this.id);
		w.Write(this.entityId);
		w.Write(this.active);
		w.Write(this.tone);
		w.Write(this.volume);
		w.Write(this.pitch);
		w.Write(this.length);
		w.Write(this.repeat);
		w.Write(this.fadeInDuration);
		w.Write(this.fadeOutDuration);
		w.Write(this.falloffRadius0);
		w.Write(this.falloffRadius1);
		w.Write(this.powerRatio);
		w.Write(this.playing);
		w.Write(this.time);
		w.Write(this.repeatTimes);
	}

	public void Import(BinaryReader r)
	{
		r.ReadByte();
		this.id = r.ReadInt32();
		this.entityId = r.ReadInt32();
		this.active = r.ReadBoolean();
		this.SetTone(r.ReadByte());
		this.volume = r.ReadByte();
		this.SetPitch(r.ReadByte());
		this.length = r.ReadSingle();
		this.repeat = r.ReadBoolean();
		this.fadeInDuration = r.ReadSingle();
		this.fadeOutDuration = r.ReadSingle();
		this.falloffRadius0 = r.ReadSingle();
		this.falloffRadius1 = r.ReadSingle();
		this.powerRatio = r.ReadSingle();
		this.playing = r.ReadBoolean();
		this.time = r.ReadSingle();
		this.repeatTimes = r.ReadInt32();
		this.volumeFade = this.playing ? 1f : 0f;
		this.fadeTarget = this.volumeFade;
	}
}
