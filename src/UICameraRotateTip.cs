/*
 * Fades a hint in when the user drags with the right mouse button (button 1) past a threshold
 * while either building conditions or galaxy selection hold. Each context shows its hint only
 * once, tracked by shown1 and shown2. An open hint closes after 20 seconds or after a
 * middle-button drag. Losing or gaining focus sets focusLock, so the next Update resets
 * lastMousePos and the cursor jump is not counted as movement.
 */
using UnityEngine;

public class UICameraRotateTip : MonoBehaviour
{
	private void OnApplicationFocus(bool focus)
	{
		this.mouseMovement = 0f;
		this.focusLock = true;
	}

	private void Update()
	{
		// Any override on key slot 48 hides the hint at once.
		if (!VFInput.override_keys[48].IsNull())
		{
			this.open = false;
			this.canvas.alpha = 0f;
			return;
		}
		if (this.focusLock)
		{
			this.lastMousePos = Input.mousePosition;
			this.focusLock = false;
		}
		// The hint needs either an unpaused running game outside fullscreen UI or an active galaxy
		// select; otherwise it is hidden.
		bool flag = GameMain.isRunning && !GameMain.isPaused && !VFInput.inFullscreenGUI;
		bool active = UIRoot.instance.galaxySelect.active;
		bool flag2 = flag && VFInput.readyToBuild && !UIRoot.instance.uiGame.gridSplit.active && GameMain.mainPlayer.inhandItemId == 0 && GameMain.mainPlayer.controller.actionBuild.blueprintMode == EBlueprintMode.None && !VFInput.onGUI;
		bool flag3 = active;
		if (!flag && !active)
		{
			this.open = false;
			this.canvas.alpha = 0f;
			return;
		}
		if (this.open)
		{
			// Alpha changes by 3 per second, so a full fade takes about a third of a second.
			this.canvas.alpha += Time.deltaTime * 3f;
			this.openedTime += Time.deltaTime;
			if (this.openedTime > 20f)
			{
				this.open = false;
				this.mouseMovement = 0f;
				this.openedTime = 0f;
			}
		}
		else
		{
			this.canvas.alpha -= Time.deltaTime * 3f;
			this.openedTime = 0f;
		}
		if (this.open)
		{
			if (Input.GetMouseButton(2) && (flag2 || flag3))
			{
				// Subtracts 1 unit per frame to ignore jitter; a 3-unit step adds 2.
				this.mouseMovement += Mathf.Max(0f, Vector3.Distance(this.lastMousePos, Input.mousePosition) - 1f);
				if (this.mouseMovement > 40f)
				{
					this.open = false;
					this.mouseMovement = 0f;
				}
			}
			else
			{
				this.mouseMovement = 0f;
			}
			if (Input.GetMouseButtonUp(2))
			{
				this.mouseMovement = 0f;
			}
		}
		else if (!this.shown1 || !this.shown2)
		{
			if (Input.GetMouseButton(1) && (flag2 || flag3))
			{
				this.mouseMovement += Mathf.Max(0f, Vector3.Distance(this.lastMousePos, Input.mousePosition) - 1f);
				if (this.mouseMovement > 150f)
				{
					// When both contexts hold, the building hint takes priority.
					if (!this.shown1 && flag2)
					{
						this.open = true;
						this.mouseMovement = 0f;
						this.shown1 = true;
					}
					else if (!this.shown2 && flag3)
					{
						this.open = true;
						this.mouseMovement = 0f;
						this.shown2 = true;
					}
				}
			}
			else
			{
				this.mouseMovement = 0f;
			}
			if (Input.GetMouseButtonUp(1))
			{
				this.mouseMovement = 0f;
			}
		}
		this.lastMousePos = Input.mousePosition;
	}

	[SerializeField]
	public CanvasGroup canvas;

	public bool shown1;

	public bool shown2;

	private bool rightPressed;

	private Vector3 lastMousePos;

	public float mouseMovement;

	private bool open;

	public float openedTime;

	public bool focusLock;
}
