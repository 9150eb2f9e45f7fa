/*
 * Keeps one pending placement while building: item and prefab, two local poses, links to
 * neighbouring previews or existing objects by slot and offset, recipe, filter, an int parameter
 * buffer and the build condition, which GetConditionText turns into a translated message.
 * Instances are recycled. ResetAll returns one to its reset defaults, ResetInfos and
 * ClearConnections clear narrower subsets, and Free also drops the buffer. Clone copies another
 * preview's state. The parameter buffer is reused across calls, so paramCount, not the array
 * length, tells how many entries are valid.
 */
using System;
using UnityEngine;

public class BuildPreview
{
	public ItemProto item;

	public PrefabDesc desc;

	public Vector3 lpos;

	public Quaternion lrot;

	public Vector3 lpos2;

	public Quaternion lrot2;

	public int objId;

	public int[] nearestPowerObjId;

	public int coverObjId;

	public bool willRemoveCover;

	public bool willReconstructCover;

	public float genNearColliderArea2;

	/// <summary>
	/// -1 marks no index assigned; ResetAll puts -1 back for this field and the two model fields
	/// below, not 0.
	/// </summary>
	public int previewIndex = -1;

	public int bpgpuiModelId = -1;

	public int bpgpuiModelInstIndex = -1;

	/// <summary>
	/// Links to other previews; the matching ObjId fields name an object instead, which
	/// BuildPreviewModel.ObjectIsBelt reads as an entity pool index when positive and a prebuild
	/// pool index when negative.
	/// </summary>
	public BuildPreview output;

	public BuildPreview input;

	public BuildPreview coverbp;

	public BuildPreview addonbp;

	public int addonObjId;

	public int addonAreaIdx;

	public int outputObjId;

	public int inputObjId;

	public int outputToSlot;

	public int inputFromSlot;

	public int outputFromSlot;

	public int inputToSlot;

	public int outputOffset;

	public int inputOffset;

	public bool needModel;

	public int recipeId;

	public int filterId;

	public bool isConnNode;

	/// <summary>
	/// Read only the first paramCount entries: the buffer survives resets, may be longer than
	/// paramCount, and keeps stale values when paramCount is set to 0.
	/// </summary>
	public int[] parameters;

	public int paramCount;

	public EBuildCondition condition;

	public string conditionText => GetConditionText(condition);

	/// <summary>
	/// Each listed condition maps to a translated message; any other value yields the literal "??"
	/// without translation.
	/// </summary>
	public static string GetConditionText(EBuildCondition _condition)
	{
		return _condition switch
		{
			EBuildCondition.Ok => Localization.Translate("点击鼠标建造"), 
			EBuildCondition.Failure => Localization.Translate("无法在此建造"), 
			EBuildCondition.NotEnoughItem => Localization.Translate("物品不足"), 
			EBuildCondition.NeedTech => Localization.Translate("缺少相应科技"), 
			EBuildCondition.TooShort => Localization.Translate("线路太短"), 
			EBuildCondition.PowerTooClose => Localization.Translate("电力设施相隔太近"), 
			EBuildCondition.WindTooClose => Localization.Translate("风电需间隔距离"), 
			EBuildCondition.GeothermalTooClose => Localization.Translate("地热发电站相隔太近"), 
			EBuildCondition.TowerTooClose => Localization.Translate("运输站相隔太近"), 
			EBuildCondition.EjectorTooClose => Localization.Translate("距离电磁炮太近"), 
			EBuildCondition.MK2MinerTooClose => Localization.Translate("距离大型采矿机太近"), 
			EBuildCondition.BlockTooClose => Localization.Translate("炮口范围禁止建筑"), 
			EBuildCondition.TooClose => Localization.Translate("距离太近"), 
			EBuildCondition.TooFar => Localization.Translate("距离太远"), 
			EBuildCondition.TooSkew => Localization.Translate("偏角太大"), 
			EBuildCondition.TooSteep => Localization.Translate("坡度太陡"), 
			EBuildCondition.TooBend => Localization.Translate("弯曲过度"), 
			EBuildCondition.TooBendToLift => Localization.Translate("转弯不能升降"), 
			EBuildCondition.JointCannotLift => Localization.Translate("端点必须水平"), 
			EBuildCondition.InputConflict => Localization.Translate("输入方向冲突"), 
			EBuildCondition.InputFull => Localization.Translate("输入已满"), 
			EBuildCondition.NeedGround => Localization.Translate("需要地表支撑"), 
			EBuildCondition.NeedWater => Localization.Translate("需要水源"), 
			EBuildCondition.NeedGeothermalResource => Localization.Translate("需要地热资源"), 
			EBuildCondition.NeedResource => Localization.Translate("需要资源"), 
			EBuildCondition.NeedSingleResource => Localization.Translate("需要单一资源"), 
			EBuildCondition.NeedConn => Localization.Translate("需要有效连接"), 
			EBuildCondition.NeedExport => Localization.Translate("需要接口导出"),
			EBuildCondition.NeedAddonStorage => Localization.Translate("需要附加到储物仓"), 
			EBuildCondition.NeedSupport => Localization.Translate("需要支撑"), 
			EBuildCondition.BeltCannotConnectToBuilding => Localization.Translate("传送带不能连此建筑"), 
			EBuildCondition.BeltCannotConnectToBuildingWithInserterTip => Localization.Translate("传送带不能直接输入"), 
			EBuildCondition.Collide => Localization.Translate("与其他物体碰撞"), 
			EBuildCondition.Occupied => Localization.Translate("接口已占用"), 
			EBuildCondition.Covered => Localization.Translate("目标被覆盖"), 
			EBuildCondition.OutOfReach => Localization.Translate("超出建造范围"), 
			EBuildCondition.BuildInEquator => Localization.Translate("采集器只能在赤道上搭建"), 
			EBuildCondition.NotEnoughEnergyToWorkCollection => Localization.Translate("采集器能量不足"), 
			EBuildCondition.OutOfVerticalConstructionHeight => Localization.Translate("超过垂直建造最大高度"), 
			EBuildCondition.BlueprintNeedTech => Localization.Translate("缺少蓝图科技"), 
			EBuildCondition.BlueprintAreaCrossTropic => Localization.Translate("非法跨越回归线"), 
			EBuildCondition.BlueprintAreaNotEnoughSpace => Localization.Translate("蓝图建造空间不足"), 
			EBuildCondition.BlueprintNotAlignTropicAnchor => Localization.Translate("回归线没有对齐"), 
			EBuildCondition.BlueprintWrongTropicRatio => Localization.Translate("错误的回归线比例"), 
			EBuildCondition.BlueprintNeedAddonTheCorrectPosition => Localization.Translate("附加位置错误"), 
			EBuildCondition.ErrorInserterData => Localization.Translate("错误的分拣器数据"), 
			EBuildCondition.ExceededMaximum => Localization.Translate("超过建筑数量最大上限"), 
			EBuildCondition.FieldGeneratorTooClose => Localization.Translate("护盾生成器太近"), 
			EBuildCondition.BattleBaseTooClose => Localization.Translate("战场分析基站间隔太近"), 
			EBuildCondition.BasePitNotClear => Localization.Translate("行星基地未清空"), 
			_ => "??", 
		};
	}

	/// <summary>
	/// Clears every field but keeps the parameters array: SetParameters(0, null) only zeroes
	/// paramCount. A reset preview still differs from a new one, because genNearColliderArea2
	/// becomes 200 here but starts at 0 in a new instance.
	/// </summary>
	public void ResetAll()
	{
		item = null;
		desc = null;
		lpos = Vector3.zero;
		lrot = Quaternion.identity;
		lpos2 = Vector3.zero;
		lrot2 = Quaternion.identity;
		objId = 0;
		nearestPowerObjId = null;
		coverObjId = 0;
		willRemoveCover = false;
		willReconstructCover = false;
		genNearColliderArea2 = 200f;
		output = null;
		input = null;
		coverbp = null;
		addonbp = null;
		addonObjId = 0;
		addonAreaIdx = 0;
		outputObjId = 0;
		inputObjId = 0;
		outputToSlot = 0;
		inputFromSlot = 0;
		outputFromSlot = 0;
		inputToSlot = 0;
		outputOffset = 0;
		inputOffset = 0;
		needModel = false;
		previewIndex = -1;
		bpgpuiModelId = -1;
		bpgpuiModelInstIndex = -1;
		recipeId = 0;
		filterId = 0;
		isConnNode = false;
		SetParameters(0, null);
		condition = EBuildCondition.Ok;
	}

	/// <summary>
	/// Clears links, cover, power-neighbour, recipe and filter data and sets condition back to Ok.
	/// It keeps item, prefab, both poses, needModel, the model indices, isConnNode and parameters,
	/// which describe the placement itself.
	/// </summary>
	public void ResetInfos()
	{
		output = null;
		input = null;
		coverbp = null;
		addonbp = null;
		addonObjId = 0;
		addonAreaIdx = 0;
		objId = 0;
		nearestPowerObjId = null;
		coverObjId = 0;
		willRemoveCover = false;
		willReconstructCover = false;
		genNearColliderArea2 = 200f;
		outputObjId = 0;
		inputObjId = 0;
		outputToSlot = 0;
		inputFromSlot = 0;
		outputFromSlot = 0;
		inputToSlot = 0;
		outputOffset = 0;
		inputOffset = 0;
		recipeId = 0;
		filterId = 0;
		condition = EBuildCondition.Ok;
	}

	/// <summary>
	/// Narrower than ResetInfos: drops links, power neighbours, recipe and filter, but leaves
	/// objId, the cover fields, genNearColliderArea2 and condition unchanged.
	/// </summary>
	public void ClearConnections()
	{
		nearestPowerObjId = null;
		output = null;
		input = null;
		coverbp = null;
		addonbp = null;
		addonObjId = 0;
		addonAreaIdx = 0;
		outputObjId = 0;
		inputObjId = 0;
		outputToSlot = 0;
		inputFromSlot = 0;
		outputFromSlot = 0;
		inputToSlot = 0;
		outputOffset = 0;
		inputOffset = 0;
		recipeId = 0;
		filterId = 0;
	}

	/// <summary>
	/// Unlike ResetAll, also releases the parameter buffer, so the next non-empty SetParameters
	/// allocates a new array.
	/// </summary>
	public void Free()
	{
		ResetAll();
		parameters = null;
	}

	/// <summary>
	/// A null array forces count to 0, and then only paramCount changes while the old buffer
	/// contents remain. Otherwise the buffer is reallocated at exactly count if missing or too
	/// short, or else zeroed whole before copying, so no older values survive past count. Example:
	/// buffer length 8, count 3 clears all 8, copies 3 and sets paramCount to 3. paramArr must hold
	/// at least count entries or Array.Copy throws.
	/// </summary>
	public void SetParameters(int count, int[] paramArr)
	{
		if (paramArr == null)
		{
			count = 0;
		}
		paramCount = count;
		if (count > 0)
		{
			if (parameters == null || parameters.Length < count)
			{
				parameters = new int[paramCount];
			}
			else
			{
				Array.Clear(parameters, 0, parameters.Length);
			}
			Array.Copy(paramArr, parameters, count);
		}
	}

	/// <summary>
	/// Same reuse rule as SetParameters for a single value: a buffer of length 5 is cleared and
	/// kept at length 5, with only index 0 set.
	/// </summary>
	public void SetOneParameter(int param)
	{
		paramCount = 1;
		if (parameters == null || parameters.Length < 1)
		{
			parameters = new int[1];
		}
		else
		{
			Array.Clear(parameters, 0, parameters.Length);
		}
		parameters[0] = param;
	}

	/// <summary>
	/// Value fields are copied, and new arrays are allocated for nearestPowerObjId and parameters
	/// so the two previews never share them. The output, input, coverbp and addonbp references are
	/// shared and still point at the other preview's neighbours. parameters is copied at full
	/// length, not trimmed to paramCount.
	/// </summary>
	public void Clone(BuildPreview other)
	{
		item = other.item;
		desc = other.desc;
		lpos = other.lpos;
		lrot = other.lrot;
		lpos2 = other.lpos2;
		lrot2 = other.lrot2;
		objId = other.objId;
		if (other.nearestPowerObjId == null)
		{
			nearestPowerObjId = null;
		}
		else
		{
			nearestPowerObjId = new int[other.nearestPowerObjId.Length];
			Array.Copy(other.nearestPowerObjId, nearestPowerObjId, nearestPowerObjId.Length);
		}
		coverObjId = other.coverObjId;
		willRemoveCover = other.willRemoveCover;
		willReconstructCover = other.willReconstructCover;
		genNearColliderArea2 = other.genNearColliderArea2;
		output = other.output;
		input = other.input;
		coverbp = other.coverbp;
		addonbp = other.addonbp;
		addonObjId = other.addonObjId;
		addonAreaIdx = other.addonAreaIdx;
		outputObjId = other.outputObjId;
		inputObjId = other.inputObjId;
		outputToSlot = other.outputToSlot;
		inputFromSlot = other.inputFromSlot;
		outputFromSlot = other.outputFromSlot;
		inputToSlot = other.inputToSlot;
		outputOffset = other.outputOffset;
		inputOffset = other.inputOffset;
		needModel = other.needModel;
		previewIndex = other.previewIndex;
		bpgpuiModelId = other.bpgpuiModelId;
		bpgpuiModelInstIndex = other.bpgpuiModelInstIndex;
		recipeId = other.recipeId;
		filterId = other.filterId;
		isConnNode = other.isConnNode;
		if (other.parameters == null)
		{
			parameters = null;
		}
		else
		{
			parameters = new int[other.parameters.Length];
			Array.Copy(other.parameters, parameters, parameters.Length);
		}
		paramCount = other.paramCount;
		condition = other.condition;
	}
}
