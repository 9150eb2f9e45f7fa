/*
 * Edits one speaker from the local factory's digitalSystem. RefreshSpeakerPanel copies tone, loop,
 * pitch, volume, length and falloff radius into the controls under event_lock. Each control
 * handler writes its value back through speakerPool by index and then refreshes the panel again.
 * _OnFixedUpdate runs a test-play preview. While the play button is held, or for half a second
 * after a loop, pitch or length change, it creates and steers a VFAudio built from the speaker's
 * MIDI and audio prototypes, and releases the voice otherwise. _OnOpen binds the factory and
 * listeners, _OnClose stops the preview and unbinds them, and a speakerId change closes the panel
 * when the speaker is gone.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UISpeakerPanel : ManualBehaviour
{
	/// <summary>
	/// Upper bound used for the length slider's step: 20 while a valid speaker is bound, otherwise
	/// 0, which makes every step zero.
	/// </summary>
	public float curMaxMIDILength
	{
		get
		{
			if (!this.speakerAvailable)
			{
				return 0f;
			}
			return 20f;
		}
	}
	public int speakerId
	{
		get
		{
			return this._speakerId;
		}
		set
		{
			// Only a different id triggers OnSpeakerIdChange, so reassigning the current id does
			// not refresh the panel.
			if (this._speakerId != value)
			{
				this._speakerId = value;
				this.OnSpeakerIdChange();
			}
		}
	}
	public bool speakerAvailable
	{
		get
		{
			// True only when an id is set, a factory is bound and the pool slot still carries that
			// id.
			return this.speakerId != 0 && !(this.factory == null) && this.digitalSystem.speakerPool[this.speakerId].id == this.speakerId;
		}
	}
	protected override void _OnOpen()
	{
		// Without a local planet factory the panel closes itself immediately.
		if (GameMain.localPlanet != null && GameMain.localPlanet.factory != null)
		{
			this.factory = GameMain.localPlanet.factory;
			this.digitalSystem = this.factory.digitalSystem;
			this.player = GameMain.mainPlayer;
			this.toneCombo.onItemIndexChange.AddListener(new UnityAction(this.OnToneChange));
			this.loopBtn.onClick += this.OnLoopButtonClick;
			this.pitchSlider.onValueChanged.AddListener(new UnityAction<float>(this.OnPitchValueChange));
			this.volumeSlider.onValueChanged.AddListener(new UnityAction<float>(this.OnVolumeValueChange));
			this.lengthSlider.onValueChanged.AddListener(new UnityAction<float>(this.OnLengthValueChange));
			// Cached for the pointer-over test that gates the pitch hotkeys in _OnFixedUpdate.
			this.pitchRect = this.pitchSlider.GetComponent<RectTransform>();
			this.falloffEndInputField.onValueChanged.AddListener(new UnityAction<string>(this.OnFalloffEndInputFieldChange));
			this.falloffEndInputField.onEndEdit.AddListener(new UnityAction<string>(this.OnFalloffEndInputFieldEndEdit));
			this.RefreshSpeakerPanel();
			return;
		}
		this._Close();
	}
	protected override void _OnClose()
	{
		// Releases the preview voice, then resets every preview counter so the next open starts
		// with no sound and idle icons.
		if (this.testPlayAudio != null)
		{
			this.testPlayAudio.occupied = false;
			this.testPlayAudio.Stop();
		}
		this.testPlayAudio = null;
		this.playOneShotPitch = -1;
		this.playOneShotLength = 0f;
		this.valueChangeCountDown = 0f;
		this.waitForConfirm = false;
		this.testPlayImage.enabled = false;
		this.testPlayCircleImage.enabled = false;
		this.testPlayIdleImage.enabled = true;
		this.testPlayIdleCircleImage.enabled = true;
		this.toneCombo.onItemIndexChange.RemoveAllListeners();
		this.loopBtn.onClick -= this.OnLoopButtonClick;
		this.pitchSlider.onValueChanged.RemoveAllListeners();
		this.volumeSlider.onValueChanged.RemoveAllListeners();
		this.lengthSlider.onValueChanged.RemoveAllListeners();
		this.falloffEndInputField.onValueChanged.RemoveAllListeners();
		this.falloffEndInputField.onEndEdit.RemoveAllListeners();
		this.factory = null;
		this.digitalSystem = null;
		this.player = null;
	}
	private void OnSpeakerIdChange()
	{
		if (!base.active)
		{
			return;
		}
		if (this.speakerId == 0 || this.factory == null)
		{
			this._Close();
			return;
		}
		if (this.digitalSystem.speakerPool[this.speakerId].id != this.speakerId)
		{
			this._Close();
			return;
		}
		this.RefreshSpeakerPanel();
	}
	private void RefreshSpeakerPanel()
	{
		// event_lock stays set while the controls are written. Slider and combo callbacks fired by
		// these assignments therefore return at once instead of writing back and calling this
		// method again.
		this.event_lock = true;
		SpeakerComponent speakerComponent = this.digitalSystem.speakerPool[this.speakerId];
		// A tone of 0 selects the first combo item. Otherwise the combo's data list is searched
		// for the tone value.
		this.toneCombo.itemIndex = ((speakerComponent.tone > 0) ? this.toneCombo.ItemsData.IndexOf((int)speakerComponent.tone) : 0);
		this.loopImage.enabled = speakerComponent.repeat;
		MIDIProto midiproto = LDB.MIDIs.Select(speakerComponent.MIDIId);
		if (midiproto != null)
		{
			this.pitchSlider.minValue = (float)midiproto.PitchRange[0];
			this.pitchSlider.maxValue = (float)midiproto.PitchRange[1];
			if (midiproto.Instrument)
			{
				if (speakerComponent.repeat)
				{
					this.lengthBtn.gameObject.SetActive(true);
					this.speakerWindowRect.anchoredPosition = new Vector2(0f, 19f);
					this.testPlayWindowRect.anchoredPosition = new Vector2(-40f, -43f);
				}
				else
				{
					this.lengthBtn.gameObject.SetActive(false);
					this.speakerWindowRect.anchoredPosition = new Vector2(0f, -7f);
					this.testPlayWindowRect.anchoredPosition = new Vector2(-40f, -43f);
				}
			}
			else
			{
				this.lengthBtn.gameObject.SetActive(true);
				this.speakerWindowRect.anchoredPosition = new Vector2(0f, 19f);
				this.testPlayWindowRect.anchoredPosition = new Vector2(-40f, -43f);
			}
			// Listeners are told about a possible layout change, but only in the branch where a
			// prototype exists.
			if (this.onWindowChange != null)
			{
				this.onWindowChange();
			}
		}
		else
		{
			// With no prototype, pitch runs from 1 to 109 and the length button is hidden.
			this.pitchSlider.minValue = 1f;
			this.pitchSlider.maxValue = 109f;
			this.lengthBtn.gameObject.SetActive(false);
			this.speakerWindowRect.anchoredPosition = new Vector2(0f, -7f);
			this.testPlayWindowRect.anchoredPosition = new Vector2(-40f, -43f);
		}
		this.pitchSlider.value = (float)speakerComponent.pitch;
		byte pitch = speakerComponent.pitch;
		// Pitch 1 is C0. For example, pitch 50 gives 49 % 12 = 1, so "C#", and 49 / 12 = 4, so the
		// label reads "C#4".
		int num = (pitch - 1) % 12;
		int num2 = (pitch - 1) / 12;
		this.pitchText.text = UISpeakerPanel.PitchLetter[num] + num2.ToString();
		this.volumeSlider.value = (float)speakerComponent.volume;
		this.volumeText.text = speakerComponent.volume.ToString();
		// One slider step equals curMaxMIDILength divided by the number of slider positions. With
		// a 0..19 slider that is 20 / 20 = 1, so a stored length of 3.7 shows as step 3 and the
		// text reads 3.7.
		float num3 = this.curMaxMIDILength / (this.lengthSlider.maxValue - this.lengthSlider.minValue + 1f);
		this.lengthSlider.value = (float)Mathf.FloorToInt(speakerComponent.length / num3);
		this.lengthText.text = speakerComponent.length.ToString("0.0") + Localization.Translate("空格秒");
		float num4 = speakerComponent.falloffRadius1;
		// The end radius is shown rounded to a whole number.
		this.falloffEndInputField.text = num4.ToString("0");
		this.event_lock = false;
	}
	private void OnToneChange()
	{
		if (this.event_lock)
		{
			return;
		}
		if (this.speakerId == 0 || this.factory == null)
		{
			return;
		}
		int tone = this.toneCombo.ItemsData[this.toneCombo.itemIndex];
		this.digitalSystem.speakerPool[this.speakerId].SetTone(tone);
		this.RefreshSpeakerPanel();
	}
	private void OnLoopButtonClick(int _value)
	{
		if (this.event_lock)
		{
			return;
		}
		if (this.speakerId == 0 || this.factory == null)
		{
			return;
		}
		// The loop image's enabled state is flipped and then used as the new repeat value.
		this.loopImage.enabled = !this.loopImage.enabled;
		this.digitalSystem.speakerPool[this.speakerId].SetRepeat(this.loopImage.enabled);
		// Starts the half-second countdown that makes _OnFixedUpdate play a preview.
		this.valueChangeCountDown = 0.5f;
		this.RefreshSpeakerPanel();
	}
	private void OnPitchValueChange(float _value)
	{
		if (this.event_lock)
		{
			return;
		}
		if (this.speakerId == 0 || this.factory == null)
		{
			return;
		}
		// The slider value is truncated to an int before it is stored and labelled.
		int pitch = (int)_value;
		int num = (pitch - 1) % 12;
		int num2 = (pitch - 1) / 12;
		this.pitchText.text = UISpeakerPanel.PitchLetter[num] + num2.ToString();
		this.digitalSystem.speakerPool[this.speakerId].SetPitch(pitch);
		this.valueChangeCountDown = 0.5f;
		this.RefreshSpeakerPanel();
	}
	private void OnVolumeValueChange(float _value)
	{
		if (this.event_lock)
		{
			return;
		}
		if (this.speakerId == 0 || this.factory == null)
		{
			return;
		}
		this.volumeText.text = _value.ToString();
		this.digitalSystem.speakerPool[this.speakerId].SetVolume((int)_value);
		this.RefreshSpeakerPanel();
	}
	private void OnLengthValueChange(float _value)
	{
		if (this.event_lock)
		{
			return;
		}
		if (this.speakerId == 0 || this.factory == null)
		{
			return;
		}
		float num = this.curMaxMIDILength / (this.lengthSlider.maxValue - this.lengthSlider.minValue + 1f);
		// Example: step 1 with slider value 7 stores a length of 7 and shows "7.0".
		float num2 = _value * num;
		this.lengthText.text = num2.ToString("0.0") + Localization.Translate("空格秒");
		this.digitalSystem.speakerPool[this.speakerId].SetLength(num2);
		this.valueChangeCountDown = 0.5f;
		this.RefreshSpeakerPanel();
	}
	/// <summary>
	/// Only validates as the user types: text outside 0..400, or text that does not parse, shows
	/// the error tips. Nothing is stored until end of edit.
	/// </summary>
	private void OnFalloffEndInputFieldChange(string _value)
	{
		if (this.event_lock)
		{
			return;
		}
		if (this.speakerId == 0 || this.factory == null)
		{
			return;
		}
		float num;
		if (StringConversion.ToFloat(_value, out num))
		{
			if (num > 400f || num < 0f)
			{
				this.falloffEndInputFieldErrorTips.SetActive(true);
				return;
			}
			this.falloffEndInputFieldErrorTips.SetActive(false);
			return;
		}
		else
		{
			this.falloffEndInputFieldErrorTips.SetActive(true);
		}
	}
	private void OnFalloffEndInputFieldEndEdit(string _value)
	{
		if (this.event_lock)
		{
			return;
		}
		if (this.speakerId == 0 || this.factory == null)
		{
			return;
		}
		float falloffRadius = this.digitalSystem.speakerPool[this.speakerId].falloffRadius1;
		float num = falloffRadius;
		// On a parse, the value is clamped to 1..400. The inner radius is round(end * 0.333), so
		// 100 gives 33.3, stored as 33. Both radii are stored and pushed to the planet audio entry
		// of the speaker's entity. Text that does not parse restores the stored radius.
		if (StringConversion.ToFloat(_value, out num))
		{
			if (num > 400f)
			{
				num = 400f;
			}
			if (num < 1f)
			{
				num = 1f;
			}
			float falloffRadius2 = Mathf.Round(num * 0.333f);
			this.digitalSystem.speakerPool[this.speakerId].SetFalloffRadius(falloffRadius2, num);
			int audioId = this.factory.entityPool[this.digitalSystem.speakerPool[this.speakerId].entityId].audioId;
			this.factory.planet.audio.ChangeAudioDataFalloff(audioId, this.digitalSystem.speakerPool[this.speakerId].falloffRadius0, this.digitalSystem.speakerPool[this.speakerId].falloffRadius1);
			this.RefreshSpeakerPanel();
		}
		else
		{
			this.falloffEndInputField.text = falloffRadius.ToString("0");
		}
		// The error tips are hidden after every end of edit, whether the text parsed or not.
		this.falloffEndInputFieldErrorTips.SetActive(false);
	}
	public void _OnFixedUpdate()
	{
		if (this.speakerId == 0 || this.factory == null)
		{
			return;
		}
		bool flag = false;
		// The pitch hotkeys work only while the pointer is over the pitch slider or the play
		// button and the tone dropdown is closed. Moving the slider fires OnPitchValueChange,
		// which restarts the preview countdown.
		if (RectTransformUtility.RectangleContainsScreenPoint(this.pitchRect, Input.mousePosition, UIRoot.instance.overlayCanvas.worldCamera) || this.testPlayBtn._isPointerEnter)
		{
			if (!this.toneCombo.m_DropDownList.gameObject.activeSelf)
			{
				if (VFInput.speakerPitchUp.onDown)
				{
					this.pitchSlider.value += 1f;
				}
				else if (VFInput.speakerPitchDown.onDown)
				{
					this.pitchSlider.value -= 1f;
				}
			}
		}
		// waitForConfirm is set by a confirm onDown over the button and stays set until _OnClose.
		// While it is set, holding confirm over the button keeps the preview going.
		if (this.testPlayBtn._isPointerEnter)
		{
			if (VFInput.uiConfirm.onDown)
			{
				this.waitForConfirm = true;
			}
			if (VFInput.uiConfirm.pressing && this.waitForConfirm)
			{
				flag = true;
			}
		}
		// The preview runs while the hold lasts or while the countdown set by a value change is
		// still positive.
		this.valueChangeCountDown -= Time.deltaTime;
		if (flag || this.valueChangeCountDown > 0f)
		{
			this.testPlayImage.enabled = true;
			this.testPlayCircleImage.enabled = true;
			this.testPlayIdleImage.enabled = false;
			this.testPlayIdleCircleImage.enabled = false;
			SpeakerComponent speakerComponent = this.digitalSystem.speakerPool[this.speakerId];
			// If the speaker is inactive, the icons still switch but no audio is created.
			if (speakerComponent.active)
			{
				this.playOneShotLength += Time.deltaTime;
				MIDIProto midiproto = LDB.MIDIs.Select(speakerComponent.MIDIId);
				int keyId;
				midiproto.GetKeyIndex(speakerComponent.pitch, out keyId);
				AudioProto audioProto = LDB.audios[midiproto.Name];
				AudioClip audioClip = audioProto.audioClipGroup[keyId];
				// Looping is requested only when the audio prototype loops, the speaker repeats,
				// and the clip length lies within 0.0167 of the speaker's length.
				bool looping = audioProto.Loop && speakerComponent.repeat && Mathf.Abs(audioClip.length - speakerComponent.length) < 0.0167f;
				if (this.testPlayAudio != null)
				{
					// A pitch change stops the current voice and starts a new one on the new key,
					// resetting the elapsed time.
					if (this.playOneShotPitch != speakerComponent.pitch)
					{
						this.testPlayAudio.occupied = false;
						this.testPlayAudio.Stop();
						this.playOneShotLength = 0f;
						this.playOneShotPitch = speakerComponent.pitch;
						this.testPlayAudio = VFAudio.Create(midiproto.Name, AudioPool.instance.transform, VFListener.listenerTransform.position + VFListener.listenerTransform.forward, false, 0, keyId, -1L);
						this.testPlayAudio.occupied = true;
						this.testPlayAudio.pitchOverride = speakerComponent.speed;
						// Volume maps to a multiplier, for example 80 becomes 0.8.
						this.testPlayAudio.volumeMultiplier = (float)speakerComponent.volume * 0.01f;
						this.testPlayAudio.fadeInDuration = 0f;
						this.testPlayAudio.fadeOutDuration = speakerComponent.fadeOutDuration;
						this.testPlayAudio.loopOverride = (looping ? 1 : 0);
						this.testPlayAudio.Play();
					}
					else if (Mathf.Abs(audioClip.length - speakerComponent.length) >= 0.0167f)
					{
						if (speakerComponent.repeat)
						{
							if (this.playOneShotLength > speakerComponent.length)
							{
								this.testPlayAudio.occupied = false;
								this.testPlayAudio.Stop();
								this.playOneShotLength = 0f;
								this.playOneShotPitch = speakerComponent.pitch;
								this.testPlayAudio = VFAudio.Create(midiproto.Name, AudioPool.instance.transform, VFListener.listenerTransform.position + VFListener.listenerTransform.forward, false, 0, keyId, -1L);
								this.testPlayAudio.occupied = true;
								this.testPlayAudio.pitchOverride = speakerComponent.speed;
								this.testPlayAudio.volumeMultiplier = (float)speakerComponent.volume * 0.01f;
								this.testPlayAudio.fadeInDuration = 0f;
								this.testPlayAudio.fadeOutDuration = speakerComponent.fadeOutDuration;
								this.testPlayAudio.loopOverride = (looping ? 1 : 0);
								this.testPlayAudio.Play();
							}
						}
						else if (this.playOneShotLength > speakerComponent.length && this.testPlayAudio.isPlaying)
						{
							this.testPlayAudio.Stop();
						}
					}
				}
				else
				{
					// First start of a preview: elapsed time and pitch are recorded so later
					// frames can detect pitch changes and the end of the length.
					this.playOneShotLength = 0f;
					this.playOneShotPitch = speakerComponent.pitch;
					this.testPlayAudio = VFAudio.Create(midiproto.Name, AudioPool.instance.transform, VFListener.listenerTransform.position + VFListener.listenerTransform.forward, false, 0, keyId, -1L);
					this.testPlayAudio.occupied = true;
					this.testPlayAudio.pitchOverride = speakerComponent.speed;
					this.testPlayAudio.volumeMultiplier = (float)speakerComponent.volume * 0.01f;
					this.testPlayAudio.fadeInDuration = 0f;
					this.testPlayAudio.fadeOutDuration = speakerComponent.fadeOutDuration;
					this.testPlayAudio.loopOverride = (looping ? 1 : 0);
					this.testPlayAudio.Play();
				}
			}
		}
		else
		{
			// Idle: restores the idle icons and releases the voice so the next preview starts
			// fresh.
			this.testPlayImage.enabled = false;
			this.testPlayCircleImage.enabled = false;
			this.testPlayIdleImage.enabled = true;
			this.testPlayIdleCircleImage.enabled = true;
			if (this.testPlayAudio != null)
			{
				this.testPlayAudio.occupied = false;
				this.testPlayAudio.Stop();
				this.testPlayAudio = null;
			}
		}
		if (this.testPlayAudio != null)
		{
			// Keeps the voice one unit in front of the listener as it moves.
			this.testPlayAudio.transform.position = VFListener.listenerTransform.position + VFListener.listenerTransform.forward;
		}
	}
	private const float kIncludeLengthWindowY = 19f;
	private const float kExcludeLengthWindowY = -7f;
	private const float kIncludeLengthTestPlayY = -50f;
	private const float kExcludeLengthTestPlayY = -22f;
	[SerializeField]
	public RectTransform speakerWindowRect;
	[SerializeField]
	public RectTransform testPlayWindowRect;
	[SerializeField]
	public UIComboBox toneCombo;
	[SerializeField]
	public UIButton loopBtn;
	[SerializeField]
	public Image loopImage;
	[SerializeField]
	public Slider pitchSlider;
	[SerializeField]
	public Text pitchText;
	[SerializeField]
	public Slider volumeSlider;
	[SerializeField]
	public Text volumeText;
	[SerializeField]
	public UIButton lengthBtn;
	[SerializeField]
	public Slider lengthSlider;
	[SerializeField]
	public Text lengthText;
	[SerializeField]
	public UIButton testPlayBtn;
	[SerializeField]
	public Image testPlayIdleImage;
	[SerializeField]
	public Image testPlayIdleCircleImage;
	[SerializeField]
	public Image testPlayImage;
	[SerializeField]
	public Image testPlayCircleImage;
	[SerializeField]
	public InputField falloffEndInputField;
	[SerializeField]
	public GameObject falloffEndInputFieldErrorTips;
	private RectTransform pitchRect;
	public PlanetFactory factory;
	public DigitalSystem digitalSystem;
	public Player player;
	private int _speakerId;
	private bool event_lock;
	/// <summary>
	/// The current preview voice, or null when no preview is running.
	/// </summary>
	private VFAudio testPlayAudio;
	/// <summary>
	/// Pitch the current voice was started with, or -1 when there is none.
	/// </summary>
	private int playOneShotPitch = -1;
	/// <summary>
	/// Time since the current voice started, compared with the speaker's length.
	/// </summary>
	private float playOneShotLength;
	/// <summary>
	/// Set to 0.5 by the loop, pitch and length handlers, and counted down in _OnFixedUpdate.
	/// </summary>
	private float valueChangeCountDown;
	private bool waitForConfirm;
	/// <summary>
	/// Invoked by RefreshSpeakerPanel after it positions the window for a MIDI prototype.
	/// </summary>
	public Action onWindowChange;
	/// <summary>
	/// Twelve note names, indexed by (pitch - 1) % 12.
	/// </summary>
	private static string[] PitchLetter = new string[]
	{
		"C",
		"C#",
		"D",
		"D#",
		"E",
		"F",
		"F#",
		"G",
		"G#",
		"A",
		"A#",
		"B"
	};
}
