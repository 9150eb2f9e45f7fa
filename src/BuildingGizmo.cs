/*
 * Shows a building gizmo: the body mesh, slot and port markers, an inserter's two ends, a miner's
 * fan with circles over the veins it covers, and a floating per-minute rate label. Create draws
 * from a pool kept per item ID, resets the instance and applies a BuildGizmoDesc through
 * SetGizmoDesc, which sets the pose, mesh and materials once. Update then reads the same desc
 * every frame to show slots and ports, tint the fan, keep the vein circles in step with
 * desc.refArr and lay out the label. Close and deactivation both lead to Reset, which hides every
 * child part, closes the vein circles and clears desc, so Update stops working.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BuildingGizmo : GizmoBase
{
	/// <summary>
	/// Pools are split by item ID, so a reused instance already carries that item's body material.
	/// As with the other gizmo pools, an inactive instance is free and a destroyed entry is
	/// refilled before the list grows.
	/// </summary>
	public static BuildingGizmo Create(BuildGizmoDesc desc)
	{
		int itemId = desc.item.ID;
		if (BuildingGizmo.pool == null)
		{
			BuildingGizmo.pool = new Dictionary<int, List<BuildingGizmo>>();
		}
		if (BuildingGizmo.tmp_ids == null)
		{
			BuildingGizmo.tmp_ids = new List<int>(20);
		}
		if (!BuildingGizmo.pool.ContainsKey(itemId))
		{
			BuildingGizmo.pool.Add(itemId, new List<BuildingGizmo>());
		}
		List<BuildingGizmo> list = BuildingGizmo.pool[itemId];
		for (int i = 0; i < list.Count; i++)
		{
			if (list[i] != null && !list[i].gameObject.activeSelf)
			{
				list[i].Reset();
				list[i].SetGizmoDesc(desc);
				return list[i];
			}
		}
		BuildingGizmo buildingGizmo = UnityEngine.Object.Instantiate<BuildingGizmo>(Configs.builtin.buildingGizmoPrefab, GameGizmo.gizmoGroup);
		// The dictionary must exist before Reset, which iterates and clears it.
		buildingGizmo.veinCircles = new Dictionary<int, CircleGizmo>();
		buildingGizmo.Reset();
		buildingGizmo.SetGizmoDesc(desc);
		for (int j = 0; j < list.Count; j++)
		{
			if (list[j] == null)
			{
				list[j] = buildingGizmo;
				return buildingGizmo;
			}
		}
		list.Add(buildingGizmo);
		return buildingGizmo;
	}

	public void SetGizmoDesc(BuildGizmoDesc _desc)
	{
		this.desc = _desc;
		bool isBelt = _desc.desc.isBelt;
		bool isInserter = _desc.desc.isInserter;
		bool isVeined = _desc.desc.minerType == EMinerType.Vein;
		// A material already on the renderer is kept; a new copy is instantiated only when none is
		// assigned.
		Material material = this.mr.sharedMaterial;
		if (!isBelt && !isInserter)
		{
			base.transform.localPosition = _desc.wpos;
			base.transform.localRotation = _desc.wrot;
			if (_desc.desc.hasObject && _desc.desc.lodCount > 0 && _desc.desc.lodMeshes[0] != null)
			{
				this.mf.sharedMesh = _desc.desc.lodMeshes[0];
				if (material == null)
				{
					material = UnityEngine.Object.Instantiate<Material>(Configs.builtin.previewGizmoMat);
				}
				Pose[] slotPoses = _desc.desc.slotPoses;
				Pose[] portPoses = _desc.desc.portPoses;
				// For a multi-level building that allows no ports or slots, a non-zero otherObjId
				// on connection 14 empties both pose lists, so no markers are placed.
				if (GameMain.localPlanet != null && _desc.desc.multiLevel && !_desc.desc.multiLevelAllowPortsOrSlots)
				{
					bool isOutput;
					int otherObjId;
					int otherSlot;
					GameMain.localPlanet.factory.ReadObjectConn(_desc.objId, 14, out isOutput, out otherObjId, out otherSlot);
					if (otherObjId != 0)
					{
						slotPoses = new Pose[0];
						portPoses = new Pose[0];
					}
				}
				// Markers start one unit back along their pose's forward axis. Update then eases
				// them 30% per frame toward the pose, so they slide into place. slotGizmos and
				// portsGizmos must be at least as long as the pose arrays.
				for (int i = 0; i < slotPoses.Length; i++)
				{
					this.slotGizmos[i].localPosition = slotPoses[i].position - slotPoses[i].forward;
					this.slotGizmos[i].localRotation = slotPoses[i].rotation;
				}
				for (int j = 0; j < portPoses.Length; j++)
				{
					this.portsGizmos[j].localPosition = portPoses[j].position - portPoses[j].forward;
					this.portsGizmos[j].localRotation = portPoses[j].rotation;
				}
			}
		}
		else if (isBelt)
		{
			// Belts keep the gizmo at the parent origin with no rotation and get no mesh here.
			base.transform.localPosition = Vector3.zero;
			base.transform.localRotation = Quaternion.identity;
		}
		else if (isInserter && _desc.desc.hasObject && _desc.desc.lodCount > 0 && _desc.desc.lodMeshes[0] != null)
		{
			base.transform.localPosition = _desc.wpos;
			base.transform.localRotation = _desc.wrot;
			this.mf.sharedMesh = _desc.desc.lodMeshes[0];
			if (material == null)
			{
				material = UnityEngine.Object.Instantiate<Material>(Configs.builtin.previewGizmoMat_Inserter);
			}
			// The inserter shader gets both ends in the first end's local frame: end one at the
			// origin with identity rotation, end two as an offset and a relative rotation. The w
			// component carries t1 or t2 as 1 or 0.
			material.SetVector("_Position1", this.Vector3BoolToVector4(Vector3.zero, _desc.t1));
			material.SetVector("_Position2", this.Vector3BoolToVector4(Quaternion.Inverse(_desc.wrot) * (_desc.wpos2 - _desc.wpos), _desc.t2));
			material.SetVector("_Rotation1", this.QuaternionToVector4(Quaternion.identity));
			material.SetVector("_Rotation2", this.QuaternionToVector4(Quaternion.Inverse(_desc.wrot) * _desc.wrot2));
		}
		// Each fan material is copied once per gizmo and survives Reset, so Update can tint it
		// without touching the shared material.
		if (isVeined)
		{
			if (_desc.desc.isVeinCollector)
			{
				this.minerFan.gameObject.SetActive(true);
				this.minerFanRenderer0.gameObject.SetActive(false);
				this.minerFanRenderer1.gameObject.SetActive(true);
				this.minerFan.localEulerAngles = new Vector3(0f, 180f, 0f);
				if (this.minerFanMat1 == null)
				{
					this.minerFanMat1 = UnityEngine.Object.Instantiate<Material>(this.minerFanRenderer1.sharedMaterial);
					this.minerFanRenderer1.sharedMaterial = this.minerFanMat1;
				}
			}
			else
			{
				this.minerFan.gameObject.SetActive(true);
				this.minerFanRenderer0.gameObject.SetActive(true);
				this.minerFanRenderer1.gameObject.SetActive(false);
				float fanScale = 15.686f;
				this.minerFan.localScale = new Vector3(fanScale, fanScale, fanScale);
				this.minerFan.localPosition = new Vector3(0f, 0f, -1.2f);
				this.minerFan.localEulerAngles = new Vector3(0f, 180f, 0f);
				if (this.minerFanMat0 == null)
				{
					this.minerFanMat0 = UnityEngine.Object.Instantiate<Material>(this.minerFanRenderer0.sharedMaterial);
					this.minerFanRenderer0.sharedMaterial = this.minerFanMat0;
				}
			}
		}
		// For a belt, this puts back the material the renderer already had.
		this.mr.sharedMaterial = material;
	}

	/// <summary>
	/// Scans the whole refArr, including entries before the start index Update uses for vein
	/// collectors.
	/// </summary>
	private bool IsInRefArr(int testid)
	{
		for (int i = 0; i < this.desc.refArr.Length; i++)
		{
			if (this.desc.refArr[i] == testid)
			{
				return true;
			}
		}
		return false;
	}

	private Vector4 QuaternionToVector4(Quaternion q)
	{
		return new Vector4(q.x, q.y, q.z, q.w);
	}

	private Vector4 Vector3BoolToVector4(Vector3 v, bool t)
	{
		return new Vector4(v.x, v.y, v.z, t ? 1f : 0f);
	}

	public override void Open()
	{
		base.gameObject.SetActive(true);
	}

	/// <summary>
	/// Hides everything, then deactivates the object, which runs OnDisable and so Reset as well.
	/// </summary>
	public override void Close()
	{
		foreach (Transform port in this.portsGizmos)
		{
			port.gameObject.SetActive(false);
		}
		foreach (Transform slot in this.slotGizmos)
		{
			slot.gameObject.SetActive(false);
		}
		foreach (KeyValuePair<int, CircleGizmo> keyValuePair in this.veinCircles)
		{
			keyValuePair.Value.Close();
		}
		this.veinCircles.Clear();
		this.areaGizmo0.gameObject.SetActive(false);
		this.areaGizmo1.gameObject.SetActive(false);
		this.beltLine.gameObject.SetActive(false);
		this.minerFan.gameObject.SetActive(false);
		base.gameObject.SetActive(false);
	}

	public override void Reset()
	{
		base.Reset();
		foreach (Transform port in this.portsGizmos)
		{
			port.gameObject.SetActive(false);
		}
		foreach (Transform slot in this.slotGizmos)
		{
			slot.gameObject.SetActive(false);
		}
		foreach (KeyValuePair<int, CircleGizmo> keyValuePair in this.veinCircles)
		{
			keyValuePair.Value.Close();
		}
		this.veinCircles.Clear();
		this.areaGizmo0.gameObject.SetActive(false);
		this.areaGizmo1.gameObject.SetActive(false);
		this.beltLine.gameObject.SetActive(false);
		this.minerFan.gameObject.SetActive(false);
		// A null desc makes Update skip all work until SetGizmoDesc runs again.
		this.desc = null;
	}

	private void OnDisable()
	{
		this.Reset();
	}

	private void Update()
	{
		if (this.desc != null)
		{
			// For miners, this value may be overridden further down in the same frame.
			this.mr.enabled = this.desc.showBody;
			string text = "";
			if (this.desc.showSlots)
			{
				PrefabDesc slotDesc = this.desc.desc;
				Pose[] slotPoses = slotDesc.slotPoses;
				// Same rule as in SetGizmoDesc: a link on connection 14 hides all slot markers.
				if (GameMain.localPlanet != null && slotDesc.multiLevel && !slotDesc.multiLevelAllowPortsOrSlots)
				{
					bool isOutput;
					int otherObjId;
					int otherSlot;
					GameMain.localPlanet.factory.ReadObjectConn(this.desc.objId, 14, out isOutput, out otherObjId, out otherSlot);
					if (otherObjId != 0)
					{
						slotPoses = new Pose[0];
					}
				}
				for (int i = 0; i < slotPoses.Length; i++)
				{
					if (!this.slotGizmos[i].gameObject.activeSelf)
					{
						this.slotGizmos[i].gameObject.SetActive(true);
					}
					// Each frame closes 30% of the remaining distance, e.g. 1 unit becomes 0.7,
					// then 0.49.
					this.slotGizmos[i].localPosition = Vector3.Lerp(this.slotGizmos[i].localPosition, slotPoses[i].position, 0.3f);
					this.slotGizmos[i].localRotation = slotPoses[i].rotation;
				}
			}
			if (this.desc.showPorts)
			{
				PrefabDesc portDesc = this.desc.desc;
				Pose[] portPoses = this.desc.desc.portPoses;
				if (GameMain.localPlanet != null && portDesc.multiLevel && !portDesc.multiLevelAllowPortsOrSlots)
				{
					bool isOutput;
					int otherObjId;
					int otherSlot;
					GameMain.localPlanet.factory.ReadObjectConn(this.desc.objId, 14, out isOutput, out otherObjId, out otherSlot);
					if (otherObjId != 0)
					{
						portPoses = new Pose[0];
					}
				}
				for (int j = 0; j < portPoses.Length; j++)
				{
					if (!this.portsGizmos[j].gameObject.activeSelf)
					{
						this.portsGizmos[j].gameObject.SetActive(true);
					}
					this.portsGizmos[j].localPosition = Vector3.Lerp(this.portsGizmos[j].localPosition, portPoses[j].position, 0.3f);
					this.portsGizmos[j].localRotation = portPoses[j].rotation;
				}
			}
			// Only a gizmo that has copied a fan material shows the vein circles and the rate
			// label.
			if (this.minerFanMat0 != null || this.minerFanMat1 != null)
			{
				// A non-zero objId tints with minerColor and shows the body. A zero objId tints by
				// build condition and hides the body. Only the first fan material found is tinted.
				if (this.desc.objId != 0)
				{
					if (this.minerFanMat0 != null)
					{
						this.minerFanMat0.SetColor("_TintColor", this.minerColor);
					}
					else if (this.minerFanMat1 != null)
					{
						this.minerFanMat1.SetColor("_TintColor", this.minerColor);
					}
					this.mr.enabled = true;
				}
				else
				{
					if (this.minerFanMat0 != null)
					{
						this.minerFanMat0.SetColor("_TintColor", (this.desc.condition == EBuildCondition.Ok) ? this.previewOkColor : this.previewErrorColor);
					}
					else if (this.minerFanMat1 != null)
					{
						this.minerFanMat1.SetColor("_TintColor", (this.desc.condition == EBuildCondition.Ok) ? this.previewOkColor : this.previewErrorColor);
					}
					this.mr.enabled = false;
				}
				if (GameMain.localPlanet != null)
				{
					// Stale circles are collected in tmp_ids and removed after the loop, because
					// removing from a Dictionary inside its foreach throws.
					BuildingGizmo.tmp_ids.Clear();
					foreach (KeyValuePair<int, CircleGizmo> keyValuePair in this.veinCircles)
					{
						if (!this.IsInRefArr(keyValuePair.Value.relateId))
						{
							keyValuePair.Value.Close();
							BuildingGizmo.tmp_ids.Add(keyValuePair.Key);
						}
					}
					for (int k = 0; k < BuildingGizmo.tmp_ids.Count; k++)
					{
						this.veinCircles.Remove(BuildingGizmo.tmp_ids[k]);
					}
					int index = 0;
					// For a vein collector whose objId is zero or below, scanning starts at index
					// 2048 of refArr.
					if (this.desc.desc.isVeinCollector && this.desc.objId <= 0)
					{
						index = 2048;
					}
					int veinCount = 0;
					while (index < this.desc.refArr.Length)
					{
						int veinId = this.desc.refArr[index];
						VeinData veinData = GameMain.localPlanet.factory.veinPool[veinId];
						// An entry counts only if the planet's vein pool holds a vein with that
						// same non-zero id. Each counted vein gets one circle, created once and
						// kept while its id stays in refArr.
						if (veinData.id == veinId && veinId != 0)
						{
							if (!this.veinCircles.ContainsKey(veinId))
							{
								// The circle is configured before Open, so the refresh that
								// activation runs (or Start, for a new circle) already sees these
								// values.
								CircleGizmo circleGizmo = CircleGizmo.Create(4, veinData.pos, 1.2f);
								circleGizmo.multiplier = 2f;
								circleGizmo.fadeInTime = 0.2f;
								circleGizmo.fadeOutTime = 0.2f;
								circleGizmo.fadeInScale = 1.5f;
								circleGizmo.fadeOutScale = 1.5f;
								circleGizmo.rotateSpeed = 60f;
								circleGizmo.relateId = veinId;
								circleGizmo.relateType = EObjectType.Vein;
								circleGizmo.Open();
								this.veinCircles.Add(veinId, circleGizmo);
							}
							veinCount++;
						}
						index++;
					}
					BuildingGizmo.tmp_ids.Clear();
					// The rate label appears only for a preview (objId zero) that covers at least
					// one vein.
					if (veinCount > 0 && this.desc.objId == 0)
					{
						float speedScale = 1f;
						// Template parameter 329 rescales the speed only when it is at least 2000;
						// for example, 15000 gives 1.5. Below 2000 the scale stays 1.
						if (BuildingParameters.template.parameters != null && BuildingParameters.template.parameters.Length > 329)
						{
							int parameter = BuildingParameters.template.parameters[329];
							if (parameter >= 2000)
							{
								speedScale = parameter * 0.0001f;
							}
						}
						// For example, 3 veins with minerPeriod 600000 give 3 * 60 = 180 per
						// minute, before the history and template scales are applied.
						float speed = veinCount * (36000000 / this.desc.desc.minerPeriod) * GameMain.history.miningSpeedScale * speedScale;
						// Puts the vein count on the first line and the rate, with up to two
						// decimals, in a smaller rich-text size below it.
						text = string.Format("{0} x\r\n<size=60>{1:0.##}/min</size>", veinCount, speed);
					}
				}
			}
			if (string.IsNullOrEmpty(text))
			{
				this.buildText.gameObject.SetActive(false);
				return;
			}
			this.buildText.gameObject.SetActive(true);
			Vector3 toCamera = base.transform.position - GameCamera.main.transform.position;
			float magnitude = toCamera.magnitude;
			// Text grows with camera distance beyond 55 units. At 110 units the scale is 2^0.8 ≈
			// 1.74, giving a character size of about 0.26 and an x offset of about 6.85.
			float textScale = Mathf.Max(1f, Mathf.Pow(magnitude / 55f, 0.8f));
			this.buildText.characterSize = 0.15f * textScale;
			// Expresses the camera rotation in the gizmo's frame and keeps only its yaw, with a
			// 90° tilt, so the text lies flat and turns with the camera heading.
			Quaternion rotation = Quaternion.Inverse(base.transform.rotation) * GameCamera.main.transform.rotation;
			Vector3 eulerAngles = rotation.eulerAngles;
			this.buildText.transform.localEulerAngles = new Vector3(90f, eulerAngles.y, 0f);
			this.buildText.transform.localPosition = new Vector3(2.5f + 2.5f * textScale, 0f, 2f);
			this.buildText.text = text;
			// Ok and NeedConn both use gizmo color 0; every other condition uses color 3.
			this.buildText.color = ((this.desc.condition == EBuildCondition.Ok || this.desc.condition == EBuildCondition.NeedConn) ? Configs.builtin.gizmoColors[0] : Configs.builtin.gizmoColors[3]);
		}
	}

	private static Dictionary<int, List<BuildingGizmo>> pool;

	public BuildGizmoDesc desc;

	public MeshRenderer mr;

	public MeshFilter mf;

	public Transform[] portsGizmos;

	public Transform[] slotGizmos;

	public Transform areaGizmo0;

	public Transform areaGizmo1;

	public LineRenderer beltLine;

	public MeshRenderer beltDot0;

	public MeshRenderer beltDot1;

	public MeshRenderer beltDot2;

	public Transform minerFan;

	public MeshRenderer minerFanRenderer0;

	public MeshRenderer minerFanRenderer1;

	private Material minerFanMat0;

	private Material minerFanMat1;

	public Color minerColor;

	public Color previewOkColor;

	public Color previewErrorColor;

	public TextMesh buildText;

	/// <summary>
	/// Maps each vein id to the circle shown over it.
	/// </summary>
	public Dictionary<int, CircleGizmo> veinCircles;

	/// <summary>
	/// A static scratch list shared by all instances, so it is cleared before and after each use.
	/// </summary>
	private static List<int> tmp_ids;
}
