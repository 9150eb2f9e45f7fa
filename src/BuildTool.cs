/*
 * Abstract base for build tools that share the player's build action, camera and current factory.
 * A tool goes through _Init, then _Open, _GameTick once per frame while active, _Close and _Free;
 * each step calls a virtual hook and logs any exception it throws, so one failing tool does not
 * stop the caller. Each tick first snapshots the mouse ray, the planet and factory references and
 * a copy of the player's package and in-hand item, then runs _OnTick. The query helpers read
 * object ids by sign: positive ids index factory.entityPool, negative ids index
 * factory.prebuildPool by their negation, and zero means no object. Overlap queries write into
 * static buffers shared by every tool instance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class BuildTool
{
	/// <summary>
	/// Counts ticks since the tool was last opened; _Open and _Close reset it to 0 and _GameTick
	/// adds one after each _OnTick.
	/// </summary>
	public int frame;

	public Ray mouseRay;

	public PlanetData planet;

	public PlanetFactory factory;

	/// <summary>
	/// Per-tick copy of the player's package, created lazily and resized in _GameTick to match the
	/// real one.
	/// </summary>
	protected StorageComponent tmpPackage;

	protected int tmpInhandId;

	protected int tmpInhandCount;

	protected int tmpFGenCount;

	public string name { get; private set; }

	public GameData gameData { get; private set; }

	public Player player { get; private set; }

	public PlayerController controller { get; private set; }

	public Camera mainCamera { get; private set; }

	public Transform mainCameraTrans { get; private set; }

	public PlayerAction_Build actionBuild { get; private set; }

	public List<BuildPreview> buildPreviews { get; private set; }

	public bool inited { get; private set; }

	public bool active { get; private set; }

	/// <summary>
	/// Runs once until _Free; a second call while inited does nothing. inited is set even if
	/// _OnInit throws, and _OnRegEvent runs after that, so hooks registered there can rely on
	/// inited being true.
	/// </summary>
	public void _Init(GameData _gameData)
	{
		if (!inited)
		{
			InitStatic();
			gameData = _gameData;
			player = gameData.mainPlayer;
			controller = player.controller;
			mainCamera = GameCamera.main;
			mainCameraTrans = mainCamera.transform;
			actionBuild = controller.actionBuild;
			name = GetType().FullName;
			buildPreviews = new List<BuildPreview>(256);
			try
			{
				_OnInit();
			}
			catch (Exception ex)
			{
				Debug.LogError(ex);
			}
			inited = true;
			try
			{
				_OnRegEvent();
			}
			catch (Exception ex2)
			{
				Debug.LogError(ex2);
			}
		}
	}

	/// <summary>
	/// Closes the tool first so _OnClose runs before events are unregistered and before
	/// buildPreviews is dropped; after this the tool must be inited again before _Open has any
	/// effect.
	/// </summary>
	public void _Free()
	{
		if (!inited)
		{
			return;
		}
		_Close();
		try
		{
			_OnUnregEvent();
		}
		catch (Exception ex)
		{
			Debug.LogError(ex);
		}
		buildPreviews.Clear();
		buildPreviews = null;
		try
		{
			_OnFree();
		}
		catch (Exception ex2)
		{
			Debug.LogError(ex2);
		}
		inited = false;
		gameData = null;
		player = null;
		controller = null;
		mainCamera = null;
		mainCameraTrans = null;
		actionBuild = null;
		name = null;
	}

	public void _Open()
	{
		// Opening needs a prior _Init; reopening an already active tool does not reset frame or
		// call _OnOpen again.
		if (inited && !active)
		{
			active = true;
			frame = 0;
			try
			{
				_OnOpen();
			}
			catch (Exception ex)
			{
				Debug.LogError(ex);
			}
		}
	}

	public void _Close()
	{
		if (active)
		{
			active = false;
			try
			{
				_OnClose();
			}
			catch (Exception ex)
			{
				Debug.LogError(ex);
			}
			// Previews are cleared after _OnClose, so the hook can still read them.
			buildPreviews.Clear();
			frame = 0;
		}
	}

	public void _GameTick(long time)
	{
		if (active)
		{
			// Refreshed every tick before _OnTick so the hook always sees the current cursor ray
			// and factory.
			mouseRay = mainCamera.ScreenPointToRay(Input.mousePosition);
			SetFactoryReferences();
			if (tmpPackage == null)
			{
				tmpPackage = new StorageComponent(player.package.size);
			}
			// The size is matched before the copy so tmpPackage.size equals the player's package
			// size when used as the copy length.
			if (tmpPackage.size != player.package.size)
			{
				tmpPackage.SetSize(player.package.size);
			}
			// Only the grids are copied, so _OnTick can change tmpPackage without touching the
			// player's real package.
			Array.Copy(player.package.grids, tmpPackage.grids, tmpPackage.size);
			tmpInhandId = player.inhandItemId;
			tmpInhandCount = player.inhandItemCount;
			try
			{
				_OnTick(time);
			}
			catch (Exception ex)
			{
				Debug.LogError(ex);
			}
			frame++;
		}
	}

	public virtual bool DetermineActive()
	{
		return false;
	}

	protected virtual void _OnInit()
	{
	}

	protected virtual void _OnFree()
	{
	}

	protected virtual void _OnRegEvent()
	{
	}

	protected virtual void _OnUnregEvent()
	{
	}

	protected virtual void _OnOpen()
	{
	}

	protected virtual void _OnClose()
	{
	}

	protected virtual void _OnTick(long time)
	{
	}

	/// <summary>
	/// Pulls planet and factory from the build action each tick; every pool lookup below uses this
	/// factory.
	/// </summary>
	public virtual void SetFactoryReferences()
	{
		planet = actionBuild.planet;
		factory = actionBuild.factory;
	}

	public virtual void UpdateCollidersForCursor()
	{
		if (planet != null && factory != null && planet.physics != null)
		{
			planet.physics.UpdateCollidersForCursor();
		}
	}

	public virtual void UpdatePreviewModels(BuildModel model)
	{
	}

	public virtual void UpdatePreviewModelConditions(BuildModel model)
	{
	}

	public virtual void UpdateGizmos(BuildModel model)
	{
		// A power-node preview turns on all three power overlays and ends the scan at once, so
		// later previews are not checked for consumers or belts.
		foreach (BuildPreview buildPreview in buildPreviews)
		{
			if (buildPreview.desc.isPowerNode)
			{
				PowerSystemRenderer.forceLinesOn = true;
				PowerSystemRenderer.forceConsumersOn = true;
				PowerSystemRenderer.forceDisksOn = true;
				break;
			}
			if (buildPreview.desc.isPowerConsumer)
			{
				PowerSystemRenderer.forceDisksOn = true;
			}
			if (!buildPreview.desc.isBelt)
			{
				continue;
			}
			// Only previews tied to a placed entity (positive id) mark their belt as selected;
			// prebuild and empty ids are skipped.
			if (buildPreview.objId > 0)
			{
				factory.cargoTraffic.SetBeltSelected(factory.entityPool[buildPreview.objId].beltId);
			}
			if (buildPreview.coverObjId > 0)
			{
				factory.cargoTraffic.SetBeltSelected(factory.entityPool[buildPreview.coverObjId].beltId);
			}
		}
	}

	/// <summary>
	/// Replaces every reference to preObjId in the previews' object, input, output and cover ids
	/// with postObjId, so a preview keeps pointing at the object after its id changes.
	/// </summary>
	public virtual void NotifyBuilt(int preObjId, int postObjId)
	{
		foreach (var buildPreview in buildPreviews)
		{
			if (buildPreview.objId == preObjId)
			{
				buildPreview.objId = postObjId;
			}
			if (buildPreview.outputObjId == preObjId)
			{
				buildPreview.outputObjId = postObjId;
			}
			if (buildPreview.inputObjId == preObjId)
			{
				buildPreview.inputObjId = postObjId;
			}
			if (buildPreview.coverObjId == preObjId)
			{
				buildPreview.coverObjId = postObjId;
			}
		}
	}

	/// <summary>
	/// Zeroes every preview id field that still refers to the dismantled object, so later lookups
	/// treat it as empty.
	/// </summary>
	public virtual void NotifyDismantled(int objId)
	{
		foreach (var buildPreview in buildPreviews)
		{
			if (buildPreview.objId == objId)
			{
				buildPreview.objId = 0;
			}
			if (buildPreview.outputObjId == objId)
			{
				buildPreview.outputObjId = 0;
			}
			if (buildPreview.inputObjId == objId)
			{
				buildPreview.inputObjId = 0;
			}
			if (buildPreview.coverObjId == objId)
			{
				buildPreview.coverObjId = 0;
			}
		}
	}

	public virtual void NotifyKilled(int preObjId, int postObjId)
	{
		foreach (var buildPreview in buildPreviews)
		{
			if (buildPreview.objId == preObjId)
			{
				buildPreview.objId = postObjId;
			}
			if (buildPreview.outputObjId == preObjId)
			{
				buildPreview.outputObjId = postObjId;
			}
			if (buildPreview.inputObjId == preObjId)
			{
				buildPreview.inputObjId = postObjId;
			}
			if (buildPreview.coverObjId == preObjId)
			{
				buildPreview.coverObjId = postObjId;
			}
		}
	}

	public virtual void EscLogic()
	{
	}

	/// <summary>
	/// Static scratch buffers shared by all tools; results of one overlap query are overwritten by
	/// the next.
	/// </summary>
	protected static int[] _nearObjectIds = new int[8192];

	protected static int _nearObjectCount = 0;

	protected static int[] _overlappedIds = new int[8192];

	protected static int _overlappedCount = 0;

	protected static Collider[] _tmp_cols = new Collider[512];

	protected static int[] _tmp_ids = new int[2048];

	/// <summary>
	/// Rebuilds the shared buffers only when _tmp_ids is null, with the sizes given here.
	/// </summary>
	private void InitStatic()
	{
		if (_tmp_ids == null)
		{
			_nearObjectIds = new int[4096];
			_nearObjectCount = 0;
			_overlappedIds = new int[4096];
			_overlappedCount = 0;
			_tmp_cols = new Collider[256];
			_tmp_ids = new int[1024];
		}
	}

	/// <summary>
	/// Writes the ids of buildings and prebuilds whose collider boxes contain pos into
	/// _overlappedIds, with _overlappedCount as the count. objSize widens each box on every axis,
	/// for example extents (1,1,1) with objSize 0.5 become (1.5,1.5,1.5).
	/// </summary>
	public void GetOverlappedObjectsNonAlloc(Vector3 pos, float objSize = 0f, float areaSize = 10f, bool ignoreAltitude = false)
	{
		_overlappedCount = 0;
		_nearObjectCount = actionBuild.nearcdLogic.GetBuildingsInAreaNonAlloc(pos, areaSize, _nearObjectIds, ignoreAltitude);
		for (int i = 0; i < _nearObjectCount; i++)
		{
			int num = _nearObjectIds[i];
			int num2 = 0;
			ColliderData colData = default(ColliderData);
			if (num > 0)
			{
				EntityData entityData = factory.entityPool[num];
				// A pool slot whose stored id differs from the requested id is a freed slot and is
				// skipped.
				if (entityData.id != num)
				{
					continue;
				}
				num2 = entityData.colliderId;
			}
			else
			{
				if (num >= 0)
				{
					continue;
				}
				PrebuildData prebuildData = factory.prebuildPool[-num];
				if (prebuildData.id != -num)
				{
					continue;
				}
				num2 = prebuildData.colliderId;
			}
			int num3 = 0;
			// An object can own a chain of colliders linked by link; the first one containing pos
			// adds the object once and stops the walk.
			while (num2 != 0)
			{
				colData = actionBuild.planetPhysics.GetColliderData(num2);
				if (ignoreAltitude)
				{
					// Moves the collider centre along its own direction to the radius of pos, so
					// only the direction around the planet decides the hit.
					colData.pos = colData.pos.normalized * pos.magnitude;
				}
				colData.ext += new Vector3(objSize, objSize, objSize);
				if (colData.ContainsInBox(pos))
				{
					_overlappedIds[_overlappedCount++] = num;
					break;
				}
				num2 = colData.link;
				// Caps the chain walk: after 33 colliders without a hit it asserts and gives up on
				// this object.
				if (++num3 > 32)
				{
					Assert.CannotBeReached();
					break;
				}
			}
		}
	}

	/// <summary>
	/// Same scan as for buildings but over veins, using a sphere test whose radius grows by
	/// objSize; only positive ids are resolved, so other ids produce no hit.
	/// </summary>
	public void GetOverlappedVeinsNonAlloc(Vector3 pos, float objSize = 0f, float areaSize = 10f)
	{
		_overlappedCount = 0;
		_nearObjectCount = actionBuild.nearcdLogic.GetVeinsInAreaNonAlloc(pos, areaSize, _nearObjectIds);
		for (int i = 0; i < _nearObjectCount; i++)
		{
			int num = _nearObjectIds[i];
			int num2 = 0;
			ColliderData colData = default(ColliderData);
			if (num > 0)
			{
				VeinData veinData = factory.veinPool[num];
				if (veinData.id != num)
				{
					continue;
				}
				num2 = veinData.colliderId;
			}
			int num3 = 0;
			while (num2 != 0)
			{
				colData = actionBuild.planetPhysics.GetColliderData(num2);
				colData.radius += objSize;
				if (colData.ContainsInSphere(pos))
				{
					_overlappedIds[_overlappedCount++] = num;
					break;
				}
				num2 = colData.link;
				if (++num3 > 32)
				{
					Assert.CannotBeReached();
					break;
				}
			}
		}
	}

	/// <summary>
	/// Returns null for id 0; otherwise looks up the item proto of the entity or prebuild by its
	/// protoId.
	/// </summary>
	public ItemProto GetItemProto(int objId)
	{
		if (objId == 0)
		{
			return null;
		}
		if (objId > 0)
		{
			return LDB.items.Select(factory.entityPool[objId].protoId);
		}
		return LDB.items.Select(factory.prebuildPool[-objId].protoId);
	}

	/// <summary>
	/// Only prebuilds can report destroyed; entity ids and 0 always give false.
	/// </summary>
	public bool GetObjectIsDestoryed(int objId)
	{
		if (objId == 0)
		{
			return false;
		}
		if (objId > 0)
		{
			return false;
		}
		return factory.prebuildPool[-objId].isDestroyed;
	}

	/// <summary>
	/// Goes through the model index rather than the item proto; returns null when no model proto is
	/// found.
	/// </summary>
	public PrefabDesc GetPrefabDesc(int objId)
	{
		if (objId == 0)
		{
			return null;
		}
		if (objId > 0)
		{
			ModelProto modelProto = LDB.models.Select(factory.entityPool[objId].modelIndex);
			if (modelProto == null)
			{
				return null;
			}
			return modelProto.prefabDesc;
		}
		ModelProto modelProto2 = LDB.models.Select(factory.prebuildPool[-objId].modelIndex);
		if (modelProto2 == null)
		{
			return null;
		}
		return modelProto2.prefabDesc;
	}

	/// <summary>
	/// Counts linked objects on connection slots 1 to 3, or returns -1 when the object is not a
	/// belt. Slot 0 is not counted here.
	/// </summary>
	public int GetBeltInputCount(int _objId)
	{
		PrefabDesc prefabDesc = GetPrefabDesc(_objId);
		if (prefabDesc == null || !prefabDesc.isBelt)
		{
			return -1;
		}
		int num = 0;
		int num2 = 1;
		for (; num2 < 4; num2++)
		{
			factory.ReadObjectConn(_objId, num2, out var _, out var otherObjectId, out var _);
			num = ((otherObjectId != 0) ? (num + 1) : num);
		}
		return num;
	}

	/// <summary>
	/// Counts linked objects on connection slots 0 to 3, giving -1 for a non-belt, so the result is
	/// GetBeltInputCount plus one when slot 0 is linked.
	/// </summary>
	public int GetBeltConnCount(int _objId)
	{
		PrefabDesc prefabDesc = GetPrefabDesc(_objId);
		if (prefabDesc == null || !prefabDesc.isBelt)
		{
			return -1;
		}
		int num = 0;
		int num2 = 0;
		for (; num < 4; num++)
		{
			factory.ReadObjectConn(_objId, num, out var _, out var otherObjectId, out var _);
			num2 = ((otherObjectId != 0) ? (num2 + 1) : num2);
		}
		return num2;
	}

	/// <summary>
	/// Checks slots 1, 2 and 3 in that order and returns the pose of the first linked object;
	/// hasInput stays false and the identity pose is returned when none is linked or the object is
	/// not a belt.
	/// </summary>
	public Pose GetBeltInputBeltPose(int _objId, out bool hasInput)
	{
		hasInput = false;
		PrefabDesc prefabDesc = GetPrefabDesc(_objId);
		if (prefabDesc == null || !prefabDesc.isBelt)
		{
			return Pose.identity;
		}
		factory.ReadObjectConn(_objId, 1, out var _, out var otherObjectId, out var _);
		if (otherObjectId != 0)
		{
			hasInput = true;
			return GetObjectPose(otherObjectId);
		}
		factory.ReadObjectConn(_objId, 2, out var _, out otherObjectId, out var _);
		if (otherObjectId != 0)
		{
			hasInput = true;
			return GetObjectPose(otherObjectId);
		}
		factory.ReadObjectConn(_objId, 3, out var _, out otherObjectId, out var _);
		if (otherObjectId != 0)
		{
			hasInput = true;
			return GetObjectPose(otherObjectId);
		}
		return Pose.identity;
	}

	/// <summary>
	/// Reads only connection slot 0; the linked object's pose is returned with hasOutput true.
	/// </summary>
	public Pose GetBeltOutputBeltPose(int _objId, out bool hasOutput)
	{
		PrefabDesc prefabDesc = GetPrefabDesc(_objId);
		if (prefabDesc == null || !prefabDesc.isBelt)
		{
			hasOutput = false;
			return Pose.identity;
		}
		factory.ReadObjectConn(_objId, 0, out var _, out var otherObjectId, out var _);
		if (otherObjectId != 0)
		{
			hasOutput = true;
			return GetObjectPose(otherObjectId);
		}
		hasOutput = false;
		return Pose.identity;
	}

	/// <summary>
	/// Shared empty results; callers get the same instance each time.
	/// </summary>
	public static Pose[] emptyPoseArr = new Pose[0];

	public static Vector3[] emptyExtArr = new Vector3[0];

	public static int[] emptyRefArr = new int[0];

	/// <summary>
	/// Plain and multi-level buildings that allow ports return the prefab's port poses. Other
	/// multi-level buildings return no ports while connection slot 14 links to another object.
	/// </summary>
	public Pose[] GetLocalPorts(int objId)
	{
		if (objId == 0)
		{
			return emptyPoseArr;
		}
		PrefabDesc prefabDesc;
		if (objId > 0)
		{
			ModelProto modelProto = LDB.models.Select(factory.entityPool[objId].modelIndex);
			if (modelProto == null)
			{
				return emptyPoseArr;
			}
			prefabDesc = modelProto.prefabDesc;
		}
		else
		{
			ModelProto modelProto2 = LDB.models.Select(factory.prebuildPool[-objId].modelIndex);
			if (modelProto2 == null)
			{
				return emptyPoseArr;
			}
			prefabDesc = modelProto2.prefabDesc;
		}
		if (!prefabDesc.multiLevel || prefabDesc.multiLevelAllowPortsOrSlots)
		{
			return prefabDesc.portPoses;
		}
		factory.ReadObjectConn(objId, 14, out var _, out var otherObjectId, out var _);
		if (otherObjectId != 0)
		{
			return emptyPoseArr;
		}
		return prefabDesc.portPoses;
	}

	/// <summary>
	/// Same rule as GetLocalPorts, applied to slot poses.
	/// </summary>
	public Pose[] GetLocalSlots(int objId)
	{
		if (objId == 0)
		{
			return emptyPoseArr;
		}
		PrefabDesc prefabDesc;
		if (objId > 0)
		{
			ModelProto modelProto = LDB.models.Select(factory.entityPool[objId].modelIndex);
			if (modelProto == null)
			{
				return emptyPoseArr;
			}
			prefabDesc = modelProto.prefabDesc;
		}
		else
		{
			ModelProto modelProto2 = LDB.models.Select(factory.prebuildPool[-objId].modelIndex);
			if (modelProto2 == null)
			{
				return emptyPoseArr;
			}
			prefabDesc = modelProto2.prefabDesc;
		}
		if (!prefabDesc.multiLevel || prefabDesc.multiLevelAllowPortsOrSlots)
		{
			return prefabDesc.slotPoses;
		}
		factory.ReadObjectConn(objId, 14, out var _, out var otherObjectId, out var _);
		if (otherObjectId != 0)
		{
			return emptyPoseArr;
		}
		return prefabDesc.slotPoses;
	}

	/// <summary>
	/// Same rule for addon area poses, but connection slot 13 decides.
	/// </summary>
	public Pose[] GetLocalAddonPose(int objId)
	{
		if (objId == 0)
		{
			return emptyPoseArr;
		}
		PrefabDesc prefabDesc;
		if (objId > 0)
		{
			ModelProto modelProto = LDB.models.Select(factory.entityPool[objId].modelIndex);
			if (modelProto == null)
			{
				return emptyPoseArr;
			}
			prefabDesc = modelProto.prefabDesc;
		}
		else
		{
			ModelProto modelProto2 = LDB.models.Select(factory.prebuildPool[-objId].modelIndex);
			if (modelProto2 == null)
			{
				return emptyPoseArr;
			}
			prefabDesc = modelProto2.prefabDesc;
		}
		if (!prefabDesc.multiLevel || prefabDesc.multiLevelAllowPortsOrSlots)
		{
			return prefabDesc.addonAreaPoses;
		}
		factory.ReadObjectConn(objId, 13, out var _, out var otherObjectId, out var _);
		if (otherObjectId != 0)
		{
			return emptyPoseArr;
		}
		return prefabDesc.addonAreaPoses;
	}

	/// <summary>
	/// Size counterpart to GetLocalAddonAdonPose, using slot 13 and returning the addon area
	/// extents.
	/// </summary>
	public Vector3[] GetLocalAddonExt(int objId)
	{
		if (objId == 0)
		{
			return emptyExtArr;
		}
		PrefabDesc prefabDesc;
		if (objId > 0)
		{
			ModelProto modelProto = LDB.models.Select(factory.entityPool[objId].modelIndex);
			if (modelProto == null)
			{
				return emptyExtArr;
			}
			prefabDesc = modelProto.prefabDesc;
		}
		else
		{
			ModelProto modelProto2 = LDB.models.Select(factory.prebuildPool[-objId].modelIndex);
			if (modelProto2 == null)
			{
				return emptyExtArr;
			}
			prefabDesc = modelProto2.prefabDesc;
		}
		if (!prefabDesc.multiLevel || prefabDesc.multiLevelAllowPortsOrSlots)
		{
			return prefabDesc.addonAreaSize;
		}
		factory.ReadObjectConn(objId, 13, out var _, out var otherObjectId, out var _);
		if (otherObjectId != 0)
		{
			return emptyExtArr;
		}
		return prefabDesc.addonAreaSize;
	}

	public Pose GetObjectPose(int objId)
	{
		if (objId == 0)
		{
			return Pose.identity;
		}
		if (objId > 0)
		{
			return new Pose(factory.entityPool[objId].pos, factory.entityPool[objId].rot);
		}
		return new Pose(factory.prebuildPool[-objId].pos, factory.prebuildPool[-objId].rot);
	}

	/// <summary>
	/// For an entity with an inserter, returns the inserter's second pose (pos2, rot2); other
	/// entities fall back to their own pose, and prebuilds always give their pos2 and rot2.
	/// </summary>
	public Pose GetObjectPose2(int objId)
	{
		if (objId == 0)
		{
			return Pose.identity;
		}
		if (objId > 0)
		{
			int inserterId = factory.entityPool[objId].inserterId;
			if (inserterId == 0)
			{
				return new Pose(factory.entityPool[objId].pos, factory.entityPool[objId].rot);
			}
			return new Pose(factory.factorySystem.inserterPool[inserterId].pos2, factory.factorySystem.inserterPool[inserterId].rot2);
		}
		return new Pose(factory.prebuildPool[-objId].pos2, factory.prebuildPool[-objId].rot2);
	}

	/// <summary>
	/// Returns the miner's vein array for a miner entity, or the prebuild's parameters; these are
	/// the pools' own arrays, not copies. Anything else gives the shared empty array.
	/// </summary>
	public int[] GetObjectRefArr(int objId)
	{
		int[] array = null;
		if (objId > 0)
		{
			int minerId = factory.entityPool[objId].minerId;
			if (minerId > 0)
			{
				array = factory.factorySystem.minerPool[minerId].veins;
			}
		}
		else if (objId < 0)
		{
			array = factory.prebuildPool[-objId].parameters;
		}
		if (array == null)
		{
			array = emptyRefArr;
		}
		return array;
	}

	/// <summary>
	/// Both flags start false and stay so for non-inserters. A built inserter copies its t1 and t2
	/// as non-zero tests. A prebuild sets t1 when slot 1 links to a non-belt object and t2 when
	/// slot 0 does.
	/// </summary>
	public void GetInserterT1T2(int objId, out bool t1, out bool t2)
	{
		t1 = false;
		t2 = false;
		if (!ObjectIsInserter(objId))
		{
			return;
		}
		if (objId == 0)
		{
			return;
		}
		bool _;
		int otherObjectId;
		int otherObjectId2;
		int otherObjectId3;
		if (objId > 0)
		{
			int inserterId = factory.entityPool[objId].inserterId;
			if (inserterId == 0)
			{
				return;
			}
			t1 = factory.factorySystem.inserterPool[inserterId].t1 != 0;
			t2 = factory.factorySystem.inserterPool[inserterId].t2 != 0;
		}
		else
		{
			// The last out argument is read into a variable that is not used afterwards.
			factory.ReadObjectConn(objId, 0, out _, out otherObjectId3, out otherObjectId);
			factory.ReadObjectConn(objId, 1, out _, out otherObjectId2, out otherObjectId);
			if (otherObjectId2 != 0 && !ObjectIsBelt(otherObjectId2))
			{
				t1 = true;
			}
			if (otherObjectId3 != 0 && !ObjectIsBelt(otherObjectId3))
			{
				t2 = true;
			}
		}
	}

	public int GetObjectProtoId(int objId)
	{
		if (objId == 0)
		{
			return 0;
		}
		if (objId > 0)
		{
			return factory.entityPool[objId].protoId;
		}
		return factory.prebuildPool[-objId].protoId;
	}

	public bool ObjectIsBelt(int objId)
	{
		if (objId == 0)
		{
			return false;
		}
		if (objId > 0)
		{
			ItemProto itemProto = LDB.items.Select(factory.entityPool[objId].protoId);
			if (itemProto == null)
			{
				return false;
			}
			return itemProto.prefabDesc.isBelt;
		}
		ItemProto itemProto2 = LDB.items.Select(factory.prebuildPool[-objId].protoId);
		if (itemProto2 == null)
		{
			return false;
		}
		return itemProto2.prefabDesc.isBelt;
	}

	/// <summary>
	/// True only when the prefab's addon type is Belt.
	/// </summary>
	public bool ObjectIsAddonBuilding(int objId)
	{
		if (objId == 0)
		{
			return false;
		}
		if (objId > 0)
		{
			ItemProto itemProto = LDB.items.Select(factory.entityPool[objId].protoId);
			if (itemProto == null)
			{
				return false;
			}
			return itemProto.prefabDesc.addonType == EAddonType.Belt;
		}
		ItemProto itemProto2 = LDB.items.Select(factory.prebuildPool[-objId].protoId);
		if (itemProto2 == null)
		{
			return false;
		}
		return itemProto2.prefabDesc.addonType == EAddonType.Belt;
	}

	public bool ObjectIsSplitter(int objId)
	{
		if (objId == 0)
		{
			return false;
		}
		if (objId > 0)
		{
			ItemProto itemProto = LDB.items.Select(factory.entityPool[objId].protoId);
			if (itemProto == null)
			{
				return false;
			}
			return itemProto.prefabDesc.isSplitter;
		}
		ItemProto itemProto2 = LDB.items.Select(factory.prebuildPool[-objId].protoId);
		if (itemProto2 == null)
		{
			return false;
		}
		return itemProto2.prefabDesc.isSplitter;
	}

	public bool ObjectIsPowerNode(int objId)
	{
		if (objId == 0)
		{
			return false;
		}
		if (objId > 0)
		{
			ItemProto itemProto = LDB.items.Select(factory.entityPool[objId].protoId);
			if (itemProto == null)
			{
				return false;
			}
			return itemProto.prefabDesc.isPowerNode;
		}
		ItemProto itemProto2 = LDB.items.Select(factory.prebuildPool[-objId].protoId);
		if (itemProto2 == null)
		{
			return false;
		}
		return itemProto2.prefabDesc.isPowerNode;
	}

	public bool ObjectIsInserter(int objId)
	{
		if (objId == 0)
		{
			return false;
		}
		if (objId > 0)
		{
			ItemProto itemProto = LDB.items.Select(factory.entityPool[objId].protoId);
			if (itemProto == null)
			{
				return false;
			}
			return itemProto.prefabDesc.isInserter;
		}
		ItemProto itemProto2 = LDB.items.Select(factory.prebuildPool[-objId].protoId);
		if (itemProto2 == null)
		{
			return false;
		}
		return itemProto2.prefabDesc.isInserter;
	}

	/// <summary>
	/// Gives 0 for no object and for a prebuild that still needs items (itemRequired above 0);
	/// every other object, including any entity, gives 1.
	/// </summary>
	public int ObjectAssetValue(int objId)
	{
		if (objId == 0)
		{
			return 0;
		}
		if (objId < 0 && factory.prebuildPool[-objId].itemRequired > 0)
		{
			return 0;
		}
		return 1;
	}

	protected Vector4 QuaternionToVector4(Quaternion q)
	{
		return new Vector4(q.x, q.y, q.z, q.w);
	}

	/// <summary>
	/// Packs a flag into the w component as 1 or 0, for example ((2,3,4), true) becomes (2,3,4,1).
	/// </summary>
	protected Vector4 Vector3BoolToVector4(Vector3 v, bool t)
	{
		return new Vector4(v.x, v.y, v.z, t ? 1f : 0f);
	}

	/// <summary>
	/// Removes the part of dir that lies along norm, leaving its projection onto the plane with
	/// that normal. For example, dir (1,2,3) and norm (0,0,2) normalize to (0,0,1), the dot product
	/// is 3, and dir becomes (1,2,0). norm is a copy, so the caller's vector is not normalized.
	/// </summary>
	protected void VectorProject(ref Vector3 dir, Vector3 norm)
	{
		norm.Normalize();
		float num = dir.x * norm.x + dir.y * norm.y + dir.z * norm.z;
		dir.x -= num * norm.x;
		dir.y -= num * norm.y;
		dir.z -= num * norm.z;
	}

	/// <summary>
	/// Same projection followed by normalizing dir, so (1,2,3) against (0,0,1) becomes about
	/// (0.447,0.894,0); a dir parallel to norm becomes zero and stays zero.
	/// </summary>
	protected void VectorProjectN(ref Vector3 dir, Vector3 norm)
	{
		norm.Normalize();
		float num = dir.x * norm.x + dir.y * norm.y + dir.z * norm.z;
		dir.x -= num * norm.x;
		dir.y -= num * norm.y;
		dir.z -= num * norm.z;
		dir.Normalize();
	}
}
