/*
 * Provides a keyboard-driven test mode. Left Shift + F4 toggles it and logs a key list; while it
 * is active, Update checks for key combinations that write straight into game state. These unlock
 * techs, fill the package, raise mecha stats, flatten the current planet, fill or empty station
 * storage, edit the held item, add property production, and switch sandbox tools. GameTick does
 * nothing, so all of this work happens in Update. The camera pose and lock flag are static fields:
 * PageDown captures the pose and PageUp flips the lock.
 */
using System;
using UnityEngine;

public class PlayerAction_Test : PlayerAction
{
	public override void GameTick(long timei)
	{
	}

	public void Update()
	{
		// Each branch below is independent, so several keys pressed in the same frame all take
		// effect, in the order written.
		if (Input.GetKey(KeyCode.LeftShift) && Input.GetKeyDown(KeyCode.F4))
		{
			this.active = !this.active;
			Debug.Log(this.active ? "Test mode - ON -" : "Test mode - OFF -");
			if (this.active)
			{
				Debug.Log("按小键盘1：获得所有物品并扩展背包");
				Debug.Log("按小键盘2：加快行走速度及采集速度，加快能量恢复速度");
				Debug.Log("按小键盘3：将地基铺设整个星球并掩埋所有矿物");
				Debug.Log("按小键盘4：建设机器人 +1");
				Debug.Log("按小键盘5：建设机器人满级");
				Debug.Log("按小键盘6：解锁当前科技");
				Debug.Log("按小键盘7：解锁驱动技术I");
				Debug.Log("按小键盘8：解锁驱动技术II 最大化能量");
				Debug.Log("按小键盘9：机甲曲速解锁");
				Debug.Log("按小键盘0：物流站通过传送带出物品无消耗");
				Debug.Log("左ctrl + T：解锁所有非升级科技");
				Debug.Log("左ctrl + A：重置所有本地成就");
				Debug.Log("左ctrl + Q：增加各项元数据10000点");
				Debug.Log("左ctrl + W：进入沙盒模式");
				Debug.Log("小键盘乘号 *：给手上的物品喷涂加速剂");
				Debug.Log("小键盘除号 /：清除手上的物品加速剂");
				Debug.Log("PageDown：记录摄像机当前的Pose");
				Debug.Log("PageUp：用记录的Pose锁定摄像机");
			}
		}
		// While inactive, only the toggle combination is checked.
		if (!this.active)
		{
			return;
		}
		if (Input.GetKey(KeyCode.LeftControl))
		{
			if (Input.GetKeyDown(KeyCode.T))
			{
				GameHistoryData history = GameMain.history;
				int num = 0;
				// Clears the research queue by removing its head up to 10 times, stopping early
				// once no current tech remains.
				while (history.currentTech != 0 && num < 10)
				{
					history.RemoveTechInQueue(0);
					num++;
				}
				for (int i = 0; i < LDB.techs.dataArray.Length; i++)
				{
					TechProto techProto = LDB.techs.dataArray[i];
					// Unlocks every published, not-yet-unlocked tech whose Level equals its
					// MaxLevel; techs where the two differ are skipped.
					if (LDB.techs.dataArray[i].Published && !GameMain.history.TechUnlocked(techProto.ID) && techProto.MaxLevel == techProto.Level)
					{
						GameMain.history.UnlockTech(techProto.ID);
					}
				}
			}
			if (Input.GetKeyDown(KeyCode.A))
			{
				DSPGame.achievementSystem.ResetAllAchievement();
				Debug.Log("所有成就已重置！");
			}
		}
		if (Input.GetKeyDown(KeyCode.Keypad1))
		{
			for (int j = 0; j < LDB.items.dataArray.Length; j++)
			{
				ItemProto itemProto = LDB.items.dataArray[j];
				// Only items with an ID above 1016 are added, each as one full stack; the package
				// is set to size 120 before each add.
				if (itemProto.ID > 1016)
				{
					this.player.package.SetSize(120);
					this.player.TryAddItemToPackage(itemProto.ID, itemProto.StackSize, 0, true, 0, false);
				}
			}
		}
		if (Input.GetKeyDown(KeyCode.Keypad2))
		{
			// These are fixed values, not multipliers, so pressing again changes nothing further.
			this.player.mecha.miningSpeed = 20f;
			this.player.mecha.walkSpeed = 16f;
			this.player.mecha.replicateSpeed = 5f;
			this.player.mecha.reactorPowerGen = 1500000.0;
			GameMain.history.techSpeed = 20;
		}
		if (Input.GetKeyDown(KeyCode.Keypad3))
		{
			PlanetData planetData = this.player.planetData;
			// A missing planet and gas planets are skipped.
			if (planetData != null && planetData.type != EPlanetType.Gas)
			{
				PlanetFactory factory = planetData.factory;
				PlatformSystem platformSystem = factory.platformSystem;
				// Reform data is ensured before maxReformCount is read. Each cell whose type is
				// not already a reformed terrain is set to type 1.
				platformSystem.EnsureReformData();
				int maxReformCount = platformSystem.maxReformCount;
				for (int k = 0; k < maxReformCount; k++)
				{
					if (!platformSystem.IsTerrainReformed(platformSystem.GetReformType(k)))
					{
						platformSystem.SetReformType(k, 1);
					}
				}
				// Every modData byte gets the same value and every dirty flag is raised, so
				// UpdateDirtyMeshes sees the whole surface as changed; the heightmap is
				// re-rendered only if that call returns true.
				byte[] modData = planetData.data.modData;
				maxReformCount = modData.Length;
				for (int l = 0; l < maxReformCount; l++)
				{
					modData[l] = 51;
				}
				bool[] dirtyFlags = planetData.dirtyFlags;
				maxReformCount = dirtyFlags.Length;
				for (int m = 0; m < maxReformCount; m++)
				{
					dirtyFlags[m] = true;
				}
				planetData.landPercentDirty = true;
				if (planetData.UpdateDirtyMeshes())
				{
					factory.RenderLocalPlanetHeightmap();
				}
				VegeData[] vegePool = factory.vegePool;
				int vegeCursor = factory.vegeCursor;
				float num = planetData.realRadius + 0.2f;
				// Vegetation slots start at 1. Each one is moved to 0.2 above the radius along its
				// own direction, and its GPU instance is moved to match.
				for (int n = 1; n < vegeCursor; n++)
				{
					Vector3 pos = vegePool[n].pos;
					vegePool[n].pos = pos.normalized * num;
					GameMain.gpuiManager.AlterModel((int)vegePool[n].modelIndex, vegePool[n].modelId, n, vegePool[n].pos, vegePool[n].rot, false);
				}
				PlanetPhysics physics = planetData.physics;
				// Veins are sunk to 50 below the planet radius, and their colliders are placed 0.4
				// above that depth.
				float num2 = 50f;
				float num3 = planetData.realRadius - num2;
				VeinData[] veinPool = factory.veinPool;
				vegeCursor = factory.veinCursor;
				for (int num4 = 1; num4 < vegeCursor; num4++)
				{
					Vector3 pos2 = veinPool[num4].pos;
					int colliderId = veinPool[num4].colliderId;
					ColliderData colliderData = physics.GetColliderData(colliderId);
					float num5 = num3;
					Vector3 pos3 = colliderData.pos.normalized * (num5 + 0.4f);
					// The collider id holds the chunk index above bit 20 and the slot in the low
					// 20 bits (mask 1048575 is 2^20 − 1). For example, id 3·2^20 + 7 gives chunk
					// 3, slot 7.
					int num6 = colliderId >> 20;
					colliderId &= 1048575;
					physics.colChunks[num6].colliderPool[colliderId].pos = pos3;
					veinPool[num4].pos = pos2.normalized * num5;
					// Each vein gets a random spin about its surface direction.
					Quaternion rot = Maths.SphericalRotation(veinPool[num4].pos, UnityEngine.Random.value * 360f);
					physics.SetPlanetPhysicsColliderDirty();
					GameMain.gpuiManager.AlterModel((int)veinPool[num4].modelIndex, veinPool[num4].modelId, num4, veinPool[num4].pos, rot, false);
				}
				// GPU buffers are synced once, after every model has been altered.
				GameMain.gpuiManager.SyncAllGPUBuffer();
			}
		}
		if (Input.GetKeyDown(KeyCode.Keypad4))
		{
			// All three drone counters rise together, so the added drone counts as alive and idle.
			this.player.mecha.constructionModule.droneCount++;
			this.player.mecha.constructionModule.droneAliveCount++;
			this.player.mecha.constructionModule.droneIdleCount++;
		}
		if (Input.GetKeyDown(KeyCode.Keypad5))
		{
			GameHistoryData history2 = GameMain.history;
			history2.constructionDroneMovement = 4;
			history2.constructionDroneSpeed = 40f;
		}
		if (Input.GetKeyDown(KeyCode.Keypad6))
		{
			GameHistoryData history3 = GameMain.history;
			if (history3.currentTech > 0)
			{
				TechState techState = history3.TechState(history3.currentTech);
				// Adds the hash still needed. For example, 3600 needed and 1000 uploaded adds
				// 2600; with no current tech (0), nothing is added.
				long num7 = techState.hashNeeded - techState.hashUploaded;
				history3.AddTechHash(num7);
			}
		}
		if (Input.GetKeyDown(KeyCode.Keypad7))
		{
			// Each unlock is guarded by TechUnlocked, and thrusterLevel is only ever raised by
			// these keys, never lowered.
			if (!GameMain.history.TechUnlocked(2901))
			{
				GameMain.history.UnlockTech(2901);
			}
			if (this.player.mecha.thrusterLevel < 1)
			{
				this.player.mecha.thrusterLevel = 1;
			}
		}
		if (Input.GetKeyDown(KeyCode.Keypad8))
		{
			if (!GameMain.history.TechUnlocked(2902))
			{
				GameMain.history.UnlockTech(2902);
			}
			if (!GameMain.history.TechUnlocked(2903))
			{
				GameMain.history.UnlockTech(2903);
			}
			if (this.player.mecha.thrusterLevel < 2)
			{
				this.player.mecha.thrusterLevel = 2;
			}
			// Energy cap, stored energy and reactor output are raised to these floors only if they
			// are below them.
			if (this.player.mecha.coreEnergyCap < 20000000000.0)
			{
				this.player.mecha.coreEnergyCap = 20000000000.0;
			}
			if (this.player.mecha.coreEnergy < 20000000000.0)
			{
				this.player.mecha.coreEnergy = 20000000000.0;
			}
			if (this.player.mecha.reactorPowerGen < 10000000.0)
			{
				this.player.mecha.reactorPowerGen = 10000000.0;
			}
		}
		if (Input.GetKeyDown(KeyCode.Keypad9))
		{
			if (!GameMain.history.TechUnlocked(2901))
			{
				GameMain.history.UnlockTech(2901);
			}
			if (!GameMain.history.TechUnlocked(2902))
			{
				GameMain.history.UnlockTech(2902);
			}
			if (!GameMain.history.TechUnlocked(2903))
			{
				GameMain.history.UnlockTech(2903);
			}
			if (!GameMain.history.TechUnlocked(1704))
			{
				GameMain.history.UnlockTech(1704);
			}
			if (!GameMain.history.TechUnlocked(2904))
			{
				GameMain.history.UnlockTech(2904);
			}
			if (this.player.mecha.thrusterLevel < 3)
			{
				this.player.mecha.thrusterLevel = 3;
			}
		}
		if (Input.GetKeyDown(KeyCode.Keypad0))
		{
			// Visits every factory's stations from slot 1. A slot is used only when its station's
			// id equals its index. Storage entries with an item get a count of 100000000 and inc
			// 0; entries with itemId 0 are left alone.
			for (int num8 = 0; num8 < GameMain.data.factoryCount; num8++)
			{
				PlanetTransport transport = GameMain.data.factories[num8].transport;
				if (transport != null)
				{
					for (int num9 = 1; num9 < transport.stationCursor; num9++)
					{
						if (transport.stationPool[num9] != null && (int)transport.stationPool[num9].id == num9)
						{
							int num10 = transport.stationPool[num9].storage.Length;
							for (int num11 = 0; num11 < num10; num11++)
							{
								if (transport.stationPool[num9].storage[num11].itemId > 0)
								{
									transport.stationPool[num9].storage[num11].count = 100000000;
									transport.stationPool[num9].storage[num11].inc = 0;
								}
							}
						}
					}
				}
			}
		}
		if (Input.GetKeyDown(KeyCode.KeypadPeriod))
		{
			// Same walk as Keypad0, but the counts are set to zero.
			for (int num12 = 0; num12 < GameMain.data.factoryCount; num12++)
			{
				PlanetTransport transport2 = GameMain.data.factories[num12].transport;
				if (transport2 != null)
				{
					for (int num13 = 1; num13 < transport2.stationCursor; num13++)
					{
						if (transport2.stationPool[num13] != null && (int)transport2.stationPool[num13].id == num13)
						{
							int num14 = transport2.stationPool[num13].storage.Length;
							for (int num15 = 0; num15 < num14; num15++)
							{
								if (transport2.stationPool[num13].storage[num15].itemId > 0)
								{
									transport2.stationPool[num13].storage[num15].count = 0;
									transport2.stationPool[num13].storage[num15].inc = 0;
								}
							}
						}
					}
				}
			}
		}
		if (Input.GetKey(KeyCode.KeypadPlus) && this.player.inhandItemId > 0)
		{
			// Uses GetKey, so while held the count grows every frame by a twentieth of itself plus
			// 1, capped at 1000000000. For example, 100 becomes 106.
			this.player.SetHandItemCount_Unsafe(Mathf.Min(1000000000, this.player.inhandItemCount + (this.player.inhandItemCount / 20 + 1)));
		}
		if (Input.GetKeyDown(KeyCode.KeypadMultiply) && this.player.inhandItemId > 0)
		{
			// Adds inc equal to the held count on top of the existing inc.
			this.player.SetHandItemInc_Unsafe(this.player.inhandItemCount + this.player.inhandItemInc);
		}
		if (Input.GetKeyDown(KeyCode.KeypadDivide) && this.player.inhandItemId > 0)
		{
			this.player.SetHandItemInc_Unsafe(0);
		}
		if (Input.GetKey(KeyCode.LeftControl))
		{
			if (Input.GetKeyDown(KeyCode.Q))
			{
				PropertySystem propertySystem = DSPGame.propertySystem;
				for (int num16 = 0; num16 < PropertySystem.itemIds.Length; num16++)
				{
					// Adds 10000 production for each ID in PropertySystem.itemIds, passing -1 as
					// the first argument.
					propertySystem.AddItemProduction(-1L, PropertySystem.itemIds[num16], 10000);
				}
			}
			if (Input.GetKeyDown(KeyCode.W) && GameMain.data != null)
			{
				// Shift+Ctrl+W turns every sandbox flag off, including the history's creation
				// flag. Plain Ctrl+W toggles the tools but sets isSandboxMode only when turning
				// them on.
				if (VFInput.shift)
				{
					GameMain.sandboxToolsEnabled = false;
					GameMain.data.gameDesc.isSandboxMode = false;
					DSPGame.WillEnableSandboxTools = false;
					GameMain.data.history.createWithSandboxMode = false;
				}
				else
				{
					GameMain.sandboxToolsEnabled = !GameMain.sandboxToolsEnabled;
					if (GameMain.sandboxToolsEnabled)
					{
						GameMain.data.gameDesc.isSandboxMode = true;
					}
					DSPGame.WillEnableSandboxTools = GameMain.sandboxToolsEnabled;
				}
			}
		}
		if (Input.GetKeyDown(KeyCode.Space))
		{
			Debug.Log(string.Concat(new object[]
			{
				"hand count: ",
				this.player.inhandItemCount,
				"  inc: ",
				this.player.inhandItemInc
			}));
		}
		if (Input.GetKeyDown(KeyCode.PageDown))
		{
			// Saves the final camera pose into the static field.
			PlayerAction_Test.camPose = GameCamera.instance.finalPoser.cameraPose;
		}
		if (Input.GetKeyDown(KeyCode.PageUp))
		{
			PlayerAction_Test.lockCam = !PlayerAction_Test.lockCam;
		}
	}

	/// <summary>
	/// Set only by Left Shift + F4; gates every other key in Update.
	/// </summary>
	public bool active;

	public static CameraPose camPose;

	public static bool lockCam = false;
}
