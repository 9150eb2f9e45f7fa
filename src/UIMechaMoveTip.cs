/*
 * Shows a short text tip and plays a voice line when the player's movement state or warp command
 * changes. It covers taking off, landing from sail, entering sail, and starting or ending warp.
 * _OnUpdate compares the current state against lastMovement and lastWarp, picks one tip, and
 * starts a countdown in lifeTime that fades the tip in and out. DisableAllTip hides every tip,
 * resets the timers and stops the playing voice. While a guide runs, the normal tips are replaced
 * by a warning shown when the player moves away from the birth planet.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIMechaMoveTip : ManualBehaviour
{
	/// <summary>
	/// Starting from Walk with no warp means the first frame shows a tip only if the player is not
	/// already walking without warp.
	/// </summary>
	protected override bool _OnInit()
	{
		this.lifeTime = 0f;
		this.duration = 1f;
		this.lastMovement = EMovementState.Walk;
		this.lastWarp = false;
		this.DisableAllTip();
		this.player = (this.data as Player);
		return true;
	}

	protected override void _OnUpdate()
	{
		if (GameMain.data.guideRunning)
		{
			bool flag = false;
			if (GameMain.data.guideMission != null && !GameMain.data.disableController)
			{
				VectorLF3 vectorLF = GameMain.galaxy.PlanetById(GameMain.galaxy.birthPlanetId).uPosition - this.player.uPosition;
				// The warning needs both a distance above 2600 from the birth planet and velocity
				// pointing more than 60° away from it.
				if (vectorLF.magnitude > 2600.0 && Vector3.Angle(this.player.uVelocity, vectorLF) > 60f)
				{
					flag = true;
				}
			}
			this.deviateTip.gameObject.SetActive(flag);
			if (flag)
			{
				// The voice plays on the first warning frame and then every 600 warning frames.
				// deviateTime counts only frames with the warning up and is never reset.
				if (this.deviateTime % 600 == 0)
				{
					VFAudio.Create(this.deviateVoice, null, Vector3.zero, true, 0, -1, -1L);
				}
				this.deviateTime++;
			}
			return;
		}
		if (!this.player.isAlive)
		{
			this.DisableAllTip();
			return;
		}
		EMovementState movementState = this.player.movementState;
		bool warpCommand = this.player.warpCommand;
		if (this.lastMovement != movementState || this.lastWarp != warpCommand)
		{
			if (movementState == EMovementState.Fly)
			{
				this.DisableAllTip();
				// Entering Fly from a lower state is a take-off. Entering it from a higher state,
				// such as Sail, ends a sail.
				if (this.lastMovement < EMovementState.Fly)
				{
					this.flyTip.gameObject.SetActive(true);
					this.voice = VFAudio.Create(this.flyVoice, null, Vector3.zero, true, 0, -1, -1L);
					float num = 2f;
					this.duration = num;
					this.lifeTime = num;
				}
				else
				{
					this.sailEndTip.gameObject.SetActive(true);
					this.voice = VFAudio.Create(this.sailEndVoice, null, Vector3.zero, true, 0, -1, -1L);
					float num2 = 2f;
					this.duration = num2;
					this.lifeTime = num2;
				}
			}
			else if (movementState == EMovementState.Sail)
			{
				this.DisableAllTip();
				// Sail entered from Fly or below starts a sail and shows for 4 seconds. While
				// already sailing, only a warp-command edge shows a tip.
				if (this.lastMovement <= EMovementState.Fly)
				{
					this.sailBeginTip.gameObject.SetActive(true);
					this.voice = VFAudio.Create(this.sailBeginVoice, null, Vector3.zero, true, 0, -1, -1L);
					float num3 = 4f;
					this.duration = num3;
					this.lifeTime = num3;
				}
				else if (!this.lastWarp && warpCommand)
				{
					this.warpBeginTip.gameObject.SetActive(true);
					this.voice = VFAudio.Create(this.warpBeginVoice, null, Vector3.zero, true, 0, -1, -1L);
					float num4 = 2f;
					this.duration = num4;
					this.lifeTime = num4;
				}
				else if (!warpCommand && this.lastWarp)
				{
					this.warpEndTip.gameObject.SetActive(true);
					this.voice = VFAudio.Create(this.warpEndVoice, null, Vector3.zero, true, 0, -1, -1L);
					float num5 = 2.5f;
					this.duration = num5;
					this.lifeTime = num5;
				}
			}
			// The last state is recorded even when no tip was chosen, so each change triggers at
			// most one tip.
			this.lastMovement = movementState;
			this.lastWarp = warpCommand;
		}
		if (this.lifeTime > 0f)
		{
			// The tip fades in over the first third of a second, fades out over the last half
			// second, and the sine keeps alpha between 0.6 and 1. For example, with duration 2 and
			// lifeTime 1.9, the fade-in factor is 0.3 and the sine factor about 0.89, giving an
			// alpha of about 0.27.
			float num6 = (Mathf.Sin(this.lifeTime * 0.25f) * 0.2f + 0.8f) * Mathf.Clamp01(this.lifeTime * 2f) * Mathf.Clamp01((this.duration - this.lifeTime) * 3f);
			Color color = new Color(1f, 1f, 1f, num6);
			// Every tip gets the same color because only the active one is visible.
			this.flyTip.color = color;
			this.sailBeginTip.color = color;
			this.sailEndTip.color = color;
			this.warpBeginTip.color = color;
			this.warpEndTip.color = color;
		}
		this.lifeTime -= Time.deltaTime;
		if (this.lifeTime < 0f)
		{
			this.lifeTime = 0f;
			this.DisableAllTip();
		}
	}

	private void DisableAllTip()
	{
		this.flyTip.gameObject.SetActive(false);
		this.sailBeginTip.gameObject.SetActive(false);
		this.sailEndTip.gameObject.SetActive(false);
		this.warpBeginTip.gameObject.SetActive(false);
		this.warpEndTip.gameObject.SetActive(false);
		this.deviateTip.gameObject.SetActive(false);
		this.lifeTime = 0f;
		this.duration = 1f;
		if (this.voice != null)
		{
			this.voice.Stop();
			this.voice = null;
		}
	}

	public Text flyTip;

	public Text sailBeginTip;

	public Text sailEndTip;

	public Text warpBeginTip;

	public Text warpEndTip;

	public Text deviateTip;

	public string flyVoice;

	public string sailBeginVoice;

	public string sailEndVoice;

	public string warpBeginVoice;

	public string warpEndVoice;

	public string deviateVoice;

	private Player player;

	private EMovementState lastMovement;

	private bool lastWarp;

	private float lifeTime;

	private float duration = 1f;

	private VFAudio voice;

	private int deviateTime;
}
