/*
 * Keeps a fixed-size pool of physics wreckage fragments for one factory, spawned as children of a
 * single group object. Slots in the fragments array are handed out from a stack of freed indices
 * first, then by advancing cursor; when the pool is full, only large prototypes may evict less
 * important fragments to make room. FixedUpdate ticks every live fragment and frees the slot of
 * any that reports it is finished, pushing the index back onto the recycle stack. Init must run
 * before any other call, and Free releases every spawned object and the arrays.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;

public class WreckageContainer
{
	/// <summary>
	/// Read only in Init, to take the planet radius that is passed to each fragment's Kickstart.
	/// </summary>
	public FactoryModel factoryModel;

	/// <summary>
	/// Parent of every instantiated fragment, so destroying it in Free also removes any fragment
	/// objects still attached.
	/// </summary>
	public GameObject wreckageGroup;

	public Transform wreckageGroupTrans;

	public WreckageFragmentRuntime[] fragments;

	/// <summary>
	/// One past the highest slot ever handed out; live fragments sit in slots 1 to cursor - 1, and
	/// slot 0 is never used.
	/// </summary>
	public int cursor;

	/// <summary>
	/// Cached from the planet in Init so each spawn doesn't have to reach through factoryModel.
	/// </summary>
	private float planetRadius;

	/// <summary>
	/// Base for per-fragment seeds; each AddFragments call moves it forward by 256 and each spawned
	/// fragment takes the next value.
	/// </summary>
	private int seed;

	/// <summary>
	/// Always equals the length of both fragments and recycleIds; with maxFragment at 500, Init
	/// makes it 501, because slot 0 is reserved.
	/// </summary>
	public int capacity;

	/// <summary>
	/// Stack of freed slot indices, filled by RemoveFragment; recycleCursor is the number of
	/// entries on it, and a popped 0 is treated as corruption because slot 0 is reserved.
	/// </summary>
	public int[] recycleIds;

	public int recycleCursor;

	public static int maxFragment = 500;

	public void Init(FactoryModel _factoryModel)
	{
		this.factoryModel = _factoryModel;
		this.wreckageGroup = new GameObject("Wreckages (Ground)");
		this.wreckageGroupTrans = this.wreckageGroup.transform;
		CommonUtils.SetIdentity(this.wreckageGroupTrans);
		this.capacity = WreckageContainer.maxFragment + 1;
		this.fragments = new WreckageFragmentRuntime[this.capacity];
		this.recycleIds = new int[this.capacity];
		// Starts at 1 so that 0 can mean "no slot" everywhere else in the class.
		this.cursor = 1;
		this.recycleCursor = 0;
		this.planetRadius = this.factoryModel.planet.realRadius;
		this.seed = 0;
	}

	public void Free()
	{
		// Goes over every array entry, not just up to cursor, so nothing survives if the array was
		// resized.
		for (int i = 0; i < this.fragments.Length; i++)
		{
			if (this.fragments[i] != null && this.fragments[i].trans != null)
			{
				UnityEngine.Object.Destroy(this.fragments[i].trans.gameObject);
			}
			this.fragments[i] = null;
		}
		this.fragments = null;
		this.cursor = 0;
		this.recycleCursor = 0;
		this.recycleIds = null;
		this.capacity = 0;
		UnityEngine.Object.Destroy(this.wreckageGroup);
		this.wreckageGroup = null;
		this.planetRadius = 0f;
		this.seed = 0;
		this.factoryModel = null;
	}

	public void FixedUpdate()
	{
		// Returns early after Free, when the array has been set to null.
		if (this.fragments == null)
		{
			return;
		}
		for (int i = 1; i < this.cursor; i++)
		{
			// A false return from the fragment's own FixedUpdate means it has finished, so its
			// object is destroyed and its index is returned to the recycle stack.
			if (this.fragments[i] != null && !this.fragments[i].FixedUpdate())
			{
				this.RemoveFragment(i);
			}
		}
	}

	public void AddFragments(WreckageFragment[] protoFragments, ref Vector3 wpos, ref Quaternion wrot, ref Vector3 wvel)
	{
		// Adds 256 on every call so that calls spawning fewer than 256 fragments don't reuse each
		// other's seeds; the value wraps to 0 once it reaches 16777216.
		this.seed += 256;
		if (this.seed >= 16777216)
		{
			this.seed = 0;
		}
		int protoCount = protoFragments.Length;
		for (int i = 0; i < protoCount; i++)
		{
			WreckageFragment proto = protoFragments[i];
			int slot = 0;
			// Reuses a freed slot first, taking the most recently freed index.
			if (this.recycleCursor > 0)
			{
				int[] ids = this.recycleIds;
				WreckageContainer container = this;
				int top = container.recycleCursor - 1;
				container.recycleCursor = top;
				slot = ids[top];
				if (slot == 0)
				{
					throw new Exception("Wreckage Fragment 池子数据错误!");
				}
			}
			else if (this.cursor + 1 >= this.capacity)
			{
				// Only prototypes with relativeSize of at least 0.9 may evict; smaller ones leave
				// slot at 0 and are silently skipped.
				if (proto.relativeSize >= 0.9f)
				{
					float minImportance = float.MaxValue;
					int minIndex = 0;
					// Limits the low-importance sweep to one removal per prototype in this call;
					// for example, with 3 prototypes at most 3 fragments below importance 1 are
					// removed before the scan stops.
					int toRemove = protoCount;
					for (int j = 1; j < this.cursor; j++)
					{
						if (this.fragments[j] != null)
						{
							if (this.fragments[j].currentImportance < 1f)
							{
								this.RemoveFragment(j);
								toRemove--;
								if (toRemove != 0)
								{
									continue;
								}
								break;
							}
							// Only fragments at importance 1 or higher reach this point, so
							// minIndex tracks the least important of those the scan passed.
							if (this.fragments[j].currentImportance < minImportance)
							{
								minImportance = this.fragments[j].currentImportance;
								minIndex = j;
							}
						}
					}
					// The least important remaining fragment is removed as well, even when the
					// sweep above already freed slots.
					if (minIndex > 0)
					{
						this.RemoveFragment(minIndex);
					}
					// Takes one of the slots just freed; if the scan found nothing to remove, slot
					// stays 0 and this prototype is dropped.
					if (this.recycleCursor > 0)
					{
						int[] ids = this.recycleIds;
						WreckageContainer container = this;
						int top = container.recycleCursor - 1;
						container.recycleCursor = top;
						slot = ids[top];
						if (slot == 0)
						{
							throw new Exception("Wreckage Fragment 池子数据错误!");
						}
					}
				}
			}
			else
			{
				slot = this.cursor++;
			}
			if (slot > 0)
			{
				// The prototype's stored local offset and rotation are applied relative to the
				// spawn pose.
				Vector3 pos = wpos + wrot * proto.localPosition;
				Quaternion rot = wrot * proto.localRotation;
				WreckageFragment instance = UnityEngine.Object.Instantiate(proto, pos, rot, this.wreckageGroupTrans);
				WreckageContainer container = this;
				int fragmentSeed = container.seed + 1;
				container.seed = fragmentSeed;
				// The fragment gets the spawn pose itself rather than its own offset pose,
				// together with its unique seed and the planet radius.
				WreckageFragmentRuntime runtime = instance.Kickstart(ref wpos, ref wrot, fragmentSeed, 50f, this.planetRadius);
				// Fragments in slots above 80 don't cast shadows, so at most 80 slots carry shadow
				// cost.
				if (slot > 80)
				{
					runtime.mr.shadowCastingMode = ShadowCastingMode.Off;
				}
				// Adds a share of the source's velocity, scaled by the prototype's
				// velocityInherit, to whatever velocity Kickstart set.
				runtime.rigid.velocity = runtime.rigid.velocity + wvel * instance.velocityInherit;
				this.fragments[slot] = runtime;
			}
		}
	}

	/// <summary>
	/// Same slot handling as the overload that takes a velocity, but fragments keep only the
	/// velocity Kickstart gives them.
	/// </summary>
	public void AddFragments(WreckageFragment[] protoFragments, ref Vector3 wpos, ref Quaternion wrot)
	{
		this.seed += 256;
		if (this.seed >= 16777216)
		{
			this.seed = 0;
		}
		int protoCount = protoFragments.Length;
		for (int i = 0; i < protoCount; i++)
		{
			WreckageFragment proto = protoFragments[i];
			int slot = 0;
			if (this.recycleCursor > 0)
			{
				int[] ids = this.recycleIds;
				WreckageContainer container = this;
				int top = container.recycleCursor - 1;
				container.recycleCursor = top;
				slot = ids[top];
				if (slot == 0)
				{
					throw new Exception("Wreckage Fragment 池子数据错误!");
				}
			}
			else if (this.cursor + 1 >= this.capacity)
			{
				if (proto.relativeSize >= 0.9f)
				{
					float minImportance = float.MaxValue;
					int minIndex = 0;
					int toRemove = protoCount;
					for (int j = 1; j < this.cursor; j++)
					{
						if (this.fragments[j] != null)
						{
							if (this.fragments[j].currentImportance < 1f)
							{
								this.RemoveFragment(j);
								toRemove--;
								if (toRemove != 0)
								{
									continue;
								}
								break;
							}
							if (this.fragments[j].currentImportance < minImportance)
							{
								minImportance = this.fragments[j].currentImportance;
								minIndex = j;
							}
						}
					}
					if (minIndex > 0)
					{
						this.RemoveFragment(minIndex);
					}
					if (this.recycleCursor > 0)
					{
						int[] ids = this.recycleIds;
						WreckageContainer container = this;
						int top = container.recycleCursor - 1;
						container.recycleCursor = top;
						slot = ids[top];
						if (slot == 0)
						{
							throw new Exception("Wreckage Fragment 池子数据错误!");
						}
					}
				}
			}
			else
			{
				slot = this.cursor++;
				if (slot == this.capacity)
				{
					this.SetFragmentCapacity(this.capacity * 2);
				}
			}
			if (slot > 0)
			{
				Vector3 pos = wpos + wrot * proto.localPosition;
				Quaternion rot = wrot * proto.localRotation;
				WreckageFragment instance = UnityEngine.Object.Instantiate(proto, pos, rot, this.wreckageGroupTrans);
				WreckageContainer container = this;
				int fragmentSeed = container.seed + 1;
				container.seed = fragmentSeed;
				WreckageFragmentRuntime runtime = instance.Kickstart(ref wpos, ref wrot, fragmentSeed, 50f, this.planetRadius);
				if (slot > 80)
				{
					runtime.mr.shadowCastingMode = ShadowCastingMode.Off;
				}
				this.fragments[slot] = runtime;
			}
		}
	}

	/// <summary>
	/// Combines source velocity inheritance with an impact push: the fragment's velocity becomes a
	/// mass-weighted average of its own velocity and the impact velocity.
	/// </summary>
	public void AddFragments(WreckageFragment[] protoFragments, ref Vector3 wpos, ref Quaternion wrot, ref Vector3 wvel, ref ImpactData impact)
	{
		this.seed += 256;
		if (this.seed >= 16777216)
		{
			this.seed = 0;
		}
		int protoCount = protoFragments.Length;
		for (int i = 0; i < protoCount; i++)
		{
			WreckageFragment proto = protoFragments[i];
			int slot = 0;
			if (this.recycleCursor > 0)
			{
				int[] ids = this.recycleIds;
				WreckageContainer container = this;
				int top = container.recycleCursor - 1;
				container.recycleCursor = top;
				slot = ids[top];
				if (slot == 0)
				{
					throw new Exception("Wreckage Fragment 池子数据错误!");
				}
			}
			else if (this.cursor + 1 >= this.capacity)
			{
				if (proto.relativeSize >= 0.9f)
				{
					float minImportance = float.MaxValue;
					int minIndex = 0;
					int toRemove = protoCount;
					for (int j = 1; j < this.cursor; j++)
					{
						if (this.fragments[j] != null)
						{
							if (this.fragments[j].currentImportance < 1f)
							{
								this.RemoveFragment(j);
								toRemove--;
								if (toRemove != 0)
								{
									continue;
								}
								break;
							}
							if (this.fragments[j].currentImportance < minImportance)
							{
								minImportance = this.fragments[j].currentImportance;
								minIndex = j;
							}
						}
					}
					if (minIndex > 0)
					{
						this.RemoveFragment(minIndex);
					}
					if (this.recycleCursor > 0)
					{
						int[] ids = this.recycleIds;
						WreckageContainer container = this;
						int top = container.recycleCursor - 1;
						container.recycleCursor = top;
						slot = ids[top];
						if (slot == 0)
						{
							throw new Exception("Wreckage Fragment 池子数据错误!");
						}
					}
				}
			}
			else
			{
				slot = this.cursor++;
				if (slot == this.capacity)
				{
					this.SetFragmentCapacity(this.capacity * 2);
				}
			}
			if (slot > 0)
			{
				Vector3 pos = wpos + wrot * proto.localPosition;
				Quaternion rot = wrot * proto.localRotation;
				WreckageFragment instance = UnityEngine.Object.Instantiate(proto, pos, rot, this.wreckageGroupTrans);
				WreckageContainer container = this;
				int fragmentSeed = container.seed + 1;
				container.seed = fragmentSeed;
				WreckageFragmentRuntime runtime = instance.Kickstart(ref wpos, ref wrot, fragmentSeed, 50f, this.planetRadius);
				if (slot > 80)
				{
					runtime.mr.shadowCastingMode = ShadowCastingMode.Off;
				}
				Vector3 velocity = runtime.rigid.velocity;
				velocity.x += wvel.x * instance.velocityInherit;
				velocity.y += wvel.y * instance.velocityInherit;
				velocity.z += wvel.z * instance.velocityInherit;
				// An impact with zero or negative mass leaves the inherited velocity unchanged.
				if (impact.mass > 0f)
				{
					Vector3 dir = pos - impact.point;
					// The small addition keeps dist above zero when the fragment spawns exactly at
					// the impact point.
					float dist = dir.magnitude + 0.0001f;
					float focus = 1f;
					if (dist > 1f)
					{
						dir.x /= dist;
						dir.y /= dist;
						dir.z /= dist;
						// Within 1 unit of the impact point focus stays at 1; farther out, the
						// cosine between the outward direction and the impact direction is raised
						// to the eighth power, so fragments off the impact axis get much less
						// push.
						focus = Vector3.Dot(dir, impact.velocity.normalized);
						focus *= focus;
						focus *= focus;
						focus *= focus;
						// Lerp clamps its factor, so full directional falloff applies from dist
						// 1.5 onward; for example, a dot of 0.9 gives 0.9^8 ≈ 0.430, and at dist
						// 1.25 focus = 1 + (0.430 - 1) * 0.5 ≈ 0.715.
						focus = Mathf.Lerp(1f, focus, (dist - 1f) * 2f);
					}
					// The added 1 keeps a zero inertiaMass from letting the impact fully replace
					// the fragment's velocity.
					float selfMass = instance.inertiaMass + 1f;
					float impactMass = impact.mass * focus;
					// Example: selfMass 2, impact mass 10 with focus 0.5, impact velocity 8 and
					// fragment velocity 0 give (0 * 2 + 8 * 5) / 7 ≈ 5.71.
					float totalMass = selfMass + impactMass;
					velocity.x *= selfMass;
					velocity.y *= selfMass;
					velocity.z *= selfMass;
					velocity.x += impact.velocity.x * impactMass;
					velocity.y += impact.velocity.y * impactMass;
					velocity.z += impact.velocity.z * impactMass;
					velocity.x /= totalMass;
					velocity.y /= totalMass;
					velocity.z /= totalMass;
				}
				runtime.rigid.velocity = velocity;
				this.fragments[slot] = runtime;
			}
		}
	}

	/// <summary>
	/// Impact-only variant: no source velocity is inherited, the falloff uses dist - 1 directly
	/// (full at dist 2), and selfMass adds 0.5 instead of 1, so the impact has more effect.
	/// </summary>
	public void AddFragments(WreckageFragment[] protoFragments, ref Vector3 wpos, ref Quaternion wrot, ref ImpactData impact)
	{
		this.seed += 256;
		if (this.seed >= 16777216)
		{
			this.seed = 0;
		}
		int protoCount = protoFragments.Length;
		for (int i = 0; i < protoCount; i++)
		{
			WreckageFragment proto = protoFragments[i];
			int slot = 0;
			if (this.recycleCursor > 0)
			{
				int[] ids = this.recycleIds;
				WreckageContainer container = this;
				int top = container.recycleCursor - 1;
				container.recycleCursor = top;
				slot = ids[top];
				if (slot == 0)
				{
					throw new Exception("Wreckage Fragment 池子数据错误!");
				}
			}
			else if (this.cursor + 1 >= this.capacity)
			{
				if (proto.relativeSize >= 0.9f)
				{
					float minImportance = float.MaxValue;
					int minIndex = 0;
					int toRemove = protoCount;
					for (int j = 1; j < this.cursor; j++)
					{
						if (this.fragments[j] != null)
						{
							if (this.fragments[j].currentImportance < 1f)
							{
								this.RemoveFragment(j);
								toRemove--;
								if (toRemove != 0)
								{
									continue;
								}
								break;
							}
							if (this.fragments[j].currentImportance < minImportance)
							{
								minImportance = this.fragments[j].currentImportance;
								minIndex = j;
							}
						}
					}
					if (minIndex > 0)
					{
						this.RemoveFragment(minIndex);
					}
					if (this.recycleCursor > 0)
					{
						int[] ids = this.recycleIds;
						WreckageContainer container = this;
						int top = container.recycleCursor - 1;
						container.recycleCursor = top;
						slot = ids[top];
						if (slot == 0)
						{
							throw new Exception("Wreckage Fragment 池子数据错误!");
						}
					}
				}
			}
			else
			{
				slot = this.cursor++;
			}
			if (slot > 0)
			{
				Vector3 pos = wpos + wrot * proto.localPosition;
				Quaternion rot = wrot * proto.localRotation;
				WreckageFragment instance = UnityEngine.Object.Instantiate(proto, pos, rot, this.wreckageGroupTrans);
				WreckageContainer container = this;
				int fragmentSeed = container.seed + 1;
				container.seed = fragmentSeed;
				WreckageFragmentRuntime runtime = instance.Kickstart(ref wpos, ref wrot, fragmentSeed, 50f, this.planetRadius);
				if (slot > 80)
				{
					runtime.mr.shadowCastingMode = ShadowCastingMode.Off;
				}
				if (impact.mass > 0f)
				{
					Vector3 velocity = runtime.rigid.velocity;
					Vector3 dir = pos - impact.point;
					float dist = dir.magnitude + 0.0001f;
					float focus = 1f;
					if (dist > 1f)
					{
						dir.x /= dist;
						dir.y /= dist;
						dir.z /= dist;
						focus = Vector3.Dot(dir, impact.velocity.normalized);
						focus *= focus;
						focus *= focus;
						focus *= focus;
						// Unlike the overload with a source velocity, the ramp here runs over one
						// full unit, so focus reaches its directional value only at dist 2.
						focus = Mathf.Lerp(1f, focus, dist - 1f);
					}
					float selfMass = instance.inertiaMass + 0.5f;
					float impactMass = impact.mass * focus;
					float totalMass = selfMass + impactMass;
					velocity.x *= selfMass;
					velocity.y *= selfMass;
					velocity.z *= selfMass;
					velocity.x += impact.velocity.x * impactMass;
					velocity.y += impact.velocity.y * impactMass;
					velocity.z += impact.velocity.z * impactMass;
					velocity.x /= totalMass;
					velocity.y /= totalMass;
					velocity.z /= totalMass;
					runtime.rigid.velocity = velocity;
				}
				this.fragments[slot] = runtime;
			}
		}
	}

	/// <summary>
	/// Extends the impact-only spawn with per-type placement: data is read differently for each
	/// transformType, and the prototype's integer part selects which pieces are kept or moved.
	/// </summary>
	public void AddFragments(WreckageFragment[] protoFragments, ref Vector3 wpos, ref Quaternion wrot, Vector3 data, ref ImpactData impact, WreckageHandler.ETransformType transformType)
	{
		this.seed += 256;
		if (this.seed >= 16777216)
		{
			this.seed = 0;
		}
		int protoCount = protoFragments.Length;
		for (int i = 0; i < protoCount; i++)
		{
			WreckageFragment proto = protoFragments[i];
			// For this type, data.x over data.y picks how many parts to spawn: threshold = 4x/y +
			// 1, or 0.05 when x is 0; for example, x = 1 and y = 4 give 2, so parts 0 to 2 spawn,
			// while x = 0 keeps only part 0.
			if (transformType == WreckageHandler.ETransformType.DFGBuilding)
			{
				float x = data.x;
				float y = data.y;
				float threshold = ((x == 0f) ? 0.05f : (((x * 4f) / y + 1f) * 0.2f * 5f));
				if (threshold < proto.part)
				{
					// Skipping happens before a slot is taken, so culled parts never consume pool
					// space.
					continue;
				}
			}
			int slot = 0;
			if (this.recycleCursor > 0)
			{
				int[] ids = this.recycleIds;
				WreckageContainer container = this;
				int top = container.recycleCursor - 1;
				container.recycleCursor = top;
				slot = ids[top];
				if (slot == 0)
				{
					throw new Exception("Wreckage Fragment 池子数据错误!");
				}
			}
			else if (this.cursor + 1 >= this.capacity)
			{
				if (proto.relativeSize >= 0.9f)
				{
					float minImportance = float.MaxValue;
					int minIndex = 0;
					int toRemove = protoCount;
					for (int j = 1; j < this.cursor; j++)
					{
						if (this.fragments[j] != null)
						{
							if (this.fragments[j].currentImportance < 1f)
							{
								this.RemoveFragment(j);
								toRemove--;
								if (toRemove != 0)
								{
									continue;
								}
								break;
							}
							if (this.fragments[j].currentImportance < minImportance)
							{
								minImportance = this.fragments[j].currentImportance;
								minIndex = j;
							}
						}
					}
					if (minIndex > 0)
					{
						this.RemoveFragment(minIndex);
					}
					if (this.recycleCursor > 0)
					{
						int[] ids = this.recycleIds;
						WreckageContainer container = this;
						int top = container.recycleCursor - 1;
						container.recycleCursor = top;
						slot = ids[top];
						if (slot == 0)
						{
							throw new Exception("Wreckage Fragment 池子数据错误!");
						}
					}
				}
			}
			else
			{
				slot = this.cursor++;
			}
			if (slot > 0)
			{
				Vector3 localPos = proto.localPosition;
				Quaternion localRot = proto.localRotation;
				// For this type, data is a facing direction; every part's rotation turns toward
				// it, while the position changes for part 1 and part 2 only.
				if (transformType == WreckageHandler.ETransformType.HasTarget)
				{
					Vector3 pivot = Vector3.zero;
					Quaternion lookRot = Quaternion.LookRotation(data, Vector3.up);
					switch (proto.part)
					{
					case 1:
						// Part 1 swings its whole offset around the group origin.
						localPos = lookRot * localPos;
						break;
					case 2:
					{
						// Part 2 rotates about the vertical axis through its own height, so its y
						// offset is preserved.
						pivot.y = localPos.y;
						localPos -= pivot;
						localPos = lookRot * localPos;
						localPos += pivot;
						break;
					}
					}
					localRot = lookRot * localRot;
				}
				else if (transformType == WreckageHandler.ETransformType.OrbitalSubstation)
				{
					// For this type, data.x over data.y drives a cubic offset applied to part 1;
					// for example, ratio 0 gives about 1.66 and ratio 1 gives about 53.5, while
					// part 2 and up always rise by 55.
					float ratio = data.x / data.y;
					float ratioSq = ratio * ratio;
					float topHeight = 55f;
					float midHeight = -201.39f * ratioSq * ratio + 297.8f * ratioSq - 44.572f * ratio + 1.6635f;
					if (proto.part >= 1 && proto.part < 2)
					{
						localPos.y += midHeight;
					}
					else if (proto.part >= 2)
					{
						localPos.y += topHeight;
					}
				}
				// Offsets are applied before instancing, and the final pos also drives the impact
				// falloff below.
				Vector3 pos = wpos + wrot * localPos;
				Quaternion rot = wrot * localRot;
				WreckageFragment instance = UnityEngine.Object.Instantiate(proto, pos, rot, this.wreckageGroupTrans);
				WreckageContainer container = this;
				int fragmentSeed = container.seed + 1;
				container.seed = fragmentSeed;
				WreckageFragmentRuntime runtime = instance.Kickstart(ref wpos, ref wrot, fragmentSeed, 50f, this.planetRadius);
				if (slot > 80)
				{
					runtime.mr.shadowCastingMode = ShadowCastingMode.Off;
				}
				if (impact.mass > 0f)
				{
					Vector3 velocity = runtime.rigid.velocity;
					Vector3 dir = pos - impact.point;
					float dist = dir.magnitude + 0.0001f;
					float focus = 1f;
					if (dist > 1f)
					{
						dir.x /= dist;
						dir.y /= dist;
						dir.z /= dist;
						focus = Vector3.Dot(dir, impact.velocity.normalized);
						focus *= focus;
						focus *= focus;
						focus *= focus;
						focus = Mathf.Lerp(1f, focus, dist - 1f);
					}
					float selfMass = instance.inertiaMass + 0.5f;
					float impactMass = impact.mass * focus;
					float totalMass = selfMass + impactMass;
					velocity.x *= selfMass;
					velocity.y *= selfMass;
					velocity.z *= selfMass;
					velocity.x += impact.velocity.x * impactMass;
					velocity.y += impact.velocity.y * impactMass;
					velocity.z += impact.velocity.z * impactMass;
					velocity.x /= totalMass;
					velocity.y /= totalMass;
					velocity.z /= totalMass;
					runtime.rigid.velocity = velocity;
				}
				this.fragments[slot] = runtime;
			}
		}
	}

	/// <summary>
	/// Grows both arrays to hold _capacity fragments plus the reserved slot 0, or, when asked to
	/// shrink, compacts live fragments and resets the pool to maxFragment + 1 slots no matter what
	/// size was requested.
	/// </summary>
	public void SetFragmentCapacity(int _capacity)
	{
		if (this.capacity > _capacity + 1)
		{
			// The shrink path ignores the requested size and always ends at maxFragment + 1.
			int newCapacity = WreckageContainer.maxFragment + 1;
			int readIndex = 1;
			int writeIndex = 1;
			// Moves live fragments toward the front in their existing order, filling holes; for
			// example, live slots 1, 3 and 4 end up in 1, 2 and 3 with writeIndex 4.
			for (int i = 1; i < this.cursor; i++)
			{
				// Stops at maxFragment so the compacted range fits the new array, which reserves
				// slot 0.
				if (writeIndex >= WreckageContainer.maxFragment)
				{
					break;
				}
				if (this.fragments[i] != null)
				{
					if (writeIndex == readIndex)
					{
						writeIndex++;
						readIndex++;
					}
					else
					{
						this.fragments[writeIndex++] = this.fragments[readIndex];
						this.fragments[readIndex++] = null;
					}
				}
				else
				{
					readIndex++;
				}
			}
			// Destroys everything left beyond the compacted range; if maxFragment is not positive,
			// every fragment is removed.
			for (int j = ((WreckageContainer.maxFragment > 0) ? writeIndex : 1); j < this.cursor; j++)
			{
				this.RemoveFragment(j);
			}
			WreckageFragmentRuntime[] oldFragments = this.fragments;
			this.fragments = new WreckageFragmentRuntime[newCapacity];
			this.recycleIds = new int[newCapacity];
			// After compaction, slots 1 to writeIndex - 1 hold no holes, so the recycle stack
			// starts empty and the indices pushed during removal are dropped.
			this.recycleCursor = 0;
			Array.Copy(oldFragments, this.fragments, newCapacity);
			this.cursor = writeIndex;
			this.capacity = newCapacity;
		}
		else
		{
			// The grow path keeps cursor and the recycle stack as they are and copies only the
			// overlapping part of both arrays.
			int newCapacity = _capacity + 1;
			WreckageFragmentRuntime[] oldFragments = this.fragments;
			int[] oldRecycleIds = this.recycleIds;
			this.fragments = new WreckageFragmentRuntime[newCapacity];
			this.recycleIds = new int[newCapacity];
			if (oldFragments != null)
			{
				Array.Copy(oldFragments, this.fragments, (newCapacity > this.capacity) ? this.capacity : newCapacity);
			}
			if (oldRecycleIds != null)
			{
				Array.Copy(oldRecycleIds, this.recycleIds, (newCapacity > this.capacity) ? this.capacity : newCapacity);
			}
			this.capacity = newCapacity;
		}
	}

	/// <summary>
	/// Destroys the fragment's object, clears the slot, and pushes the index for reuse; an empty
	/// slot is ignored, so removing the same index twice pushes it only once.
	/// </summary>
	public void RemoveFragment(int index)
	{
		if (this.fragments[index] != null)
		{
			if (this.fragments[index].trans != null)
			{
				UnityEngine.Object.Destroy(this.fragments[index].trans.gameObject);
			}
			this.fragments[index] = null;
			this.recycleIds[this.recycleCursor++] = index;
		}
	}
}
