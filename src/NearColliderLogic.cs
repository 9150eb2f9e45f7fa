/*
 * Tracks Unity colliders for one planet's collider data near the player, the build or plant
 * cursor, build previews or a queried area, and answers area queries over that same data. Every
 * search first hashes a grid of sample points around a center into the shared activeColHashes
 * buffer as distinct chunk hashes. It then scans each listed chunk's colliderPool from slot 1 up
 * to its cursor, skipping slots whose idType is 0. The Active and Update methods key each hit as
 * chunk hash shifted left 20 bits OR'd with the slot index, then mark the held ColliderObject live
 * or create one. GameTick clears every live flag, marking calls set them again, and Update then
 * hands every unmarked collider back to ColliderPool. The Get methods and HasAnyEntityInArea leave
 * colliderObjs alone; the Get methods fill caller arrays with de-duplicated object ids and return
 * the count.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class NearColliderLogic
{
	/// <summary>
	/// Set only by Init; Update compares it with GameMain.localPlanet to decide whether the
	/// player-area pass runs.
	/// </summary>
	public PlanetData planet { get; private set; }

	/// <summary>
	/// Must run before any other member. colChunks holds the same array object as
	/// planet.physics.colChunks, so chunk changes made through the planet's physics are seen here
	/// without a refresh.
	/// </summary>
	public void Init(PlanetData _planet)
	{
		this.planet = _planet;
		this.colChunks = this.planet.physics.colChunks;
		// Fixed capacity: MarkActivePos appends without growing this buffer, so one pass can
		// gather at most 600 distinct chunk hashes.
		this.activeColHashes = new int[600];
		this.activeColHashCount = 0;
		this.colliderObjs = new Dictionary<int, ColliderObject>();
	}

	/// <summary>
	/// Afterwards colliderObjs and activeColHashes are null, so Init has to run again before any
	/// other call that uses them.
	/// </summary>
	public void Free()
	{
		// The colliders held go back to the pool, which outlives the planet's physics.
		this.RefreshCollidersLive();
		this.DeleteDeadColliders();
		this.activeColHashes = null;
		this.activeColHashCount = 0;
		this.colliderObjs.Clear();
		this.colliderObjs = null;
	}

	/// <summary>
	/// Clears all flags and deletes before rebuilding, so every held ColliderObject is dropped and
	/// made again from the current pool entries. Unlike Update, the player pass here runs without
	/// the localPlanet check, and the cursor pass follows it.
	/// </summary>
	public void RefreshCollidersOnArrayChange()
	{
		this.RefreshCollidersLive();
		this.DeleteDeadColliders();
		this.UpdatePlayerPosNear();
		this.UpdateCursorNear();
	}

	/// <summary>
	/// ColliderObject must be a reference type, because its field is written through the dictionary
	/// value. Writing that field does not change the dictionary, so enumerating it here is allowed.
	/// </summary>
	private void RefreshCollidersLive()
	{
		foreach (KeyValuePair<int, ColliderObject> keyValuePair in this.colliderObjs)
		{
			keyValuePair.Value.live = false;
		}
	}

	/// <summary>
	/// Keys are gathered into _delList first because removing from a Dictionary while enumerating
	/// it throws InvalidOperationException. The list is cleared before and after use, so it never
	/// carries keys between calls.
	/// </summary>
	private void DeleteDeadColliders()
	{
		this._delList.Clear();
		foreach (KeyValuePair<int, ColliderObject> keyValuePair in this.colliderObjs)
		{
			if (!keyValuePair.Value.live)
			{
				this._delList.Add(keyValuePair.Key);
			}
		}
		foreach (int num in this._delList)
		{
			// The collider goes back to the pool before the entry is nulled and removed, so the
			// pool receives the object while the entry still refers to it.
			ColliderPool.PutCollider(this.colliderObjs[num].collider);
			this.colliderObjs[num].collider = null;
			this.colliderObjs.Remove(num);
		}
		this._delList.Clear();
	}

	/// <summary>
	/// Linear scan over every held object, using Unity's == on Collider. Returns 0 when no held
	/// object has that collider.
	/// </summary>
	public int FindColliderId(Collider cc)
	{
		foreach (KeyValuePair<int, ColliderObject> keyValuePair in this.colliderObjs)
		{
			if (keyValuePair.Value.collider == cc)
			{
				return keyValuePair.Value.id;
			}
		}
		return 0;
	}

	/// <summary>
	/// Appends the chunk hash of pos to activeColHashes unless it is already there, so repeated
	/// sample points cost one chunk scan. A hash of -1 is skipped. The hash is used directly as an
	/// index into colChunks by every caller.
	/// </summary>
	private void MarkActivePos(Vector3 pos)
	{
		int num = PlanetPhysics.HashPhysBlock(pos);
		if (num == -1)
		{
			return;
		}
		// Duplicate check is linear in the current count, which stays small because each pass
		// marks at most 17 points per center.
		for (int i = 0; i < this.activeColHashCount; i++)
		{
			if (this.activeColHashes[i] == num)
			{
				return;
			}
		}
		// Writes at the current count, then increments it, with no bounds check against the 600
		// slots.
		int[] array = this.activeColHashes;
		int num2 = this.activeColHashCount;
		this.activeColHashCount = num2 + 1;
		array[num2] = num;
	}

	/// <summary>
	/// First half of the tick cycle: every flag is cleared here, and any object not marked again
	/// before the next DeleteDeadColliders call is pooled.
	/// </summary>
	public void GameTick()
	{
		this.RefreshCollidersLive();
	}

	/// <summary>
	/// The player pass marks nearby colliders before the delete, so those survive. Objects marked
	/// by other callers since GameTick survive too, and all others are pooled.
	/// </summary>
	public void Update()
	{
		if (GameMain.localPlanet == this.planet)
		{
			this.UpdatePlayerPosNear();
		}
		this.DeleteDeadColliders();
	}

	/// <summary>
	/// Samples a 3×3 grid around the player, offset by 0 or ±12 units along its forward and right
	/// axes. It keeps colliders within reach 7 of the player, widened by each collider's radius and
	/// extents.
	/// </summary>
	private void UpdatePlayerPosNear()
	{
		Transform transform = GameMain.mainPlayer.transform;
		// num is the reach. The sample offset is reach plus 5, which gives 12 units.
		float num = 7f;
		Vector3 position = transform.position;
		Vector3 vector = transform.forward * (num + 5f);
		Vector3 vector2 = transform.right * (num + 5f);
		// Resets the shared buffer so chunks gathered by an earlier query are not rescanned.
		this.activeColHashCount = 0;
		this.MarkActivePos(position);
		this.MarkActivePos(position + vector2);
		this.MarkActivePos(position - vector2);
		this.MarkActivePos(position + vector);
		this.MarkActivePos(position - vector);
		this.MarkActivePos(position + vector2 + vector);
		this.MarkActivePos(position - vector2 + vector);
		this.MarkActivePos(position + vector2 - vector);
		this.MarkActivePos(position - vector2 - vector);
		float num2 = num;
		if (this.activeColHashCount <= 0)
		{
			return;
		}
		for (int i = 0; i < this.activeColHashCount; i++)
		{
			int num3 = this.activeColHashes[i];
			ColliderData[] colliderPool = this.colChunks[num3].colliderPool;
			// Slot 0 of every chunk is never visited; cursor is the exclusive upper bound.
			for (int j = 1; j < this.colChunks[num3].cursor; j++)
			{
				// Empty slots (idType 0) and build-only colliders are ignored by the player pass.
				if (colliderPool[j].idType != 0 && !colliderPool[j].isForBuild)
				{
					num2 = num + colliderPool[j].radius;
					// Keeps the collider when squared distance ≤ (7 + radius)² + |ext|². Example:
					// radius 1 and ext (1,1,1) give 64 + 3 = 67, so centers up to about 8.19 units
					// away qualify.
					if (!((colliderPool[j].pos - position).sqrMagnitude > num2 * num2 + colliderPool[j].ext.sqrMagnitude))
					{
						// Packs chunk and slot into one key with the slot in the low 20 bits.
						// Example: hash 5 and slot 3 give 5·1048576 + 3 = 5242883. Slots start at
						// 1, so no key built here is 0.
						int num4 = num3 << 20 | j;
						// An existing object is only flagged live. A new ColliderObject is created
						// from the pool entry only on the first hit, so each key holds one
						// collider.
						if (this.colliderObjs.ContainsKey(num4))
						{
							this.colliderObjs[num4].live = true;
						}
						else
						{
							this.colliderObjs[num4] = new ColliderObject(num4, colliderPool[j]);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Runs only while the build or plant action is active. It marks chunks around the command
	/// target and around each eligible build preview, then keeps colliders near either. Unlike the
	/// player pass, it never resets or deletes anything itself.
	/// </summary>
	public void UpdateCursorNear()
	{
		PlayerController controller = GameMain.mainPlayer.controller;
		PlayerAction_Build actionBuild = controller.actionBuild;
		PlayerAction_Plant actionPlant = controller.actionPlant;
		BuildTool activeTool = actionBuild.activeTool;
		List<BuildPreview> list = (activeTool == null) ? null : activeTool.buildPreviews;
		Vector3 position = GameMain.mainPlayer.position;
		if (actionBuild.active || actionPlant.active)
		{
			Vector3 vector = controller.cmd.target;
			float num = 10f;
			// Both axes lie perpendicular to the target, and vector2 is also perpendicular to the
			// player-to-target line. If those two vectors are parallel, the cross product is zero
			// and normalizes to zero, so all nine samples collapse onto the target.
			Vector3 vector2 = Vector3.Cross(vector, vector - position).normalized * (num + 5f);
			Vector3 vector3 = Vector3.Cross(vector2, vector).normalized * (num + 5f);
			// Samples are 15 units apart (10 + 5) in a 3×3 grid centered on the target.
			this.activeColHashCount = 0;
			this.MarkActivePos(vector);
			this.MarkActivePos(vector + vector2);
			this.MarkActivePos(vector - vector2);
			this.MarkActivePos(vector + vector3);
			this.MarkActivePos(vector - vector3);
			this.MarkActivePos(vector + vector2 + vector3);
			this.MarkActivePos(vector - vector2 + vector3);
			this.MarkActivePos(vector + vector2 - vector3);
			this.MarkActivePos(vector - vector2 - vector3);
			if (list != null)
			{
				foreach (BuildPreview buildPreview in list)
				{
					// Only previews with a nonzero area (≥ 0.01) and condition Ok add sample
					// points. Their spacing is selectSize's length plus 5.
					if (buildPreview.genNearColliderArea2 >= 0.01f)
					{
						if (buildPreview.condition == EBuildCondition.Ok)
						{
							vector = buildPreview.lpos;
							num = buildPreview.desc.selectSize.magnitude;
							vector2 = Vector3.Cross(vector, vector - position).normalized * (num + 5f);
							vector3 = Vector3.Cross(vector2, vector).normalized * (num + 5f);
							this.MarkActivePos(vector);
							this.MarkActivePos(vector + vector2);
							this.MarkActivePos(vector - vector2);
							this.MarkActivePos(vector + vector3);
							this.MarkActivePos(vector - vector3);
							this.MarkActivePos(vector + vector2 + vector3);
							this.MarkActivePos(vector - vector2 + vector3);
							this.MarkActivePos(vector + vector2 - vector3);
							this.MarkActivePos(vector - vector2 - vector3);
						}
					}
				}
			}
			// vector was overwritten by the preview loop, so the target is read again for the
			// distance tests below.
			vector = controller.cmd.target;
			for (int i = 0; i < this.activeColHashCount; i++)
			{
				int num2 = this.activeColHashes[i];
				ColliderData[] colliderPool = this.colChunks[num2].colliderPool;
				for (int j = 1; j < this.colChunks[num2].cursor; j++)
				{
					// Skips empty slots and plain physics colliders with no object type. A
					// collider that has an object type, or any usage other than Physics, passes.
					if (colliderPool[j].idType != 0 && (colliderPool[j].usage != EColliderUsage.Physics || colliderPool[j].objType != EObjectType.None))
					{
						bool flag = false;
						vector3 = colliderPool[j].pos - vector;
						// Near the target means squared distance < 200 + |ext|². With ext zero
						// that is under about 14.14 units.
						if (vector3.sqrMagnitude < 200f + colliderPool[j].ext.sqrMagnitude)
						{
							flag = true;
						}
						// Checks every preview with area ≥ 0.01 here, whatever its condition,
						// against its own squared area plus the collider's extents. Only chunks
						// already marked are scanned, though.
						if (!flag && list != null)
						{
							foreach (BuildPreview buildPreview2 in list)
							{
								if (buildPreview2.genNearColliderArea2 >= 0.01f)
								{
									vector3 = colliderPool[j].pos - buildPreview2.lpos;
									if (vector3.sqrMagnitude < buildPreview2.genNearColliderArea2 + colliderPool[j].ext.sqrMagnitude)
									{
										flag = true;
										break;
									}
								}
							}
						}
						if (flag)
						{
							int num3 = num2 << 20 | j;
							if (this.colliderObjs.ContainsKey(num3))
							{
								this.colliderObjs[num3].live = true;
							}
							else
							{
								this.colliderObjs[num3] = new ColliderObject(num3, colliderPool[j]);
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Does nothing unless the build action is active. For each previewed building that is Ok and
	/// not an inserter, it marks a 17-point pattern around the preview's midpoint. It then keeps
	/// every collider of the chosen kinds in those chunks, with no distance test.
	/// </summary>
	public void ActiveBuildPreviewsNear(BuildPreview[] _bpArray, int _bpCursor)
	{
		if (!GameMain.mainPlayer.controller.actionBuild.active)
		{
			return;
		}
		// A null array leaves both the buffer and the flags untouched. Every entry below _bpCursor
		// is read.
		if (_bpArray != null)
		{
			this.activeColHashCount = 0;
			for (int i = 0; i < _bpCursor; i++)
			{
				BuildPreview buildPreview = _bpArray[i];
				if (buildPreview.condition == EBuildCondition.Ok && !buildPreview.desc.isInserter)
				{
					// The midpoint of the two preview positions is the pattern center. Its
					// direction from the origin is used as the local up.
					Vector3 vector = (buildPreview.lpos + buildPreview.lpos2) * 0.5f;
					Vector3 normalized = vector.normalized;
					Vector3 vector2 = Vector3.Cross(normalized, Vector3.up).normalized;
					float num = 5f;
					if (buildPreview.desc.isVeinCollector)
					{
						num = 30f;
					}
					Vector3 vector3;
					// The normalized cross product is unit length unless the center lies on the up
					// axis, where normalized yields zero. Only that case falls back to fixed right
					// and forward axes.
					if (vector2.sqrMagnitude < 0.25f)
					{
						vector2 = Vector3.right;
						vector3 = Vector3.forward;
					}
					else
					{
						vector3 = Vector3.Cross(vector2, normalized).normalized;
					}
					// Uses the larger horizontal extent. With margin 5 (or 30 for vein
					// collectors), the step is half their sum. Example: ext.x 3, ext.z 2, margin 5
					// give a step of 4, so samples reach 8 units along each axis.
					float num2 = (buildPreview.desc.buildCollider.ext.x > buildPreview.desc.buildCollider.ext.z) ? buildPreview.desc.buildCollider.ext.x : buildPreview.desc.buildCollider.ext.z;
					vector2 *= (num2 + num) * 0.5f;
					vector3 *= (num2 + num) * 0.5f;
					// The pattern is the center, eight points one step out (axes and diagonals),
					// and eight points two steps out. That is 17 calls in all, and every area
					// method below reuses it.
					this.MarkActivePos(vector);
					this.MarkActivePos(vector + vector2);
					this.MarkActivePos(vector - vector2);
					this.MarkActivePos(vector + vector3);
					this.MarkActivePos(vector - vector3);
					this.MarkActivePos(vector + vector2 + vector3);
					this.MarkActivePos(vector - vector2 + vector3);
					this.MarkActivePos(vector + vector2 - vector3);
					this.MarkActivePos(vector - vector2 - vector3);
					this.MarkActivePos(vector + vector2 * 2f);
					this.MarkActivePos(vector - vector2 * 2f);
					this.MarkActivePos(vector + vector3 * 2f);
					this.MarkActivePos(vector - vector3 * 2f);
					this.MarkActivePos(vector + vector2 * 2f + vector3 * 2f);
					this.MarkActivePos(vector - vector2 * 2f + vector3 * 2f);
					this.MarkActivePos(vector + vector2 * 2f - vector3 * 2f);
					this.MarkActivePos(vector - vector2 * 2f - vector3 * 2f);
				}
			}
			if (this.activeColHashCount > 0)
			{
				for (int j = 0; j < this.activeColHashCount; j++)
				{
					int num3 = this.activeColHashes[j];
					ColliderData[] colliderPool = this.colChunks[num3].colliderPool;
					for (int k = 1; k < this.colChunks[num3].cursor; k++)
					{
						// Accepts build-only colliders without an object type, not-for-build vein
						// colliders, and any prebuild, enemy or ruin collider. Every match in the
						// marked chunks is kept whatever its distance.
						if (colliderPool[k].idType != 0 && ((colliderPool[k].isForBuild && colliderPool[k].objType == EObjectType.None) || (colliderPool[k].notForBuild && colliderPool[k].objType == EObjectType.Vein) || colliderPool[k].objType == EObjectType.Prebuild || colliderPool[k].objType == EObjectType.Enemy || colliderPool[k].objType == EObjectType.Ruin))
						{
							int num4 = num3 << 20 | k;
							if (this.colliderObjs.ContainsKey(num4))
							{
								this.colliderObjs[num4].live = true;
							}
							else
							{
								this.colliderObjs[num4] = new ColliderObject(num4, colliderPool[k]);
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Uses the 17-point pattern with step (areaRadius + 5) / 2; radius 10 gives a step of 7.5 and
	/// samples out to 15. It keeps colliders with no object type that are not flagged notForBuild
	/// and lie within areaRadius, widened by their extents.
	/// </summary>
	public void ActiveEntityBuildCollidersInArea(Vector3 center, float areaRadius)
	{
		Vector3 normalized = center.normalized;
		Vector3 vector = Vector3.Cross(normalized, Vector3.up).normalized;
		Vector3 vector2;
		if (vector.sqrMagnitude < 0.25f)
		{
			vector = Vector3.right;
			vector2 = Vector3.forward;
		}
		else
		{
			vector2 = Vector3.Cross(vector, normalized).normalized;
		}
		vector *= (areaRadius + 5f) * 0.5f;
		vector2 *= (areaRadius + 5f) * 0.5f;
		this.activeColHashCount = 0;
		this.MarkActivePos(center);
		this.MarkActivePos(center + vector);
		this.MarkActivePos(center - vector);
		this.MarkActivePos(center + vector2);
		this.MarkActivePos(center - vector2);
		this.MarkActivePos(center + vector + vector2);
		this.MarkActivePos(center - vector + vector2);
		this.MarkActivePos(center + vector - vector2);
		this.MarkActivePos(center - vector - vector2);
		this.MarkActivePos(center + vector * 2f);
		this.MarkActivePos(center - vector * 2f);
		this.MarkActivePos(center + vector2 * 2f);
		this.MarkActivePos(center - vector2 * 2f);
		this.MarkActivePos(center + vector * 2f + vector2 * 2f);
		this.MarkActivePos(center - vector * 2f + vector2 * 2f);
		this.MarkActivePos(center + vector * 2f - vector2 * 2f);
		this.MarkActivePos(center - vector * 2f - vector2 * 2f);
		if (this.activeColHashCount <= 0)
		{
			return;
		}
		for (int i = 0; i < this.activeColHashCount; i++)
		{
			int num = this.activeColHashes[i];
			ColliderData[] colliderPool = this.colChunks[num].colliderPool;
			for (int j = 1; j < this.colChunks[num].cursor; j++)
			{
				// Within range means squared distance ≤ areaRadius² + |ext|². Example: radius 4
				// and ext (1,2,2) give 16 + 9 = 25, so up to 5 units.
				if (colliderPool[j].idType != 0 && !colliderPool[j].notForBuild && colliderPool[j].objType == EObjectType.None && !((colliderPool[j].pos - center).sqrMagnitude > areaRadius * areaRadius + colliderPool[j].ext.sqrMagnitude))
				{
					int num2 = num << 20 | j;
					if (this.colliderObjs.ContainsKey(num2))
					{
						this.colliderObjs[num2].live = true;
					}
					else
					{
						this.colliderObjs[num2] = new ColliderObject(num2, colliderPool[j]);
					}
				}
			}
		}
	}

	/// <summary>
	/// Same sampling and distance rule as ActiveEntityBuildCollidersInArea, but only colliders
	/// whose object type is Enemy are kept.
	/// </summary>
	public void ActiveEnemyBuildingColliderInArea(Vector3 center, float areaRadius)
	{
		Vector3 normalized = center.normalized;
		Vector3 vector = Vector3.Cross(normalized, Vector3.up).normalized;
		Vector3 vector2;
		if (vector.sqrMagnitude < 0.25f)
		{
			vector = Vector3.right;
			vector2 = Vector3.forward;
		}
		else
		{
			vector2 = Vector3.Cross(vector, normalized).normalized;
		}
		vector *= (areaRadius + 5f) * 0.5f;
		vector2 *= (areaRadius + 5f) * 0.5f;
		this.activeColHashCount = 0;
		this.MarkActivePos(center);
		this.MarkActivePos(center + vector);
		this.MarkActivePos(center - vector);
		this.MarkActivePos(center + vector2);
		this.MarkActivePos(center - vector2);
		this.MarkActivePos(center + vector + vector2);
		this.MarkActivePos(center - vector + vector2);
		this.MarkActivePos(center + vector - vector2);
		this.MarkActivePos(center - vector - vector2);
		this.MarkActivePos(center + vector * 2f);
		this.MarkActivePos(center - vector * 2f);
		this.MarkActivePos(center + vector2 * 2f);
		this.MarkActivePos(center - vector2 * 2f);
		this.MarkActivePos(center + vector * 2f + vector2 * 2f);
		this.MarkActivePos(center - vector * 2f + vector2 * 2f);
		this.MarkActivePos(center + vector * 2f - vector2 * 2f);
		this.MarkActivePos(center - vector * 2f - vector2 * 2f);
		if (this.activeColHashCount <= 0)
		{
			return;
		}
		for (int i = 0; i < this.activeColHashCount; i++)
		{
			int num = this.activeColHashes[i];
			ColliderData[] colliderPool = this.colChunks[num].colliderPool;
			for (int j = 1; j < this.colChunks[num].cursor; j++)
			{
				if (colliderPool[j].idType != 0 && !colliderPool[j].notForBuild && colliderPool[j].objType == EObjectType.Enemy && !((colliderPool[j].pos - center).sqrMagnitude > areaRadius * areaRadius + colliderPool[j].ext.sqrMagnitude))
				{
					int num2 = num << 20 | j;
					if (this.colliderObjs.ContainsKey(num2))
					{
						this.colliderObjs[num2].live = true;
					}
					else
					{
						this.colliderObjs[num2] = new ColliderObject(num2, colliderPool[j]);
					}
				}
			}
		}
	}

	/// <summary>
	/// Same sampling and distance rule, keeping every non-empty collider not flagged notForBuild,
	/// whatever its object type.
	/// </summary>
	public void ActiveCollidersInArea(Vector3 center, float areaRadius)
	{
		Vector3 normalized = center.normalized;
		Vector3 vector = Vector3.Cross(normalized, Vector3.up).normalized;
		Vector3 vector2;
		if (vector.sqrMagnitude < 0.25f)
		{
			vector = Vector3.right;
			vector2 = Vector3.forward;
		}
		else
		{
			vector2 = Vector3.Cross(vector, normalized).normalized;
		}
		vector *= (areaRadius + 5f) * 0.5f;
		vector2 *= (areaRadius + 5f) * 0.5f;
		this.activeColHashCount = 0;
		this.MarkActivePos(center);
		this.MarkActivePos(center + vector);
		this.MarkActivePos(center - vector);
		this.MarkActivePos(center + vector2);
		this.MarkActivePos(center - vector2);
		this.MarkActivePos(center + vector + vector2);
		this.MarkActivePos(center - vector + vector2);
		this.MarkActivePos(center + vector - vector2);
		this.MarkActivePos(center - vector - vector2);
		this.MarkActivePos(center + vector * 2f);
		this.MarkActivePos(center - vector * 2f);
		this.MarkActivePos(center + vector2 * 2f);
		this.MarkActivePos(center - vector2 * 2f);
		this.MarkActivePos(center + vector * 2f + vector2 * 2f);
		this.MarkActivePos(center - vector * 2f + vector2 * 2f);
		this.MarkActivePos(center + vector * 2f - vector2 * 2f);
		this.MarkActivePos(center - vector * 2f - vector2 * 2f);
		if (this.activeColHashCount <= 0)
		{
			return;
		}
		for (int i = 0; i < this.activeColHashCount; i++)
		{
			int num = this.activeColHashes[i];
			ColliderData[] colliderPool = this.colChunks[num].colliderPool;
			for (int j = 1; j < this.colChunks[num].cursor; j++)
			{
				if (colliderPool[j].idType != 0 && !colliderPool[j].notForBuild && !((colliderPool[j].pos - center).sqrMagnitude > areaRadius * areaRadius + colliderPool[j].ext.sqrMagnitude))
				{
					int num2 = num << 20 | j;
					if (this.colliderObjs.ContainsKey(num2))
					{
						this.colliderObjs[num2].live = true;
					}
					else
					{
						this.colliderObjs[num2] = new ColliderObject(num2, colliderPool[j]);
					}
				}
			}
		}
	}

	/// <summary>
	/// Same sampling and test as ActiveEntityBuildCollidersInArea, but it stops at the first match.
	/// It changes no flags, yet it still overwrites the shared chunk-hash buffer.
	/// </summary>
	public bool HasAnyEntityInArea(Vector3 center, float areaRadius)
	{
		Vector3 normalized = center.normalized;
		Vector3 vector = Vector3.Cross(normalized, Vector3.up).normalized;
		Vector3 vector2;
		if (vector.sqrMagnitude < 0.25f)
		{
			vector = Vector3.right;
			vector2 = Vector3.forward;
		}
		else
		{
			vector2 = Vector3.Cross(vector, normalized).normalized;
		}
		vector *= (areaRadius + 5f) * 0.5f;
		vector2 *= (areaRadius + 5f) * 0.5f;
		this.activeColHashCount = 0;
		this.MarkActivePos(center);
		this.MarkActivePos(center + vector);
		this.MarkActivePos(center - vector);
		this.MarkActivePos(center + vector2);
		this.MarkActivePos(center - vector2);
		this.MarkActivePos(center + vector + vector2);
		this.MarkActivePos(center - vector + vector2);
		this.MarkActivePos(center + vector - vector2);
		this.MarkActivePos(center - vector - vector2);
		this.MarkActivePos(center + vector * 2f);
		this.MarkActivePos(center - vector * 2f);
		this.MarkActivePos(center + vector2 * 2f);
		this.MarkActivePos(center - vector2 * 2f);
		this.MarkActivePos(center + vector * 2f + vector2 * 2f);
		this.MarkActivePos(center - vector * 2f + vector2 * 2f);
		this.MarkActivePos(center + vector * 2f - vector2 * 2f);
		this.MarkActivePos(center - vector * 2f - vector2 * 2f);
		if (this.activeColHashCount > 0)
		{
			for (int i = 0; i < this.activeColHashCount; i++)
			{
				int num = this.activeColHashes[i];
				ColliderData[] colliderPool = this.colChunks[num].colliderPool;
				for (int j = 1; j < this.colChunks[num].cursor; j++)
				{
					if (colliderPool[j].idType != 0 && !colliderPool[j].notForBuild && colliderPool[j].objType == EObjectType.None && !((colliderPool[j].pos - center).sqrMagnitude > areaRadius * areaRadius + colliderPool[j].ext.sqrMagnitude))
					{
						return true;
					}
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Clears, then fills skillTargetsInArea with distinct (type, id) pairs for colliders in range
	/// that are not build-only and whose type bits pass mask. center is passed by ref but only
	/// read.
	/// </summary>
	public void GetSkillTargetsInArea(ref Vector3 center, float areaRadius, int mask = 65535)
	{
		this.skillTargetsInAreaCount = 0;
		Array.Clear(this.skillTargetsInArea, 0, this.skillTargetsInArea.Length);
		Vector3 normalized = center.normalized;
		Vector3 vector = Vector3.Cross(normalized, Vector3.up).normalized;
		Vector3 vector2;
		if (vector.sqrMagnitude < 0.25f)
		{
			vector = Vector3.right;
			vector2 = Vector3.forward;
		}
		else
		{
			vector2 = Vector3.Cross(vector, normalized).normalized;
		}
		vector *= (areaRadius + 5f) * 0.5f;
		vector2 *= (areaRadius + 5f) * 0.5f;
		this.activeColHashCount = 0;
		this.MarkActivePos(center);
		this.MarkActivePos(center + vector);
		this.MarkActivePos(center - vector);
		this.MarkActivePos(center + vector2);
		this.MarkActivePos(center - vector2);
		this.MarkActivePos(center + vector + vector2);
		this.MarkActivePos(center - vector + vector2);
		this.MarkActivePos(center + vector - vector2);
		this.MarkActivePos(center - vector - vector2);
		this.MarkActivePos(center + vector * 2f);
		this.MarkActivePos(center - vector * 2f);
		this.MarkActivePos(center + vector2 * 2f);
		this.MarkActivePos(center - vector2 * 2f);
		this.MarkActivePos(center + vector * 2f + vector2 * 2f);
		this.MarkActivePos(center - vector * 2f + vector2 * 2f);
		this.MarkActivePos(center + vector * 2f - vector2 * 2f);
		this.MarkActivePos(center - vector * 2f - vector2 * 2f);
		if (this.activeColHashCount <= 0)
		{
			return;
		}
		for (int i = 0; i < this.activeColHashCount; i++)
		{
			int num = this.activeColHashes[i];
			ColliderData[] colliderPool = this.colChunks[num].colliderPool;
			for (int j = 1; j < this.colChunks[num].cursor; j++)
			{
				// Bits 26–28 of idType give a value 0–7, and that bit must be set in mask.
				// Example: value 2 tests 1<<2 = 4. The default 65535 has bits 0–15 set, so every
				// value passes.
				if (colliderPool[j].idType != 0 && (1 << (int)(colliderPool[j].idType >> 26 & 7) & mask) != 0 && !colliderPool[j].isForBuild && !((colliderPool[j].pos - center).sqrMagnitude > areaRadius * areaRadius + colliderPool[j].ext.sqrMagnitude))
				{
					bool flag = false;
					for (int k = 0; k < this.skillTargetsInAreaCount; k++)
					{
						// De-duplicates on both id and type, so two colliders of one object yield
						// one target.
						if (this.skillTargetsInArea[k].id == colliderPool[j].objId && (int)this.skillTargetsInArea[k].type == (int)colliderPool[j].objType)
						{
							flag = true;
							break;
						}
					}
					if (!flag)
					{
						this.skillTargetsInArea[this.skillTargetsInAreaCount].type = (ETargetType)colliderPool[j].objType;
						this.skillTargetsInArea[this.skillTargetsInAreaCount].id = colliderPool[j].objId;
						this.skillTargetsInAreaCount++;
						// Returns as soon as the 128th distinct target is stored, so later matches
						// are dropped.
						if (this.skillTargetsInAreaCount == this.skillTargetsInArea.Length)
						{
							return;
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Resets the results the same way GetSkillTargetsInArea does before a search.
	/// </summary>
	public void ClearSkillTargetsInArea()
	{
		this.skillTargetsInAreaCount = 0;
		Array.Clear(this.skillTargetsInArea, 0, this.skillTargetsInArea.Length);
	}

	/// <summary>
	/// Fills entityIds with distinct object ids of in-range colliders that have no object type and
	/// are not notForBuild, and returns how many. A null array returns 0 and searches nothing.
	/// Slots from the count up stay 0.
	/// </summary>
	public int GetEntitiesInAreaNonAlloc(Vector3 center, float areaRadius, ref int[] entityIds)
	{
		if (entityIds == null)
		{
			return 0;
		}
		int num = 0;
		Array.Clear(entityIds, 0, entityIds.Length);
		Vector3 normalized = center.normalized;
		Vector3 vector = Vector3.Cross(normalized, Vector3.up).normalized;
		Vector3 vector2;
		if (vector.sqrMagnitude < 0.25f)
		{
			vector = Vector3.right;
			vector2 = Vector3.forward;
		}
		else
		{
			vector2 = Vector3.Cross(vector, normalized).normalized;
		}
		vector *= (areaRadius + 5f) * 0.5f;
		vector2 *= (areaRadius + 5f) * 0.5f;
		this.activeColHashCount = 0;
		this.MarkActivePos(center);
		this.MarkActivePos(center + vector);
		this.MarkActivePos(center - vector);
		this.MarkActivePos(center + vector2);
		this.MarkActivePos(center - vector2);
		this.MarkActivePos(center + vector + vector2);
		this.MarkActivePos(center - vector + vector2);
		this.MarkActivePos(center + vector - vector2);
		this.MarkActivePos(center - vector - vector2);
		this.MarkActivePos(center + vector * 2f);
		this.MarkActivePos(center - vector * 2f);
		this.MarkActivePos(center + vector2 * 2f);
		this.MarkActivePos(center - vector2 * 2f);
		this.MarkActivePos(center + vector * 2f + vector2 * 2f);
		this.MarkActivePos(center - vector * 2f + vector2 * 2f);
		this.MarkActivePos(center + vector * 2f - vector2 * 2f);
		this.MarkActivePos(center - vector * 2f - vector2 * 2f);
		if (this.activeColHashCount > 0)
		{
			for (int i = 0; i < this.activeColHashCount; i++)
			{
				int num2 = this.activeColHashes[i];
				ColliderData[] colliderPool = this.colChunks[num2].colliderPool;
				for (int j = 1; j < this.colChunks[num2].cursor; j++)
				{
					if (colliderPool[j].idType != 0 && !colliderPool[j].notForBuild && colliderPool[j].objType == EObjectType.None && !((colliderPool[j].pos - center).sqrMagnitude > areaRadius * areaRadius + colliderPool[j].ext.sqrMagnitude))
					{
						bool flag = false;
						// Linear duplicate check, so cost grows with the square of the number of
						// ids found.
						for (int k = 0; k < num; k++)
						{
							if (entityIds[k] == colliderPool[j].objId)
							{
								flag = true;
								break;
							}
						}
						if (!flag)
						{
							int[] array = entityIds;
							int num3 = num;
							num = num3 + 1;
							array[num3] = colliderPool[j].objId;
							// Grows as soon as only one free slot remains, so the next write
							// always fits. Example: length 8 reaches count 7 and becomes 16 with
							// the seven ids copied. Because entityIds is ref, the caller then
							// holds the new array.
							if (num >= entityIds.Length - 1)
							{
								this.ExpandArrayCapacity(ref entityIds);
							}
						}
					}
				}
			}
		}
		return num;
	}

	/// <summary>
	/// Same as GetEntitiesInAreaNonAlloc except that the range test is tightened by 2.2 squared
	/// units.
	/// </summary>
	public int GetEntitiesInAreaWhenReformNonAlloc(Vector3 center, float areaRadius, ref int[] entityIds)
	{
		if (entityIds == null)
		{
			return 0;
		}
		int num = 0;
		Array.Clear(entityIds, 0, entityIds.Length);
		Vector3 normalized = center.normalized;
		Vector3 vector = Vector3.Cross(normalized, Vector3.up).normalized;
		Vector3 vector2;
		if (vector.sqrMagnitude < 0.25f)
		{
			vector = Vector3.right;
			vector2 = Vector3.forward;
		}
		else
		{
			vector2 = Vector3.Cross(vector, normalized).normalized;
		}
		vector *= (areaRadius + 5f) * 0.5f;
		vector2 *= (areaRadius + 5f) * 0.5f;
		this.activeColHashCount = 0;
		this.MarkActivePos(center);
		this.MarkActivePos(center + vector);
		this.MarkActivePos(center - vector);
		this.MarkActivePos(center + vector2);
		this.MarkActivePos(center - vector2);
		this.MarkActivePos(center + vector + vector2);
		this.MarkActivePos(center - vector + vector2);
		this.MarkActivePos(center + vector - vector2);
		this.MarkActivePos(center - vector - vector2);
		this.MarkActivePos(center + vector * 2f);
		this.MarkActivePos(center - vector * 2f);
		this.MarkActivePos(center + vector2 * 2f);
		this.MarkActivePos(center - vector2 * 2f);
		this.MarkActivePos(center + vector * 2f + vector2 * 2f);
		this.MarkActivePos(center - vector * 2f + vector2 * 2f);
		this.MarkActivePos(center + vector * 2f - vector2 * 2f);
		this.MarkActivePos(center - vector * 2f - vector2 * 2f);
		if (this.activeColHashCount > 0)
		{
			for (int i = 0; i < this.activeColHashCount; i++)
			{
				int num2 = this.activeColHashes[i];
				ColliderData[] colliderPool = this.colChunks[num2].colliderPool;
				for (int j = 1; j < this.colChunks[num2].cursor; j++)
				{
					// Example: radius 3 and ext zero allow squared distance up to 9 − 2.2 = 6.8,
					// about 2.61 units instead of 3.
					if (colliderPool[j].idType != 0 && !colliderPool[j].notForBuild && colliderPool[j].objType == EObjectType.None && !((colliderPool[j].pos - center).sqrMagnitude > areaRadius * areaRadius + colliderPool[j].ext.sqrMagnitude - 2.2f))
					{
						bool flag = false;
						for (int k = 0; k < num; k++)
						{
							if (entityIds[k] == colliderPool[j].objId)
							{
								flag = true;
								break;
							}
						}
						if (!flag)
						{
							int[] array = entityIds;
							int num3 = num;
							num = num3 + 1;
							array[num3] = colliderPool[j].objId;
							if (num >= entityIds.Length - 1)
							{
								this.ExpandArrayCapacity(ref entityIds);
							}
						}
					}
				}
			}
		}
		return num;
	}

	/// <summary>
	/// Step is (areaRadius + 3) / 2. It keeps distinct ids of vegetable colliders that are not
	/// build-only and lie in range. This array is neither grown nor checked, so its length has to
	/// cover every distinct id found.
	/// </summary>
	public int GetVegetablesInAreaNonAlloc(Vector3 center, float areaRadius, int[] vegeIds)
	{
		if (vegeIds == null)
		{
			return 0;
		}
		int num = 0;
		Array.Clear(vegeIds, 0, vegeIds.Length);
		Vector3 normalized = center.normalized;
		Vector3 vector = Vector3.Cross(normalized, Vector3.up).normalized;
		Vector3 vector2;
		if (vector.sqrMagnitude < 0.25f)
		{
			vector = Vector3.right;
			vector2 = Vector3.forward;
		}
		else
		{
			vector2 = Vector3.Cross(vector, normalized).normalized;
		}
		vector *= (areaRadius + 3f) * 0.5f;
		vector2 *= (areaRadius + 3f) * 0.5f;
		this.activeColHashCount = 0;
		this.MarkActivePos(center);
		this.MarkActivePos(center + vector);
		this.MarkActivePos(center - vector);
		this.MarkActivePos(center + vector2);
		this.MarkActivePos(center - vector2);
		this.MarkActivePos(center + vector + vector2);
		this.MarkActivePos(center - vector + vector2);
		this.MarkActivePos(center + vector - vector2);
		this.MarkActivePos(center - vector - vector2);
		this.MarkActivePos(center + vector * 2f);
		this.MarkActivePos(center - vector * 2f);
		this.MarkActivePos(center + vector2 * 2f);
		this.MarkActivePos(center - vector2 * 2f);
		this.MarkActivePos(center + vector * 2f + vector2 * 2f);
		this.MarkActivePos(center - vector * 2f + vector2 * 2f);
		this.MarkActivePos(center + vector * 2f - vector2 * 2f);
		this.MarkActivePos(center - vector * 2f - vector2 * 2f);
		if (this.activeColHashCount > 0)
		{
			for (int i = 0; i < this.activeColHashCount; i++)
			{
				int num2 = this.activeColHashes[i];
				ColliderData[] colliderPool = this.colChunks[num2].colliderPool;
				for (int j = 1; j < this.colChunks[num2].cursor; j++)
				{
					if (colliderPool[j].idType != 0 && !colliderPool[j].isForBuild && colliderPool[j].objType == EObjectType.Vegetable && !((colliderPool[j].pos - center).sqrMagnitude > areaRadius * areaRadius + colliderPool[j].ext.sqrMagnitude))
					{
						bool flag = false;
						for (int k = 0; k < num; k++)
						{
							if (vegeIds[k] == colliderPool[j].objId)
							{
								flag = true;
								break;
							}
						}
						if (!flag)
						{
							vegeIds[num++] = colliderPool[j].objId;
						}
					}
				}
			}
		}
		return num;
	}

	/// <summary>
	/// Like GetVegetablesInAreaNonAlloc, but sphere colliders use their radius instead of the
	/// extents, and filling stops before the last slot.
	/// </summary>
	public int GetVegetablesInAreaWhenPlantNonAlloc(Vector3 center, float areaRadius, int[] vegeIds)
	{
		if (vegeIds == null)
		{
			return 0;
		}
		int num = 0;
		Array.Clear(vegeIds, 0, vegeIds.Length);
		Vector3 normalized = center.normalized;
		Vector3 vector = Vector3.Cross(normalized, Vector3.up).normalized;
		Vector3 vector2;
		if (vector.sqrMagnitude < 0.25f)
		{
			vector = Vector3.right;
			vector2 = Vector3.forward;
		}
		else
		{
			vector2 = Vector3.Cross(vector, normalized).normalized;
		}
		vector *= (areaRadius + 3f) * 0.5f;
		vector2 *= (areaRadius + 3f) * 0.5f;
		this.activeColHashCount = 0;
		this.MarkActivePos(center);
		this.MarkActivePos(center + vector);
		this.MarkActivePos(center - vector);
		this.MarkActivePos(center + vector2);
		this.MarkActivePos(center - vector2);
		this.MarkActivePos(center + vector + vector2);
		this.MarkActivePos(center - vector + vector2);
		this.MarkActivePos(center + vector - vector2);
		this.MarkActivePos(center - vector - vector2);
		this.MarkActivePos(center + vector * 2f);
		this.MarkActivePos(center - vector * 2f);
		this.MarkActivePos(center + vector2 * 2f);
		this.MarkActivePos(center - vector2 * 2f);
		this.MarkActivePos(center + vector * 2f + vector2 * 2f);
		this.MarkActivePos(center - vector * 2f + vector2 * 2f);
		this.MarkActivePos(center + vector * 2f - vector2 * 2f);
		this.MarkActivePos(center - vector * 2f - vector2 * 2f);
		if (this.activeColHashCount > 0)
		{
			for (int i = 0; i < this.activeColHashCount; i++)
			{
				int num2 = this.activeColHashes[i];
				ColliderData[] colliderPool = this.colChunks[num2].colliderPool;
				for (int j = 1; j < this.colChunks[num2].cursor; j++)
				{
					if (colliderPool[j].idType != 0 && !colliderPool[j].isForBuild && colliderPool[j].objType == EObjectType.Vegetable)
					{
						float num3 = colliderPool[j].radius;
						// Example: radius 2 and a sphere of radius 1 allow squared distance up to
						// 4 + 1 = 5. Non-sphere shapes use |ext|² instead.
						if (!((colliderPool[j].pos - center).sqrMagnitude > ((colliderPool[j].shape == EColliderShape.Sphere) ? (areaRadius * areaRadius + num3 * num3) : (areaRadius * areaRadius + colliderPool[j].ext.sqrMagnitude))))
						{
							bool flag = false;
							for (int k = 0; k < num; k++)
							{
								if (vegeIds[k] == colliderPool[j].objId)
								{
									flag = true;
									break;
								}
							}
							if (!flag)
							{
								vegeIds[num++] = colliderPool[j].objId;
								// Returns once the count reaches length − 1, so a 64-slot array
								// gets at most 63 ids and its last slot stays 0.
								if (num >= vegeIds.Length - 1)
								{
									return num;
								}
							}
						}
					}
				}
			}
		}
		return num;
	}

	/// <summary>
	/// Same as GetVegetablesInAreaNonAlloc but for vein colliders. The array is again neither grown
	/// nor checked.
	/// </summary>
	public int GetVeinsInAreaNonAlloc(Vector3 center, float areaRadius, int[] veinIds)
	{
		if (veinIds == null)
		{
			return 0;
		}
		int num = 0;
		Array.Clear(veinIds, 0, veinIds.Length);
		Vector3 normalized = center.normalized;
		Vector3 vector = Vector3.Cross(normalized, Vector3.up).normalized;
		Vector3 vector2;
		if (vector.sqrMagnitude < 0.25f)
		{
			vector = Vector3.right;
			vector2 = Vector3.forward;
		}
		else
		{
			vector2 = Vector3.Cross(vector, normalized).normalized;
		}
		vector *= (areaRadius + 3f) * 0.5f;
		vector2 *= (areaRadius + 3f) * 0.5f;
		this.activeColHashCount = 0;
		this.MarkActivePos(center);
		this.MarkActivePos(center + vector);
		this.MarkActivePos(center - vector);
		this.MarkActivePos(center + vector2);
		this.MarkActivePos(center - vector2);
		this.MarkActivePos(center + vector + vector2);
		this.MarkActivePos(center - vector + vector2);
		this.MarkActivePos(center + vector - vector2);
		this.MarkActivePos(center - vector - vector2);
		this.MarkActivePos(center + vector * 2f);
		this.MarkActivePos(center - vector * 2f);
		this.MarkActivePos(center + vector2 * 2f);
		this.MarkActivePos(center - vector2 * 2f);
		this.MarkActivePos(center + vector * 2f + vector2 * 2f);
		this.MarkActivePos(center - vector * 2f + vector2 * 2f);
		this.MarkActivePos(center + vector * 2f - vector2 * 2f);
		this.MarkActivePos(center - vector * 2f - vector2 * 2f);
		if (this.activeColHashCount > 0)
		{
			for (int i = 0; i < this.activeColHashCount; i++)
			{
				int num2 = this.activeColHashes[i];
				ColliderData[] colliderPool = this.colChunks[num2].colliderPool;
				for (int j = 1; j < this.colChunks[num2].cursor; j++)
				{
					if (colliderPool[j].idType != 0 && !colliderPool[j].isForBuild && colliderPool[j].objType == EObjectType.Vein && !((colliderPool[j].pos - center).sqrMagnitude > areaRadius * areaRadius + colliderPool[j].ext.sqrMagnitude))
					{
						bool flag = false;
						for (int k = 0; k < num; k++)
						{
							if (veinIds[k] == colliderPool[j].objId)
							{
								flag = true;
								break;
							}
						}
						if (!flag)
						{
							veinIds[num++] = colliderPool[j].objId;
						}
					}
				}
			}
		}
		return num;
	}

	/// <summary>
	/// Like GetVeinsInAreaNonAlloc, but each vein's position is moved along its direction from the
	/// origin onto the sphere of radius planet.realRadius before the distance test. Its height
	/// above or below that sphere therefore does not count.
	/// </summary>
	public int GetVeinsInOceanInAreaNonAlloc(Vector3 center, float areaRadius, int[] veinIds)
	{
		if (veinIds == null)
		{
			return 0;
		}
		int num = 0;
		Array.Clear(veinIds, 0, veinIds.Length);
		Vector3 normalized = center.normalized;
		Vector3 vector = Vector3.Cross(normalized, Vector3.up).normalized;
		Vector3 vector2;
		if (vector.sqrMagnitude < 0.25f)
		{
			vector = Vector3.right;
			vector2 = Vector3.forward;
		}
		else
		{
			vector2 = Vector3.Cross(vector, normalized).normalized;
		}
		vector *= (areaRadius + 3f) * 0.5f;
		vector2 *= (areaRadius + 3f) * 0.5f;
		this.activeColHashCount = 0;
		this.MarkActivePos(center);
		this.MarkActivePos(center + vector);
		this.MarkActivePos(center - vector);
		this.MarkActivePos(center + vector2);
		this.MarkActivePos(center - vector2);
		this.MarkActivePos(center + vector + vector2);
		this.MarkActivePos(center - vector + vector2);
		this.MarkActivePos(center + vector - vector2);
		this.MarkActivePos(center - vector - vector2);
		this.MarkActivePos(center + vector * 2f);
		this.MarkActivePos(center - vector * 2f);
		this.MarkActivePos(center + vector2 * 2f);
		this.MarkActivePos(center - vector2 * 2f);
		this.MarkActivePos(center + vector * 2f + vector2 * 2f);
		this.MarkActivePos(center - vector * 2f + vector2 * 2f);
		this.MarkActivePos(center + vector * 2f - vector2 * 2f);
		this.MarkActivePos(center - vector * 2f - vector2 * 2f);
		if (this.activeColHashCount > 0)
		{
			for (int i = 0; i < this.activeColHashCount; i++)
			{
				int num2 = this.activeColHashes[i];
				ColliderData[] colliderPool = this.colChunks[num2].colliderPool;
				for (int j = 1; j < this.colChunks[num2].cursor; j++)
				{
					// Example: realRadius 200 moves a vein at (0,196,0) to (0,200,0) before it is
					// compared with center.
					if (colliderPool[j].idType != 0 && !colliderPool[j].isForBuild && colliderPool[j].objType == EObjectType.Vein && !((colliderPool[j].pos.normalized * this.planet.realRadius - center).sqrMagnitude > areaRadius * areaRadius + colliderPool[j].ext.sqrMagnitude))
					{
						bool flag = false;
						for (int k = 0; k < num; k++)
						{
							if (veinIds[k] == colliderPool[j].objId)
							{
								flag = true;
								break;
							}
						}
						if (!flag)
						{
							veinIds[num++] = colliderPool[j].objId;
						}
					}
				}
			}
		}
		return num;
	}

	/// <summary>
	/// Step (areaRadius + 5) / 2. It keeps distinct ids of prebuild colliders not flagged
	/// notForBuild, using the same squared-distance rule as the entity search.
	/// </summary>
	public int GetPrebuildsInAreaNonAlloc(Vector3 center, float areaRadius, int[] prebuildIds)
	{
		if (prebuildIds == null)
		{
			return 0;
		}
		int num = 0;
		Array.Clear(prebuildIds, 0, prebuildIds.Length);
		Vector3 normalized = center.normalized;
		Vector3 vector = Vector3.Cross(normalized, Vector3.up).normalized;
		Vector3 vector2;
		if (vector.sqrMagnitude < 0.25f)
		{
			vector = Vector3.right;
			vector2 = Vector3.forward;
		}
		else
		{
			vector2 = Vector3.Cross(vector, normalized).normalized;
		}
		vector *= (areaRadius + 5f) * 0.5f;
		vector2 *= (areaRadius + 5f) * 0.5f;
		this.activeColHashCount = 0;
		this.MarkActivePos(center);
		this.MarkActivePos(center + vector);
		this.MarkActivePos(center - vector);
		this.MarkActivePos(center + vector2);
		this.MarkActivePos(center - vector2);
		this.MarkActivePos(center + vector + vector2);
		this.MarkActivePos(center - vector + vector2);
		this.MarkActivePos(center + vector - vector2);
		this.MarkActivePos(center - vector - vector2);
		this.MarkActivePos(center + vector * 2f);
		this.MarkActivePos(center - vector * 2f);
		this.MarkActivePos(center + vector2 * 2f);
		this.MarkActivePos(center - vector2 * 2f);
		this.MarkActivePos(center + vector * 2f + vector2 * 2f);
		this.MarkActivePos(center - vector * 2f + vector2 * 2f);
		this.MarkActivePos(center + vector * 2f - vector2 * 2f);
		this.MarkActivePos(center - vector * 2f - vector2 * 2f);
		if (this.activeColHashCount > 0)
		{
			for (int i = 0; i < this.activeColHashCount; i++)
			{
				int num2 = this.activeColHashes[i];
				ColliderData[] colliderPool = this.colChunks[num2].colliderPool;
				for (int j = 1; j < this.colChunks[num2].cursor; j++)
				{
					if (colliderPool[j].idType != 0 && !colliderPool[j].notForBuild && colliderPool[j].objType == EObjectType.Prebuild && !((colliderPool[j].pos - center).sqrMagnitude > areaRadius * areaRadius + colliderPool[j].ext.sqrMagnitude))
					{
						bool flag = false;
						for (int k = 0; k < num; k++)
						{
							if (prebuildIds[k] == colliderPool[j].objId)
							{
								flag = true;
								break;
							}
						}
						if (!flag)
						{
							prebuildIds[num++] = colliderPool[j].objId;
						}
					}
				}
			}
		}
		return num;
	}

	/// <summary>
	/// Collects entities (no object type) and prebuilds in one array, without growing it. When
	/// ignoreAltitude is set, each collider is projected to the radius of center before the
	/// distance test.
	/// </summary>
	public int GetBuildingsInAreaNonAlloc(Vector3 center, float areaRadius, int[] buildingIds, bool ignoreAltitude)
	{
		if (buildingIds == null)
		{
			return 0;
		}
		int num = 0;
		Array.Clear(buildingIds, 0, buildingIds.Length);
		Vector3 normalized = center.normalized;
		Vector3 vector = Vector3.Cross(normalized, Vector3.up).normalized;
		Vector3 vector2;
		if (vector.sqrMagnitude < 0.25f)
		{
			vector = Vector3.right;
			vector2 = Vector3.forward;
		}
		else
		{
			vector2 = Vector3.Cross(vector, normalized).normalized;
		}
		vector *= (areaRadius + 5f) * 0.5f;
		vector2 *= (areaRadius + 5f) * 0.5f;
		this.activeColHashCount = 0;
		this.MarkActivePos(center);
		this.MarkActivePos(center + vector);
		this.MarkActivePos(center - vector);
		this.MarkActivePos(center + vector2);
		this.MarkActivePos(center - vector2);
		this.MarkActivePos(center + vector + vector2);
		this.MarkActivePos(center - vector + vector2);
		this.MarkActivePos(center + vector - vector2);
		this.MarkActivePos(center - vector - vector2);
		this.MarkActivePos(center + vector * 2f);
		this.MarkActivePos(center - vector * 2f);
		this.MarkActivePos(center + vector2 * 2f);
		this.MarkActivePos(center - vector2 * 2f);
		this.MarkActivePos(center + vector * 2f + vector2 * 2f);
		this.MarkActivePos(center - vector * 2f + vector2 * 2f);
		this.MarkActivePos(center + vector * 2f - vector2 * 2f);
		this.MarkActivePos(center - vector * 2f - vector2 * 2f);
		if (this.activeColHashCount > 0)
		{
			for (int i = 0; i < this.activeColHashCount; i++)
			{
				int num2 = this.activeColHashes[i];
				ColliderData[] colliderPool = this.colChunks[num2].colliderPool;
				for (int j = 1; j < this.colChunks[num2].cursor; j++)
				{
					if (colliderPool[j].idType != 0 && !colliderPool[j].notForBuild && (colliderPool[j].objType == EObjectType.None || colliderPool[j].objType == EObjectType.Prebuild))
					{
						if (ignoreAltitude)
						{
							// Example: center length 201 moves a collider at (0,210,0) to
							// (0,201,0), so only the direction from the origin matters.
							if ((colliderPool[j].pos.normalized * center.magnitude - center).sqrMagnitude > areaRadius * areaRadius + colliderPool[j].ext.sqrMagnitude)
							{
								continue;
							}
						}
						else if ((colliderPool[j].pos - center).sqrMagnitude > areaRadius * areaRadius + colliderPool[j].ext.sqrMagnitude)
						{
							continue;
						}
						int num3 = colliderPool[j].objId;
						if (colliderPool[j].objType == EObjectType.Prebuild)
						{
							// Prebuild ids are stored negated, so entity 7 and prebuild 7 appear
							// as 7 and −7. Duplicates are checked on the signed value.
							num3 = -num3;
						}
						bool flag = false;
						for (int k = 0; k < num; k++)
						{
							if (buildingIds[k] == num3)
							{
								flag = true;
								break;
							}
						}
						if (!flag)
						{
							buildingIds[num++] = num3;
						}
					}
				}
			}
		}
		return num;
	}

	/// <summary>
	/// Keeps distinct ids of ruin colliders. There is no notForBuild or isForBuild filter, and the
	/// range test uses radius² instead of the extents.
	/// </summary>
	public int GetRuinsInAreaNonAlloc(Vector3 center, float areaRadius, int[] ruinIds)
	{
		if (ruinIds == null)
		{
			return 0;
		}
		int num = 0;
		Array.Clear(ruinIds, 0, ruinIds.Length);
		Vector3 normalized = center.normalized;
		Vector3 vector = Vector3.Cross(normalized, Vector3.up).normalized;
		Vector3 vector2;
		if (vector.sqrMagnitude < 0.25f)
		{
			vector = Vector3.right;
			vector2 = Vector3.forward;
		}
		else
		{
			vector2 = Vector3.Cross(vector, normalized).normalized;
		}
		vector *= (areaRadius + 5f) * 0.5f;
		vector2 *= (areaRadius + 5f) * 0.5f;
		this.activeColHashCount = 0;
		this.MarkActivePos(center);
		this.MarkActivePos(center + vector);
		this.MarkActivePos(center - vector);
		this.MarkActivePos(center + vector2);
		this.MarkActivePos(center - vector2);
		this.MarkActivePos(center + vector + vector2);
		this.MarkActivePos(center - vector + vector2);
		this.MarkActivePos(center + vector - vector2);
		this.MarkActivePos(center - vector - vector2);
		this.MarkActivePos(center + vector * 2f);
		this.MarkActivePos(center - vector * 2f);
		this.MarkActivePos(center + vector2 * 2f);
		this.MarkActivePos(center - vector2 * 2f);
		this.MarkActivePos(center + vector * 2f + vector2 * 2f);
		this.MarkActivePos(center - vector * 2f + vector2 * 2f);
		this.MarkActivePos(center + vector * 2f - vector2 * 2f);
		this.MarkActivePos(center - vector * 2f - vector2 * 2f);
		if (this.activeColHashCount > 0)
		{
			for (int i = 0; i < this.activeColHashCount; i++)
			{
				int num2 = this.activeColHashes[i];
				ColliderData[] colliderPool = this.colChunks[num2].colliderPool;
				for (int j = 1; j < this.colChunks[num2].cursor; j++)
				{
					if (colliderPool[j].idType != 0 && colliderPool[j].objType == EObjectType.Ruin)
					{
						float num3 = colliderPool[j].radius;
						if (!((colliderPool[j].pos - center).sqrMagnitude > areaRadius * areaRadius + num3 * num3))
						{
							bool flag = false;
							for (int k = 0; k < num; k++)
							{
								if (ruinIds[k] == colliderPool[j].objId)
								{
									flag = true;
									break;
								}
							}
							if (!flag)
							{
								ruinIds[num++] = colliderPool[j].objId;
							}
						}
					}
				}
			}
		}
		return num;
	}

	/// <summary>
	/// Replaces _arr with an array of twice its length and copies the old contents to the front. A
	/// null array becomes a fresh 2048-slot array, and a zero-length one stays empty.
	/// </summary>
	public void ExpandArrayCapacity(ref int[] _arr)
	{
		int num = (_arr == null) ? 1024 : _arr.Length;
		int num2 = num * 2;
		int[] sourceArray = _arr;
		_arr = new int[num2];
		if (sourceArray != null)
		{
			// The condition always picks the old length, which is never larger than the new one,
			// so every old element is copied.
			Array.Copy(sourceArray, _arr, (num2 > num) ? num : num2);
		}
	}

	/// <summary>
	/// The planet's chunk array, indexed by the hashes that MarkActivePos collects.
	/// </summary>
	private ColliderContainer[] colChunks;

	/// <summary>
	/// Scratch list of distinct chunk hashes, rebuilt by each search. Any later search overwrites
	/// the chunks found by an earlier one.
	/// </summary>
	private int[] activeColHashes;

	/// <summary>
	/// Number of valid entries at the front of activeColHashes.
	/// </summary>
	private int activeColHashCount;

	/// <summary>
	/// Held colliders keyed by (chunk hash &lt;&lt; 20) | slot index. An entry stays only while its
	/// live flag is set again between GameTick and the next deletion pass.
	/// </summary>
	private Dictionary<int, ColliderObject> colliderObjs;

	/// <summary>
	/// Reused key list for DeleteDeadColliders, so no list is allocated per call.
	/// </summary>
	private List<int> _delList = new List<int>(100);

	/// <summary>
	/// Result buffer for GetSkillTargetsInArea; its 128 length caps how many targets one search
	/// returns.
	/// </summary>
	public SkillTargetLocal[] skillTargetsInArea = new SkillTargetLocal[128];

	/// <summary>
	/// Count of valid entries in skillTargetsInArea, reset by each search and by
	/// ClearSkillTargetsInArea.
	/// </summary>
	public int skillTargetsInAreaCount;
}
