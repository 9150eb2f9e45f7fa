/*
 * Shows a hint marker over nearby cosmic message objects of doodad prototype 5 while the player is
 * in the birth star system of a combat-mode game with the guide complete. _OnLateUpdate applies
 * these gates. For each such message within 500 units of the player, it projects the corners of
 * the message's box colliders to screen through CalculateProperPos and places hintRect inside
 * rect, or hides it when the point is out of view or behind the camera. IndicatorActive repeats
 * the gates and the distance test without moving anything. relPos and relRot are refreshed from
 * gameData before each conversion between universe and local space.
 */
using UnityEngine;

public class UICommunicatorIndicator : ManualBehaviour
{
	[SerializeField]
	private RectTransform rect;

	[SerializeField]
	private RectTransform hintRect;

	private GameData gameData;

	private GameHistoryData history;

	private Player player;

	/// <summary>
	/// Corner buffer with room for 16 points, eight per box collider, so two colliders; scrPos
	/// holds their screen projections at the same indices.
	/// </summary>
	private VectorLF3[] vert;

	private Vector3[] scrPos;

	private int birthStarId;

	public bool indicatorActive;

	/// <summary>
	/// Corners are pulled 10% in toward the message position before projection.
	/// </summary>
	private float offSetMulti = 0.9f;

	private VectorLF3 relPos = VectorLF3.zero;

	private Quaternion relRot = Quaternion.identity;

	/// <summary>
	/// Reads true when the same gates as _OnLateUpdate pass (without the fullscreen GUI check) and
	/// any message of doodad prototype 5 lies less than 500 units from the player; it does not
	/// touch the UI.
	/// </summary>
	public bool IndicatorActive
	{
		get
		{
			if (gameData.localStar == null)
			{
				return false;
			}
			if (gameData.localStar.id != birthStarId)
			{
				return false;
			}
			if (!gameData.guideComplete)
			{
				return false;
			}
			if (!gameData.gameDesc.isCombatMode)
			{
				return false;
			}
			if (GameMain.gameScenario == null)
			{
				return false;
			}
			CosmicMessageData[] messages = GameMain.gameScenario.cosmicMessageManager.messages;
			CosmicMessageSimulator[] messageSimulators = GameMain.gameScenario.cosmicMessageManager.messageSimulators;
			// Slot 0 is skipped; messages and messageSimulators are indexed in step.
			for (int i = 1; i < messages.Length; i++)
			{
				CosmicMessageData cosmicMessageData = messages[i];
				if (cosmicMessageData.doodadProtoId != 5)
				{
					continue;
				}
				VectorLF3 uPosition = cosmicMessageData.uPosition;
				VectorLF3 uPosition2 = player.uPosition;
				BoxCollider[] componentsInChildren = messageSimulators[i].GetComponentsInChildren<BoxCollider>();
				relPos = gameData.relativePos;
				relRot = gameData.relativeRot;
				Vector3 position = GameCamera.main.transform.position;
				VectorLF3 vectorLF = relPos + Maths.QRotateLF(relRot, position);
				Vector3 vector = Maths.QInvRotate(relRot, uPosition - relPos);
				VectorLF3 vectorLF2 = uPosition - uPosition2;
				if (vectorLF2.magnitude < 500.0)
				{
					return true;
				}
			}
			return false;
		}
	}

	protected override bool _OnInit()
	{
		gameData = data as GameData;
		player = gameData.mainPlayer;
		birthStarId = gameData.galaxy.birthStarId;
		vert = new VectorLF3[16];
		scrPos = new Vector3[16];
		return true;
	}

	protected override void _OnFree()
	{
		gameData = null;
		vert = null;
		scrPos = null;
	}

	protected override void _OnOpen()
	{
	}

	protected override void _OnClose()
	{
	}

	protected override void _OnRegEvent()
	{
	}

	protected override void _OnUnregEvent()
	{
	}

	protected override void _OnUpdate()
	{
	}

	/// <summary>
	/// Returns a screen point made of the largest x, y and z over the projected corners, that is
	/// the top-right of the screen-space box around the colliders with the farthest depth; null
	/// colliders yield Vector3.one.
	/// </summary>
	private Vector3 CalculateProperPos(VectorLF3 uPos, BoxCollider[] colliders)
	{
		if (colliders == null)
		{
			return Vector3.one;
		}
		relPos = gameData.relativePos;
		relRot = gameData.relativeRot;
		float num = float.MinValue;
		float num2 = float.MinValue;
		float num3 = float.MinValue;
		for (int i = 0; i < colliders.Length; i++)
		{
			// Corners lie at ±half the collider size times 0.9 around uPos in universe space,
			// using only size and not collider centre or rotation; size (4, 2, 6) gives offsets
			// ±1.8, ±0.9, ±2.7.
			vert[i * 8] = uPos + new VectorLF3(colliders[i].size.x / 2f, colliders[i].size.y / 2f, colliders[i].size.z / 2f) * offSetMulti;
			vert[i * 8 + 1] = uPos + new VectorLF3(colliders[i].size.x / 2f, (0f - colliders[i].size.y) / 2f, colliders[i].size.z / 2f) * offSetMulti;
			vert[i * 8 + 2] = uPos + new VectorLF3(colliders[i].size.x / 2f, colliders[i].size.y / 2f, 0f - colliders[i].size.z / 2f) * offSetMulti;
			vert[i * 8 + 3] = uPos + new VectorLF3(colliders[i].size.x / 2f, (0f - colliders[i].size.y) / 2f, 0f - colliders[i].size.z / 2f) * offSetMulti;
			vert[i * 8 + 4] = uPos + new VectorLF3((0f - colliders[i].size.x) / 2f, colliders[i].size.y / 2f, colliders[i].size.z / 2f) * offSetMulti;
			vert[i * 8 + 5] = uPos + new VectorLF3((0f - colliders[i].size.x) / 2f, (0f - colliders[i].size.y) / 2f, colliders[i].size.z / 2f) * offSetMulti;
			vert[i * 8 + 6] = uPos + new VectorLF3((0f - colliders[i].size.x) / 2f, colliders[i].size.y / 2f, 0f - colliders[i].size.z / 2f) * offSetMulti;
			vert[i * 8 + 7] = uPos + new VectorLF3((0f - colliders[i].size.x) / 2f, (0f - colliders[i].size.y) / 2f, 0f - colliders[i].size.z / 2f) * offSetMulti;
		}
		for (int j = 0; j < colliders.Length * 8; j++)
		{
			// Universe positions become local scene positions by subtracting relPos and undoing
			// relRot, the inverse of the conversion used for the camera position in _OnLateUpdate.
			vert[j] = Maths.QInvRotate(relRot, vert[j] - relPos);
		}
		for (int k = 0; k < vert.Length; k++)
		{
			scrPos[k] = GameCamera.main.WorldToScreenPoint(vert[k]);
			if (scrPos[k].x > num)
			{
				num = scrPos[k].x;
			}
			if (scrPos[k].y > num2)
			{
				num2 = scrPos[k].y;
			}
			if (scrPos[k].z > num3)
			{
				num3 = scrPos[k].z;
			}
		}
		return new Vector3(num, num2, num3);
	}

	protected override void _OnLateUpdate()
	{
		if (gameData.localStar == null)
		{
			hintRect.gameObject.SetActive(value: false);
			return;
		}
		if (gameData.localStar.id != birthStarId)
		{
			hintRect.gameObject.SetActive(value: false);
			return;
		}
		if (!gameData.gameDesc.isCombatMode)
		{
			hintRect.gameObject.SetActive(value: false);
			return;
		}
		if (GameMain.gameScenario == null)
		{
			hintRect.gameObject.SetActive(value: false);
			return;
		}
		if (!gameData.guideComplete)
		{
			hintRect.gameObject.SetActive(value: false);
			return;
		}
		// Hidden while a fullscreen GUI is shown.
		if (VFInput.inFullscreenGUI)
		{
			hintRect.gameObject.SetActive(value: false);
			return;
		}
		CosmicMessageData[] messages = GameMain.gameScenario.cosmicMessageManager.messages;
		CosmicMessageSimulator[] messageSimulators = GameMain.gameScenario.cosmicMessageManager.messageSimulators;
		for (int i = 1; i < messages.Length; i++)
		{
			CosmicMessageData cosmicMessageData = messages[i];
			if (cosmicMessageData.doodadProtoId != 5)
			{
				continue;
			}
			VectorLF3 uPosition = cosmicMessageData.uPosition;
			VectorLF3 uPosition2 = player.uPosition;
			BoxCollider[] componentsInChildren = messageSimulators[i].GetComponentsInChildren<BoxCollider>();
			relPos = gameData.relativePos;
			relRot = gameData.relativeRot;
			Vector3 position = GameCamera.main.transform.position;
			// The camera's universe position is rebuilt from its local transform so it can be
			// compared with message positions.
			VectorLF3 cameraUPos = relPos + Maths.QRotateLF(relRot, position);
			Maths.QInvRotate(relRot, uPosition - relPos);
			VectorLF3 vectorLF = uPosition - uPosition2;
			// A qualifying message more than 500 units away hides the marker and ends the pass,
			// leaving later messages unchecked.
			if (vectorLF.magnitude > 500.0)
			{
				hintRect.gameObject.SetActive(value: false);
				return;
			}
			hintRect.gameObject.SetActive(value: true);
			Vector3 screenpos = CalculateProperPos(uPosition, componentsInChildren);
			Vector3 vector = GameCamera.main.ScreenToViewportPoint(screenpos);
			bool flag = false;
			// Visibility allows a 10% margin past each viewport edge: -0.1 to 1.1 on both axes.
			if (vector.x >= -0.1 && vector.x <= 1.1 && vector.y >= -0.1 && vector.y <= 1.1)
			{
				flag = true;
			}
			Vector3 vector2 = uPosition - cameraUPos;
			Vector3 forward = GameCamera.main.transform.forward;
			// Dot product of the camera-to-message vector with the camera's forward; only a
			// positive value counts as in front, because points behind the camera still project to
			// screen coordinates.
			float num = vector2.x * forward.x + vector2.y * forward.y + vector2.z * forward.z;
			bool flag2 = UIRoot.ScreenPointIntoRect(screenpos, rect, out var localPoint);
			// Local points beyond 8000 on either axis are treated as a failed conversion.
			if (Mathf.Abs(localPoint.x) > 8000f)
			{
				flag2 = false;
			}
			if (Mathf.Abs(localPoint.y) > 8000f)
			{
				flag2 = false;
			}
			// The marker is kept within 10% to 90% of rect's size and snapped to whole units; with
			// a 1000-wide rect, x is limited to 100–900.
			localPoint.x = Mathf.Clamp(localPoint.x, rect.rect.width * 0.1f, rect.rect.width * 0.9f);
			localPoint.y = Mathf.Clamp(localPoint.y, rect.rect.height * 0.1f, rect.rect.height * 0.9f);
			localPoint.x = Mathf.Round(localPoint.x);
			localPoint.y = Mathf.Round(localPoint.y);
			if (flag2 && flag && num > 0f)
			{
				hintRect.anchoredPosition = localPoint;
			}
			else
			{
				hintRect.gameObject.SetActive(value: false);
			}
		}
	}
}
