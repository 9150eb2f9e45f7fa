/*
 * Drives background music from a fixed array of AudioSources addressed by integer track indices.
 * Each frame LateUpdate first runs UpdateLogic, which reads game, camera and UI state to set
 * ducking targets, chains the main-theme segments and rebuilds a cyclic playlist when the musical
 * environment changes, then advances that playlist. LateUpdate then ramps every track's level
 * toward its target and applies master, per-track and ducking factors. The static Playback only
 * stores fade durations, sets targets and seeks the chosen source; all audible fading happens in
 * the per-frame ramp. The static helpers read the instance set in Awake, and Start must size the
 * per-track arrays before Playback or the ramp touch them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BGMController : MonoBehaviour
{
	/// <summary>
	/// Set in Awake. While it is null, BGM returns 0, HasBGM returns false and PlaybackTime returns
	/// 0.
	/// </summary>
	public static BGMController instance { get; private set; }

	/// <summary>
	/// Track slots indexed by the constants below. Start replaces a slot whose AudioSource has no
	/// clip with null, and the rest of the code treats a null slot as silence.
	/// </summary>
	public AudioSource[] musics;
	public AudioSource advisorVoiceSource;
	/// <summary>
	/// Parallel to musics. LateUpdate reads volumeScalers for every non-null slot each frame, and
	/// PlayHeadOfList and CheckPlayList read fadeInDurs and fadeOutDurs for playlist tracks. Each
	/// array therefore needs an entry for every index that can play.
	/// </summary>
	public float[] volumeScalers;
	public float[] fadeInDurs;
	public float[] fadeOutDurs;
	/// <summary>
	/// Interlude tracks cycled through when the shuffled pool has one or two distinct tracks. The
	/// array's length is used as a modulus there, so it must not be empty in those cases.
	/// </summary>
	public int[] commonMusicIndex;

	[HeaderAttribute("实时信息，请勿配置")]
	[SerializeField]
	float[] vols;
	[SerializeField]
	float[] volsTar;
	/// <summary>
	/// Seconds for a full 0→1 or 1→0 ramp of each track. A value of 0 or less makes the level jump
	/// straight to its target.
	/// </summary>
	float[] fadeInTimes;
	float[] fadeOutTimes;
	/// <summary>
	/// Loop flags captured from the inspector in Start. BreakCurrentLoop turns looping off, and
	/// these flags restore it on ResetCurrentLoop and on each Playback.
	/// </summary>
	bool[] loops;
	// Volume fx
	public float volumeFx1 = 1.0f;
	/// <summary>
	/// Three ducking multipliers, each eased toward its target in LateUpdate and applied to every
	/// track outside the bypass group. UpdateLogic drives fx1 from camera distance, fx2 from the
	/// advisor voice and fx3 from the guide step.
	/// </summary>
	public float volumeFx1Target = 1.0f;
	public float volumeFx2 = 1.0f;
	public float volumeFx2Target = 1.0f;
	public float volumeFx3 = 1.0f;
	public float volumeFx3Target = 1.0f;

	[SerializeField]
	int playbackIndex = 0;

	// 这里不再是 AudioSource.clip.name ！！！
	public const int MUTE = 0;
	/// <summary>
	/// These constants are indices into musics and are not declared in numeric order. MUTE (0) is
	/// also where Playback falls back for an invalid index.
	/// </summary>
	public const int MAIN_THEME_PRE = 1;
	public const int MAIN_THEME_BODY = 2;
    public const int MAIN_THEME_BODY_2 = 21;
    public const int MAIN_THEME_BODY_3 = 22;
    public const int RISE_OF_THE_DARKFOG = 29;
    public const int UNIVERSE_1 = 3;
	public const int UNIVERSE_2	= 4;
	public const int UNIVERSE_3 = 5;
	public const int UNIVERSE_4 = 14;
	public const int DARK_FOG_HIVE = 28;
	public const int FACTORY_1 = 6;
	public const int FACTORY_2 = 7;
	public const int FACTORY_3 = 8;
	public const int FACTORY_4 = 13;
	public const int FACTORY_5 = 24;
	public const int PLANET_OCEAN = 9;
	public const int PLANET_OCEAN_1 = 15;
	public const int PLANET_OCEAN_2	= 16;
    public const int PLANET_OCEAN_3 = 25;
    public const int PLANET_LAVA = 10;
	public const int PLANET_LAVA_2	= 20;
	public const int PLANET_DESERT = 11;
    public const int PLANET_DESERT_2 = 26;
    public const int PLANET_ICE = 27;
    public const int DYSON_SPHERE_1 = 17;
	public const int DYSON_SPHERE_2 = 18;
    public const int DARK_FOG_BGM = 30;
    public const int BLACK_HOLE = 19;
	public const int PROLOGUE = 12;
	public const int MILKY_WAY = 23;
	/// <summary>
	/// 组合曲目是否绕过动态音效 fx
	/// </summary>
	/// <param name="index"></param>
	/// <returns></returns>
	public static bool MusicIndexBypassFx(int index)
	{
		// The main-theme segments and MILKY_WAY skip the three ducking factors. LateUpdate calls
		// this with the slot index.
		if (index == MAIN_THEME_PRE || index == MAIN_THEME_BODY || index == MAIN_THEME_BODY_2 || index == MAIN_THEME_BODY_3 || index == RISE_OF_THE_DARKFOG || index == MILKY_WAY)
			return true;
		return false;
	}

	[NonSerialized]
	public UIRoot uiRoot;
	[NonSerialized]
	public UIGame uiGame;
	[NonSerialized]
	public JalveVel loadingSplash;
	[NonSerialized]
	public Transform mainCameraTrans;

	bool loadWorkEnded = false;

	public MusicEnvDesc currentEnv = MusicEnvDesc.none;
	public List<int> playList; // 播放剩余列表，从前向后播，尾插。
	public int spaceTime = 0; // 太空播放序列计数器
	public int planetTime = 0; // 行星播放序列计数器
	List<int> _tmp_list;
	public float headPlayTime = 0f;
	public float listBreakTime = 0f;

	void Awake()
    {
		// The most recent Awake wins. Every static helper goes through this reference.
		instance = this;
    }

	void Start()
	{
		// All per-track arrays take the length of musics. Code that indexes them by a track
		// constant relies on that constant being below this length.
		int len = this.musics.Length;
		vols = new float[len];
		volsTar = new float[len];
		fadeInTimes = new float[len];
		fadeOutTimes = new float[len];
		loops = new bool[len];
		playbackIndex = 0;
		for (int i = 0; i < len; i++)
		{
			// Nulling clip-less sources once here lets later code get by with a null check alone.
			if (this.musics[i] != null && this.musics[i].clip == null)
				this.musics[i] = null;
			if (this.musics[i] != null)
			{
				this.musics[i].volume = 0;
				this.loops[i] = this.musics[i].loop;
            }
            vols[i] = 0f;
			volsTar[i] = 0f;
			// Default 1 s fades apply until Playback supplies real durations.
			fadeInTimes[i] = 1.0f;
			fadeOutTimes[i] = 1.0f;
		}
		this.Init();
	}

	private void OnDestroy()
	{
		// Removes the splash event handlers that Init added, so the splash no longer calls into
		// this object after it is destroyed.
		this.Free();
    }

    private void LateUpdate()
	{
		// UpdateLogic runs before the ramps, so targets it sets this frame start moving in the
		// same frame.
		this.UpdateLogic();
		float dt = Time.deltaTime;

		// 调节音效落值
		if (volumeFx1Target > volumeFx1)
        {
			volumeFx1 += dt * 0.5f;
			if (volumeFx1 > volumeFx1Target) volumeFx1 = volumeFx1Target;
        }
        else
        {
			volumeFx1 -= dt * 0.5f;
			if (volumeFx1 < volumeFx1Target) volumeFx1 = volumeFx1Target;
        }
		if (volumeFx2Target > volumeFx2)
        {
			volumeFx2 += dt / 3f;
			if (volumeFx2 > volumeFx2Target) volumeFx2 = volumeFx2Target;
        }
        else
        {
			volumeFx2 -= dt;
			if (volumeFx2 < volumeFx2Target) volumeFx2 = volumeFx2Target;
        }
		if (volumeFx3Target > volumeFx3)
        {
			volumeFx3 += dt * 0.5f;
			if (volumeFx3 > volumeFx3Target) volumeFx3 = volumeFx3Target;
        }
        else
        {
			volumeFx3 -= dt;
			if (volumeFx3 < volumeFx3Target) volumeFx3 = volumeFx3Target;
        }

		// 调节音量落值
		float volumeBase = VFAudio.audioVolume * VFAudio.musicVolume;
		int len = musics.Length;
		for (int i = 0; i < len; i++)
		{
			// A fade time T moves the level by 1/T per second and stops exactly at the target.
			// Example: with T = 8, a full 1→0 fade takes 8 s, and a 0.4→0 fade takes 3.2 s.
			if (vols[i] < volsTar[i])
			{
				if (fadeInTimes[i] > 0)
				{
					vols[i] += dt / fadeInTimes[i];
					if (vols[i] > volsTar[i])
						vols[i] = volsTar[i];
				}
				else
				{
					vols[i] = volsTar[i];
				}
			}
			else if (vols[i] > volsTar[i])
			{
				if (fadeOutTimes[i] > 0)
				{
					vols[i] -= dt / fadeOutTimes[i];
					if (vols[i] < volsTar[i])
						vols[i] = volsTar[i];
				}
				else
				{
					vols[i] = volsTar[i];
				}
			}

			// 将调节数值与属性联系在一起！
			if (this.musics[i] != null)
			{
				// Final volume is audioVolume × musicVolume × the per-track scaler × the fade
				// level, times the three ducking factors for tracks outside the bypass group.
				// Example: 1 × 0.8 × 0.5 × 1 × (0.57 × 0.4 × 1) ≈ 0.091.
				if (BGMController.MusicIndexBypassFx(i))
					this.musics[i].volume = volumeBase * this.volumeScalers[i] * vols[i];
				else this.musics[i].volume = volumeBase * this.volumeScalers[i] * vols[i] 
						* volumeFx1 * volumeFx2 * volumeFx3;

				// A source is paused only when both its level and its target are near zero, so a
				// track that is fading in is never paused. Playback calls Play again when it
				// restarts the track.
				if (vols[i] < 0.001f && volsTar[i] < 0.001f)
					this.musics[i].Pause();
			}
		}

		// 播放当前音乐的同时进行管理！
		if ((uint)playbackIndex >= len) playbackIndex = 0;
		// The unsigned cast above also sends negative indices to 0. A missing or stopped current
		// source also resets playbackIndex to 0, so a track that ends without looping turns into
		// the silent state.
		AudioSource audioSource = musics[playbackIndex];
		if (audioSource == null) playbackIndex = 0;
		else
		{
			if (!audioSource.isPlaying)
				playbackIndex = 0;
		}

	}

	/// <summary>
	/// Index of the current target track, or 0 when there is no instance.
	/// </summary>
	public static int BGM
	{
		get
		{
			if (instance != null)
				return instance.playbackIndex;
			return 0;
		}
	}

	public static bool HasBGM(int bgmIndex)
	{
		// The uint cast makes a negative index fail the range test instead of indexing the array.
		return instance != null && (uint)bgmIndex < instance.musics.Length && instance.musics[bgmIndex] != null;
	}

	/// <summary>
	/// Compares indices only, not the AudioSource's playing state. With no instance BGM is 0, so
	/// IsPlaying(MUTE) is then true.
	/// </summary>
	public static bool IsPlaying(int bgmIndex)
	{
		return BGM == bgmIndex;
	}

	/// <summary>
	/// Returns the source's playback position in seconds. It returns 0 for a missing instance, an
	/// out-of-range index or a null slot.
	/// </summary>
	public static float PlaybackTime(int bgmIndex)
	{
		if (instance == null)
			return 0f;
		if ((uint)bgmIndex >= instance.musics.Length)
			return 0f;
		AudioSource audioSource = instance.musics[bgmIndex];
		if (audioSource != null)
			return audioSource.time;
		return 0f;
	}

	/// <summary>
	/// Turns looping off so the current clip stops at its end. LateUpdate then resets playbackIndex
	/// to 0 once the source stops playing.
	/// </summary>
	public static void BreakCurrentLoop()
	{
		if (HasBGM(BGM))
		{
			instance.musics[BGM].loop = false;
		}
	}

	/// <summary>
	/// Restores the loop flag captured in Start for the current track.
	/// </summary>
	public static void ResetCurrentLoop()
	{
		if (HasBGM(BGM))
		{
			instance.musics[BGM].loop = instance.loops[BGM];
		}
	}

	/// <summary>
	/// Makes bgmIndex the target track. The fade-out time goes to the track being left and the
	/// fade-in time to the new one, and LateUpdate performs the actual ramps. The origin and offset
	/// choose the seek position: Begin seeks to offset, Current to the present time plus offset,
	/// and End to the clip length plus offset. Example: End with offset −3 on a 120 s clip starts
	/// at 117 s.
	/// </summary>
	public static void Playback(int bgmIndex, float fadeOutTime, float fadeInTime,
		EPlaybackOrigin origin = EPlaybackOrigin.Begin, float offset = 0.0f)
	{
		// Unknown or empty indices become slot 0. Because every other target is then set to 0,
		// calling Playback(0, …) fades out the current music.
		if (!HasBGM(bgmIndex))
			bgmIndex = 0;
		int len = instance.musics.Length;
		AudioSource audioSource = instance.musics[bgmIndex];
		if (audioSource != null && audioSource.clip == null)
			audioSource = null;
		if (instance != null)
		{
			// This line runs before playbackIndex changes, so the fade-out duration lands on the
			// outgoing track.
			instance.fadeOutTimes[instance.playbackIndex] = fadeOutTime;
			instance.fadeInTimes[bgmIndex] = fadeInTime;
			// On a switch, every target is rewritten and the new source is seeked and played. The
			// loop flag is restored after Play, which undoes any earlier BreakCurrentLoop.
			if (instance.playbackIndex != bgmIndex)
			{
				instance.playbackIndex = bgmIndex;
				for (int i = 0; i < len; i++)
				{
					if (i == bgmIndex)
					{
						instance.volsTar[i] = 1.0f;
					}
					else
					{
						instance.volsTar[i] = 0.0f;
					}
				}
				if (audioSource != null)
				{
					if (origin == EPlaybackOrigin.Begin)
					{
						audioSource.time = offset;
						audioSource.Play();
						audioSource.loop = instance.loops[bgmIndex];
					}
					else if (origin == EPlaybackOrigin.Current)
					{
						audioSource.time = audioSource.time + offset;
						audioSource.Play();
						audioSource.loop = instance.loops[bgmIndex];
					}
					else if (origin == EPlaybackOrigin.End)
					{
						audioSource.time = audioSource.clip.length + offset;
						audioSource.Play();
						audioSource.loop = instance.loops[bgmIndex];
					}
				}
			}
			else
			{
				// When bgmIndex is already the target, volume targets stay as they are and only
				// the seek applies. Begin and End restart the source, while Current with a zero
				// offset leaves the running source alone.
				if (audioSource != null)
				{
					if (origin == EPlaybackOrigin.Begin)
					{
						audioSource.time = offset;
						audioSource.Play();
						audioSource.loop = instance.loops[bgmIndex];
					}
					else if (origin == EPlaybackOrigin.Current)
					{
						if (offset != 0f)
						{
							audioSource.time = audioSource.time + offset;
							audioSource.Play();
							audioSource.loop = instance.loops[bgmIndex];
						}
					}
					else if (origin == EPlaybackOrigin.End)
					{
						audioSource.time = audioSource.clip.length + offset;
						audioSource.Play();
						audioSource.loop = instance.loops[bgmIndex];
					}
				}
			}
		}
	}

	/// <summary>
	/// Caches UI and camera references and hooks the three loading-splash events. It also creates
	/// the playlist buffers that DeterminePlayList and CheckPlayList use.
	/// </summary>
	void Init()
	{
		this.uiRoot = UIRoot.instance;
		this.uiGame = this.uiRoot.uiGame;
		this.loadingSplash = this.uiRoot.launchSplash;
		this.mainCameraTrans = GameCamera.main.transform;
		this.loadingSplash.onLoad += OnLoadingSplashLoad;
		this.loadingSplash.onLoadHalf += OnLoadingSplashLoadHalf;
		this.loadingSplash.onLoadWorkEnded += OnLoadingSplashWorkEnd;
		// The initial capacity comes from the value of this constant (16).
		this.playList = new List<int>(PLANET_OCEAN_2);
		this._tmp_list = new List<int>();
		this.currentEnv = MusicEnvDesc.none;
	}

	void Free()
	{
		this.loadingSplash.onLoad -= OnLoadingSplashLoad;
		this.loadingSplash.onLoadHalf -= OnLoadingSplashLoadHalf;
		this.loadingSplash.onLoadWorkEnded -= OnLoadingSplashWorkEnd;
		this.playList.Clear();
		this.playList = null;
		this._tmp_list = null;
		this.currentEnv = MusicEnvDesc.none;
    }

	/// <summary>
	/// Builds a MusicEnvDesc from the player's surroundings: theme, a mood level and space flags
	/// (bit 1 Dyson sphere power, bit 2 black hole, bit 4 a large Dark Fog hive, −1 milky-way
	/// mode). When the description differs from currentEnv, it may fade to silence and set a break,
	/// then rebuilds playList from a weighted pool. With no running game it clears everything
	/// instead.
	/// </summary>
	void DeterminePlayList(Player player)
	{
		if (player != null && GameMain.isRunning && !GameMain.instance.isMenuDemo)
		{
			GameData gameData = GameMain.data;

			PlanetData localPlanet = gameData.localPlanet;
			PlanetFactory localPlanetFactory = player.factory;

			if (localPlanet != null)
			{
				// The planet is ignored when the player is more than 500 units from the origin or
				// the planet is a gas planet, and the off-planet branch then applies.
				if (player.position.magnitude > 500f)
				{
					localPlanet = null;
					localPlanetFactory = null;
                }
                else if (localPlanet.type == EPlanetType.Gas)
                {
					localPlanet = null;
					localPlanetFactory = null;
				}
			}

			// A theme is looked up only when a factory exists, so a planet without a factory also
			// counts as not being on a planet.
			var theme = localPlanetFactory == null ? null : LDB.themes.Select(localPlanet.theme);

			StarData localStar = gameData.localStar;

			bool danger = false;

			MusicEnvDesc desc = new MusicEnvDesc();
			if (theme != null)
			{
				// Planet information
				desc.theme = theme.ID;
				int es = localPlanetFactory.entityCount;
				// Mood follows the factory's entity count: above 6000 gives 5, above 4000 gives 4,
				// above 2000 gives 3, above 1000 gives 2, above 80 gives 1, and anything else
				// gives 0. Example: 2500 entities gives mood 3.
				if (es > 6000)
					desc.mood = 5;
				else if (es > 4000)
					desc.mood = 4;
				else if (es > 2000)
					desc.mood = 3;
				else if (es > 1000)
					desc.mood = 2;
				else if (es > 80)
					desc.mood = 1;
				else desc.mood = 0;

				DysonSphere ds = null;
				if (localStar != null)
                {
					ds = gameData.dysonSpheres[localStar.index];
                }
				// Bit 1 is set when the local star's Dyson sphere generates more than 1,000,000
				// energy in the current tick.
				desc.space |= (ds != null && ds.energyGenCurrentTick > 1000000) ? 1 : 0;

				if (localStar != null && localStar.type == EStarType.BlackHole)
				{
					desc.space |= 2;
				}
			}
			else
			{
				// Not on Planet
				desc.theme = 0;
				int sp = gameData.galacticTransport.shipRenderer.shipCount;
				DysonSphere ds = null;
				if (localStar != null)
					ds = gameData.dysonSpheres[localStar.index];
				long et = ds == null ? 0 : ds.energyGenCurrentTick;
				// Off-planet mood is (Dyson energy per tick / 1,000,000 + twice the ship count) /
				// 300, capped at 3. Example: 30,000,000 energy and 135 ships give (30 + 270) / 300
				// = 1.
				desc.mood = (int)(et / (1000000L) + sp * 2) / 300;
				if (desc.mood > 3) desc.mood = 3;
				desc.space |= (ds != null && ds.energyGenCurrentTick > 1000000) ? 1 : 0;

				if (localStar != null && localStar.type == EStarType.BlackHole)
				{
					desc.space |= 2;
				}
			}

			// In combat mode, bit 4 is set by any living hive of the local star that has at least
			// 50 builder slots from index 2 up with a positive instId. Danger also requires that
			// hive's astro to be within 40000 units of the player's universe position.
			if (gameData.gameDesc.isCombatMode && localStar != null)
			{
				for (var hive = gameData.spaceSector.dfHives[localStar.index]; hive != null; hive = hive.nextSibling)
				{
					if (hive.isAlive)
					{
						int unitCount = 0;
						for (int i = 2; i < hive.pbuilders.Length; i++)
						{
							if (hive.pbuilders[i].instId > 0)
							{
								unitCount++;
								if (unitCount >= 50)
								{
									desc.space |= 4;
									if ((gameData.spaceSector.astros[hive.hiveAstroId - 1000000].uPos 
										- player.uPosition).magnitude < 40000.0)
										danger = true;
									break;
								}
							}
						}
					}
				}
			}

            // Milky-way mode overrides everything with theme 0, mood 0 and space −1. That selects
            // the MILKY_WAY-only pool below.
            if (DSPGame.milkyWayLogic.loading || DSPGame.milkyWayLogic.running)
            {
				desc.theme = 0;
				desc.mood = 0;
				desc.space = -1;
			}

			// The whole rebuild runs only when the environment description changes, so playList
			// and its rotation survive from frame to frame otherwise.
			if (desc != currentEnv) // different music
			{
				Debug.Log("start change playlist");
				bool different = true;
				// different turns false when a space flag is shared by the old and new
				// environments and its track is already playing. That case skips the transition
				// fade and the new head entry, so the current Dyson sphere, black hole or Dark Fog
				// track continues.
				if (playList.Count > 0)
				{
					if ((desc.space & 1) > 0 && (currentEnv.space & 1) > 0 && (playbackIndex == DYSON_SPHERE_1 || playbackIndex == DYSON_SPHERE_2))
						different = false;
					if ((desc.space & 2) > 0 && (currentEnv.space & 2) > 0 && (playbackIndex == BLACK_HOLE))
						different = false;
					if ((desc.space & 4) > 0 && (currentEnv.space & 4) > 0 && (playbackIndex == DARK_FOG_BGM || playbackIndex == DARK_FOG_HIVE))
						different = false;
				}

				// Landing on a planet fades out over 8 s and waits 8 s before the list starts.
				// Leaving a planet fades over 10 s and waits 14 s. Entering or leaving milky-way
				// mode fades over 8 s and waits 8 s.
				if ((desc.theme > 0 && currentEnv.theme == 0) && different)
				{
					Playback(0, 8f, 0f);
					listBreakTime = 8f;
				}
				else if ((desc.theme == 0 && currentEnv.theme > 0) && different)
				{
					Playback(0, 10f, 0f);
					listBreakTime = 14f;
				}
				if (desc.space < 0 && currentEnv.space >= 0)
				{
					Playback(0, 8f, 0f);
					listBreakTime = 8f;
				}
				else if (desc.space >= 0 && currentEnv.space < 0)
				{
					Playback(0, 8f, 0f);
					listBreakTime = 8f;
				}

				// On a theme change the pool's first entry is not forced to the head (unless mood
				// is 0), so the transition does not always open with the same track.
				bool mainTheme = false;
				if (desc.theme != currentEnv.theme)
				{
					mainTheme = true;
				}

				// 获取了现在的环境 desc，开始刷新外部的播放队列
				playList.Clear();
				// _tmp_list is a weighted pool in which repeated entries raise a track's odds in
				// the shuffle below. playList entries added before the shuffle are the first
				// tracks heard after the change.
				_tmp_list.Clear();

				if (desc.theme > 0) // In Planetary System
				{
					// Each mood level has its own pool. Bit 1 adds Dyson sphere tracks,
					// interleaved with DARK_FOG_BGM when bit 4 is set, and queues one first:
					// DYSON_SPHERE_1 when planetTime is even, DYSON_SPHERE_2 when it is odd. Bit 2
					// adds BLACK_HOLE and queues it before that.
					if (desc.mood == 5)
					{
						// 危机感
						if ((desc.space & 1) > 0)
						{
							// 狄森球随机开始
							if ((desc.space & 4) > 0) // combat
							{
								_tmp_list.Add(DYSON_SPHERE_1);
								_tmp_list.Add(DARK_FOG_BGM);
								_tmp_list.Add(DYSON_SPHERE_2);
								_tmp_list.Add(DARK_FOG_BGM);
							}
							else
							{
								_tmp_list.Add(DYSON_SPHERE_1);
								_tmp_list.Add(DYSON_SPHERE_1);
								_tmp_list.Add(DYSON_SPHERE_2);
								_tmp_list.Add(DYSON_SPHERE_2);
							}
							_tmp_list.Add(8);
							_tmp_list.Add(8);
							_tmp_list.Add(7);
							_tmp_list.Add(6);
							_tmp_list.Add(FACTORY_5);
							if ((desc.space & 2) > 0)
							{
								_tmp_list.Add(BLACK_HOLE);
								if (different) playList.Add(BLACK_HOLE);
							}
							if (different)
								playList.Add((planetTime % 2) == 0 ? DYSON_SPHERE_1 : DYSON_SPHERE_2);
						}

						else // no dysonsphere energy
						{
							if ((desc.space & 4) > 0)
							{
								_tmp_list.Add(DARK_FOG_BGM);
								_tmp_list.Add(DARK_FOG_BGM);
							}
							_tmp_list.Add(8);
							_tmp_list.Add(8);
							_tmp_list.Add(8);
							_tmp_list.Add(7);
							_tmp_list.Add(7);
							_tmp_list.Add(6);
							_tmp_list.Add(FACTORY_5);
							if ((desc.space & 2) > 0)
							{
								_tmp_list.Add(BLACK_HOLE);
								_tmp_list.Add(BLACK_HOLE);
								if (different) playList.Add(BLACK_HOLE);
							}
						}
					}

					else if (desc.mood == 4)
					{
						// 快速的紧张感
						if ((desc.space & 1) > 0)
						{
							// 狄森球随机开始
							if ((desc.space & 4) > 0) // combat
							{
								_tmp_list.Add(DYSON_SPHERE_1);
								_tmp_list.Add(DARK_FOG_BGM);
								_tmp_list.Add(DYSON_SPHERE_2);
								_tmp_list.Add(DARK_FOG_BGM);
							}
							else
							{
								_tmp_list.Add(DYSON_SPHERE_1);
								_tmp_list.Add(DYSON_SPHERE_1);
								_tmp_list.Add(DYSON_SPHERE_2);
								_tmp_list.Add(DYSON_SPHERE_2);
							}
							_tmp_list.Add(7);
							_tmp_list.Add(7);
							_tmp_list.Add(FACTORY_4);
							_tmp_list.Add(FACTORY_5);
							_tmp_list.Add(6);
							_tmp_list.Add(8);
							if ((desc.space & 2) > 0)
							{
								_tmp_list.Add(BLACK_HOLE);
								if (different) playList.Add(BLACK_HOLE);
							}
							if (different)
								playList.Add((planetTime % 2) == 0 ? DYSON_SPHERE_1 : DYSON_SPHERE_2);
						}

						else
						{
							if ((desc.space & 4) > 0)
							{
								_tmp_list.Add(DARK_FOG_BGM);
								_tmp_list.Add(DARK_FOG_BGM);
							}
							_tmp_list.Add(7);
							_tmp_list.Add(7);
							_tmp_list.Add(7);
							_tmp_list.Add(FACTORY_4);
							_tmp_list.Add(FACTORY_4);
							_tmp_list.Add(FACTORY_5);
							_tmp_list.Add(FACTORY_5);
							_tmp_list.Add(6);
							_tmp_list.Add(6);
							_tmp_list.Add(8);
							if ((desc.space & 2) > 0)
							{
								_tmp_list.Add(BLACK_HOLE);
								_tmp_list.Add(BLACK_HOLE);
								if (different) playList.Add(BLACK_HOLE);
							}
						}
					}

					else if (desc.mood == 3)
					{
						// 有些紧张感
						if ((desc.space & 1) > 0)
						{
							// 狄森球随机开始
							if ((desc.space & 4) > 0) // combat
							{
								_tmp_list.Add(DYSON_SPHERE_1);
								_tmp_list.Add(DYSON_SPHERE_2);
								_tmp_list.Add(DARK_FOG_BGM);
								_tmp_list.Add(DARK_FOG_BGM);
							}
							else
							{
								_tmp_list.Add(DYSON_SPHERE_1);
								_tmp_list.Add(DYSON_SPHERE_1);
								_tmp_list.Add(DYSON_SPHERE_2);
								_tmp_list.Add(DYSON_SPHERE_2);
							}
							_tmp_list.Add(7);
							_tmp_list.Add(7);
							_tmp_list.Add(FACTORY_4);
							_tmp_list.Add(FACTORY_5);
							_tmp_list.Add(6);
							if ((desc.space & 2) > 0)
							{
								_tmp_list.Add(BLACK_HOLE);
								if (different) playList.Add(BLACK_HOLE);
							}
							if (different)
								playList.Add((planetTime % 2) == 0 ? DYSON_SPHERE_1 : DYSON_SPHERE_2);
						}
						else
						{
							if ((desc.space & 4) > 0)
							{
								_tmp_list.Add(DARK_FOG_BGM);
								_tmp_list.Add(DARK_FOG_BGM);
							}
							_tmp_list.Add(7);
							_tmp_list.Add(7);
							_tmp_list.Add(7);
							_tmp_list.Add(FACTORY_4);
							_tmp_list.Add(FACTORY_4);
							_tmp_list.Add(FACTORY_5);
							_tmp_list.Add(FACTORY_5);
							_tmp_list.Add(6);
							_tmp_list.Add(6);
							if ((desc.space & 2) > 0)
							{
								_tmp_list.Add(BLACK_HOLE);
								_tmp_list.Add(BLACK_HOLE);
								if (different) playList.Add(BLACK_HOLE);
							}
						}
					}

					else if (desc.mood == 2)
					{
						// 舒缓
						if ((desc.space & 1) > 0)
						{
							// 狄森球随机开始
							if ((desc.space & 4) > 0) // combat
							{
								_tmp_list.Add(DYSON_SPHERE_1);
								_tmp_list.Add(DYSON_SPHERE_2);
								_tmp_list.Add(DARK_FOG_BGM);
								_tmp_list.Add(DARK_FOG_BGM);
							}
							else
							{
								_tmp_list.Add(DYSON_SPHERE_1);
								_tmp_list.Add(DYSON_SPHERE_1);
								_tmp_list.Add(DYSON_SPHERE_2);
								_tmp_list.Add(DYSON_SPHERE_2);
							}
							_tmp_list.Add(6);
							_tmp_list.Add(6);
							_tmp_list.Add(FACTORY_4);
							_tmp_list.Add(FACTORY_5);
							_tmp_list.Add(7);
							if ((desc.space & 2) > 0)
							{
								_tmp_list.Add(BLACK_HOLE);
								if (different) playList.Add(BLACK_HOLE);
							}
							if (different)
								playList.Add((planetTime % 2) == 0 ? DYSON_SPHERE_1 : DYSON_SPHERE_2);
						}
						else
						{
							if ((desc.space & 4) > 0)
							{
								_tmp_list.Add(DARK_FOG_BGM);
								_tmp_list.Add(DARK_FOG_BGM);
							}
							_tmp_list.Add(6);
							_tmp_list.Add(6);
							_tmp_list.Add(6);
							_tmp_list.Add(FACTORY_4);
							_tmp_list.Add(FACTORY_4);
							_tmp_list.Add(FACTORY_5);
							_tmp_list.Add(FACTORY_5);
							_tmp_list.Add(7);
							_tmp_list.Add(7);
							if ((desc.space & 2) > 0)
							{
								_tmp_list.Add(BLACK_HOLE);
								_tmp_list.Add(BLACK_HOLE);
								if (different) playList.Add(BLACK_HOLE);
							}
						}
					}

					else if (desc.mood == 1)
					{
						// 非常舒缓 
						if ((desc.space & 1) > 0)
						{
							// 狄森球随机开始
							if ((desc.space & 4) > 0) // combat
							{
								_tmp_list.Add(DYSON_SPHERE_1);
								_tmp_list.Add(DYSON_SPHERE_2);
								_tmp_list.Add(DARK_FOG_BGM);
								_tmp_list.Add(DARK_FOG_BGM);
							}
							else
							{
								_tmp_list.Add(DYSON_SPHERE_1);
								_tmp_list.Add(DYSON_SPHERE_1);
								_tmp_list.Add(DYSON_SPHERE_2);
								_tmp_list.Add(DYSON_SPHERE_2);
							}
							_tmp_list.Add(FACTORY_4);
							_tmp_list.Add(FACTORY_5);
							_tmp_list.Add(6);
							if ((desc.space & 2) > 0)
							{
								_tmp_list.Add(BLACK_HOLE);
								if (different) playList.Add(BLACK_HOLE);
							}
							if (different)
								playList.Add((planetTime % 2) == 0 ? DYSON_SPHERE_1 : DYSON_SPHERE_2);
						}
						else
						{
							if ((desc.space & 4) > 0)
							{
								_tmp_list.Add(DARK_FOG_BGM);
							}
							_tmp_list.Add(FACTORY_4);
							_tmp_list.Add(FACTORY_4);
							_tmp_list.Add(6);
							_tmp_list.Add(6);
							_tmp_list.Add(FACTORY_5);
							_tmp_list.Add(FACTORY_5);
							if ((desc.space & 2) > 0)
							{
								_tmp_list.Add(BLACK_HOLE);
								_tmp_list.Add(BLACK_HOLE);
								if (different) playList.Add(BLACK_HOLE);
							}
						}

						// A plain mood-1 planet with no Dyson sphere or black hole always opens
						// with track 6.
						if ((desc.space & 1) == 0 && (desc.space & 2) == 0)
						{
							playList.Add(6);
						}
					}

					else
					{
						// 静谧
						if ((desc.space & 1) > 0)
						{
							// 狄森球随机开始
							if ((desc.space & 4) > 0) // combat
							{
								// At mood 0 only Dyson sphere and black hole tracks are pooled
								// here. With neither bit set, the pool holds only the theme's own
								// music.
								_tmp_list.Add(DYSON_SPHERE_1);
								_tmp_list.Add(DYSON_SPHERE_2);
								_tmp_list.Add(DARK_FOG_BGM);
								_tmp_list.Add(DARK_FOG_BGM);
							}
							else
							{
								_tmp_list.Add(DYSON_SPHERE_1);
								_tmp_list.Add(DYSON_SPHERE_1);
								_tmp_list.Add(DYSON_SPHERE_2);
								_tmp_list.Add(DYSON_SPHERE_2);
							}
							if ((desc.space & 2) > 0)
							{
								_tmp_list.Add(BLACK_HOLE);
								if (different) playList.Add(BLACK_HOLE);
							}
							if (different) playList.Add(DYSON_SPHERE_1);

							// no other music
						}
						else if ((desc.space & 2) > 0)
						{
							_tmp_list.Add(BLACK_HOLE);
							_tmp_list.Add(BLACK_HOLE);
							if (different) playList.Add(BLACK_HOLE);
						}
					}
					// planetTime only advances on a real change, so successive landings alternate
					// between the two Dyson sphere openers.
					if (different)
						planetTime++;

					// The theme's own tracks join the pool after the mood tracks, so they are
					// never its first entry.
					if (theme.Musics != null 
						&& theme.Musics.Length > 0)
						_tmp_list.AddRange(theme.Musics);

				}
				else if (desc.space == -1)
				{
					_tmp_list.Add(MILKY_WAY);
				}
				else
				{
					// While the guide runs, the space pool is the prologue followed by three
					// copies of track 3, so PROLOGUE is the first entry and can be placed at the
					// head below.
					if (gameData.guideRunning)
					{
						_tmp_list.Add(PROLOGUE);
						_tmp_list.Add(3);
						_tmp_list.Add(3);
						_tmp_list.Add(3);

						this.spaceTime++;
					}
					else
					{
						// Outside the guide, spaceTime % 4 rotates four orderings of the same
						// space tracks. This mainly changes which track sits first in the pool and
						// may open the list.
						if (spaceTime % 4 == 0)
						{
							if ((desc.space & 1) > 0)
							{
								_tmp_list.Add(DYSON_SPHERE_1);
								_tmp_list.Add(DYSON_SPHERE_2);
								_tmp_list.Add(5);
								_tmp_list.Add(UNIVERSE_4);
								_tmp_list.Add(FACTORY_4);
								_tmp_list.Add(3);
								_tmp_list.Add(4);

								if ((desc.space & 2) > 0)
								{
									_tmp_list.Add(BLACK_HOLE);
									if (different) playList.Add(BLACK_HOLE);
								}

								// spaceTime is a multiple of 4 in this branch, so it always queues
								// DYSON_SPHERE_1; the branch for remainder 1 always queues
								// DYSON_SPHERE_2.
								if (different)
									playList.Add((spaceTime % 2) == 0 ? DYSON_SPHERE_1 : DYSON_SPHERE_2);
							}

							else
							{
								_tmp_list.Add(5);
								_tmp_list.Add(UNIVERSE_4);
								_tmp_list.Add(FACTORY_4);
								_tmp_list.Add(3);
								_tmp_list.Add(4);

								if ((desc.space & 2) > 0)
								{
									_tmp_list.Add(BLACK_HOLE);
									if (different) playList.Add(BLACK_HOLE);
								}
							}

							if ((desc.space & 4) > 0)
							{
								_tmp_list.Add(DARK_FOG_BGM);
								_tmp_list.Add(DARK_FOG_BGM);
								_tmp_list.Add(DARK_FOG_HIVE);
								// A Dark Fog opener is queued only when a large hive is close to
								// the player.
								if (different && danger)
									playList.Add((spaceTime % 2) == 0 ? DARK_FOG_BGM : DARK_FOG_HIVE);
							}
						}
						else if (spaceTime % 4 == 1)
						{
							if ((desc.space & 1) > 0)
							{
								_tmp_list.Add(DYSON_SPHERE_2);
								_tmp_list.Add(DYSON_SPHERE_1);
								_tmp_list.Add(UNIVERSE_4);
								_tmp_list.Add(3);
								_tmp_list.Add(FACTORY_4);
								_tmp_list.Add(4);
								_tmp_list.Add(5);

								if ((desc.space & 2) > 0)
								{
									_tmp_list.Add(BLACK_HOLE);
									if (different) playList.Add(BLACK_HOLE);
								}

								if (different)
									playList.Add((spaceTime % 2) == 0 ? DYSON_SPHERE_1 : DYSON_SPHERE_2);
							}

							else
							{
								_tmp_list.Add(UNIVERSE_4);
								_tmp_list.Add(3);
								_tmp_list.Add(FACTORY_4);
								_tmp_list.Add(4);
								_tmp_list.Add(5);

								if ((desc.space & 2) > 0)
								{
									_tmp_list.Add(BLACK_HOLE);
									if (different) playList.Add(BLACK_HOLE);
								}
							}

							if ((desc.space & 4) > 0)
							{
								_tmp_list.Add(DARK_FOG_BGM);
								_tmp_list.Add(DARK_FOG_BGM);
								_tmp_list.Add(DARK_FOG_HIVE);
								if (different && danger)
									playList.Add((spaceTime % 2) == 0 ? DARK_FOG_BGM : DARK_FOG_HIVE);
							}
						}
						else if (spaceTime % 4 == 2)
						{
							if ((desc.space & 1) > 0)
							{
								_tmp_list.Add(DYSON_SPHERE_1);
								_tmp_list.Add(DYSON_SPHERE_2);
								_tmp_list.Add(3);
								_tmp_list.Add(UNIVERSE_4);
								_tmp_list.Add(5);
								_tmp_list.Add(FACTORY_4);
								_tmp_list.Add(4);

								if ((desc.space & 2) > 0)
								{
									_tmp_list.Add(BLACK_HOLE);
									if (different) playList.Add(BLACK_HOLE);
								}

								if (different)
									playList.Add((spaceTime % 2) == 0 ? DYSON_SPHERE_1 : DYSON_SPHERE_2);
							}

							else
							{
								_tmp_list.Add(3);
								_tmp_list.Add(UNIVERSE_4);
								_tmp_list.Add(5);
								_tmp_list.Add(FACTORY_4);
								_tmp_list.Add(4);

								if ((desc.space & 2) > 0)
								{
									_tmp_list.Add(BLACK_HOLE);
									if (different) playList.Add(BLACK_HOLE);
								}
							}

							if ((desc.space & 4) > 0)
							{
								_tmp_list.Add(DARK_FOG_BGM);
								_tmp_list.Add(DARK_FOG_BGM);
								_tmp_list.Add(DARK_FOG_HIVE);
								// In this branch the opener comes from the parity of
								// GameMain.onceGameTick and is queued without checking danger.
								if (different)
									playList.Add((int)GameMain.onceGameTick % 2 == 0 ? DARK_FOG_BGM : DARK_FOG_HIVE);
							}
						}
						else if (spaceTime % 4 == 3)
						{
							if ((desc.space & 1) > 0)
							{
								_tmp_list.Add(DYSON_SPHERE_2);
								_tmp_list.Add(DYSON_SPHERE_1);
								_tmp_list.Add(4);
								_tmp_list.Add(UNIVERSE_4);
								_tmp_list.Add(3);
								_tmp_list.Add(FACTORY_4);
								_tmp_list.Add(5);

								if ((desc.space & 2) > 0)
								{
									_tmp_list.Add(BLACK_HOLE);
									if (different) playList.Add(BLACK_HOLE);
								}

								if (different)
									playList.Add((spaceTime % 2) == 0 ? DYSON_SPHERE_1 : DYSON_SPHERE_2);
							}

							else
							{
								_tmp_list.Add(4);
								_tmp_list.Add(UNIVERSE_4);
								_tmp_list.Add(3);
								_tmp_list.Add(FACTORY_4);
								_tmp_list.Add(5);

								if ((desc.space & 2) > 0)
								{
									_tmp_list.Add(BLACK_HOLE);
									if (different) playList.Add(BLACK_HOLE);
								}
							}

							if ((desc.space & 4) > 0)
							{
								_tmp_list.Add(DARK_FOG_BGM);
								_tmp_list.Add(DARK_FOG_BGM);
								_tmp_list.Add(DARK_FOG_HIVE);
								if (different && danger)
									playList.Add((spaceTime % 2) == 0 ? DARK_FOG_BGM : DARK_FOG_HIVE);
							}
						}
						// spaceTime only increments when the space environment changes, which
						// steps the rotation by one each time.
						spaceTime++;
					}
				}
				

				// 对目前的 playlist 乱序插入
				if (_tmp_list.Count > 0)
				{
					// The pool's first entry becomes an extra early track, except on a theme
					// change with a nonzero mood.
					if (!mainTheme || desc.mood == 0)
						playList.Add(_tmp_list[0]);
					// unique counts distinct tracks by counting each value only at its last
					// occurrence. Example: pool {7,7,7,13,13,24,24,6,6} gives unique 4.
					int unique = 0;
					for (int i = 0; i < _tmp_list.Count; i++)
					{
						bool actuallyUnique = true;
						for (int j = i + 1; j < _tmp_list.Count; j++)
						{
							if (_tmp_list[i] == _tmp_list[j])
							{
								actuallyUnique = false;
								break;
							}
						}
						if (actuallyUnique) 
							unique++;
					}
					// A new pick must differ from the last diff entries of playList. With unique
					// 4, a pick may not repeat either of the two previous entries; with unique 1,
					// diff is 0 and every pick is accepted.
					int diff = unique / 2;
					// 63 rounds each append at most one pick, so the list is capped at 63 shuffled
					// entries plus any heads queued earlier.
					for (int rounds = 0x01; rounds < 0x40; rounds++)
					{
						for (int cnt = 0; ; cnt++)
						{
							int pick = _tmp_list[UnityEngine.Random.Range(0, _tmp_list.Count)];

							bool diffed = false;
							for (int bgmCnt = playList.Count - 1; bgmCnt >= 0 && 
								(bgmCnt >= playList.Count - diff); bgmCnt--)
							{
								if (playList[bgmCnt] == pick)
								{
									diffed = true;
									break;
								}
							}
							if(!diffed)
							{
								playList.Add(pick);
								break;
							}
							// After 101 rejected draws the round is skipped, which keeps small
							// pools from looping forever.
							if(cnt >= 100)
							{
								break;
							}
						}
					}

					// 插入一些奇特的过场音乐
					if (desc.space >= 0)
					{
						// With one or two distinct tracks, interludes from commonMusicIndex are
						// inserted every 2 or every 4 entries. Each insertion has a 35% chance of
						// a second interlude, and the index skips past whatever was inserted so it
						// is not counted again.
						if (unique == 1)
						{
							int pi = 0;
							for (int i = 0x02; i < playList.Count; i += 0x02)
							{
								int pick = commonMusicIndex[pi++ % commonMusicIndex.Length];
								playList.Insert(i, pick);
								i++;
								if (UnityEngine.Random.value < 0.35f)
								{
									pick = commonMusicIndex[pi++ % commonMusicIndex.Length];
									playList.Insert(i, pick);
									i++;
								}
							}
						}

						if (unique == 2)
						{
							int pi = 0;
							for (int i = 0x04; i < playList.Count; i += 0x04)
							{
								int pick = commonMusicIndex[pi++ % commonMusicIndex.Length];
								playList.Insert(i, pick);
								i++;
								if (UnityEngine.Random.value < 0.35f)
								{
									pick = commonMusicIndex[pi++ % commonMusicIndex.Length];
									playList.Insert(i, pick);
									i++;
								}
							}
						}

						// From position 2 on, each slot gets a −1 silence marker with probability
						// 1/(unique + 1). Example: unique 3 gives a 25% chance per slot.
						float i_have = 1.0f / (unique + 1f);

						for (int i = 0x02; i < playList.Count; i++)
						{
							if (UnityEngine.Random.value < i_have)
							{
								playList.Insert(i, -1);
								i++;
							}
						}
					}
					
					// 若开篇音乐未完结则禁止插入任何乱序音乐
					if (playList[0] == PROLOGUE)
                    {
						// When the list opens with PROLOGUE, later PROLOGUE entries and silence
						// markers are removed so the guide music is not interrupted.
						for (int i = 1; i < playList.Count; i++)
						{
							if (playList[i] == PROLOGUE || playList[i] == -1)
                            {
								playList.RemoveAt(i);
								i--;
                                continue;
                            }
						}
					}
					Debug.Log("refresh music playlist");
				}
				
				// Storing the new description is what makes the change check above fire only once
				// per environment change.
				currentEnv = desc;
				
				
				
			}
		}
		else
		{
			// The clear and the 2 s fade run only while currentEnv's theme is not −1. The counters
			// and timers reset every frame here, so the next game starts both rotations at zero
			// and waits 2.2 s before its first track.
			if (this.currentEnv.theme != -1)
            {
				this.currentEnv = MusicEnvDesc.none;
				this.playList.Clear();
				Debug.Log("clear music playlist");
				Playback(0, 2f, 0f, EPlaybackOrigin.Begin);
			}
			this.spaceTime = 0;
			this.planetTime = 0;
			this.headPlayTime = 0f;
			this.listBreakTime = 2.2f;
		}
	}


	/// <summary>
	/// Runs once per frame before the volume ramps. It sets the listener filter and ducking
	/// targets, advances the scripted main-theme chain, refreshes the playlist and then advances it
	/// while the game is running.
	/// </summary>
	void UpdateLogic()
	{
		GameMain gameMain = GameMain.instance;
		Player player = GameMain.mainPlayer;
		float passByHishPassFactor = 0f;
        if (!DSPGame.milkyWayLogic.running && 
			!DSPGame.milkyWayLogic.loading)
        {
            // Outside milky-way mode, fullscreen GUI, pause or a near-opaque loading splash set
            // the pass-filter factor to −1000.
            if (VFInput.inFullscreenGUI || GameMain.isPaused || (this.loadingSplash.isActiveAndEnabled && this.loadingSplash.canvas.alpha > 0.99f))
				passByHishPassFactor = -1000f;
        }
        Vector3 zero = ((GameCamera.generalTarget == null) ? Vector3.zero : GameCamera.generalTarget.position);
		// t grows from 0 at a camera distance of 90 to 1 at 390. Example: a distance of 240 gives
		// t = 0.5, which gives fx1 a target of about 0.785, and in globe view a filter factor of
		// 500.
		float t = Mathf.Clamp01(((this.mainCameraTrans.position - zero).magnitude - 90f) / 300f);
		if (GameMain.data == null || GameMain.instance.isMenuDemo)
			t = 0f;
		if (UIGame.viewMode == EViewMode.Globe)
			passByHishPassFactor = 1000f * t;
		
		bool advisorIsTalking = advisorVoiceSource.isPlaying;
		// The guide-step duck applies only in combat mode with advisor tips shown, while the
		// mission's wanted horizontal speed is between 42 and 67.
		bool chasingMissionStep = GameMain.data != null && GameMain.data.guideMission != null && !GameMain.data.guideComplete;
        if (chasingMissionStep)
        {
			GuideMissionStandardMode stdMode = GameMain.data.guideMission as GuideMissionStandardMode;
			if (!GameMain.data.gameDesc.isCombatMode || !UIAdvisorTip.showAdvisorTips)
				chasingMissionStep = false;
			if (stdMode.arriveHorzSpeedWanted > 67 || stdMode.arriveHorzSpeedWanted < 42)
				chasingMissionStep = false;
		}
		
		this.volumeFx1Target = Mathf.Lerp(1f, 0.57f, t);
		this.volumeFx2Target = advisorIsTalking ? 0.4f : 1f;
		this.volumeFx3Target = chasingMissionStep ? 0.4f : 1f;
		VFListener.SetPassFilter(passByHishPassFactor);
		// The splash's musicReached flag is false only between 1 s and 6.8 s into the intro. Once
		// the load work ends and the intro passes 7 s, playback moves to the body at the same
		// relative point.
		if (IsPlaying(MAIN_THEME_PRE))
		{
			float t2 = BGMController.PlaybackTime(MAIN_THEME_PRE);
			float time = this.musics[MAIN_THEME_PRE].clip.length;
			loadingSplash.musicReached = t2 > 6.8f || t2 < 1f;
			if (this.loadWorkEnded)
			{
				// The crossfade is 0.2 s, or the intro's remaining time if that is shorter.
				// Example: at 7.3 s into the intro, the body starts at 0.3 s.
				float fad = time - t2;
				if (fad > 0.2f) fad = 0.2f;
				if (t2 > 7f)
					Playback(MAIN_THEME_BODY, fad, fad, EPlaybackOrigin.Begin, t2 - 7f);
			}
		}
		else
		{
			loadingSplash.musicReached = true;
		}
        // The body segments form the cycle BODY → BODY_2 → BODY_3 → BODY. Each switch happens 0.2
        // s before the clip ends.
        if (IsPlaying(MAIN_THEME_BODY))
        {
			float t2 = BGMController.PlaybackTime(MAIN_THEME_BODY);
			float time = this.musics[MAIN_THEME_BODY].clip.length;
			if (t2 > time - 0.2f)
				Playback(MAIN_THEME_BODY_2, 0.2f, 0f, EPlaybackOrigin.Begin);
		}
		if (IsPlaying(MAIN_THEME_BODY_2))
		{
			float t2 = BGMController.PlaybackTime(MAIN_THEME_BODY_2);
			float time = this.musics[MAIN_THEME_BODY_2].clip.length;
			if (t2 > time - 0.2f)
				Playback(MAIN_THEME_BODY_3, 0.2f, 0f, EPlaybackOrigin.Begin);
		}
		if (IsPlaying(MAIN_THEME_BODY_3))
		{
			float t2 = BGMController.PlaybackTime(MAIN_THEME_BODY_3);
			float time = this.musics[MAIN_THEME_BODY_3].clip.length;
			if (t2 > time - 0.2f)
				Playback(MAIN_THEME_BODY, 0.2f, 0f, EPlaybackOrigin.Begin);
		}
		// The Dark Fog opening continues into the second body segment instead of the first.
		if (IsPlaying(RISE_OF_THE_DARKFOG))
		{
			float t2 = BGMController.PlaybackTime(RISE_OF_THE_DARKFOG);
			float time = this.musics[RISE_OF_THE_DARKFOG].clip.length;
			if (t2 > time - 0.2f)
				Playback(MAIN_THEME_BODY_2, 0.2f, 0f, EPlaybackOrigin.Begin);
		}
		// During loading the main theme falls to 0.4 over 4 s. Once the game runs, it fades out
		// over 10 s and the playlist takes over.
		if (IsPlaying(MAIN_THEME_BODY) || IsPlaying(MAIN_THEME_BODY_2) || IsPlaying(MAIN_THEME_BODY_3) || IsPlaying(RISE_OF_THE_DARKFOG) || IsPlaying(MAIN_THEME_PRE))
		{
			if (gameMain != null && !gameMain.isMenuDemo)
			{
				if (GameMain.isLoading)
				{
					this.fadeOutTimes[this.playbackIndex] = 4f;
					this.volsTar[this.playbackIndex] = 0.4f;
				}
				if (DSPGame.Game.running)
				{
					Playback(0, 10f, 0f);
				}
			}
		}
		
		DeterminePlayList(player);


		// While the exit splash is visible, music fades out over 1 s and the playlist is not
		// advanced.
		if (uiRoot.exitProgramSplashTweener.gameObject.activeSelf)
		{
			BGMController.Playback(0, 1f, 0f);
		}
		if (gameMain != null 
			&& gameMain.running
			&& player != null
			&& !gameMain.isMenuDemo 
			&& !uiRoot.exitProgramSplashTweener.gameObject.activeSelf)
			CheckPlayList();
	}

	/// <summary>
	/// Advances the cyclic playlist. In silence it counts down listBreakTime, then plays the head.
	/// While a track plays, it acts once the track is within its fadeOutDurs of the end and has
	/// played more than 20 s.
	/// </summary>
	void CheckPlayList()
    {
		if (playList.Count > 0)
		{
			headPlayTime += Time.deltaTime;
			if (playbackIndex == MUTE)
			{
				listBreakTime -= Time.deltaTime;
				if (listBreakTime < 0)
                {
					PlayHeadOfList();
				}
			}
			else
			{
				AudioSource playbackSrc = this.musics[playbackIndex];
				if (playbackSrc != null)
				{
					float addddd = this.fadeOutDurs[playbackIndex];
					// Example: with a 180 s clip and fadeOutDurs of 5, the check fires after 175
					// s.
					if (playbackSrc.time > playbackSrc.clip.length - addddd
						&& this.headPlayTime > 20)
					{
						bool prologueExWhile = playbackIndex == PROLOGUE;
						// playList[0] is the upcoming entry, because PlayHeadOfList rotates the
						// played one to the tail. If the upcoming entry is the same track, the
						// list rotates without a fade or restart.
						if (playList[0] == playbackIndex)
						{
							PlayHeadOfList();
						}
						else
						{
							Playback(MUTE, addddd, 0.0f);
							// Otherwise the track fades to silence and a 4 s break follows, or a
							// 0.1 s break after the prologue.
							if (prologueExWhile) this.listBreakTime = 0.1f;
							else this.listBreakTime = 4f;
						}
						
					}
				}
				else
				{
					listBreakTime -= Time.deltaTime;
					if (listBreakTime < 0)
					{
						PlayHeadOfList();
					}
				}
			}
		}
	}

	/// <summary>
	/// Plays the head entry and rotates it to the tail, so the list repeats forever until the next
	/// rebuild. A −1 entry sets a 60 s break instead; the countdown only runs while playbackIndex
	/// is 0.
	/// </summary>
	void PlayHeadOfList()
    {
		if (playList.Count > 0)
		{
			int pick = playList[0];
			if (pick >= 0)
            {
				// A head equal to the current track is not restarted.
				if(playbackIndex != pick)
					Playback(pick, 0f, this.fadeInDurs[pick]);
			}
            else // break
            {
				listBreakTime = 60f;
            }
			playList.RemoveAt(0);
			playList.Add(pick);
			headPlayTime = 0f;
		}
	}

	void OnLoadingSplashLoad()
	{
		// Splash scenes 2 and 3 play the Dark Fog opening at once. Other scenes start the intro
		// 2.5 s in with a 2.5 s fade-in, but only when JalveVel.dbDone is set.
		bool seq = (this.loadingSplash.random_scene_index == 2 || this.loadingSplash.random_scene_index == 3);

		if (!seq && JalveVel.dbDone)
			BGMController.Playback(MAIN_THEME_PRE, 0.7f, 2.5f, EPlaybackOrigin.Begin, 2.5f);
		if (seq)
			BGMController.Playback(RISE_OF_THE_DARKFOG, 0f, 0f, EPlaybackOrigin.Begin);
		this.loadWorkEnded = false;
	}

	void OnLoadingSplashLoadHalf()
	{
		bool seq = (this.loadingSplash.random_scene_index == 2 || this.loadingSplash.random_scene_index == 3);
		
		// Begin with offset 0 restarts the intro from zero even if it is already the current
		// track. Clearing loadWorkEnded holds the intro until the splash reports the work
		// finished.
		if (!seq)
			BGMController.Playback(MAIN_THEME_PRE, 0.5f, 3f);
		this.loadWorkEnded = false;
	}

	void OnLoadingSplashWorkEnd()
	{
		// Lets UpdateLogic move from the intro into the main-theme body once the intro passes 7 s.
		loadWorkEnded = true;
	}
}
