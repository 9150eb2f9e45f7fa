/*
 * Turns mouse-driven RTS commands into player orders on each game tick. It reads the controller's
 * current command and decides whether a button press counts as a click or a camera drag, then
 * issues a move, follow, mine or stop order. When the same button also moves the camera, a press
 * only records the mouse position and tick, and the order fires on release; otherwise it fires on
 * press. Orders are cleared when the player has no planet, is sailing, is dead or the controller
 * is disabled, and movement-axis input also cancels them.
 */
using UnityEngine;

public class PlayerAction_Rts : PlayerAction
{
	public override void Init(Player _player)
	{
		base.Init(_player);
		this.mecha = this.controller.mecha;
		this.model = this.controller.model;
	}

	public override void Free()
	{
		base.Free();
	}

	public override void GameTick(long timei)
	{
		// The early returns come before any input is read, so no drag origin is recorded while the
		// player cannot act.
		CommandState cmd = this.controller.cmd;
		if (this.player.planetData == null)
		{
			this.player.ClearOrders();
			return;
		}
		if (this.player.sailing)
		{
			this.player.ClearOrders();
			return;
		}
		if (this.controller.gameData.disableController || !this.player.isAlive)
		{
			this.player.ClearOrders();
			return;
		}
		bool rtsMoveCameraConflict = VFInput.rtsMoveCameraConflict;
		bool rtsMineCameraConflict = VFInput.rtsMineCameraConflict;
		// Both buttons share one drag origin, so a press of either overwrites the position and
		// tick that the next release test uses.
		if (VFInput._rtsMove.onDown)
		{
			this.dragBeginMousePosition = Input.mousePosition;
			this.dragBeginTick = GameMain.gameTick;
		}
		if (VFInput._rtsMine.onDown)
		{
			this.dragBeginMousePosition = Input.mousePosition;
			this.dragBeginTick = GameMain.gameTick;
		}
		if (cmd.type == ECommand.Move || (cmd.type == ECommand.Build && VFInput._godModeMechaMove))
		{
			bool flag;
			if (rtsMoveCameraConflict)
			{
				if (VFInput._rtsMove.onUp)
				{
					// A release counts as a click if the mouse moved less than 8 pixels (squared
					// distance under 64) or the button was held for under 8 ticks. For example, a
					// 10-pixel move released after 5 ticks still orders.
					flag = ((this.dragBeginMousePosition - Input.mousePosition).sqrMagnitude < 64f || GameMain.gameTick - this.dragBeginTick < 8L);
				}
				else
				{
					flag = false;
				}
			}
			else
			{
				flag = VFInput._rtsMove.onDown;
			}
			if (flag)
			{
				// In build mode the order always replaces the queue, because multi-ordering is
				// turned off for Build.
				this.player.Order(OrderNode.MoveTo(cmd.target), VFInput._multiOrdering && cmd.type != ECommand.Build);
				RTSTargetGizmo.Create(cmd.target);
			}
		}
		else if (cmd.type == ECommand.Follow)
		{
			bool flag2 = false;
			if (rtsMoveCameraConflict)
			{
				if (VFInput._rtsMove.onUp)
				{
					flag2 = ((this.dragBeginMousePosition - Input.mousePosition).sqrMagnitude < 64f || GameMain.gameTick - this.dragBeginTick < 8L);
				}
				else
				{
					flag2 = false;
				}
			}
			else
			{
				flag2 = VFInput._rtsMove.onDown;
			}
			if (flag2)
			{
				Vector3 nextOrderStartPos = this.player.orders.GetNextOrderStartPos(VFInput._multiOrdering && cmd.type != ECommand.Build);
				// Follow stops short of the target by 0.3 of the hit object's size plus bodyRadius
				// plus 0.1, measured back along the line from where the next order would start.
				// The shortened point is then rescaled to the target's distance from the planet
				// centre.
				float num = cmd.raycast.castObjectSize.magnitude * 0.3f + this.bodyRadius + 0.1f;
				Vector3 normalized = (cmd.target - nextOrderStartPos).normalized;
				Vector3 b = cmd.target - normalized * num;
				cmd.target = b.normalized * cmd.target.magnitude;
				this.player.Order(OrderNode.MoveTo(cmd.target), VFInput._multiOrdering);
				RTSTargetGizmo.Create(cmd.target);
			}
		}
		else if (cmd.type == ECommand.Mine)
		{
			bool flag3 = false;
			if (rtsMineCameraConflict)
			{
				// Mining has no hold-time shortcut, unlike moving: only a release within 8 pixels
				// of the press counts.
				flag3 = (VFInput._rtsMine.onUp && (this.dragBeginMousePosition - Input.mousePosition).sqrMagnitude < 64f);
			}
			else
			{
				flag3 = VFInput._rtsMine.onDown;
			}
			if (flag3)
			{
				Vector3 nextOrderStartPos2 = this.player.orders.GetNextOrderStartPos(VFInput._multiOrdering);
				// The standoff for mining is half the object's x size, plus bodyRadius, plus 0.6.
				float num2 = cmd.raycast.castObjectSize.x * 0.5f + this.bodyRadius + 0.6f;
				Vector3 normalized2 = (cmd.target - nextOrderStartPos2).normalized;
				cmd.target = (cmd.target - normalized2 * num2).normalized * cmd.target.magnitude;
				// Vegetation wins over a vein when the raycast reports both; with neither, no
				// order is issued.
				if (cmd.raycast.castVege.id != 0)
				{
					this.player.Order(OrderNode.MineTarget(cmd.target, EObjectType.Vegetable, cmd.raycast.castVege.id, cmd.raycast.castObjectPos), VFInput._multiOrdering);
				}
				else if (cmd.raycast.castVein.id != 0)
				{
					this.player.Order(OrderNode.MineTarget(cmd.target, EObjectType.Vein, cmd.raycast.castVein.id, cmd.raycast.castObjectPos), VFInput._multiOrdering);
				}
			}
		}
		if (cmd.type == ECommand.Build)
		{
			// In build mode, stop needs god-mode mecha movement and always replaces the queue
			// rather than appending.
			if (VFInput._godModeMechaMove && VFInput.rtsStop.onDown)
			{
				this.player.Order(OrderNode.Stop, false);
			}
		}
		else if (VFInput.rtsStop.onDown)
		{
			this.player.Order(OrderNode.Stop, VFInput._multiOrdering);
		}
		if (cmd.type != ECommand.Build)
		{
			// Any movement-axis input clears orders outside build mode; inside it, only when
			// building operations or god-mode movement allow moving.
			if (this.controller.input0.x != 0f || this.controller.input0.y != 0f)
			{
				this.player.ClearOrders();
				return;
			}
		}
		else if (PlayerController.operationWhenBuild || VFInput._godModeMechaMove)
		{
			if (this.controller.input0.x != 0f || this.controller.input0.y != 0f)
			{
				this.player.ClearOrders();
			}
		}
	}

	public Mecha mecha;

	public Transform model;

	/// <summary>
	/// Added to the standoff distance for follow and mine targets.
	/// </summary>
	public float bodyRadius = 0.5f;

	private Vector3 dragBeginMousePosition = Vector3.zero;

	private long dragBeginTick;

	private const float kDragMin = 64f;
}
