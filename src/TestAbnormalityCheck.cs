/*
 * Exposes the save's abnormality records and a set of developer edits through inspector fields.
 * Update runs every frame and refreshes the save's creation time and abnormality state. It
 * snapshots or writes back parameters of whichever assembler, generator, miner or tank window is
 * open, and rebuilds displayDatas from the runtime abnormality records. GameTick applies changes
 * to game history, the mecha, the local star and the account, each behind a boolean that is
 * cleared when acted on. The static instance points at the live component between Start and
 * OnDestroy.
 */
using System;
using ABN;
using UnityEngine;

public class TestAbnormalityCheck : MonoBehaviour
{
	private void Start()
	{
		// -1 marks no selected assembler, recipe or generator, so the first window opened always
		// differs and loads a snapshot.
		TestAbnormalityCheck.instance = this;
		this.curAssemblerId = -1;
		this.curAssemblerRecipeId = -1;
		this.curPowerGenId = -1;
		// Starts with ten display slots, and Update grows the array in steps of ten.
		this.displayDatas = new TestAbnormalityCheck.AbnormalityDisplay[10];
	}

	private void OnDestroy()
	{
		TestAbnormalityCheck.instance = null;
	}

	private void Update()
	{
		if (GameMain.data == null)
		{
			return;
		}
		GameAbnormalityData_0925 abnormalData = GameMain.data.abnormalData;
		// Refreshed every frame, so inspector edits to these fields are overwritten.
		this.createTime = GameMain.data.gameDesc.creationTime.ToString("yyyy-MM-dd HH:mm:ss");
		this.checkVersion = abnormalData.checkVersion;
		this.gameAbnormalState = (abnormalData.NothingAbnormal() ? "未检测到异常" : "检测到异常！");
		if (this.printDysonPower)
		{
			this.printDysonPower = false;
			// Finds the sphere whose star is the local star, with null entries in dysonSpheres
			// passed over by the null-conditional access; nothing is logged away from a star or
			// when that star has no sphere.
			if (GameMain.localStar != null)
			{
				DysonSphere dysonSphere = null;
				for (int i = 0; i < GameMain.data.dysonSpheres.Length; i++)
				{
					if (GameMain.data.dysonSpheres[i]?.starData == GameMain.localStar)
					{
						dysonSphere = GameMain.data.dysonSpheres[i];
						break;
					}
				}
				if (dysonSphere != null)
				{
					// Total power is cell points times solarSailEnergyPerTick plus structure
					// points times dysonFrameEnergyPerTick, each multiplied by 60.
					Debug.Log(string.Format("totalSp:{0}  totalCp:{1}  totalPower:{2}", dysonSphere.totalConstructedStructurePoint, dysonSphere.totalConstructedCellPoint, dysonSphere.totalConstructedCellPoint * Configs.freeMode.solarSailEnergyPerTick * 60L + dysonSphere.totalConstructedStructurePoint * Configs.freeMode.dysonFrameEnergyPerTick * 60L));
				}
			}
		}
		// Values are copied only when the assembler or its recipe changes, so inspector edits are
		// not overwritten each frame; the four arrays are assigned by reference, so editing their
		// elements changes the assembler's own arrays.
		if ((UIGame.uiPanelActiveMask & EUIPanel.Assembler) == EUIPanel.Assembler)
		{
			int assemblerId = UIRoot.instance.uiGame.assemblerWindow.assemblerId;
			AssemblerComponent assemblerComponent = GameMain.data.localPlanet.factory.factorySystem.assemblerPool[assemblerId];
			if (this.curAssemblerRecipeId != assemblerComponent.recipeId || assemblerId != this.curAssemblerId)
			{
				this.curAssemblerId = assemblerId;
				this.curAssemblerRecipeId = assemblerComponent.recipeId;
				this.items = assemblerComponent.requires;
				this.itemCounts = assemblerComponent.requireCounts;
				this.products = assemblerComponent.products;
				this.productCounts = assemblerComponent.productCounts;
			}
		}
		else
		{
			// Closing the window resets the id, so reopening the same assembler reloads it.
			this.curAssemblerId = -1;
		}
		if ((UIGame.uiPanelActiveMask & EUIPanel.PowerGenerator) == EUIPanel.PowerGenerator)
		{
			int generatorId = UIRoot.instance.uiGame.generatorWindow.generatorId;
			PlanetFactory factory = UIRoot.instance.uiGame.generatorWindow.factory;
			if (factory != null)
			{
				PowerGeneratorComponent powerGeneratorComponent = factory.powerSystem.genPool[generatorId];
				// The first frame on a generator only loads its values; edits are written back on
				// a later frame when modPowerGenVal is set, through the pool slot.
				if (this.curPowerGenId != generatorId)
				{
					this.curPowerGenId = generatorId;
					this.genEnnergyPerTick = powerGeneratorComponent.genEnergyPerTick;
					this.useFuelPerTick = powerGeneratorComponent.useFuelPerTick;
				}
				else if (this.modPowerGenVal)
				{
					this.modPowerGenVal = false;
					factory.powerSystem.genPool[generatorId].genEnergyPerTick = this.genEnnergyPerTick;
					factory.powerSystem.genPool[generatorId].useFuelPerTick = this.useFuelPerTick;
				}
			}
		}
		else
		{
			this.curPowerGenId = -1;
		}
		if ((UIGame.uiPanelActiveMask & EUIPanel.Miner) == EUIPanel.Miner)
		{
			int minerId = UIRoot.instance.uiGame.minerWindow.minerId;
			PlanetFactory factory2 = UIRoot.instance.uiGame.minerWindow.factory;
			if (factory2 != null)
			{
				MinerComponent minerComponent = factory2.factorySystem.minerPool[minerId];
				// Same load-then-write pattern for the miner's speed.
				if (this.curMinerId != minerId)
				{
					this.curMinerId = minerId;
					this.minerSpeed = minerComponent.speed;
				}
				else if (this.modMinerVal)
				{
					this.modMinerVal = false;
					factory2.factorySystem.minerPool[minerId].speed = this.minerSpeed;
				}
			}
		}
		else
		{
			this.curMinerId = -1;
		}
		// The tank is gated by the window's active flag instead of the panel mask, and it follows
		// the same load-then-write pattern for fluid id and count.
		if (UIRoot.instance != null && UIRoot.instance.uiGame.tankWindow.active)
		{
			UITankWindow tankWindow = UIRoot.instance.uiGame.tankWindow;
			int tankId = tankWindow.tankId;
			PlanetFactory factory3 = tankWindow.factory;
			if (factory3 != null)
			{
				TankComponent tankComponent = factory3.factoryStorage.tankPool[tankId];
				if (this.curTankId != tankId)
				{
					this.curTankId = tankId;
					this.tankItem = tankComponent.fluidId;
					this.tankCap = tankComponent.fluidCount;
				}
				else if (this.modTankVal)
				{
					this.modTankVal = false;
					factory3.factoryStorage.tankPool[tankId].fluidId = this.tankItem;
					factory3.factoryStorage.tankPool[tankId].fluidCount = this.tankCap;
				}
			}
		}
		else
		{
			this.curTankId = -1;
		}
		if (this.showMessageBox)
		{
			this.showMessageBox = false;
			// Shows a box with two buttons built from the title, text and button fields.
			UIMessageBox.Show(this.title, this.text, this.btn1, this.btn2, 2, null, null);
		}
		// Clear resets only name and time, so protoId, index and printDetail stay in slots past
		// the new count.
		for (int j = 0; j < this.displayDatas.Length; j++)
		{
			this.displayDatas[j].Clear();
		}
		int num = abnormalData.runtimeDatas.Length;
		int num2 = 0;
		// Only records with a non-zero protoId are listed, packed from slot 0: protoIds [0, 5, 0,
		// 7] fill slot 0 with index 1 and slot 1 with index 3.
		for (int k = 0; k < num; k++)
		{
			if (abnormalData.runtimeDatas[k].protoId != 0)
			{
				AbnormalityProto abnormalityProto = LDB.abnormalities.Select(abnormalData.runtimeDatas[k].protoId);
				// When every slot is used, the array grows by ten before the write.
				if (this.displayDatas.Length < num2 + 1)
				{
					Array.Resize<TestAbnormalityCheck.AbnormalityDisplay>(ref this.displayDatas, this.displayDatas.Length + 10);
				}
				this.displayDatas[num2].name = abnormalityProto.name;
				this.displayDatas[num2].protoId = abnormalityProto.ID;
				this.displayDatas[num2].index = k;
				this.displayDatas[num2].abnormalityTime = abnormalData.runtimeDatas[k].triggerTime;
				// printDetail belongs to the slot, not the record, so it prints whichever record
				// lands in that slot on this frame and is then cleared.
				if (this.displayDatas[num2].printDetail)
				{
					this.displayDatas[num2].printDetail = false;
					Debug.LogWarning(abnormalData.runtimeDatas[k].ToDebugString());
				}
				num2++;
			}
		}
	}

	/// <summary>
	/// Each block acts only when its flag is set and clears the flag before making its change.
	/// </summary>
	public void GameTick(long time)
	{
		GameData data = GameMain.data;
		if (this.addConsumption)
		{
			this.addConsumption = false;
			if (GameMain.statistics != null && GameMain.localPlanet != null)
			{
				// Adds consumption to the local factory's consume counter for itemId; skipped
				// without statistics or a local planet.
				GameMain.statistics.production.factoryStatPool[GameMain.localPlanet.factory.index].consumeRegister[this.itemId] += this.consumption;
			}
		}
		if (this.unlockRecipe)
		{
			this.unlockRecipe = false;
			data.history.UnlockRecipe(this.recipeId);
		}
		if (this.unlockTech)
		{
			this.unlockTech = false;
			data.history.UnlockTech(this.techId);
		}
		if (this.modItemProto)
		{
			this.modItemProto = false;
			// Each trigger adds another 100 to the stack size of item 1001.
			LDB.items.Select(1001).StackSize += 100;
		}
		if (this.modCostRate)
		{
			this.modCostRate = false;
			data.history.miningCostRate = this.costRate;
		}
		if (this.modMiningSpeed)
		{
			this.modMiningSpeed = false;
			data.history.miningSpeedScale = this.miningSpeed;
		}
		if (this.modWalkSpeed)
		{
			this.modWalkSpeed = false;
			data.mainPlayer.mecha.walkSpeed = this.walkSpeed;
		}
		if (this.modDroneSpeed)
		{
			this.modDroneSpeed = false;
			data.history.constructionDroneSpeed = this.droneSpeed;
		}
		if (this.modDroneCount)
		{
			this.modDroneCount = false;
			data.mainPlayer.mecha.constructionModule.droneCount = this.droneCount;
		}
		if (this.modDroneTaskCount)
		{
			this.modDroneTaskCount = false;
			data.history.constructionDroneMovement = this.droneTaskCount;
		}
		if (this.modCoreEnergy)
		{
			this.modCoreEnergy = false;
			data.mainPlayer.mecha.coreEnergyCap = this.coreEnergy;
		}
		if (this.modStarValue)
		{
			this.modStarValue = false;
			if (data.localStar != null)
			{
				data.localStar.mass = this.starMass;
				data.localStar.luminosity = this.starLumino;
			}
		}
		// Copies the star's current mass and luminosity into the fields, so a following
		// modStarValue starts from live values.
		if (this.getCurValue)
		{
			this.getCurValue = false;
			// Reads localStar only when there is one, like modStarValue above.
			if (data.localStar != null)
			{
				this.starMass = data.localStar.mass;
				this.starLumino = data.localStar.luminosity;
			}
		}
		if (this.modAccountInfo)
		{
			this.modAccountInfo = false;
			// Replaces the save's account with AccountData.NULL.
			GameMain.data.account = AccountData.NULL;
		}
		if (this.clearAbnormality)
		{
			this.clearAbnormality = false;
			// displayDatas shows each listed record's runtimeDatas position in its index field.
			GameMain.data.abnormalData.ClearAbnormality(this.index);
		}
	}

	/// <summary>
	/// Set in Start and cleared in OnDestroy.
	/// </summary>
	public static TestAbnormalityCheck instance;

	/// <summary>
	/// Compact view of the non-empty runtime records, rebuilt each frame; it can be longer than the
	/// number of records listed.
	/// </summary>
	public TestAbnormalityCheck.AbnormalityDisplay[] displayDatas;

	[Header("存档创建时间")]
	public string createTime;

	[Header("检测版本")]
	public int checkVersion;

	public string gameAbnormalState;

	[Header("打印当前星系结构点数&细胞点数&戴森球总发电量")]
	public bool printDysonPower;

	[Header("开启打印老版本异常信息")]
	public bool openPrintOldGameInfo;

	[Header("显示MessageBox")]
	public bool showMessageBox;

	public string title;

	public string text;

	public string btn1;

	public string btn2;

	[Header("*增加物品消耗量")]
	public bool addConsumption;

	public int itemId;

	public int consumption;

	[Header("*直接解锁公式")]
	public bool unlockRecipe;

	public int recipeId;

	[Header("*直接解锁科技")]
	public bool unlockTech;

	public int techId;

	[Header("*修改ItemProto")]
	public bool modItemProto;

	[Header("*修改矿物消耗率")]
	public bool modCostRate;

	public float costRate;

	[Header("*修改矿物采集速率")]
	public bool modMiningSpeed;

	public float miningSpeed;

	[Header("*修改玩家行走速度")]
	public bool modWalkSpeed;

	public float walkSpeed;

	[Header("*修改无人机速度")]
	public bool modDroneSpeed;

	public float droneSpeed;

	[Header("*修改无人机数量")]
	public bool modDroneCount;

	public int droneCount;

	[Header("*修改无人机建设数")]
	public bool modDroneTaskCount;

	public int droneTaskCount;

	[Header("*修改核心最大能量")]
	public bool modCoreEnergy;

	public double coreEnergy;

	[Header("*修改当前恒星质量与光度")]
	public bool modStarValue;

	public float starMass;

	public float starLumino;

	public bool getCurValue;

	/// <summary>
	/// curAssemblerId and curAssemblerRecipeId form the snapshot key, and -1 means no assembler
	/// window is open.
	/// </summary>
	[Header("*修改当前制造设备已选公式")]
	public int curAssemblerId;

	public int curAssemblerRecipeId;

	public int[] items;

	public int[] itemCounts;

	public int[] products;

	public int[] productCounts;

	[Header("*修改当前发电设备参数")]
	public bool modPowerGenVal;

	public int curPowerGenId;

	public long genEnnergyPerTick;

	public long useFuelPerTick;

	[Header("*修改当前挖矿设备参数")]
	public bool modMinerVal;

	public int curMinerId;

	public int minerSpeed;

	[Header("*修改当前储液罐参数")]
	public bool modTankVal;

	public int curTankId;

	public int tankItem;

	public int tankCap;

	[Header("*修改存档账号信息")]
	public bool modAccountInfo;

	[Header("*清除异常")]
	public int index;

	public bool clearAbnormality;

	[Serializable]
	public struct AbnormalityDisplay
	{
		/// <summary>
		/// Resets only the text and time, and the rest of the slot keeps its values.
		/// </summary>
		public void Clear()
		{
			this.name = "";
			this.abnormalityTime = 0L;
		}

		public string name;

		public int protoId;

		[Header("数据index")]
		public int index;

		[Header("检测时间")]
		public long abnormalityTime;

		[Header("打印异常详情")]
		public bool printDetail;
	}
}
