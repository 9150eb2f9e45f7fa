/*
 * Each game tick casts the mouse ray on the local planet against the ground sphere, the collider
 * chunks it may touch, enemy base formations and enemy units, keeping the nearest hit and a
 * distance-sorted list of all hits. GameTick first resets every result field, then marks active
 * chunk hashes from a 3 by 3 grid around the ground hit and from the chunks MarkSegment finds
 * along the ray. Box hits are confirmed against the object's collider mesh, when the MCLs table
 * from LoadStatic has one, through a single dummy MeshCollider. A winning collider then fills the
 * typed cast fields from the factory and proto tables, and NotifyObjectRemove drops results naming
 * a removed object.
 */
using System;
using UnityEngine;

public class RaycastLogic
{
	public PlanetData planet { get; private set; }

	/// <summary>
	/// Builds MCLs and PCLs indexed like LDB.models.modelArray; when one mesh is missing it takes
	/// the other, so for a model with a prefabDesc both are set or both null, and models without
	/// one stay null.
	/// </summary>
	public static void LoadStatic()
	{
		ModelProto[] modelArray = LDB.models.modelArray;
		int count = modelArray.Length;
		RaycastLogic.MCLs = new Mesh[count];
		RaycastLogic.PCLs = new Mesh[count];
		for (int i = 0; i < count; i++)
		{
			if (modelArray[i] != null && modelArray[i].prefabDesc != null)
			{
				RaycastLogic.MCLs[i] = modelArray[i].prefabDesc.meshCollider;
				RaycastLogic.PCLs[i] = modelArray[i].prefabDesc.physCollider;
				if (RaycastLogic.PCLs[i] == null)
				{
					RaycastLogic.PCLs[i] = RaycastLogic.MCLs[i];
				}
				else if (RaycastLogic.MCLs[i] == null)
				{
					RaycastLogic.MCLs[i] = RaycastLogic.PCLs[i];
				}
			}
		}
	}

	public void Init(PlanetData _planet)
	{
		this.planet = _planet;
		this.factory = this.planet.factory;
		this.colChunks = this.planet.physics.colChunks;
		// One slot per chunk; MarkActivePos skips duplicate hashes.
		this.activeColHashes = new int[600];
		this.activeColHashCount = 0;
		this.castAll = new RaycastData[RaycastLogic.kCastAllMax];
		this.castAllCount = 0;
		// The dummy sits at the world origin with identity rotation and unit scale, so a ray moved
		// into an object's local space can be tested against whatever mesh is assigned to it.
		GameObject gameObject = new GameObject("MCL Dummy");
		gameObject.transform.parent = null;
		gameObject.transform.SetSiblingIndex(6);
		gameObject.transform.localPosition = Vector3.zero;
		gameObject.transform.localRotation = Quaternion.identity;
		gameObject.transform.localScale = Vector3.one;
		gameObject.layer = 28;
		this.mclDummy = gameObject.AddComponent<MeshCollider>();
		this.mclDummy.isTrigger = false;
		this.mclDummy.enabled = true;
	}

	public void Free()
	{
		this.activeColHashes = null;
		this.activeColHashCount = 0;
		this.castAll = null;
		this.castAllCount = 0;
		if (this.mclDummy != null)
		{
			UnityEngine.Object.Destroy(this.mclDummy.gameObject);
			this.mclDummy = null;
		}
	}

	/// <summary>
	/// Keeps castAll sorted by ascending dist with one entry per type and id pair; a repeat only
	/// replaces the stored hit when nearer, and once 128 entries exist new objects are dropped.
	/// Example: dists 2, 5, 9 and a new 4 stop at index 1, Array.Copy shifts 5 and 9 up one slot,
	/// giving 2, 4, 5, 9.
	/// </summary>
	private void InsertRaycast(EObjectType objType, int objId, RCHCPU rch)
	{
		float dist = rch.dist;
		for (int i = 0; i < this.castAllCount; i++)
		{
			if (this.castAll[i].objType == objType && this.castAll[i].objId == objId)
			{
				if (dist < this.castAll[i].rch.dist)
				{
					this.castAll[i].rch = rch;
				}
				return;
			}
		}
		if (this.castAllCount < RaycastLogic.kCastAllMax)
		{
			RaycastData raycastData = new RaycastData
			{
				objType = objType,
				objId = objId,
				rch = rch
			};
			int i = 0;
			while (i < this.castAllCount)
			{
				if (this.castAll[i].rch.dist > dist)
				{
					// Array.Copy handles the overlapping range within the same array, and since
					// castAllCount is below 128 the shifted tail still fits.
					Array.Copy(this.castAll, i, this.castAll, i + 1, this.castAllCount - i);
					break;
				}
				i++;
			}
			this.castAll[i] = raycastData;
			this.castAllCount++;
		}
	}

	/// <summary>
	/// Acts only after a successful cast; each cached result whose type and id match the removed
	/// object is cleared along with its proto, and castSucceed drops.
	/// </summary>
	public void NotifyObjectRemove(EObjectType objType, int objId)
	{
		if (!this.castSucceed)
		{
			return;
		}
		if (objType == this.castCollider.objType && objId == this.castCollider.objId)
		{
			this.castCollider = default(ColliderData);
			this.castSucceed = false;
		}
		if (objType == EObjectType.Entity && objId == this.castEntity.id)
		{
			this.castEntity = default(EntityData);
			this.castSucceed = false;
			this.castItemProto = null;
		}
		if (objType == EObjectType.Prebuild && objId == this.castPrebuild.id)
		{
			this.castPrebuild = default(PrebuildData);
			this.castSucceed = false;
			this.castItemProto = null;
		}
		if (objType == EObjectType.Craft && objId == this.castCraft.id)
		{
			this.castCraft = default(CraftData);
			this.castSucceed = false;
			this.castItemProto = null;
		}
		if (objType == EObjectType.Vegetable && objId == this.castVege.id)
		{
			this.castVege = default(VegeData);
			this.castSucceed = false;
			this.castVegeProto = null;
		}
		if (objType == EObjectType.Vein && objId == this.castVein.id)
		{
			this.castVein = default(VeinData);
			this.castSucceed = false;
			this.castVeinProto = null;
		}
		if (objType == EObjectType.Enemy && objId == this.castEnemy.id)
		{
			this.castEnemy = default(EnemyData);
			this.castSucceed = false;
			this.castEnemyProto = null;
		}
		if (objType == EObjectType.Ruin && objId == this.castRuin.id)
		{
			this.castRuin = default(RuinData);
			this.castSucceed = false;
		}
	}

	/// <summary>
	/// Drops the cached collider, entity, prebuild, vegetation and vein results without checking
	/// which object was removed.
	/// </summary>
	public void NotifyBatchObjectRemove()
	{
		if (!this.castSucceed)
		{
			return;
		}
		this.castCollider = default(ColliderData);
		this.castEntity = default(EntityData);
		this.castSucceed = false;
		this.castItemProto = null;
		this.castPrebuild = default(PrebuildData);
		this.castVege = default(VegeData);
		this.castVegeProto = null;
		this.castVein = default(VeinData);
		this.castVeinProto = null;
		this.castSucceed = false;
	}

	/// <summary>
	/// Positions at the origin hash to -1 and are ignored; a hash already in the list is not added
	/// twice.
	/// </summary>
	private void MarkActivePos(Vector3 pos)
	{
		int hash = PlanetPhysics.HashPhysBlock(pos);
		if (hash == -1)
		{
			return;
		}
		for (int i = 0; i < this.activeColHashCount; i++)
		{
			if (this.activeColHashes[i] == hash)
			{
				return;
			}
		}
		this.activeColHashes[this.activeColHashCount++] = hash;
	}

	private void MarkActivePos(IntVector3 ipos)
	{
		int hash = PlanetPhysics.IPosToHash(ipos);
		for (int i = 0; i < this.activeColHashCount; i++)
		{
			if (this.activeColHashes[i] == hash)
			{
				return;
			}
		}
		this.activeColHashes[this.activeColHashCount++] = hash;
	}

	public void GameTick()
	{
		// Every result is reset before any early return, so nothing from an earlier tick survives
		// while casting is off, another planet is local, a fullscreen GUI is open or the
		// application lacks focus.
		this.activeColHashCount = 0;
		this.castSucceed = false;
		this.castCollider = default(ColliderData);
		this.castEntity = default(EntityData);
		this.castPrebuild = default(PrebuildData);
		this.castCraft = default(CraftData);
		this.castVege = default(VegeData);
		this.castVein = default(VeinData);
		this.castEnemy = default(EnemyData);
		this.castRuin = default(RuinData);
		this.castItemProto = null;
		this.castVegeProto = null;
		this.castVeinProto = null;
		this.castEnemyProto = null;
		this.castObjectPos = Vector3.zero;
		this.castObjectRot = Quaternion.identity;
		this.castObjectSize = Vector3.zero;
		this.castAllCount = 0;
		Array.Clear(this.castAll, 0, this.castAll.Length);
		this.rch = default(RCHCPU);
		this.castHit = this.rch;
		this.castEnemyBaseId = 0;
		this.castEnemyFormId = 0;
		this.castEnemyPortId = 0;
		// True while a build command runs in a nonzero mode; entities with an inserter are then
		// excluded from box hits below.
		this.ignoreInserter = (GameMain.mainPlayer.controller.cmd.type == ECommand.Build && GameMain.mainPlayer.controller.cmd.mode > 0);
		if (!this.doCast)
		{
			return;
		}
		if (GameMain.localPlanet != this.planet)
		{
			return;
		}
		if (VFInput.inFullscreenGUI)
		{
			return;
		}
		if (!Application.isFocused)
		{
			return;
		}
		Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
		float castLength = 480f;
		// A ground hit shortens castLength to the ground distance, so objects behind the planet
		// surface are no longer tested.
		if (Phys.RayCastSphere(ray.origin, ray.direction, castLength, Vector3.zero, this.planet.realRadius, out this.rch))
		{
			castLength = this.rch.dist;
			Vector3 point = this.rch.point;
			Vector3 surfaceNormal = point.normalized;
			// Near the poles the normal is almost parallel to Vector3.up, so the cross product is
			// tiny and Unity's normalized can return zero; the sqrMagnitude check then falls back
			// to the world right and forward axes.
			Vector3 tangent = Vector3.Cross(surfaceNormal, Vector3.up).normalized;
			Vector3 bitangent;
			if (tangent.sqrMagnitude < 0.25f)
			{
				tangent = Vector3.right;
				bitangent = Vector3.forward;
			}
			else
			{
				bitangent = Vector3.Cross(tangent, surfaceNormal).normalized;
			}
			// Scaled to 7, the nine marked points form a 3 by 3 grid 7 units apart around the hit,
			// so colliders in neighbouring chunks are also tested.
			tangent *= 7f;
			bitangent *= 7f;
			this.MarkActivePos(point);
			this.MarkActivePos(point + tangent);
			this.MarkActivePos(point - tangent);
			this.MarkActivePos(point + bitangent);
			this.MarkActivePos(point - bitangent);
			this.MarkActivePos(point + tangent + bitangent);
			this.MarkActivePos(point - tangent + bitangent);
			this.MarkActivePos(point + tangent - bitangent);
			this.MarkActivePos(point - tangent - bitangent);
		}
		// Marks chunks along the ray in 16-unit steps up to castLength, which stays 480 when the
		// ground was missed.
		this.MarkSegment(ray, 0f, 16f, castLength);
		float closestDist = castLength;
		this.castAllCount = 0;
		Array.Clear(this.castAll, 0, RaycastLogic.kCastAllMax);
		if (this.activeColHashCount > 0)
		{
			for (int i = 0; i < this.activeColHashCount; i++)
			{
				int hash = this.activeColHashes[i];
				if (hash < 0 || hash >= this.colChunks.Length)
				{
					Debug.LogError("Hash 超出范围，hash = " + hash.ToString() + " colChunks.Length = " + this.colChunks.Length.ToString() + " activeColHashCount = " + this.activeColHashCount.ToString());
				}
				ColliderData[] colliderPool = this.colChunks[hash].colliderPool;
				int cursor = this.colChunks[hash].cursor;
				// Slot 0 is skipped, and an idType of 0 marks an empty slot.
				for (int j = 1; j < cursor; j++)
				{
					if (colliderPool[j].idType != 0)
					{
						EObjectType objType = colliderPool[j].objType;
						bool isVegeOrVein = objType == EObjectType.Vein || objType == EObjectType.Vegetable;
						if (!isVegeOrVein || !this.ignoreVegeAndVein)
						{
							bool isCraft = objType == EObjectType.Craft;
							bool isEnemy = objType == EObjectType.Enemy;
							bool isRuin = objType == EObjectType.Ruin;
							bool isForBuild = colliderPool[j].isForBuild;
							// Besides build colliders only craft, vegetation, vein, enemy and ruin
							// colliders are tested; vegetation and vein hit shapes grow by 0.3.
							if (isForBuild || isCraft || isVegeOrVein || isEnemy || isRuin)
							{
								float extraRadius = isVegeOrVein ? 0.3f : 0f;
								if (colliderPool[j].shape == EColliderShape.Sphere)
								{
									if (Phys.RayCastSphere(ray.origin, ray.direction, castLength, colliderPool[j].pos, colliderPool[j].radius + extraRadius, out this.rch))
									{
										int objId = colliderPool[j].objId;
										if (this.rch.dist < closestDist)
										{
											this.castCollider = colliderPool[j];
											closestDist = this.rch.dist;
											this.castHit = this.rch;
										}
										this.InsertRaycast(objType, objId, this.rch);
									}
								}
								else if (colliderPool[j].shape == EColliderShape.Capsule)
								{
									// The capsule runs from pos - ext to pos + ext.
									if (Phys.RayCastCapsule(ray.origin, ray.direction, castLength, colliderPool[j].pos - colliderPool[j].ext, colliderPool[j].pos + colliderPool[j].ext, colliderPool[j].radius + extraRadius, out this.rch))
									{
										int objId = colliderPool[j].objId;
										if (this.rch.dist < closestDist)
										{
											this.castCollider = colliderPool[j];
											closestDist = this.rch.dist;
											this.castHit = this.rch;
										}
										this.InsertRaycast(objType, objId, this.rch);
									}
								}
								else if (colliderPool[j].shape == EColliderShape.Box)
								{
									bool isBelt = false;
									Vector3 boxExtents = new Vector3(extraRadius + colliderPool[j].ext.x, extraRadius + colliderPool[j].ext.y, extraRadius + colliderPool[j].ext.z);
									// Flat entities with half height below 0.7 get wider boxes:
									// belts by 0.25 on x and 0.05 on z, inserters by 0.05 on x.
									if (objType == EObjectType.Entity && colliderPool[j].ext.y < 0.7f)
									{
										int beltId = this.factory.entityPool[colliderPool[j].objId].beltId;
										bool isInserter = this.factory.entityPool[colliderPool[j].objId].inserterId > 0;
										if (beltId > 0)
										{
											boxExtents += new Vector3(0.25f, 0f, 0.05f);
											isBelt = true;
										}
										if (isInserter)
										{
											boxExtents += new Vector3(0.05f, 0f, 0f);
										}
									}
									// Enemy colliders marked for build never count as box hits.
									if (Phys.RayCastOBB(ray.origin, ray.direction, castLength, boxExtents, colliderPool[j].pos, colliderPool[j].q, out this.rch) && (!isEnemy || !isForBuild))
									{
										int modelIndex = 0;
										Mesh mesh = null;
										int objId = colliderPool[j].objId;
										Vector3 objPos = Vector3.zero;
										Quaternion objRot = Quaternion.identity;
										if (objType == EObjectType.Entity)
										{
											modelIndex = this.factory.entityPool[objId].modelIndex;
											objPos = this.factory.entityPool[objId].pos;
											objRot = this.factory.entityPool[objId].rot;
										}
										else if (objType == EObjectType.Prebuild)
										{
											modelIndex = this.factory.prebuildPool[objId].modelIndex;
											objPos = this.factory.prebuildPool[objId].pos;
											objRot = this.factory.prebuildPool[objId].rot;
										}
										else if (objType == EObjectType.Craft)
										{
											modelIndex = this.factory.craftPool[objId].modelIndex;
											objPos = this.factory.craftPool[objId].pos;
											objRot = this.factory.craftPool[objId].rot;
										}
										else if (objType == EObjectType.Enemy)
										{
											modelIndex = this.factory.enemyPool[objId].modelIndex;
											objPos = this.factory.enemyPool[objId].pos;
											objRot = this.factory.enemyPool[objId].rot;
										}
										// Without a mesh for the model, the box hit is kept as it
										// is.
										if (modelIndex < RaycastLogic.MCLs.Length)
										{
											mesh = RaycastLogic.MCLs[modelIndex];
										}
										bool missedMesh = false;
										if (mesh != null)
										{
											RaycastHit hit;
											// Moves the ray origin and direction into the object's
											// local frame so the untransformed dummy can test the
											// model mesh; the mesh is detached again right after.
											Ray localRay = new Ray(Maths.QInvRotate(objRot, ray.origin - objPos), Quaternion.Inverse(objRot) * ray.direction);
											this.mclDummy.sharedMesh = mesh;
											if (!this.mclDummy.Raycast(localRay, out hit, castLength))
											{
												missedMesh = true;
											}
											this.mclDummy.sharedMesh = null;
										}
										// A box hit counts unless the mesh test missed, or it is
										// an inserter entity while ignoreInserter is set.
										if (!missedMesh && (!this.ignoreInserter || objType != EObjectType.Entity || this.factory.GetEntityData(objId).inserterId <= 0))
										{
											if (isBelt)
											{
												// Belt hits report the distance from the ray origin
												// to the belt centre minus 0.1, clamped at 0; e.g. a
												// centre 10.05 away gives 9.95.
												this.rch.dist = (ray.origin - colliderPool[j].pos).magnitude - 0.1f;
												if (this.rch.dist < 0f)
												{
													this.rch.dist = 0f;
												}
											}
											if (this.rch.dist < closestDist)
											{
												this.castCollider = colliderPool[j];
												closestDist = this.rch.dist;
												this.castHit = this.rch;
											}
											this.InsertRaycast(objType, objId, this.rch);
										}
									}
								}
							}
						}
					}
				}
			}
		}
		// Over GUI the collider result is dropped while castAll keeps its hits.
		if (VFInput.onGUI)
		{
			this.castCollider = default(ColliderData);
		}
		// A nearest hit closer than 0.01 clears both the list and the collider result.
		if (this.castAllCount > 0 && this.castAll[0].rch.dist < 0.01f)
		{
			this.castAllCount = 0;
			this.castCollider = default(ColliderData);
		}
		float originX = ray.origin.x;
		float originY = ray.origin.y;
		float originZ = ray.origin.z;
		float dirX = ray.direction.x;
		float dirY = ray.direction.y;
		float dirZ = ray.direction.z;
		float dx = 0f;
		float dy = 0f;
		float dz = 0f;
		float dxSqr = 0f;
		float dySqr = 0f;
		float dzSqr = 0f;
		// The enemy checks below compare squared distances against castLength squared.
		float rangeSqr = castLength * castLength;
		double cosLimit = 0.0;
		double dist = 0.0;
		long formationTick = (this.planet.seed + (long)GameMain.gameTick) % 151200L;
		EnemyData[] enemyPool = this.factory.enemyPool;
		DFGBaseComponent[] bases = this.factory.enemySystem.bases.buffer;
		int baseCursor = this.factory.enemySystem.bases.cursor;
		// Bases start at index 1 and an entry is live only when its id equals its index; a 40-unit
		// sphere around the base enemy gates the costlier formation checks.
		for (int k = 1; k < baseCursor; k++)
		{
			DFGBaseComponent baseComponent = bases[k];
			if (baseComponent != null && baseComponent.id == k)
			{
				ref EnemyData baseEnemy = ref enemyPool[(int)baseComponent.enemyId];
				if (Phys.RayCastSphere(ray.origin, ray.direction, castLength, baseEnemy.pos, 40f))
				{
					for (int l = 0; l < baseComponent.forms.Length; l++)
					{
						EnemyFormation formation = baseComponent.forms[l];
						if (formation.unitCount > 0)
						{
							bool found = false;
							int port = 1;
							// Only ports whose units entry is 1 are tested; each fills the scratch
							// testEnemy and asks Formation for its position at formationTick.
							for (; port <= (int)formation.portCount; port++)
							{
								if (formation.units[port] == 1)
								{
									this.testEnemy.protoId = (short)(l + 8128);
									this.testEnemy.modelIndex = (short)(l + 300);
									this.testEnemy.owner = (short)baseComponent.id;
									this.testEnemy.port = (short)port;
									this.testEnemy.Formation((int)formationTick, ref baseEnemy, this.planet.realRadius, ref this.testEnemy.pos, ref this.testEnemy.rot, ref this.testEnemy.vel);
									// Per-axis squared offsets exit early before the full squared
									// distance is compared.
									dx = (float)this.testEnemy.pos.x - originX;
									dxSqr = dx * dx;
									if (dxSqr < rangeSqr)
									{
										dy = (float)this.testEnemy.pos.y - originY;
										dySqr = dy * dy;
										if (dySqr < rangeSqr)
										{
											dz = (float)this.testEnemy.pos.z - originZ;
											dzSqr = dz * dz;
											if (dzSqr < rangeSqr)
											{
												if (!(dxSqr + dySqr + dzSqr >= rangeSqr))
												{
													float hitRadius = SkillSystem.RoughRadiusByModelIndex[(int)this.testEnemy.modelIndex] + 1f;
													dist = Math.Sqrt((double)(dxSqr + dySqr + dzSqr));
													// The test is a cone: the dot of the offset with the
													// unit ray direction, divided by dist, is the cosine
													// of the angle to the enemy and must exceed
													// cos(hitRadius / dist). Example: hitRadius 3 at
													// dist 30 gives cos(0.1), about 0.995, so roughly
													// 0.1 radians. Only targets nearer than closestDist
													// count, and a hit lowers closestDist.
													cosLimit = Math.Cos((double)hitRadius / dist);
													if ((dx * dirX + dy * dirY + dz * dirZ) / dist > cosLimit && dist < (double)closestDist)
													{
														closestDist = (float)dist;
														found = true;
														// Breaking here leaves port at the port that was
														// hit.
														break;
													}
												}
											}
										}
									}
								}
							}
							// A formation hit makes the base, formation and port ids the result
							// and clears castCollider and the enemy id, so castSucceed stays
							// false.
							if (found)
							{
								this.castEnemyBaseId = baseComponent.id;
								this.castEnemyFormId = l;
								this.castEnemyPortId = port;
								this.castEnemy.id = 0;
								this.castEnemy.protoId = 0;
								this.castCollider = default(ColliderData);
							}
						}
					}
				}
			}
		}
		EnemyUnitComponent[] units = this.factory.enemySystem.units.buffer;
		int unitCursor = this.factory.enemySystem.units.cursor;
		for (int n = 1; n < unitCursor; n++)
		{
			ref EnemyUnitComponent unit = ref units[n];
			// A unit counts only when its id equals its index and its enemy record carries the
			// same id.
			if (unit.id == n)
			{
				ref EnemyData enemy = ref enemyPool[unit.enemyId];
				if (enemy.id == unit.enemyId)
				{
					Vector3 enemyPos = enemy.pos;
					dx = enemyPos.x - originX;
					dxSqr = dx * dx;
					if (dxSqr < rangeSqr)
					{
						dy = enemyPos.y - originY;
						dySqr = dy * dy;
						if (dySqr < rangeSqr)
						{
							dz = enemyPos.z - originZ;
							dzSqr = dz * dz;
							if (dzSqr < rangeSqr)
							{
								if (!(dxSqr + dySqr + dzSqr >= rangeSqr))
								{
									// Units use a 0.5 margin on the rough radius where formation
									// members use 1.
									float hitRadius = SkillSystem.RoughRadiusByModelIndex[(int)enemy.modelIndex] + 0.5f;
									dist = Math.Sqrt((double)(dxSqr + dySqr + dzSqr));
									cosLimit = Math.Cos((double)hitRadius / dist);
									if ((dx * dirX + dy * dirY + dz * dirZ) / dist > cosLimit && dist < (double)closestDist)
									{
										closestDist = (float)dist;
										this.castEnemy = enemy;
										// A nearer enemy unit replaces any collider result, and is
										// still added to castAll with a hit built from its centre.
										this.castCollider = default(ColliderData);
										RCHCPU enemyHit = new RCHCPU
										{
											dist = (float)dist,
											point = enemyPos,
											normal = (enemyPos - ray.origin) / (float)dist
										};
										this.InsertRaycast(EObjectType.Enemy, enemy.id, enemyHit);
									}
								}
							}
						}
					}
				}
			}
		}
		// castSucceed is only set when a collider won; enemy wins return here with castEnemy or
		// the formation ids as the result.
		if (this.castCollider.idType == 0)
		{
			return;
		}
		this.castSucceed = true;
		int castObjId = this.castCollider.objId;
		EObjectType castObjType = this.castCollider.objType;
		if (castObjType == EObjectType.Entity)
		{
			this.castEntity = this.factory.GetEntityData(castObjId);
			this.castItemProto = LDB.items.Select((int)this.castEntity.protoId);
			this.castObjectPos = this.castEntity.pos;
			this.castObjectRot = this.castEntity.rot;
			// ext holds half-extents, so doubling gives the full size.
			this.castObjectSize = this.castCollider.ext * 2f;
			return;
		}
		if (castObjType == EObjectType.Prebuild)
		{
			this.castPrebuild = this.factory.GetPrebuildData(castObjId);
			this.castItemProto = LDB.items.Select((int)this.castPrebuild.protoId);
			this.castObjectPos = this.castPrebuild.pos;
			this.castObjectRot = this.castPrebuild.rot;
			this.castObjectSize = this.castCollider.ext * 2f;
			return;
		}
		if (castObjType == EObjectType.Craft)
		{
			this.castCraft = this.factory.GetCraftData(castObjId);
			int protoId = (int)this.castCraft.protoId;
			// Crafts get an item proto only with a positive protoId and an Item prototype.
			if (protoId > 0 && this.castCraft.prototype == EPrototype.Item)
			{
				this.castItemProto = LDB.items.Select(protoId);
			}
			this.castObjectPos = this.castCraft.pos;
			this.castObjectRot = this.castCraft.rot;
			this.castObjectSize = this.castCollider.ext * 2f;
			return;
		}
		if (castObjType != EObjectType.Vegetable)
		{
			if (castObjType == EObjectType.Vein)
			{
				this.castVein = this.factory.GetVeinData(castObjId);
				this.castVeinProto = LDB.veins.Select((int)this.castVein.type);
				this.castObjectPos = this.castVein.pos;
				// Rotates up onto the surface normal, with the planet centred at the origin; the
				// size is the vein circle diameter, or one without a proto.
				this.castObjectRot = Quaternion.FromToRotation(Vector3.up, this.castVein.pos.normalized);
				if (this.castVeinProto != null)
				{
					this.castObjectSize = new Vector3(this.castVeinProto.CircleRadius * 2f, this.castVeinProto.CircleRadius * 2f, this.castVeinProto.CircleRadius * 2f);
					return;
				}
				this.castObjectSize = Vector3.one;
				return;
			}
			else if (castObjType == EObjectType.Enemy)
			{
				this.castEnemy = this.factory.GetEnemyData(castObjId);
				this.castEnemyProto = LDB.enemies.Select((int)this.castEnemy.protoId);
				this.castObjectPos = this.castEnemy.pos;
				this.castObjectRot = this.castEnemy.rot;
				this.castObjectSize = this.castCollider.ext * 2f;
				return;
			}
			else
			{
				if (castObjType != EObjectType.Ruin)
				{
					return;
				}
				this.castRuin = this.factory.GetRuinData(castObjId);
				this.castObjectPos = this.castRuin.pos;
				this.castObjectRot = this.castRuin.rot;
				this.castObjectSize = this.castCollider.ext * 2f;
				return;
			}
		}
		else
		{
			this.castVege = this.factory.GetVegeData(castObjId);
			this.castVegeProto = LDB.veges.Select((int)this.castVege.protoId);
			// Vegetation of Detail type with no mining items is rejected, clearing the result, the
			// hit and castSucceed.
			if (this.castVegeProto.Type != EVegeType.Detail || this.castVegeProto.MiningItem.Length != 0)
			{
				this.castObjectPos = this.castVege.pos;
				this.castObjectRot = this.castVege.rot;
				if (this.castVegeProto != null)
				{
					this.castObjectSize = new Vector3(this.castVegeProto.CircleRadius * 2f, this.castVegeProto.CircleRadius * 2f, this.castVegeProto.CircleRadius * 2f);
					return;
				}
				this.castObjectSize = Vector3.one;
				return;
			}
			else
			{
				this.castSucceed = false;
				this.castVege = default(VegeData);
				this.castVegeProto = null;
				this.castCollider = default(ColliderData);
				this.castObjectPos = Vector3.zero;
				this.castObjectRot = Quaternion.identity;
				this.castObjectSize = Vector3.zero;
				this.rch = default(RCHCPU);
				return;
			}
		}
	}

	/// <summary>
	/// Samples the ray from start to end every segLen and marks each new block entered. When a step
	/// changes face or moves more than one cell in total across the two in-face axes, that step is
	/// resampled at a quarter length, so chunks skipped between samples are marked; steps of 16, 4,
	/// 1, 0.25 and 0.0625 can subdivide, 0.015625 cannot.
	/// </summary>
	private void MarkSegment(Ray ray, float start, float segLen, float end)
	{
		IntVector3 prevBlock = PlanetPhysics.PhysBlockIPos(ray.origin + ray.direction * start);
		this.MarkActivePos(prevBlock);
		// The 0.0001 margin stops a near-zero last step left by float accumulation.
		for (float segStart = start; segStart < end - 0.0001f; segStart += segLen)
		{
			float segEnd = segStart + segLen;
			if (segEnd > end)
			{
				segEnd = end;
			}
			IntVector3 nextBlock = PlanetPhysics.PhysBlockIPos(ray.origin + ray.direction * segEnd);
			if (nextBlock != prevBlock)
			{
				this.MarkActivePos(nextBlock);
				if (segLen > 0.05f)
				{
					int faceDiff = Mathf.Abs(nextBlock.x - prevBlock.x);
					int yDiff = Mathf.Abs(nextBlock.y - prevBlock.y);
					int zDiff = Mathf.Abs(nextBlock.z - prevBlock.z);
					if (faceDiff > 0 || yDiff + zDiff > 1)
					{
						this.MarkSegment(ray, segStart, segLen * 0.25f, segEnd);
					}
				}
			}
			prevBlock = nextBlock;
		}
	}

	/// <summary>
	/// When false, GameTick still resets results but casts nothing.
	/// </summary>
	public bool doCast = true;

	private PlanetFactory factory;

	private ColliderContainer[] colChunks;

	/// <summary>
	/// Shared MeshCollider whose sharedMesh is set only during a single mesh test.
	/// </summary>
	public MeshCollider mclDummy;

	/// <summary>
	/// Per-model meshes used to confirm box hits, indexed by modelIndex.
	/// </summary>
	public static Mesh[] MCLs;

	public static Mesh[] PCLs;

	/// <summary>
	/// Chunk hashes to test this tick; only the first activeColHashCount entries are valid.
	/// </summary>
	private int[] activeColHashes;

	private int activeColHashCount;

	public bool ignoreVegeAndVein;

	public bool ignoreInserter;

	public bool castSucceed;

	/// <summary>
	/// Nearest collider hit, or default when none won; idType 0 means empty.
	/// </summary>
	public ColliderData castCollider;

	public EntityData castEntity;

	public PrebuildData castPrebuild;

	public CraftData castCraft;

	public VegeData castVege;

	public VeinData castVein;

	public EnemyData castEnemy;

	public RuinData castRuin;

	public ItemProto castItemProto;

	public VegeProto castVegeProto;

	public VeinProto castVeinProto;

	public EnemyProto castEnemyProto;

	/// <summary>
	/// Hit record belonging to castCollider.
	/// </summary>
	public RCHCPU castHit;

	/// <summary>
	/// Scratch enemy reused for every formation port test.
	/// </summary>
	public EnemyData testEnemy;

	/// <summary>
	/// Set with castEnemyFormId and castEnemyPortId when a formation member is nearest; reset to 0
	/// each tick.
	/// </summary>
	public int castEnemyBaseId;

	public int castEnemyFormId;

	public int castEnemyPortId;

	private const int kCastAllMax = 128;

	/// <summary>
	/// Hits sorted by distance, one per object, with the first castAllCount entries valid.
	/// </summary>
	public RaycastData[] castAll;

	public int castAllCount;

	public Vector3 castObjectPos = Vector3.zero;

	public Quaternion castObjectRot = Quaternion.identity;

	public Vector3 castObjectSize = Vector3.zero;

	/// <summary>
	/// Scratch hit written by each Phys test.
	/// </summary>
	private RCHCPU rch;

	/// <summary>
	/// GameTick uses the literal 480 for this length.
	/// </summary>
	private const float kRaycastLength = 480f;
}
