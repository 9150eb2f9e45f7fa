/*
 * Builds and runs all cosmic messages for a game. Init first creates the data records from the
 * galaxy seed, then one logic per slot chosen by doodad id, then an empty simulator array under a
 * root object. The order matters because logics read the records and every array uses the same
 * slot index. GameTick moves each generated message, while LateUpdate spawns or destroys scene
 * objects by player distance, or for the communicator by star and mode, then repositions live
 * ones. Slot 0 is a placeholder, and the last slot is reserved for the communicator.
 */
using System;
using UnityEngine;

public class CosmicMessageManager
{
	public GameData gameData;

	public GameObject messageRoot;

	public CosmicMessageData[] messages;

	public CosmicMessageLogic[] messageLogics;

	public CosmicMessageSimulator[] messageSimulators;

	/// <summary>
	/// Doodad id 5 marks the communicator message, which follows separate placement, logic and
	/// spawning rules below.
	/// </summary>
	private const int COMMUNICATOR_DOODAD_ID = 5;

	public void Init(GameData data)
	{
		this.gameData = data;
		this.CreateCosmicMessages();
		this.CreateMessageLogics();
		this.CreateMessageSimulators();
	}

	public void Free()
	{
		this.gameData = null;
		if (this.messageSimulators != null)
		{
			for (int i = 0; i < this.messageSimulators.Length; i++)
			{
				if (this.messageSimulators[i] != null)
				{
					UnityEngine.Object.Destroy(this.messageSimulators[i].gameObject);
					this.messageSimulators[i] = null;
				}
			}
			this.messageSimulators = null;
		}
		if (this.messageRoot != null)
		{
			UnityEngine.Object.Destroy(this.messageRoot.gameObject);
			this.messageRoot = null;
		}
		if (this.messageLogics != null)
		{
			for (int i = 0; i < this.messageLogics.Length; i++)
			{
				if (this.messageLogics[i] != null)
				{
					this.messageLogics[i].Free();
				}
			}
			this.messageLogics = null;
		}
		this.messages = null;
	}

	private void CreateCosmicMessages()
	{
		// Size is maxProtoId + 2: index 0 unused, 1 to maxProtoId for proto messages, and one slot
		// for the communicator. For example, maxProtoId 10 gives 12 slots, with the communicator
		// at 11.
		this.messages = new CosmicMessageData[CosmicMessageProto.maxProtoId + 2];
		this.messages[0] = new CosmicMessageData();
		// Each slot's seed is the next draw from one galaxy-seeded sequence, so layouts depend on
		// both the galaxy seed and the slot order.
		DotNet35Random dotNet35Random = new DotNet35Random(this.gameData.gameDesc.galaxySeed);
		for (int i = 1; i < this.messages.Length - 1; i++)
		{
			int num = dotNet35Random.Next();
			this.messages[i] = this.CreateCosmicMessage(i, num);
		}
		// Outside combat mode the communicator slot stays an empty record with protoId 0, which
		// GameTick and LateUpdate both skip.
		if (!this.gameData.gameDesc.isCombatMode)
		{
			int num2 = this.messages.Length - 1;
			this.messages[num2] = new CosmicMessageData();
			return;
		}
		int num3 = this.messages.Length - 1;
		int msgSeed = dotNet35Random.Next();
		this.messages[num3] = this.CreateCosmicMessage(num3, msgSeed);
	}

	private CosmicMessageData CreateCosmicMessage(int id, int msgSeed)
	{
		DotNet35Random rand = new DotNet35Random(msgSeed);
		CosmicMessageData cosmicMessageData = new CosmicMessageData();
		CosmicMessageProto cosmicMessageProto = LDB.cosmicMessages.Select(id);
		// A missing proto inside the proto range yields an empty record with protoId 0; the
		// communicator id above the range needs no proto.
		if (cosmicMessageProto == null && id <= CosmicMessageProto.maxProtoId)
		{
			return cosmicMessageData;
		}
		cosmicMessageData.protoId = id;
		cosmicMessageData.seed = msgSeed;
		if (id <= CosmicMessageProto.maxProtoId)
		{
			cosmicMessageData.birthPosition = cosmicMessageProto.Position;
			cosmicMessageData.doodadProtoId = rand.Next(1, DoodadProto.maxProtoId);
		}
		else
		{
			cosmicMessageData.doodadProtoId = 5;
			DoodadProto doodadProto = LDB.doodads.Select(cosmicMessageData.doodadProtoId);
			int birthStarId = GameMain.data.galaxy.birthStarId;
			StarData starData = GameMain.data.galaxy.StarById(birthStarId);
			// Distance is 1.2 to 1.5 times the birth star's system radius scaled by 40000,
			// jittered by up to RadiusRange either way; the direction comes from two random
			// angles.
			double num = rand.NextDouble() * 0.30000000000000004 + 1.2;
			double num2 = (double)starData.systemRadius * 40000.0 * num + (rand.NextDouble() - 0.5) * 2.0 * (double)doodadProto.RadiusRange;
			double num3 = rand.NextDouble() * 360.0;
			double num4 = rand.NextDouble() * 360.0;
			double num5 = 0.017453292384743691 * num3;
			double num6 = 0.017453292384743691 * num4;
			double num7 = Math.Sin(num5) * Math.Cos(num6);
			double num8 = Math.Sin(num5) * Math.Sin(num6);
			double num9 = Math.Cos(num5);
			cosmicMessageData.birthPosition = new VectorLF3(num7, num8, num9) * num2 + starData.uPosition;
		}
		cosmicMessageData.nearStar = null;
		StarData[] stars = GameMain.data.galaxy.stars;
		for (int i = 0; i < stars.Length; i++)
		{
			VectorLF3 vectorLF = cosmicMessageData.birthPosition - stars[i].uPosition;
			// A message within 1.1 system radii of a star (1.21 squared) orbits the first such
			// star in the list; the communicator always takes the first star, whatever the
			// distance.
			if (vectorLF.sqrMagnitude <= 1.210000 * (double)stars[i].systemRadius * (double)stars[i].systemRadius * 40000.0 * 40000.0 || cosmicMessageData.doodadProtoId == 5)
			{
				cosmicMessageData.nearStar = stars[i];
				float num12 = Vector3.Dot(vectorLF.normalized, Vector3.right);
				cosmicMessageData.orbitPhase = Math.Acos((double)num12) * CosmicMessageLogic.DBLPI;
				if (vectorLF.z > 0.0)
				{
					cosmicMessageData.orbitPhase *= -1.0;
				}
				cosmicMessageData.center = stars[i].uPosition;
				// The orbit radius is the current distance to the star, so the message starts on
				// its orbit at its birth distance.
				cosmicMessageData.orbitRadius = vectorLF.magnitude;
				double num13 = cosmicMessageData.orbitRadius / 40000.0;
				// The period grows with the square root of the radius cubed and shrinks with star
				// mass, so doubling the radius multiplies the period by about 2.83.
				cosmicMessageData.orbitalPeriod = Math.Sqrt(39.478417604357432 * num13 * num13 * num13 / (1.3538551990520382E-06 * (double)stars[i].mass));
				double num14 = vectorLF.y / Math.Sqrt(vectorLF.x * vectorLF.x + vectorLF.z * vectorLF.z);
				cosmicMessageData.orbitInclination = Math.Atan(num14) * CosmicMessageLogic.DBLPI;
				break;
			}
		}
		// Messages near no star get a doodad-driven radius and speed, with period equal to
		// circumference over speed; radius 1000 at speed 10 gives about 628. The tilt is random
		// within ±89.9 degrees.
		if (cosmicMessageData.nearStar == null)
		{
			DoodadProto doodadProto2 = LDB.doodads.Select(cosmicMessageData.doodadProtoId);
			if (doodadProto2 != null)
			{
				double num15 = doodadProto2.BaseSpeed + (rand.NextDouble() - 0.5) * 2.0 * (double)doodadProto2.SpeedRange;
				cosmicMessageData.orbitRadius = doodadProto2.BaseRadius + (rand.NextDouble() - 0.5) * 2.0 * (double)doodadProto2.RadiusRange;
				cosmicMessageData.orbitalPeriod = 2.0 * cosmicMessageData.orbitRadius * 3.1415926535897931 / num15;
			}
			cosmicMessageData.orbitPhase = rand.NextDouble() * 360.0 - 0.1;
			cosmicMessageData.orbitInclination = (rand.NextDouble() - 0.5) * 2.0 * 89.9;
			cosmicMessageData.center = cosmicMessageData.birthPosition - new VectorLF3(0.0 - cosmicMessageData.orbitRadius, 0.0, 0.0);
		}
		// Draws a point in the cube and retries up to ten times until it falls inside the unit
		// sphere, giving a near-uniform axis; after ten misses the last draw is kept.
		double num16 = (rand.NextDouble() - 0.5) * 2.0;
		double num17 = (rand.NextDouble() - 0.5) * 2.0;
		double num18 = (rand.NextDouble() - 0.5) * 2.0;
		for (int j = 10; j > 0; j--)
		{
			if (!(num16 * num16 + num17 * num17 + num18 * num18 > 1.0))
			{
				break;
			}
			num16 = (rand.NextDouble() - 0.5) * 2.0;
			num17 = (rand.NextDouble() - 0.5) * 2.0;
			num18 = (rand.NextDouble() - 0.5) * 2.0;
		}
		double num19 = rand.NextDouble() * 360.0;
		VectorLF3 vectorLF2 = new VectorLF3(num16, num17, num18).normalized;
		// Looks along the random axis, then spins about that same axis by the random angle.
		cosmicMessageData.birthRotation = Quaternion.AngleAxis((float)num19, vectorLF2) * Quaternion.LookRotation(vectorLF2);
		return cosmicMessageData;
	}

	private void CreateMessageLogics()
	{
		// Slot 0 stays null and every other slot gets a logic, including empty records, which
		// GameTick filters out by protoId.
		this.messageLogics = new CosmicMessageLogic[this.messages.Length];
		for (int i = 1; i < this.messageLogics.Length; i++)
		{
			// Doodad ids 1 to 5 pick a specialised logic; any other id, including 0 on empty
			// records, falls back to the base orbit.
			if (this.messages[i].doodadProtoId == 1)
			{
				this.messageLogics[i] = new CM_DaedalusLogic();
			}
			else if (this.messages[i].doodadProtoId == 2)
			{
				this.messageLogics[i] = new CM_MoonLogic();
			}
			else if (this.messages[i].doodadProtoId == 3)
			{
				this.messageLogics[i] = new CM_IrisLogic();
			}
			else if (this.messages[i].doodadProtoId == 4)
			{
				this.messageLogics[i] = new CM_EchoLogic();
			}
			else if (this.messages[i].doodadProtoId == 5)
			{
				this.messageLogics[i] = new CM_DFCommunicatorLogic();
			}
			else
			{
				this.messageLogics[i] = new CosmicMessageLogic();
			}
			this.messageLogics[i].Init(this.messages[i]);
		}
	}

	private void CreateMessageSimulators()
	{
		this.messageRoot = new GameObject("Cosmic Message Root");
		this.messageRoot.transform.SetParent(null);
		this.messageRoot.transform.position = Vector3.zero;
		// Only allocates the slots; scene objects are created on demand in LateUpdate.
		this.messageSimulators = new CosmicMessageSimulator[this.messages.Length];
	}

	public void GameTick(long time)
	{
		for (int i = 1; i < this.messageLogics.Length; i++)
		{
			// protoId 0 skips empty records, such as a missing proto or the communicator slot
			// outside combat mode.
			if (this.messageLogics[i] != null && this.messageLogics[i].messageData.protoId != 0)
			{
				this.messageLogics[i].GameTick(time);
			}
		}
	}

	public void LateUpdate()
	{
		if (this.gameData == null)
		{
			return;
		}
		VectorLF3 uPosition = this.gameData.mainPlayer.uPosition;
		// These are squared distances: spawn within 400000 units and destroy beyond 404000. The
		// gap keeps objects from flickering at the edge.
		double num = 160000000000.0;
		double num2 = 163216000000.0;
		for (int i = 1; i < this.messages.Length; i++)
		{
			// protoId equal to the slot keeps only records actually generated there; empty records
			// have protoId 0.
			if (this.messages[i].protoId == i)
			{
				CosmicMessageData cosmicMessageData = this.messages[i];
				LDB.cosmicMessages.Select(this.messages[i].protoId);
				if (cosmicMessageData.doodadProtoId != 5)
				{
					double sqrMagnitude = (uPosition - this.messages[i].uPosition).sqrMagnitude;
					if (sqrMagnitude <= num)
					{
						if (this.messageSimulators[i] == null)
						{
							DoodadProto doodadProto = LDB.doodads.Select(this.messages[i].doodadProtoId);
							if (doodadProto != null)
							{
								GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(Resources.Load<GameObject>(doodadProto.PrefabPath), this.messageRoot.transform);
								gameObject.name = string.Format("Cosmic Message {0}", doodadProto.ID);
								CosmicMessageSimulator component = gameObject.GetComponent<CosmicMessageSimulator>();
								// Records that the player has come near this message;
								// IsMessageVisible reads the same key later.
								this.gameData.history.RegFeatureKey(3500000 + this.messages[i].protoId);
								component.Init(this.messages[i]);
								this.messageSimulators[i] = component;
							}
						}
					}
					else if (sqrMagnitude > num2 && this.messageSimulators[i] != null)
					{
						UnityEngine.Object.Destroy(this.messageSimulators[i].gameObject);
						this.messageSimulators[i] = null;
					}
				}
				else
				{
					// The communicator is spawned only while the player is in the birth star's
					// system, after the guide is complete and in combat mode; leaving the system
					// destroys it.
					StarData localStar = GameMain.data.localStar;
					int birthStarId = GameMain.galaxy.birthStarId;
					if (localStar != null && localStar.id == birthStarId)
					{
						if (this.messageSimulators[i] == null)
						{
							DoodadProto doodadProto2 = LDB.doodads.Select(this.messages[i].doodadProtoId);
							if (doodadProto2 != null && this.gameData.guideComplete && this.gameData.gameDesc.isCombatMode)
							{
								GameObject gameObject2 = UnityEngine.Object.Instantiate<GameObject>(Resources.Load<GameObject>(doodadProto2.PrefabPath), this.messageRoot.transform);
								gameObject2.name = "DarkFog Communicator";
								CosmicMessageSimulator component2 = gameObject2.GetComponent<CosmicMessageSimulator>();
								component2.Init(this.messages[i]);
								this.messageSimulators[i] = component2;
							}
						}
					}
					else if (this.messageSimulators[i] != null)
					{
						UnityEngine.Object.Destroy(this.messageSimulators[i].gameObject);
						this.messageSimulators[i] = null;
					}
				}
				// Runs for every live object, new or old, so its scene pose follows the data each
				// frame.
				if (this.messageSimulators[i] != null)
				{
					this.messageSimulators[i].OnLateUpdate();
				}
			}
		}
	}

	public bool IsMessageVisible(int msgId)
	{
		// Slot 0 and out-of-range ids report not visible.
		if (msgId > 0 && msgId < this.messageSimulators.Length && msgId < this.messages.Length)
		{
			if (!this.gameData.guideComplete)
			{
				return false;
			}
			if (this.messageSimulators[msgId] != null)
			{
				return true;
			}
			// Without a live object, a message still counts as visible if it was reached before,
			// or is the communicator, and lies within 800000 units.
			if (this.messages[msgId].protoId != 0 && (this.gameData.history.HasFeatureKey(3500000 + this.messages[msgId].protoId) || this.messages[msgId].doodadProtoId == 5) && (this.messages[msgId].uPosition - this.gameData.mainPlayer.uPosition).sqrMagnitude < 640000000000.0)
			{
				return true;
			}
		}
		return false;
	}

	public bool IsAnyMessageInRange(double rangeDist)
	{
		for (int i = 1; i < this.messages.Length; i++)
		{
			// Squared distances avoid a square root, so rangeDist 1000 tests against 1000000. A
			// slot with a live object counts even if its record is empty.
			if ((this.messages[i].protoId != 0 || this.messageSimulators[i] != null) && (this.messages[i].uPosition - this.gameData.mainPlayer.uPosition).sqrMagnitude <= rangeDist * rangeDist)
			{
				return true;
			}
		}
		return false;
	}
}
