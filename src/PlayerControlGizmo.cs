/*
 * Shows and updates the in-world gizmos around one player: the hover ring or miner overlay, the
 * mining target ring, the build cursor circle, markers for queued orders, plant preview and
 * removal models, and navigation indicator lines. SetMouseOverTarget records the hovered object in
 * fields that DetermineOutlineDrawing and OnOutlineDraw read later. OnOutlineDraw draws that
 * object's meshes at once through the DrawLocalOutlineMeshNow overloads, which pass pose and
 * animation to the shader through per-draw material properties and add up a position sum and
 * count. That sum and count then set the outline's sun-facing term. GameTick brings the order,
 * mining, prebuild and navigation gizmos in line with the player's current state.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Gizmo fields are set back to null after Close, so a null check is how the rest of the class
/// tells whether a gizmo currently exists.
/// </summary>
public class PlayerControlGizmo
{
	/// <summary>
	/// Takes the controller and transform from the player and the instancing manager from GameMain
	/// at construction, so these must already exist. The capacities 50 and 256 are only starting
	/// sizes; both lists grow past them.
	/// </summary>
	public PlayerControlGizmo(Player _player)
	{
		this.player = _player;
		this.playerController = this.player.controller;
		this.playerTrans = this.player.transform;
		this.orderGizmos = new List<GizmoBase>(50);
		this.plantRemovalGizmos = new List<ModelGizmo>(256);
		this.gpuiManager = GameMain.gpuiManager;
	}

	/// <summary>
	/// Counts removal gizmos created so far, whether in use or not; plantRemovalGizmoCursor tracks
	/// how many are in use.
	/// </summary>
	public int plantRemovalGizmoPoolLength
	{
		get
		{
			return this.plantRemovalGizmos.Count;
		}
	}

	/// <summary>
	/// Rebuilds the hover gizmo only when the type, id, cluster id or form id changes, so calling
	/// this every frame with the same target keeps the existing gizmo and does not restart its
	/// fade-in. This overload neither compares nor resets mouseOverEnemyPortId.
	/// </summary>
	public void SetMouseOverTarget(EObjectType tarType, int tarId, int clusterId = 0, int formId = 0)
	{
		if (this.mouseOverTargetType != tarType || this.mouseOverTargetId != tarId || this.mouseOverEnemyClusterId != clusterId || this.mouseOverEnemyFormId != formId)
		{
			this.mouseOverTargetType = tarType;
			this.mouseOverTargetId = tarId;
			this.mouseOverEnemyClusterId = clusterId;
			this.mouseOverEnemyFormId = formId;
			// The astro id comes from the player's current planet and keeps its old value when the
			// player has no factory; OnOutlineDraw compares it with the local planet's astro id
			// for enemies and clusters.
			PlanetFactory factory = this.player.factory;
			if (factory != null)
			{
				this.mouseOverTargetAstroId = factory.planet.astroId;
			}
			// All three hover gizmos are closed before the new target is looked at, so a target id
			// of 0 leaves none open.
			if (this.mouseOverTargetGizmo != null)
			{
				this.mouseOverTargetGizmo.Close();
				this.mouseOverTargetGizmo = null;
			}
			if (this.mouseOverBuildingGizmo != null)
			{
				this.mouseOverBuildingGizmo.Close();
				this.mouseOverBuildingGizmo = null;
			}
			if (this.mouseOverMinerGizmo != null)
			{
				this.mouseOverMinerGizmo.Close();
				this.mouseOverMinerGizmo = null;
			}
			if (tarId != 0)
			{
				// num2 is the fade-in time shared by the vegetable and vein rings; vector starts
				// at the player's position and is replaced by the object's position in each branch
				// that builds a gizmo.
				Vector3 vector = this.player.position;
				float num = 0f;
				float num2 = 0.13f;
				if (tarType == EObjectType.Vegetable)
				{
					VegeData vegeData = factory.vegePool[tarId];
					// An id of 0 or less marks an empty pool slot; in that case no ring is made
					// and the method returns with no hover gizmo.
					if (vegeData.id > 0)
					{
						VegeProto vegeProto = LDB.veges.Select((int)vegeData.protoId);
						vector = vegeData.pos;
						num = vegeProto.CircleRadius;
						// Circle gizmo of style 2, centred on the vegetable, with the radius taken
						// from its proto's CircleRadius.
						this.mouseOverTargetGizmo = CircleGizmo.Create(2, vector, num);
						this.mouseOverTargetGizmo.multiplier = 2f;
						this.mouseOverTargetGizmo.alphaMultiplier = 0.7f;
						this.mouseOverTargetGizmo.fadeInScale = 1.3f;
						this.mouseOverTargetGizmo.fadeInTime = num2;
						this.mouseOverTargetGizmo.fadeInFalloff = 0.5f;
						this.mouseOverTargetGizmo.color = Configs.builtin.gizmoColors[2];
						this.mouseOverTargetGizmo.rotateSpeed = 60f;
						this.mouseOverTargetGizmo.Open();
						return;
					}
				}
				else if (tarType == EObjectType.Vein)
				{
					// Same ring as for vegetables, but the proto is looked up by vein type instead
					// of protoId.
					VeinData veinData = factory.veinPool[tarId];
					if (veinData.id > 0)
					{
						VeinProto veinProto = LDB.veins.Select((int)veinData.type);
						vector = veinData.pos;
						num = veinProto.CircleRadius;
						this.mouseOverTargetGizmo = CircleGizmo.Create(2, vector, num);
						this.mouseOverTargetGizmo.multiplier = 2f;
						this.mouseOverTargetGizmo.alphaMultiplier = 0.7f;
						this.mouseOverTargetGizmo.fadeInScale = 1.3f;
						this.mouseOverTargetGizmo.fadeInTime = num2;
						this.mouseOverTargetGizmo.fadeInFalloff = 0.5f;
						this.mouseOverTargetGizmo.color = Configs.builtin.gizmoColors[2];
						this.mouseOverTargetGizmo.rotateSpeed = 60f;
						this.mouseOverTargetGizmo.Open();
						return;
					}
				}
				else if (tarType == EObjectType.Entity)
				{
					EntityData entityData = factory.entityPool[tarId];
					// Belt entities (nonzero beltId) get no hover gizmo. num is set from the
					// collider half-extents' length times 0.7; for example, extents (1,1,1) give
					// about 1.21.
					if (entityData.id > 0 && entityData.beltId == 0)
					{
						ItemProto itemProto = LDB.items.Select((int)entityData.protoId);
						vector = entityData.pos;
						num = itemProto.prefabDesc.buildCollider.ext.magnitude * 0.7f;
						// Only miners get a hover gizmo here: a BuildingGizmo that shows the body
						// without ports or slots, built from the entity's stored position and
						// rotation. Other entities get none from this method.
						if (entityData.minerId > 0)
						{
							BuildGizmoDesc buildGizmoDesc = new BuildGizmoDesc();
							buildGizmoDesc.objId = tarId;
							buildGizmoDesc.item = LDB.items.Select((int)entityData.protoId);
							if (buildGizmoDesc.item != null)
							{
								buildGizmoDesc.desc = buildGizmoDesc.item.prefabDesc;
								buildGizmoDesc.wpos = entityData.pos;
								buildGizmoDesc.wpos2 = Vector3.zero;
								buildGizmoDesc.wrot = entityData.rot;
								buildGizmoDesc.wrot2 = Quaternion.identity;
								buildGizmoDesc.showBody = true;
								buildGizmoDesc.showPorts = false;
								buildGizmoDesc.showSlots = false;
								// refArr takes the miner component's vein id list, so the gizmo is
								// built against the veins that miner reads.
								buildGizmoDesc.refArr = factory.factorySystem.minerPool[entityData.minerId].veins;
								// A null vein list becomes an empty array, so CreateGizmo is
								// always given an array.
								if (buildGizmoDesc.refArr == null)
								{
									buildGizmoDesc.refArr = new int[0];
								}
								buildGizmoDesc.CreateGizmo();
								// The `as` cast leaves the field null if CreateGizmo produced some
								// other gizmo type.
								this.mouseOverMinerGizmo = (buildGizmoDesc.gizmo as BuildingGizmo);
								return;
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Overload for targets that carry their own astro id and port, such as enemies on other
	/// astros. It records the new key and closes the old gizmos but never creates one; any
	/// highlight then comes from OnOutlineDraw.
	/// </summary>
	public void SetMouseOverTarget(EObjectType tarType, int astroId, int tarId, int clusterId, int formId, int portId)
	{
		if (this.mouseOverTargetType != tarType || this.mouseOverTargetAstroId != astroId || this.mouseOverTargetId != tarId || this.mouseOverEnemyClusterId != clusterId || this.mouseOverEnemyFormId != formId || this.mouseOverEnemyPortId != portId)
		{
			this.mouseOverTargetType = tarType;
			this.mouseOverTargetAstroId = astroId;
			this.mouseOverTargetId = tarId;
			this.mouseOverEnemyClusterId = clusterId;
			this.mouseOverEnemyFormId = formId;
			this.mouseOverEnemyPortId = portId;
			if (this.mouseOverTargetGizmo != null)
			{
				this.mouseOverTargetGizmo.Close();
				this.mouseOverTargetGizmo = null;
			}
			if (this.mouseOverBuildingGizmo != null)
			{
				this.mouseOverBuildingGizmo.Close();
				this.mouseOverBuildingGizmo = null;
			}
			if (this.mouseOverMinerGizmo != null)
			{
				this.mouseOverMinerGizmo.Close();
				this.mouseOverMinerGizmo = null;
			}
		}
	}

	/// <summary>
	/// Draws a prebuild's mesh. The materials come from the object renderer's first LOD batch,
	/// while lab state and inserter end pose are read from the prebuild renderer's pools at
	/// modelId. Unless the prebuild renderer is an inserter renderer, Pos2 equals pos and Rot2
	/// equals rot, and T1 and T2 stay 0. The astro id is always 0.
	/// </summary>
	private void DrawLocalOutlineMeshNow_Prebuild(PrefabDesc pdesc, Vector3 pos, Quaternion rot, int modelId, AnimData anim)
	{
		Vector4 vector = new Vector4(rot.x, rot.y, rot.z, rot.w);
		Vector3 vector2 = Vector3.zero;
		Vector3 one = Vector3.one;
		Vector3 vector3 = pos;
		Vector4 vector4 = vector;
		float num = 0f;
		float num2 = 0f;
		Quaternion rot2 = Quaternion.identity;
		bool flag = false;
		ObjectRenderer prebuildRenderer = this.gpuiManager.GetPrebuildRenderer(pdesc.modelIndex);
		ObjectRenderer objectRenderer = this.gpuiManager.GetObjectRenderer(pdesc.modelIndex);
		// The object renderer and the prebuild renderer must both exist, and the prebuild model
		// must have a first LOD mesh, or nothing is drawn and the running sum is left as it was.
		if (objectRenderer != null && prebuildRenderer != null && prebuildRenderer.lodBatches != null && prebuildRenderer.lodBatches.Length != 0)
		{
			BatchRenderer batchRenderer = objectRenderer.lodBatches[0];
			if (pdesc.lodMeshes != null && pdesc.lodMeshes.Length != 0 && pdesc.lodMeshes[0] != null)
			{
				uint num3 = 0U;
				LabRenderer labRenderer = prebuildRenderer as LabRenderer;
				if (labRenderer != null)
				{
					num3 = labRenderer.statePool[modelId];
				}
				// For an inserter renderer, the second pose and the t1 and t2 values come from the
				// renderer's pose2Pool rather than from the caller.
				InserterRenderer inserterRenderer = prebuildRenderer as InserterRenderer;
				if (inserterRenderer != null)
				{
					vector3.x = inserterRenderer.pose2Pool[modelId].px;
					vector3.y = inserterRenderer.pose2Pool[modelId].py;
					vector3.z = inserterRenderer.pose2Pool[modelId].pz;
					vector4.x = inserterRenderer.pose2Pool[modelId].rx;
					vector4.y = inserterRenderer.pose2Pool[modelId].ry;
					vector4.z = inserterRenderer.pose2Pool[modelId].rz;
					vector4.w = inserterRenderer.pose2Pool[modelId].rw;
					num = inserterRenderer.pose2Pool[modelId].t1;
					num2 = inserterRenderer.pose2Pool[modelId].t2;
				}
				Material[] materials = batchRenderer.materials;
				// castShadow caps how many materials, and so submesh indices, are drawn, with a
				// floor of 1. For example, castShadow 0 with three materials draws only material
				// 0; castShadow 2 draws materials 0 and 1.
				int num4 = (int)pdesc.castShadow;
				if (num4 < 1)
				{
					num4 = 1;
				}
				for (int i = 0; i < materials.Length; i++)
				{
					if (i >= num4)
					{
						break;
					}
					// _Mono_Inst is set to 1 only for this immediate draw and put back to 0
					// afterwards, because these are the batch renderer's own materials and the
					// flag must not stay set on them.
					materials[i].SetInt("_Mono_Inst", 1);
					materials[i].SetInt("_Mono_AstroId", 0);
					materials[i].SetVector("_Mono_Pos", pos);
					materials[i].SetVector("_Mono_Pos2", vector3);
					materials[i].SetVector("_Mono_Rot", vector);
					materials[i].SetVector("_Mono_Rot2", vector4);
					materials[i].SetVector("_Mono_Scl", one);
					materials[i].SetFloat("_Mono_T1", num);
					materials[i].SetFloat("_Mono_T2", num2);
					materials[i].SetInt("_Mono_State", (int)num3);
					materials[i].SetFloat("_Mono_Anim_Time", anim.time);
					materials[i].SetFloat("_Mono_Anim_LP", anim.prepare_length);
					materials[i].SetFloat("_Mono_Anim_LW", anim.working_length);
					materials[i].SetInt("_Mono_Anim_State", (int)anim.state);
					materials[i].SetFloat("_Mono_Anim_Power", anim.power);
					int passCount = materials[i].passCount;
					// Uses the first pass that SetPass accepts and draws submesh i with an
					// identity transform at the origin. The _Mono_Pos and _Mono_Rot values
					// therefore carry the placement.
					for (int j = 0; j < passCount; j++)
					{
						if (materials[i].SetPass(j))
						{
							flag = true;
							Graphics.DrawMeshNow(batchRenderer.mesh, vector2, rot2, i);
							break;
						}
					}
					materials[i].SetInt("_Mono_Inst", 0);
				}
			}
		}
		// flag is set only if at least one submesh was drawn; only then does pos count toward the
		// average that OnOutlineDraw uses for sundot.
		if (flag)
		{
			this._tmp_outline_local_pos += pos;
			this._tmp_outline_local_objcnt++;
		}
	}

	/// <summary>
	/// Overload for objects with no state word, used for veins and enemies. The second pose equals
	/// the first, and the animation is taken by ref and only read.
	/// </summary>
	private void DrawLocalOutlineMeshNow(PrefabDesc pdesc, int astroId, Vector3 pos, Quaternion rot, ref AnimData anim)
	{
		Vector4 vector = new Vector4(rot.x, rot.y, rot.z, rot.w);
		Vector3 vector2 = Vector3.zero;
		Vector3 one = Vector3.one;
		Quaternion rot2 = Quaternion.identity;
		bool flag = false;
		ObjectRenderer objectRenderer = this.gpuiManager.GetObjectRenderer(pdesc.modelIndex);
		if (objectRenderer != null && objectRenderer.lodBatches != null && objectRenderer.lodBatches.Length != 0)
		{
			BatchRenderer batchRenderer = objectRenderer.lodBatches[0];
			if (pdesc.lodMeshes != null && pdesc.lodMeshes.Length != 0 && pdesc.lodMeshes[0] != null)
			{
				Material[] materials = batchRenderer.materials;
				int num = (int)pdesc.castShadow;
				if (num < 1)
				{
					num = 1;
				}
				for (int i = 0; i < materials.Length; i++)
				{
					if (i >= num)
					{
						break;
					}
					materials[i].SetInt("_Mono_Inst", 1);
					materials[i].SetInt("_Mono_AstroId", astroId);
					materials[i].SetVector("_Mono_Pos", pos);
					materials[i].SetVector("_Mono_Pos2", pos);
					materials[i].SetVector("_Mono_Rot", vector);
					materials[i].SetVector("_Mono_Rot2", vector);
					materials[i].SetVector("_Mono_Scl", one);
					materials[i].SetFloat("_Mono_Anim_Time", anim.time);
					materials[i].SetFloat("_Mono_Anim_LP", anim.prepare_length);
					materials[i].SetFloat("_Mono_Anim_LW", anim.working_length);
					materials[i].SetInt("_Mono_Anim_State", (int)anim.state);
					materials[i].SetFloat("_Mono_Anim_Power", anim.power);
					int passCount = materials[i].passCount;
					for (int j = 0; j < passCount; j++)
					{
						if (materials[i].SetPass(j))
						{
							flag = true;
							Graphics.DrawMeshNow(batchRenderer.mesh, vector2, rot2, i);
							break;
						}
					}
					materials[i].SetInt("_Mono_Inst", 0);
				}
			}
		}
		if (flag)
		{
			this._tmp_outline_local_pos += pos;
			this._tmp_outline_local_objcnt++;
		}
	}

	/// <summary>
	/// Like the overload above, but when the renderer is a LabRenderer it also sends that
	/// renderer's state word at modelId; otherwise the state is 0.
	/// </summary>
	private void DrawLocalOutlineMeshNow(PrefabDesc pdesc, int astroId, Vector3 pos, Quaternion rot, int modelId, ref AnimData anim)
	{
		Vector4 vector = new Vector4(rot.x, rot.y, rot.z, rot.w);
		Vector3 vector2 = Vector3.zero;
		Vector3 one = Vector3.one;
		Quaternion rot2 = Quaternion.identity;
		bool flag = false;
		ObjectRenderer objectRenderer = this.gpuiManager.GetObjectRenderer(pdesc.modelIndex);
		if (objectRenderer != null && objectRenderer.lodBatches != null && objectRenderer.lodBatches.Length != 0)
		{
			BatchRenderer batchRenderer = objectRenderer.lodBatches[0];
			if (pdesc.lodMeshes != null && pdesc.lodMeshes.Length != 0 && pdesc.lodMeshes[0] != null)
			{
				uint num = 0U;
				LabRenderer labRenderer = objectRenderer as LabRenderer;
				if (labRenderer != null)
				{
					num = labRenderer.statePool[modelId];
				}
				Material[] materials = batchRenderer.materials;
				int num2 = (int)pdesc.castShadow;
				if (num2 < 1)
				{
					num2 = 1;
				}
				for (int i = 0; i < materials.Length; i++)
				{
					if (i >= num2)
					{
						break;
					}
					materials[i].SetInt("_Mono_Inst", 1);
					materials[i].SetInt("_Mono_AstroId", astroId);
					materials[i].SetVector("_Mono_Pos", pos);
					materials[i].SetVector("_Mono_Pos2", pos);
					materials[i].SetVector("_Mono_Rot", vector);
					materials[i].SetVector("_Mono_Rot2", vector);
					materials[i].SetVector("_Mono_Scl", one);
					materials[i].SetInt("_Mono_State", (int)num);
					materials[i].SetFloat("_Mono_Anim_Time", anim.time);
					materials[i].SetFloat("_Mono_Anim_LP", anim.prepare_length);
					materials[i].SetFloat("_Mono_Anim_LW", anim.working_length);
					materials[i].SetInt("_Mono_Anim_State", (int)anim.state);
					materials[i].SetFloat("_Mono_Anim_Power", anim.power);
					int passCount = materials[i].passCount;
					for (int j = 0; j < passCount; j++)
					{
						if (materials[i].SetPass(j))
						{
							flag = true;
							Graphics.DrawMeshNow(batchRenderer.mesh, vector2, rot2, i);
							break;
						}
					}
					materials[i].SetInt("_Mono_Inst", 0);
				}
			}
		}
		if (flag)
		{
			this._tmp_outline_local_pos += pos;
			this._tmp_outline_local_objcnt++;
		}
	}

	/// <summary>
	/// Entity overload: adds the lab state and also passes objId as _Mono_ObjID.
	/// </summary>
	private void DrawLocalOutlineMeshNow(PrefabDesc pdesc, int astroId, Vector3 pos, Quaternion rot, int modelId, int objId, ref AnimData anim)
	{
		Vector4 vector = new Vector4(rot.x, rot.y, rot.z, rot.w);
		Vector3 vector2 = Vector3.zero;
		Vector3 one = Vector3.one;
		Quaternion rot2 = Quaternion.identity;
		bool flag = false;
		ObjectRenderer objectRenderer = this.gpuiManager.GetObjectRenderer(pdesc.modelIndex);
		if (objectRenderer != null && objectRenderer.lodBatches != null && objectRenderer.lodBatches.Length != 0)
		{
			BatchRenderer batchRenderer = objectRenderer.lodBatches[0];
			if (pdesc.lodMeshes != null && pdesc.lodMeshes.Length != 0 && pdesc.lodMeshes[0] != null)
			{
				uint num = 0U;
				LabRenderer labRenderer = objectRenderer as LabRenderer;
				if (labRenderer != null)
				{
					num = labRenderer.statePool[modelId];
				}
				Material[] materials = batchRenderer.materials;
				int num2 = (int)pdesc.castShadow;
				if (num2 < 1)
				{
					num2 = 1;
				}
				for (int i = 0; i < materials.Length; i++)
				{
					if (i >= num2)
					{
						break;
					}
					materials[i].SetInt("_Mono_Inst", 1);
					materials[i].SetInt("_Mono_AstroId", astroId);
					materials[i].SetVector("_Mono_Pos", pos);
					materials[i].SetVector("_Mono_Pos2", pos);
					materials[i].SetVector("_Mono_Rot", vector);
					materials[i].SetVector("_Mono_Rot2", vector);
					materials[i].SetVector("_Mono_Scl", one);
					materials[i].SetInt("_Mono_State", (int)num);
					materials[i].SetInt("_Mono_ObjID", objId);
					materials[i].SetFloat("_Mono_Anim_Time", anim.time);
					materials[i].SetFloat("_Mono_Anim_LP", anim.prepare_length);
					materials[i].SetFloat("_Mono_Anim_LW", anim.working_length);
					materials[i].SetInt("_Mono_Anim_State", (int)anim.state);
					materials[i].SetFloat("_Mono_Anim_Power", anim.power);
					int passCount = materials[i].passCount;
					for (int j = 0; j < passCount; j++)
					{
						if (materials[i].SetPass(j))
						{
							flag = true;
							Graphics.DrawMeshNow(batchRenderer.mesh, vector2, rot2, i);
							break;
						}
					}
					materials[i].SetInt("_Mono_Inst", 0);
				}
			}
		}
		if (flag)
		{
			this._tmp_outline_local_pos += pos;
			this._tmp_outline_local_objcnt++;
		}
	}

	/// <summary>
	/// Vegetation overload: takes an explicit scale, uses astro id 0 and zeroes every animation
	/// property, so vegetation is drawn in its rest pose.
	/// </summary>
	private void DrawLocalOutlineMeshNow(PrefabDesc pdesc, Vector3 pos, Quaternion rot, Vector3 scl)
	{
		Vector4 vector = new Vector4(rot.x, rot.y, rot.z, rot.w);
		Vector3 zero = Vector3.zero;
		Quaternion rot2 = Quaternion.identity;
		bool flag = false;
		ObjectRenderer objectRenderer = this.gpuiManager.GetObjectRenderer(pdesc.modelIndex);
		if (objectRenderer != null && objectRenderer.lodBatches != null && objectRenderer.lodBatches.Length != 0)
		{
			BatchRenderer batchRenderer = objectRenderer.lodBatches[0];
			if (pdesc.lodMeshes != null && pdesc.lodMeshes.Length != 0 && pdesc.lodMeshes[0] != null)
			{
				Material[] materials = batchRenderer.materials;
				int num = (int)pdesc.castShadow;
				if (num < 1)
				{
					num = 1;
				}
				for (int i = 0; i < materials.Length; i++)
				{
					if (i >= num)
					{
						break;
					}
					materials[i].SetInt("_Mono_Inst", 1);
					materials[i].SetInt("_Mono_AstroId", 0);
					materials[i].SetVector("_Mono_Pos", pos);
					materials[i].SetVector("_Mono_Pos2", pos);
					materials[i].SetVector("_Mono_Rot", vector);
					materials[i].SetVector("_Mono_Rot2", vector);
					materials[i].SetVector("_Mono_Scl", scl);
					materials[i].SetFloat("_Mono_Anim_Time", 0f);
					materials[i].SetFloat("_Mono_Anim_LP", 0f);
					materials[i].SetFloat("_Mono_Anim_LW", 0f);
					materials[i].SetInt("_Mono_Anim_State", 0);
					materials[i].SetFloat("_Mono_Anim_Power", 0f);
					int passCount = materials[i].passCount;
					for (int j = 0; j < passCount; j++)
					{
						if (materials[i].SetPass(j))
						{
							flag = true;
							Graphics.DrawMeshNow(batchRenderer.mesh, zero, rot2, i);
							break;
						}
					}
					materials[i].SetInt("_Mono_Inst", 0);
				}
			}
		}
		if (flag)
		{
			this._tmp_outline_local_pos += pos;
			this._tmp_outline_local_objcnt++;
		}
	}

	/// <summary>
	/// Inserter overload: sends both end poses and the t1 and t2 values along with the animation;
	/// the astro id is 0.
	/// </summary>
	private void DrawLocalOutlineMeshNow(PrefabDesc pdesc, Vector3 pos, Quaternion rot, Vector3 pos2, Quaternion rot2, float t1, float t2, ref AnimData anim)
	{
		Vector4 vector = new Vector4(rot.x, rot.y, rot.z, rot.w);
		Vector4 vector2 = new Vector4(rot2.x, rot2.y, rot2.z, rot2.w);
		Vector3 vector3 = Vector3.zero;
		Vector3 one = Vector3.one;
		Quaternion rot3 = Quaternion.identity;
		bool flag = false;
		ObjectRenderer objectRenderer = this.gpuiManager.GetObjectRenderer(pdesc.modelIndex);
		if (objectRenderer != null && objectRenderer.lodBatches != null && objectRenderer.lodBatches.Length != 0)
		{
			BatchRenderer batchRenderer = objectRenderer.lodBatches[0];
			if (pdesc.lodMeshes != null && pdesc.lodMeshes.Length != 0 && pdesc.lodMeshes[0] != null)
			{
				Material[] materials = batchRenderer.materials;
				int num = (int)pdesc.castShadow;
				if (num < 1)
				{
					num = 1;
				}
				for (int i = 0; i < materials.Length; i++)
				{
					if (i >= num)
					{
						break;
					}
					materials[i].SetInt("_Mono_Inst", 1);
					materials[i].SetInt("_Mono_AstroId", 0);
					materials[i].SetVector("_Mono_Pos", pos);
					materials[i].SetVector("_Mono_Pos2", pos2);
					materials[i].SetVector("_Mono_Rot", vector);
					materials[i].SetVector("_Mono_Rot2", vector2);
					materials[i].SetFloat("_Mono_T1", t1);
					materials[i].SetFloat("_Mono_T2", t2);
					materials[i].SetVector("_Mono_Scl", one);
					materials[i].SetFloat("_Mono_Anim_Time", anim.time);
					materials[i].SetFloat("_Mono_Anim_LP", anim.prepare_length);
					materials[i].SetFloat("_Mono_Anim_LW", anim.working_length);
					materials[i].SetInt("_Mono_Anim_State", (int)anim.state);
					materials[i].SetFloat("_Mono_Anim_Power", anim.power);
					int passCount = materials[i].passCount;
					for (int j = 0; j < passCount; j++)
					{
						if (materials[i].SetPass(j))
						{
							flag = true;
							Graphics.DrawMeshNow(batchRenderer.mesh, vector3, rot3, i);
							break;
						}
					}
					materials[i].SetInt("_Mono_Inst", 0);
				}
			}
		}
		if (flag)
		{
			this._tmp_outline_local_pos += pos;
			this._tmp_outline_local_objcnt++;
		}
	}

	/// <summary>
	/// Sets OutlineRenderer.draw to true only when the player is alive, something is hovered (a
	/// target id or an enemy cluster id above 0), and the view is not globe mode. It never sets the
	/// flag to false.
	/// </summary>
	public void DetermineOutlineDrawing()
	{
		if (!this.player.isAlive)
		{
			return;
		}
		if (this.mouseOverTargetId <= 0 && this.mouseOverEnemyClusterId <= 0)
		{
			return;
		}
		if (UIGame.viewMode == EViewMode.Globe)
		{
			return;
		}
		OutlineRenderer.draw = true;
	}

	/// <summary>
	/// The accumulators are reset first, so the sundot at the end reflects only the meshes drawn in
	/// this call. The main branch handles a player on a planet with a factory; the later branches
	/// handle a player without one.
	/// </summary>
	public void OnOutlineDraw()
	{
		this._tmp_outline_local_objcnt = 0;
		this._tmp_outline_local_pos = Vector3.zero;
		if (this.player == null)
		{
			return;
		}
		SpaceSector spaceSector = GameMain.spaceSector;
		if (spaceSector == null)
		{
			return;
		}
		AstroData[] galaxyAstros = spaceSector.galaxyAstros;
		AstroData[] astros = spaceSector.astros;
		EObjectType eobjectType = this.mouseOverTargetType;
		int num = this.mouseOverTargetId;
		int num2 = this.mouseOverTargetAstroId;
		PlanetFactory factory = this.player.factory;
		if (factory != null)
		{
			// Returns before sundot is written while the planet's factory is not loaded, so
			// OutlineRenderer.sundot keeps whatever value it had before.
			if (!factory.planet.factoryLoaded)
			{
				return;
			}
			int astroId = factory.planet.astroId;
			if (num != 0)
			{
				if (eobjectType == EObjectType.Vegetable)
				{
					// Pool entries are taken by ref so that the large structs are not copied on
					// each outline draw.
					ref VegeData ptr = ref factory.vegePool[num];
					if (ptr.id > 0)
					{
						ModelProto modelProto = LDB.models.Select((int)ptr.modelIndex);
						this.DrawLocalOutlineMeshNow(modelProto.prefabDesc, ptr.pos, ptr.rot, ptr.scl);
						// The colour index marks the category: 1 vegetable, 2 vein, 3 entity, 4 or
						// 5 prebuild, 6 enemy.
						OutlineRenderer.colorIndex = 1;
					}
				}
				else if (eobjectType == EObjectType.Vein)
				{
					ref VeinData ptr2 = ref factory.veinPool[num];
					if (ptr2.id > 0)
					{
						ModelProto modelProto = LDB.models.Select((int)ptr2.modelIndex);
						// A vein's rotation is read from its GPU instance record at its modelId
						// rather than from VeinData.
						ObjectRenderer objectRenderer = this.gpuiManager.GetObjectRenderer((int)ptr2.modelIndex);
						if (objectRenderer != null)
						{
							ref GPUOBJECT ptr3 = ref objectRenderer.instPool[(int)ptr2.modelId];
							this.DrawLocalOutlineMeshNow(modelProto.prefabDesc, astroId, ptr2.pos, new Quaternion(ptr3.rotx, ptr3.roty, ptr3.rotz, ptr3.rotw), ref factory.veinAnimPool[num]);
						}
						// The vein colour index is set even when no object renderer was found and
						// nothing was drawn.
						OutlineRenderer.colorIndex = 2;
					}
				}
				else if (eobjectType == EObjectType.Entity)
				{
					ref EntityData ptr4 = ref factory.entityPool[num];
					if (ptr4.id > 0 && ptr4.beltId == 0)
					{
						ModelProto modelProto = LDB.models.Select((int)ptr4.modelIndex);
						// Inserters need both end poses and t1 and t2 from their component. Every
						// other entity uses the overload that also passes its object id.
						if (ptr4.inserterId > 0)
						{
							ref InserterComponent ptr5 = ref factory.factorySystem.inserterPool[ptr4.inserterId];
							this.DrawLocalOutlineMeshNow(modelProto.prefabDesc, ptr4.pos, ptr4.rot, ptr5.pos2, ptr5.rot2, (float)ptr5.t1, (float)ptr5.t2, ref factory.entityAnimPool[num]);
						}
						else
						{
							this.DrawLocalOutlineMeshNow(modelProto.prefabDesc, astroId, ptr4.pos, ptr4.rot, (int)ptr4.modelId, ptr4.id, ref factory.entityAnimPool[num]);
						}
						// Miners also outline each vein in their vein list whose pool slot still
						// holds that same id; ids that no longer match are skipped.
						if (ptr4.minerId > 0)
						{
							int[] veins = factory.factorySystem.minerPool[ptr4.minerId].veins;
							if (veins != null && veins.Length > 0)
							{
								int i = 0;
								int num3 = veins.Length;
								while (i < num3)
								{
									ref VeinData ptr6 = ref factory.veinPool[veins[i]];
									if (ptr6.id > 0 && ptr6.id == veins[i])
									{
										ModelProto modelProto2 = LDB.models.Select((int)ptr6.modelIndex);
										ObjectRenderer objectRenderer2 = this.gpuiManager.GetObjectRenderer((int)ptr6.modelIndex);
										if (objectRenderer2 != null)
										{
											ref GPUOBJECT ptr7 = ref objectRenderer2.instPool[(int)ptr6.modelId];
											this.DrawLocalOutlineMeshNow(modelProto2.prefabDesc, astroId, ptr6.pos, new Quaternion(ptr7.rotx, ptr7.roty, ptr7.rotz, ptr7.rotw), ref factory.veinAnimPool[(int)ptr6.id]);
										}
									}
									i++;
								}
							}
						}
						OutlineRenderer.colorIndex = 3;
					}
				}
				else if (eobjectType == EObjectType.Prebuild)
				{
					ref PrebuildData ptr8 = ref factory.prebuildPool[num];
					if (ptr8.id > 0)
					{
						ModelProto modelProto = LDB.models.Select((int)ptr8.modelIndex);
						// Prebuild animation defaults to power 1; models 55 and 56 instead get
						// state 99 and power 0.
						AnimData animData = default(AnimData);
						animData.power = 1f;
						if (ptr8.modelIndex == 55)
						{
							animData.state = 99U;
							animData.power = 0f;
						}
						if (ptr8.modelIndex == 56)
						{
							animData.state = 99U;
							animData.power = 0f;
						}
						// For prebuilt miners other than the None and Water types, the vein ids
						// stored in the prebuild's parameters are outlined if they pass the filter
						// and range checks. For a vein collector the list starts at index 0x800;
						// for example, paramCount 0x805 gives k from 0x804 down to 0x800, which is
						// five entries.
						if (modelProto.prefabDesc.minerType != EMinerType.None && modelProto.prefabDesc.minerType != EMinerType.Water)
						{
							int num4 = ptr8.paramCount;
							int num5 = 0;
							if (modelProto.prefabDesc.isVeinCollector)
							{
								num5 = 0x800;
								num4 = ptr8.paramCount - 0x800;
							}
							VeinData[] veinPool = factory.veinPool;
							int filterId = ptr8.filterId;
							Vector3 pos = ptr8.pos;
							Quaternion rot = ptr8.rot;
							Pose pose = new Pose(pos, rot);
							for (int k = num5 + num4 - 1; k >= num5; k--)
							{
								int num6 = ptr8.parameters[k];
								// An id must be nonzero and below veinCursor before it is used to
								// index the vein pool.
								if (num6 != 0 && num6 < factory.veinCursor)
								{
									ref VeinData ptr9 = ref veinPool[num6];
									// A filterId of 0 accepts every vein; otherwise the vein's
									// productId must be nonzero and equal to filterId.
									if (ptr9.id > 0 && ptr9.id == num6 && ((ptr9.productId != 0 && filterId != 0 && ptr9.productId == filterId) || filterId == 0))
									{
										Vector3 pos2 = ptr9.pos;
										// For the range test only, a vein lying more than 40 below
										// the surface radius is pushed out to that radius. For
										// example, with radius 200 a vein at distance 150 is
										// tested at 200. It is still drawn at its stored position.
										if (pos2.magnitude < factory.planet.realRadius - 40f)
										{
											pos2 = (pos2 - new Vector3(0f, 0f, 0f)).normalized * factory.planet.realRadius;
										}
										if (MinerComponent.IsTargetVeinInRange(pos2, pose, modelProto.prefabDesc))
										{
											ModelProto modelProto2 = LDB.models.Select((int)ptr9.modelIndex);
											ObjectRenderer objectRenderer3 = this.gpuiManager.GetObjectRenderer((int)ptr9.modelIndex);
											if (objectRenderer3 != null)
											{
												ref GPUOBJECT ptr10 = ref objectRenderer3.instPool[(int)ptr9.modelId];
												this.DrawLocalOutlineMeshNow(modelProto2.prefabDesc, astroId, ptr9.pos, new Quaternion(ptr10.rotx, ptr10.roty, ptr10.rotz, ptr10.rotw), ref factory.veinAnimPool[(int)ptr9.id]);
											}
										}
									}
								}
							}
						}
						this.DrawLocalOutlineMeshNow_Prebuild(modelProto.prefabDesc, ptr8.pos, ptr8.rot, (int)ptr8.modelId, animData);
						// A prebuild that is destroyed or still needs items gets colour 5;
						// otherwise it gets 4.
						OutlineRenderer.colorIndex = ((ptr8.isDestroyed || ptr8.itemRequired > 0) ? 5 : 4);
					}
				}
				else if (eobjectType == EObjectType.Enemy)
				{
					// Enemies recorded on the local planet are read from the factory's pool.
					// Recorded astro ids above 1000000 read from the space sector's pool instead.
					if (num2 == astroId)
					{
						ref EnemyData ptr11 = ref factory.enemyPool[num];
						if (ptr11.id > 0 && ptr11.id == num)
						{
							ModelProto modelProto = LDB.models.Select((int)ptr11.modelIndex);
							this.DrawLocalOutlineMeshNow(modelProto.prefabDesc, astroId, (Vector3)ptr11.pos, ptr11.rot, ref factory.enemyAnimPool[num]);
							OutlineRenderer.colorIndex = 6;
						}
					}
					else if (num2 > 1000000)
					{
						ref EnemyData ptr12 = ref spaceSector.enemyPool[num];
						if (ptr12.id > 0 && ptr12.id == num)
						{
							ModelProto modelProto = LDB.models.Select((int)ptr12.modelIndex);
							int astroId2 = ptr12.astroId;
							// A space enemy attached to the local planet is drawn with its stored
							// pose. Any other enemy is converted from its own astro's frame to
							// world space, and then into the local planet's frame.
							if (astroId2 == astroId)
							{
								this.DrawLocalOutlineMeshNow(modelProto.prefabDesc, astroId, (Vector3)ptr12.pos, ptr12.rot, ref spaceSector.enemyAnimPool[num]);
								OutlineRenderer.colorIndex = 6;
							}
							else
							{
								VectorLF3 vectorLF;
								Quaternion quaternion;
								spaceSector.TransformFromAstro_ref(astroId2, out vectorLF, out quaternion, ref ptr12.pos, ref ptr12.rot);
								VectorLF3 vectorLF2;
								spaceSector.InverseTransformToAstro_ref(astroId, ref vectorLF, ref quaternion, out vectorLF2, out quaternion);
								this.DrawLocalOutlineMeshNow(modelProto.prefabDesc, astroId, (Vector3)vectorLF2, quaternion, ref spaceSector.enemyAnimPool[num]);
								OutlineRenderer.colorIndex = 6;
							}
						}
					}
				}
			}
			else if (this.mouseOverEnemyClusterId > 0)
			{
				// Hovering an enemy cluster on this planet outlines every occupied unit slot of
				// the chosen formation of that base.
				if (num2 == astroId)
				{
					DFGBaseComponent dfgbaseComponent = factory.enemySystem.bases.buffer[this.mouseOverEnemyClusterId];
					if (dfgbaseComponent != null && dfgbaseComponent.id == this.mouseOverEnemyClusterId)
					{
						int astroId3 = factory.planet.astroId;
						// The formation's proto and model ids are the form id plus fixed offsets.
						// num9 is a phase that wraps, taken from the planet seed plus the game
						// tick, so the rebuilt unit poses move as ticks pass.
						int num7 = this.mouseOverEnemyFormId + 8128;
						int num8 = this.mouseOverEnemyFormId + 300;
						ModelProto modelProto3 = LDB.models.Select(num8);
						long num9 = (factory.planet.seed + GameMain.gameTick) % 151200L;
						ref EnemyData ptr13 = ref factory.enemyPool[dfgbaseComponent.enemyId];
						EnemyFormation enemyFormation = dfgbaseComponent.forms[this.mouseOverEnemyFormId];
						// The shared anim field is used for every unit drawn in a formation; only
						// its state is set here.
						this.anim.state = 1U;
						if (enemyFormation.unitCount > 0)
						{
							// Ports run from 1 to portCount, and slot 0 is never read. Each port
							// whose units entry is 1 gets a pose worked out in the testEnemy
							// scratch record from the base enemy's data.
							for (int l = 1; l <= enemyFormation.portCount; l++)
							{
								if (enemyFormation.units[l] == 1)
								{
									this.testEnemy.protoId = (short)num7;
									this.testEnemy.modelIndex = (short)num8;
									this.testEnemy.owner = (short)dfgbaseComponent.id;
									this.testEnemy.port = (short)l;
									this.testEnemy.Formation((int)num9, ref ptr13, factory.planet.realRadius, ref this.testEnemy.pos, ref this.testEnemy.rot, ref this.testEnemy.vel);
									this.DrawLocalOutlineMeshNow(modelProto3.prefabDesc, astroId3, (Vector3)this.testEnemy.pos, this.testEnemy.rot, ref this.anim);
									OutlineRenderer.colorIndex = 6;
								}
							}
						}
					}
				}
				else if (num2 > 1000000)
				{
					// Subtracting 1000000 from a hive astro id gives the index used for both
					// dfHivesByAstro and astros. The check on hiveAstroId rejects a slot that
					// holds some other hive.
					int num10 = num2 - 1000000;
					EnemyDFHiveSystem enemyDFHiveSystem = spaceSector.dfHivesByAstro[num10];
					if (enemyDFHiveSystem != null && enemyDFHiveSystem.hiveAstroId == num2)
					{
						long num11 = (enemyDFHiveSystem.starData.seed + GameMain.gameTick) % 1512000L;
						AstroData astroData = galaxyAstros[astroId];
						// The hive unit is built fresh each call from the form and port ids; the
						// form id is subtracted from fixed values to get its proto and model ids.
						EnemyData enemyData = new EnemyData
						{
							protoId = (short)(8113 - this.mouseOverEnemyFormId),
							modelIndex = (short)(285 - this.mouseOverEnemyFormId),
							owner = (short)num10,
							port = (short)this.mouseOverEnemyPortId
						};
						enemyData.Formation((int)num11, (float)enemyDFHiveSystem.orbitRadius, ref enemyData.pos, ref enemyData.rot, ref enemyData.vel);
						this.anim.state = 1U;
						ModelProto modelProto4 = LDB.models.Select((int)enemyData.modelIndex);
						VectorLF3 pPos;
						astros[num10].PositionU(ref enemyData.pos, out pPos);
						// Puts the unit into the local planet's frame: its universe position is
						// offset by the planet's uPos and then inverse-rotated by uRot. The
						// rotation is composed the same way.
						VectorLF3 vectorLF3 = Maths.QInvRotateLF(astroData.uRot, pPos - astroData.uPos);
						Quaternion quaternion2 = Quaternion.Inverse(astroData.uRot) * (astros[num10].uRot * enemyData.rot);
						this.DrawLocalOutlineMeshNow(modelProto4.prefabDesc, astroId, (Vector3)vectorLF3, quaternion2, ref this.anim);
						OutlineRenderer.colorIndex = 6;
					}
				}
			}
		}
		else if (num != 0)
		{
			if (eobjectType == EObjectType.Enemy)
			{
				if (num2 > 1000000)
				{
					ref EnemyData ptr14 = ref spaceSector.enemyPool[num];
					if (ptr14.id > 0 && ptr14.id == num)
					{
						ModelProto modelProto = LDB.models.Select((int)ptr14.modelIndex);
						Pose relativePose = spaceSector.GetRelativePose(ptr14.astroId, ptr14.pos, ptr14.rot);
						this.DrawLocalOutlineMeshNow(modelProto.prefabDesc, 0, relativePose.position, relativePose.rotation, ref spaceSector.enemyAnimPool[num]);
						OutlineRenderer.colorIndex = 6;
					}
				}
			}
		}
		else if (this.mouseOverEnemyClusterId > 0 && num2 > 1000000)
		{
			int num12 = num2 - 1000000;
			EnemyDFHiveSystem enemyDFHiveSystem2 = spaceSector.dfHivesByAstro[num12];
			if (enemyDFHiveSystem2 != null && enemyDFHiveSystem2.hiveAstroId == num2)
			{
				long num13 = (enemyDFHiveSystem2.starData.seed + GameMain.gameTick) % 1512000L;
				EnemyData enemyData2 = new EnemyData
				{
					protoId = (short)(8113 - this.mouseOverEnemyFormId),
					modelIndex = (short)(285 - this.mouseOverEnemyFormId),
					owner = (short)num12,
					port = (short)this.mouseOverEnemyPortId
				};
				enemyData2.Formation((int)num13, (float)enemyDFHiveSystem2.orbitRadius, ref enemyData2.pos, ref enemyData2.rot, ref enemyData2.vel);
				this.anim.state = 1U;
				ModelProto modelProto2 = LDB.models.Select((int)enemyData2.modelIndex);
				Pose relativePose2 = spaceSector.GetRelativePose(num2, enemyData2.pos, enemyData2.rot);
				this.DrawLocalOutlineMeshNow(modelProto2.prefabDesc, 0, relativePose2.position, relativePose2.rotation, ref this.anim);
				OutlineRenderer.colorIndex = 6;
			}
		}
		// Turns the position sum into a mean; for example, meshes at (10,0,0) and (0,10,0) give
		// (5,5,0). With no mesh drawn the sum stays at zero.
		if (this._tmp_outline_local_objcnt > 0)
		{
			this._tmp_outline_local_pos /= (float)this._tmp_outline_local_objcnt;
		}
		// sundot defaults to 1. On a planet with something drawn, it becomes the dot product of
		// the sun direction and the mean position's direction: 1 when they line up and -1 when
		// opposite. Prebuild colours 4 and 5 always use 1.
		OutlineRenderer.sundot = 1f;
		if (this.player.planetData != null && this._tmp_outline_local_objcnt > 0)
		{
			OutlineRenderer.sundot = Vector3.Dot(this.player.planetData.runtimeLocalSunDirection.normalized, this._tmp_outline_local_pos.normalized);
			if (OutlineRenderer.colorIndex == 4 || OutlineRenderer.colorIndex == 5)
			{
				OutlineRenderer.sundot = 1f;
			}
		}
	}

	/// <summary>
	/// Like the hover ring, the mining ring is rebuilt only when its type or id changes; an id of 0
	/// clears it. For types other than vegetable and vein, the ring sits at the player's position
	/// with radius 0.
	/// </summary>
	public void SetMiningTarget(EObjectType tarType, int tarId)
	{
		if (this.miningTargetType != tarType || this.miningTargetId != tarId)
		{
			this.miningTargetType = tarType;
			this.miningTargetId = tarId;
			if (this.miningTargetGizmo != null)
			{
				this.miningTargetGizmo.Close();
				this.miningTargetGizmo = null;
			}
			if (tarId != 0)
			{
				PlanetFactory factory = this.player.factory;
				Vector3 vector = this.player.position;
				float num = 0f;
				if (tarType == EObjectType.Vegetable)
				{
					VegeData vegeData = factory.vegePool[tarId];
					// The assertion reports an empty slot, and the following check still keeps the
					// position and radius at their defaults in that case.
					Assert.Positive((int)vegeData.id);
					if (vegeData.id != 0)
					{
						VegeProto vegeProto = LDB.veges.Select((int)vegeData.protoId);
						vector = vegeData.pos;
						num = vegeProto.CircleRadius;
					}
				}
				else if (tarType == EObjectType.Vein)
				{
					VeinData veinData = factory.veinPool[tarId];
					Assert.Positive((int)veinData.id);
					if (veinData.id != 0)
					{
						VeinProto veinProto = LDB.veins.Select((int)veinData.type);
						vector = veinData.pos;
						num = veinProto.CircleRadius;
					}
				}
				// Lifts the centre 0.1 along its radial direction so the ring sits just above the
				// ground; for example, a distance of 200 becomes 200.1. The radius is CircleRadius
				// times 1.19, so 1 becomes 1.19.
				vector = vector.normalized * (vector.magnitude + 0.1f);
				this.miningTargetGizmo = CircleGizmo.Create(3, vector, num * 1.19f);
				this.miningTargetGizmo.multiplier = 2.5f;
				this.miningTargetGizmo.alphaMultiplier = 1f;
				this.miningTargetGizmo.fadeInScale = 1.3f;
				this.miningTargetGizmo.fadeInTime = 0.13f;
				this.miningTargetGizmo.fadeInFalloff = 0.5f;
				this.miningTargetGizmo.color = Configs.builtin.gizmoColors[2];
				this.miningTargetGizmo.rotateSpeed = 0f;
				this.miningTargetGizmo.Open();
			}
		}
	}

	/// <summary>
	/// Changes nothing unless the mining ring exists and is active. GameTick passes 1 minus the
	/// action's percent, so the ring's value falls as that percent rises.
	/// </summary>
	public void AlterMiningPercent(float percent)
	{
		if (this.miningTargetGizmo != null && this.miningTargetGizmo.active)
		{
			this.miningTargetGizmo.percent = percent;
		}
	}

	/// <summary>
	/// Creates the build cursor circle on enable and closes it on disable, then eases it toward
	/// pos. Under 3 units away it tweens at rate 20, under 10 at rate 40, and from 10 on it jumps.
	/// A newly created circle starts at pos, so the distance is 0.
	/// </summary>
	public void SetPrebuildTarget(bool enable, Vector3 pos)
	{
		if (enable && this.prebuildTargetGizmo == null)
		{
			this.prebuildTargetGizmo = CircleGizmo.Create(7, pos, 0.7f);
			this.prebuildTargetGizmo.autoRefresh = true;
			this.prebuildTargetGizmo.multiplier = 1.5f;
			this.prebuildTargetGizmo.alphaMultiplier = 1f;
			this.prebuildTargetGizmo.fadeInScale = 1.3f;
			this.prebuildTargetGizmo.fadeInTime = 0.13f;
			this.prebuildTargetGizmo.fadeInFalloff = 0.5f;
			this.prebuildTargetGizmo.color = Configs.builtin.gizmoColors[0];
			this.prebuildTargetGizmo.rotateSpeed = 0f;
			this.prebuildTargetGizmo.Open();
		}
		else if (!enable && this.prebuildTargetGizmo != null)
		{
			this.prebuildTargetGizmo.Close();
			this.prebuildTargetGizmo = null;
		}
		if (enable && this.prebuildTargetGizmo != null)
		{
			float num = (this.prebuildTargetGizmo.position - pos).magnitude;
			if (num < 3f)
			{
				this.prebuildTargetGizmo.position = Lerp.Tween(this.prebuildTargetGizmo.position, pos, 20f);
				return;
			}
			if (num < 10f)
			{
				this.prebuildTargetGizmo.position = Lerp.Tween(this.prebuildTargetGizmo.position, pos, 40f);
				return;
			}
			this.prebuildTargetGizmo.position = pos;
		}
	}

	/// <summary>
	/// Every gizmo added here points back at its order through relateObject, which lets GameTick
	/// find the order each tick and drop the gizmos once the order is gone. Order types other than
	/// Move and Mine add nothing.
	/// </summary>
	public void AddOrderGizmo(OrderNode order)
	{
		if (order.type == EOrderType.Move)
		{
			CircleGizmo circleGizmo = CircleGizmo.Create(0, order.target, 0.27f);
			circleGizmo.relateObject = order;
			circleGizmo.color = Configs.builtin.gizmoColors[0];
			circleGizmo.fadeInScale = 1.8f;
			circleGizmo.fadeInTime = 0.15f;
			circleGizmo.fadeOutScale = 1.8f;
			circleGizmo.fadeOutTime = 0.15f;
			circleGizmo.Open();
			this.orderGizmos.Add(circleGizmo);
			// The line is first made from the order target to the player's position; GameTick
			// later moves its ends.
			LineGizmo lineGizmo = LineGizmo.Create(0, order.target, this.player.position);
			lineGizmo.color = Configs.builtin.gizmoColors[0];
			lineGizmo.relateObject = order;
			lineGizmo.autoRefresh = true;
			lineGizmo.width = 0.4f;
			lineGizmo.alphaMultiplier = 0.15f;
			lineGizmo.Open();
			this.orderGizmos.Add(lineGizmo);
			return;
		}
		if (order.type == EOrderType.Mine)
		{
			CircleGizmo circleGizmo2 = CircleGizmo.Create(0, order.target, 0.17f);
			circleGizmo2.relateObject = order;
			circleGizmo2.color = Configs.builtin.gizmoColors[2];
			circleGizmo2.multiplier = 2f;
			circleGizmo2.fadeInScale = 1.8f;
			circleGizmo2.fadeInTime = 0.15f;
			circleGizmo2.fadeOutScale = 1.8f;
			circleGizmo2.fadeOutTime = 0.15f;
			circleGizmo2.Open();
			this.orderGizmos.Add(circleGizmo2);
			PlanetFactory factory = this.player.factory;
			Vector3 target = order.target;
			// A ring radius of 0.25 and the order's own target are used unless the object is a
			// vegetable or a vein.
			float num = 0.25F;
			if (order.objType == EObjectType.Vegetable)
			{
				VegeData vegeData = factory.vegePool[order.objId];
				VegeProto vegeProto = LDB.veges.Select((int)vegeData.protoId);
				target = vegeData.pos;
				num = vegeProto.CircleRadius;
			}
			else if (order.objType == EObjectType.Vein)
			{
				VeinData veinData = factory.veinPool[order.objId];
				VeinProto veinProto = LDB.veins.Select((int)veinData.type);
				target = veinData.pos;
				num = veinProto.CircleRadius;
			}
			CircleGizmo circleGizmo3 = CircleGizmo.Create(1, target, num);
			circleGizmo3.relateObject = order;
			circleGizmo3.color = Configs.builtin.gizmoColors[2];
			circleGizmo3.multiplier = 2f;
			circleGizmo3.fadeInScale = 1.8f;
			circleGizmo3.fadeInTime = 0.15f;
			circleGizmo3.fadeOutScale = 1.8f;
			circleGizmo3.fadeOutTime = 0.15f;
			circleGizmo3.Open();
			this.orderGizmos.Add(circleGizmo3);
			// Outer ring at 1.25 times the inner radius, spinning at -90; for example, radius 2
			// gives 2.5.
			CircleGizmo circleGizmo4 = CircleGizmo.Create(4, target, num * 1.25f);
			circleGizmo4.relateObject = order;
			circleGizmo4.color = Configs.builtin.gizmoColors[2];
			circleGizmo4.multiplier = 2f;
			circleGizmo4.alphaMultiplier = 0.7f;
			circleGizmo4.fadeInScale = 1.3f;
			circleGizmo4.fadeInTime = 0.15f;
			circleGizmo4.fadeOutScale = 1.3f;
			circleGizmo4.fadeOutTime = 0.15f;
			circleGizmo4.rotateSpeed = -90f;
			circleGizmo4.Open();
			this.orderGizmos.Add(circleGizmo4);
			LineGizmo lineGizmo2 = LineGizmo.Create(0, order.target, this.player.position);
			lineGizmo2.color = Configs.builtin.gizmoColors[2];
			lineGizmo2.relateObject = order;
			lineGizmo2.autoRefresh = true;
			lineGizmo2.width = 0.4f;
			lineGizmo2.multiplier = 5f;
			lineGizmo2.alphaMultiplier = 0.15f;
			lineGizmo2.Open();
			this.orderGizmos.Add(lineGizmo2);
		}
	}

	/// <summary>
	/// A null preview closes the gizmo. A new model index replaces the gizmo with a fresh one. The
	/// ok or error material is instanced again only when the name of the current first material
	/// differs from the name of the chosen one.
	/// </summary>
	public void SetPlantPreviewGizmo(ModelPreview preview)
	{
		if (preview == null && this.plantPreviewGizmo != null)
		{
			this.plantPreviewGizmo.Close();
			this.plantPreviewGizmo = null;
			this.plantPreviewModelId = 0;
			return;
		}
		// When the preview is null and no gizmo exists, neither branch runs and the method makes
		// no changes.
		if (preview != null && preview.modelIndex != this.plantPreviewModelId)
		{
			if (this.plantPreviewGizmo != null)
			{
				this.plantPreviewGizmo.Close();
				this.plantPreviewGizmo = null;
				this.plantPreviewModelId = 0;
			}
			this.plantPreviewGizmo = ModelGizmo.Create(preview);
			this.plantPreviewGizmo.name = "Plant Preview";
			this.plantPreviewModelId = preview.modelIndex;
		}
		if (this.plantPreviewGizmo != null)
		{
			this.plantPreviewGizmo.transform.position = preview.pos;
			this.plantPreviewGizmo.transform.rotation = preview.rot;
			Material material = (preview.condition == EBuildCondition.Ok) ? Configs.builtin.previewOkMat : Configs.builtin.previewErrorMat;
			Material y = this.plantPreviewGizmo.mr.sharedMaterials[0];
			if (y == null || !y.name.Equals(material.name))
			{
				this.plantPreviewGizmo.RefreshAllMaterials(UnityEngine.Object.Instantiate<Material>(material));
			}
			this.plantPreviewGizmo.Open();
		}
	}

	/// <summary>
	/// Uses the pool entry at plantRemovalGizmoCursor, creating entries until that index exists,
	/// and then moves the cursor forward by one. The cursor is a public field and is only increased
	/// here. A null preview or a model index of 0 or less changes nothing.
	/// </summary>
	public void AddPlantRemovalGizmo(ModelPreview mp)
	{
		if (this.plantRemovalGizmos == null)
		{
			this.plantRemovalGizmos = new List<ModelGizmo>(256);
		}
		if (mp == null || mp.modelIndex <= 0)
		{
			return;
		}
		// Grows the pool up to the cursor. For example, with 3 entries and cursor 5, entries 3, 4
		// and 5 are created, and all three get names ending in 5 because the name uses the cursor
		// value.
		while (this.plantRemovalGizmoCursor >= this.plantRemovalGizmoPoolLength)
		{
			ModelGizmo modelGizmo = ModelGizmo.Create(mp);
			modelGizmo.gameObject.name = "Plant Remove Preview" + this.plantRemovalGizmoCursor;
			modelGizmo.RefreshAllMaterials(UnityEngine.Object.Instantiate<Material>(Configs.builtin.previewDismantleMat));
			modelGizmo.Open();
			this.plantRemovalGizmos.Add(modelGizmo);
		}
		ModelGizmo modelGizmo2 = this.plantRemovalGizmos[this.plantRemovalGizmoCursor];
		modelGizmo2.SetGizmo(mp);
		Material previewDismantleMat = Configs.builtin.previewDismantleMat;
		// The submesh count comes from the model's first LOD mesh. If the material array's length
		// differs, it is rebuilt to that count before the dismantle material is applied.
		int subMeshCount = LDB.models.Select(mp.modelIndex).prefabDesc.lodMeshes[0].subMeshCount;
		if (modelGizmo2.mr.sharedMaterials == null || modelGizmo2.mr.sharedMaterials.Length != subMeshCount)
		{
			modelGizmo2.SetMaterialArray(UnityEngine.Object.Instantiate<Material>(Configs.builtin.previewGizmoMat), subMeshCount);
		}
		Material y = modelGizmo2.mr.sharedMaterials[0];
		// The dismantle material is instanced again only when the name of the current first
		// material differs from the name of the dismantle material.
		if (y == null || !y.name.Equals(previewDismantleMat.name))
		{
			modelGizmo2.RefreshAllMaterials(UnityEngine.Object.Instantiate<Material>(previewDismantleMat));
		}
		modelGizmo2.Open();
		this.plantRemovalGizmoCursor++;
	}

	/// <summary>
	/// Closes the pooled gizmo at idx but leaves it in the pool for reuse; an index outside the
	/// pool is ignored.
	/// </summary>
	public void DisablePlantRemovalModel(int idx)
	{
		if (idx < 0 || idx >= this.plantRemovalGizmoPoolLength)
		{
			return;
		}
		if (this.plantRemovalGizmos[idx] != null)
		{
			this.plantRemovalGizmos[idx].Close();
		}
	}

	/// <summary>
	/// Destroys the preview and every pooled removal gizmo, with their materials and GameObjects,
	/// then empties the pool so that later calls create fresh entries.
	/// </summary>
	public void DestroyAllPlantModelGizmos()
	{
		if (this.plantPreviewGizmo != null)
		{
			this.plantPreviewGizmo.DestoryAllMaterials();
			UnityEngine.Object.Destroy(this.plantPreviewGizmo.gameObject);
			this.plantPreviewGizmo = null;
			this.plantPreviewModelId = 0;
		}
		for (int i = 0; i < this.plantRemovalGizmos.Count; i++)
		{
			this.plantRemovalGizmos[i].DestoryAllMaterials();
			if (this.plantRemovalGizmos[i] != null)
			{
				UnityEngine.Object.Destroy(this.plantRemovalGizmos[i].gameObject);
			}
		}
		this.plantRemovalGizmos.Clear();
	}

	/// <summary>
	/// Going back one index after each RemoveAt makes sure the element that moves into slot i is
	/// not skipped.
	/// </summary>
	public void GameTick()
	{
		for (int i = 0; i < this.orderGizmos.Count; i++)
		{
			GizmoBase gizmoBase = this.orderGizmos[i];
			OrderNode orderNode = gizmoBase.relateObject as OrderNode;
			OrderNode orderNode2 = null;
			// The lookup is passed this gizmo's order by ref; if orderNode comes back null, the
			// gizmo is closed and removed below.
			this.player.orders.FindOrderAndPrevOrder(ref orderNode, ref orderNode2);
			// An inactive gizmo is dropped from the list without another Close.
			if (!gizmoBase.active)
			{
				this.orderGizmos.RemoveAt(i);
				i--;
			}
			else if (orderNode != null)
			{
				LineGizmo lineGizmo = gizmoBase as LineGizmo;
				if (lineGizmo != null)
				{
					Vector3 a = orderNode.target;
					// The line runs from this order's target to the previous order's target, or to
					// the player when there is no previous order. It is trimmed 0.25 at the order
					// end, and at the other end by 1 at the player or 0.25 at a previous order.
					// Alpha is 0.15 times clamp(distance − 1): 0 up to a distance of 1, 0.075 at
					// 1.5, and 0.15 from 2 on.
					Vector3 b = (orderNode2 == null) ? this.player.position : orderNode2.target;
					float magnitude = Vector3.Distance(a, b);
					Vector3 normalized = (b - a).normalized;
					float num = 0.25F;
					float num2 = (orderNode2 == null) ? 1f : (0.25F);
					a += normalized * num;
					b -= normalized * num2;
					lineGizmo.startPoint = a;
					lineGizmo.endPoint = b;
					lineGizmo.alphaMultiplier = 0.15f * Mathf.Clamp01(magnitude - 1f);
				}
			}
			else
			{
				gizmoBase.Close();
				this.orderGizmos.RemoveAt(i);
				i--;
			}
		}
		// The mining ring follows the current mine action every tick. With no action, an id of 0
		// clears the ring.
		PlayerAction_Mine actionMine = this.player.controller.actionMine;
		if (actionMine != null)
		{
			this.SetMiningTarget(actionMine.miningType, actionMine.miningId);
			this.AlterMiningPercent(1f - actionMine.percent);
		}
		else
		{
			this.SetMiningTarget(EObjectType.Entity, 0);
		}
		CommandState cmd = this.player.controller.cmd;
		// The build cursor circle is shown only for a Build command with state above 0 and mode 1,
		// and it follows cmd.test.
		if (cmd.type == ECommand.Build && cmd.state > 0 && cmd.mode == 1)
		{
			this.SetPrebuildTarget(true, cmd.test);
		}
		else
		{
			this.SetPrebuildTarget(false, Vector3.zero);
		}
		// Two lines are kept, one in the world and one for the starmap, each created the first
		// time it is needed. An astro target takes precedence over a message target.
		if (this.player.navigation.indicatorAstroId > 0 || this.player.navigation._indicatorMsgId > 0)
		{
			if (this.player.controller.modelVisible)
			{
				if (this.naviIndicatorGizmo == null)
				{
					if (this.player.navigation.indicatorAstroId > 0)
					{
						this.naviIndicatorGizmo = LineGizmo.Create(1, this.player.position, this.player.navigation.indicatorAstroVRPos);
					}
					else if (this.player.navigation._indicatorMsgId > 0)
					{
						this.naviIndicatorGizmo = LineGizmo.Create(1, this.player.position, this.player.navigation.indicatorMsgVRPos);
					}
					this.naviIndicatorGizmo.autoRefresh = true;
					this.naviIndicatorGizmo.multiplier = 1.5f;
					this.naviIndicatorGizmo.alphaMultiplier = 0.3f;
					this.naviIndicatorGizmo.width = 0.6f;
					this.naviIndicatorGizmo.color = Configs.builtin.gizmoColors[4];
					this.naviIndicatorGizmo.spherical = false;
					this.naviIndicatorGizmo.Open();
				}
				if (this.naviIndicatorGizmoStarmap == null)
				{
					if (this.player.navigation.indicatorAstroId > 0)
					{
						this.naviIndicatorGizmoStarmap = LineGizmo.Create(1, this.player.position, this.player.navigation.indicatorAstroVRPos);
					}
					else if (this.player.navigation._indicatorMsgId > 0)
					{
						this.naviIndicatorGizmoStarmap = LineGizmo.Create(1, this.player.position, this.player.navigation.indicatorMsgVRPos);
					}
					this.naviIndicatorGizmoStarmap.autoRefresh = true;
					this.naviIndicatorGizmoStarmap.multiplier = 1.5f;
					this.naviIndicatorGizmoStarmap.alphaMultiplier = 0.3f;
					this.naviIndicatorGizmoStarmap.width = 0.01f;
					this.naviIndicatorGizmoStarmap.color = Configs.builtin.gizmoColors[4];
					this.naviIndicatorGizmoStarmap.spherical = false;
					this.naviIndicatorGizmoStarmap.Open();
				}
				this.naviIndicatorGizmo.startPoint = this.player.position;
				if (this.player.navigation.indicatorAstroId > 0)
				{
					this.naviIndicatorGizmo.endPoint = this.player.navigation.indicatorAstroVRPos;
				}
				else if (this.player.navigation._indicatorMsgId > 0)
				{
					this.naviIndicatorGizmo.endPoint = this.player.navigation.indicatorMsgVRPos;
				}
				UIStarmap starmap = UIRoot.instance.uiGame.starmap;
				// Starmap points are universe offsets from the starmap's view target scaled by
				// 0.00025; for example, an offset of 40000 becomes 10.
				this.naviIndicatorGizmoStarmap.startPoint = (Vector3)((this.player.uPosition - starmap.viewTargetUPos) * 0.00025);
				if (this.player.navigation.indicatorAstroId > 0)
				{
					this.naviIndicatorGizmoStarmap.endPoint = (Vector3)((GameMain.galaxy.astrosData[this.player.navigation.indicatorAstroId].uPos - starmap.viewTargetUPos) * 0.00025);
				}
				else if (this.player.navigation.indicatorMsgId > 0)
				{
					this.naviIndicatorGizmoStarmap.endPoint = (Vector3)((GameMain.gameScenario.cosmicMessageManager.messages[this.player.navigation.indicatorMsgId].uPosition - starmap.viewTargetUPos) * 0.00025);
				}
				// The starmap line stays on layer 20 while shown; the method returns here so the
				// cleanup below does not run.
				this.naviIndicatorGizmoStarmap.gameObject.layer = 20;
				return;
			}
		}
		// Reached when there is no indicator or the player model is hidden. Both lines are closed,
		// and the starmap line is set back to layer 0 first.
		if (this.naviIndicatorGizmoStarmap != null)
		{
			this.naviIndicatorGizmoStarmap.gameObject.layer = 0;
			this.naviIndicatorGizmoStarmap.Close();
			this.naviIndicatorGizmoStarmap = null;
		}
		if (this.naviIndicatorGizmo != null)
		{
			this.naviIndicatorGizmo.Close();
			this.naviIndicatorGizmo = null;
		}
	}

	public Player player;

	public PlayerController playerController;

	public Transform playerTrans;

	/// <summary>
	/// Scratch enemy record that OnOutlineDraw reuses to compute formation unit poses on a planet.
	/// </summary>
	public EnemyData testEnemy;

	/// <summary>
	/// Animation record shared by all formation and hive unit outline draws; only its state is set.
	/// </summary>
	public AnimData anim;

	private CircleGizmo mouseOverTargetGizmo;

	private BoxGizmo mouseOverBuildingGizmo;

	private BuildingGizmo mouseOverMinerGizmo;

	private EObjectType mouseOverTargetType;

	/// <summary>
	/// Astro the hovered target belongs to; OnOutlineDraw compares it with the local planet's astro
	/// id, and values above 1000000 name a hive.
	/// </summary>
	private int mouseOverTargetAstroId;

	private int mouseOverTargetId;

	private int mouseOverEnemyClusterId;

	private int mouseOverEnemyFormId;

	private int mouseOverEnemyPortId;

	private LineGizmo naviIndicatorGizmo;

	private LineGizmo naviIndicatorGizmoStarmap;

	private ModelGizmo plantPreviewGizmo;

	/// <summary>
	/// Model index of the current plant preview gizmo, or 0 when there is none.
	/// </summary>
	private int plantPreviewModelId;

	private List<ModelGizmo> plantRemovalGizmos;

	/// <summary>
	/// Next free index in plantRemovalGizmos.
	/// </summary>
	public int plantRemovalGizmoCursor;

	private GPUInstancingManager gpuiManager;

	/// <summary>
	/// Sum of the positions of meshes drawn during one OnOutlineDraw, turned into their mean at the
	/// end.
	/// </summary>
	private Vector3 _tmp_outline_local_pos;

	/// <summary>
	/// Number of meshes whose positions are in _tmp_outline_local_pos.
	/// </summary>
	private int _tmp_outline_local_objcnt;

	private CircleGizmo miningTargetGizmo;

	private EObjectType miningTargetType;

	private int miningTargetId;

	private CircleGizmo prebuildTargetGizmo;

	/// <summary>
	/// Markers for queued orders; GameTick removes them once they go inactive or their order
	/// disappears.
	/// </summary>
	private List<GizmoBase> orderGizmos;
}
