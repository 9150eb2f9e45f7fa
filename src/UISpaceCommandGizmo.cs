/*
 * Shows a command grid turned to face the player's direction of travel while space fleets are
 * being commanded, and turns confirmed clicks on it into fleet move orders. DetermineVisible opens
 * or closes the gizmo from the fleet panel state. _OnOpen snaps the grid to the heading, while
 * _OnLateUpdate eases it toward the heading every frame. _OnLateUpdate also casts the mouse ray
 * against a flat square in grid space, places the indicator, two markers and a connecting line,
 * and reports whether it hit and how far away to zScreen.
 */
using UnityEngine;

public class UISpaceCommandGizmo : ManualBehaviour
{
	protected override bool _OnInit()
	{
		this.gameData = (base.data as GameData);
		this.player = this.gameData.mainPlayer;
		return true;
	}

	protected override void _OnFree()
	{
		this.gameData = null;
		this.player = null;
	}

	protected override void _OnOpen()
	{
		if (this.player == null)
		{
			return;
		}
		// The heading combines normal velocity and current warp velocity, with the player's up
		// axis as the roll reference.
		VectorLF3 velocity = this.player.uVelocity + this.player.controller.actionSail.currentWarpVelocity;
		Quaternion lookRot = Quaternion.LookRotation((Vector3)velocity.normalized, this.player.uRotation * Vector3.up);
		// The grid takes the look rotation plus a turn that maps local forward onto local down.
		this.gridTrans.rotation = lookRot * Quaternion.FromToRotation(Vector3.forward, Vector3.down);
		this.gridTrans.position = lookRot * this.gridOffset;
		this.indicatorTrans.rotation = lookRot;
	}

	protected override void _OnClose()
	{
		// Clears the hit flag so zScreen does not keep a stale grid hit after the gizmo closes.
		this.uiGame.zScreen.onCommandGrid = false;
	}

	public void DetermineVisible()
	{
		if (UIRoot.instance.uiGame.zScreen.fleetPanel.isCommandingSpaceFleets)
		{
			this._Open();
			return;
		}
		this._Close();
	}

	protected override void _OnLateUpdate()
	{
		if (this.player == null)
		{
			return;
		}
		VectorLF3 velocity = this.player.uVelocity + this.player.controller.actionSail.currentWarpVelocity;
		Quaternion targetRot = Quaternion.LookRotation((Vector3)velocity.normalized, this.player.uRotation * Vector3.up);
		Quaternion currentRot = this.indicatorTrans.rotation;
		// Moves a fixed 10% of the way each frame, so how fast the grid follows depends on frame
		// rate.
		currentRot = Quaternion.Slerp(currentRot, targetRot, 0.1f);
		targetRot = currentRot * Quaternion.FromToRotation(Vector3.forward, Vector3.down);
		this.gridTrans.rotation = targetRot;
		this.gridTrans.position = currentRot * this.gridOffset;
		this.indicatorTrans.rotation = currentRot;
		float distance = 0f;
		bool hit = false;
		Ray ray = this.screenCamera.ScreenPointToRay(Input.mousePosition);
		// Moves the ray into the grid's local frame, so the grid can be tested as an axis-aligned
		// box that is flat in y and spans plus or minus 80000 in x and z, over a ray length of
		// 4800000.
		ray.origin = Maths.QInvRotate(currentRot, ray.origin - this.gridTrans.position);
		ray.direction = Quaternion.Inverse(currentRot) * ray.direction;
		RCHCPU rchcpu;
		double gridExtent = 80000.0;
		if (Phys.RayCastAABB(ray.origin, ray.direction, 4800000f, (Vector3)(-new VectorLF3(gridExtent, 0.0, gridExtent)), (Vector3)new VectorLF3(gridExtent, 0.0, gridExtent), out rchcpu))
		{
			hit = true;
			Vector3 hitPos = rchcpu.point - this.gridOffset;
			Vector3 basePos = currentRot * rchcpu.point + this.gridTrans.position;
			hitPos = currentRot * hitPos + this.gridTrans.position;
			distance = hitPos.magnitude;
			this.indicatorTrans.rotation = currentRot;
			this.indicatorTrans.position = hitPos;
			this.pointAPrefab.material.SetColor("_TintColor", this.lineColor);
			this.pointBPrefab.material.SetColor("_TintColor", this.lineColor);
			this.pointAPrefab.transform.localPosition = basePos;
			this.pointBPrefab.transform.localPosition = hitPos;
			this.connLinePrefab.material.SetColor("_LineColorA", this.lineColor);
			this.connLinePrefab.material.SetColor("_LineColorB", this.lineColor);
			this.connLinePrefab.SetPosition(0, basePos);
			this.connLinePrefab.SetPosition(1, hitPos);
		}
		this.indicatorTrans.gameObject.SetActive(hit);
		this.pointAPrefab.gameObject.SetActive(hit);
		this.pointBPrefab.gameObject.SetActive(hit);
		this.connLinePrefab.gameObject.SetActive(hit);
		this.uiGame.zScreen.onCommandGrid = hit;
		this.uiGame.zScreen.commandDist = distance;
		// Orders are sent only on a grid hit, with the pointer off the GUI and the RTS confirm
		// input active.
		if (hit && !VFInput.onGUI && VFInput.rtsConfirm)
		{
			VectorLF3 pos = (VectorLF3)this.indicatorTrans.position + this.player.uPosition;
			this.player.mecha.spaceCombatModule.CommandFleetsToPos(pos, this.player);
		}
	}

	[SerializeField]
	public UIGame uiGame;

	[SerializeField]
	public Camera screenCamera;

	[SerializeField]
	public Transform gridTrans;

	[SerializeField]
	public Transform indicatorTrans;

	[SerializeField]
	public MeshRenderer pointAPrefab;

	[SerializeField]
	public MeshRenderer pointBPrefab;

	[SerializeField]
	public LineRenderer connLinePrefab;

	[SerializeField]
	public Color lineColor;

	private GameData gameData;

	private Player player;

	private float heightOffset;

	public float heightChangeRate;

	public Vector3 gridOffset;
}
