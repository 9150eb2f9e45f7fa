/*
 * Describes one built-in input binding: its name and id, its default CombineKey, whether players
 * may rebind it, and a conflict group bit mask. The integer constants are the fixed ids of the
 * bindings. IsKeyVaild checks a proposed override against every other binding in the global table,
 * comparing groups through conflictKeyGroup, which strips the USE_KEYBOARD and USE_MOUSE flags.
 */
using System;

[Serializable]
public struct BuiltinKey
{
	public string name;

	public int id;

	public CombineKey key;

	public bool canOverride;

	/// <summary>
	/// Bit mask of groups: two bindings conflict only if their masks share a bit once USE_KEYBOARD
	/// and USE_MOUSE are removed.
	/// </summary>
	public int conflictGroup;

	public const int 镜头旋转 = 48;

	public const int 镜头翻滚 = 49;

	public const int 镜头拉近 = 50;

	public const int 镜头拉远 = 51;

	public const int 向前移动 = 1;

	public const int 向后移动 = 2;

	public const int 向左移动 = 3;

	public const int 向右移动 = 4;

	public const int 移动至目标 = 5;

	public const int 采集 = 7;

	public const int 下达多个指令 = 6;

	public const int 跳跃 = 8;

	public const int 起飞 = 9;

	public const int 飞行上升0 = 10;

	public const int 飞行上升1 = 11;

	public const int 飞行上升2 = 12;

	public const int 飞行下降0 = 13;

	public const int 飞行下降1 = 14;

	public const int 飞行下降2 = 15;

	public const int 航行左侧飞0 = 16;

	public const int 航行左侧飞1 = 17;

	public const int 航行左侧飞2 = 18;

	public const int 航行右侧飞0 = 19;

	public const int 航行右侧飞1 = 20;

	public const int 航行右侧飞2 = 21;

	public const int 航行模式加速 = 22;

	public const int 航行模式切换鼠标锁定 = 23;

	public const int 开启曲速 = 24;

	public const int 确认建造0 = 25;

	public const int 确认建造1 = 26;

	public const int 确认建造2 = 27;

	public const int 复制建筑操作 = 28;

	public const int 清除分拣器0 = 83;

	public const int 清除分拣器1 = 84;

	public const int 打开建筑面板 = 29;

	public const int 快捷交换物品 = 89;

	public const int 快捷填充材料 = 90;

	public const int 快捷取出产物 = 91;

	public const int 复制配方 = 30;

	public const int 粘贴配方 = 31;

	public const int 复制蓝图 = 85;

	public const int 粘贴蓝图 = 86;

	public const int 关闭面板0 = 32;

	public const int 关闭面板1 = 33;

	public const int 打开物品清单 = 34;

	public const int 打开制造面板 = 35;

	public const int 打开机体面板 = 36;

	public const int 打开指引手册 = 37;

	public const int 打开分析面板 = 38;

	public const int 打开科技树 = 39;

	public const int 打开蓝图库0 = 87;

	public const int 打开蓝图库1 = 88;

	public const int 打开详情显示 = 40;

	public const int 开启关闭夜晚指示灯光 = 41;

	public const int 打开行星视图 = 42;

	public const int 镜头对准北极 = 43;

	public const int 打开星图 = 44;

	public const int 摆正视角 = 45;

	public const int 打开戴森球面板 = 46;

	public const int 打开游戏菜单 = 47;

	public const int 进入战斗模式 = 92;

	public const int 进入建造模式 = 52;

	public const int 进入拆除模式 = 53;

	public const int 进入升级模式 = 81;

	public const int 连锁拆除升级 = 82;

	public const int 上帝建造模式机甲移动 = 54;

	public const int 顺时针旋转建筑0 = 55;

	public const int 顺时针旋转建筑1 = 56;

	public const int 逆时针旋转建筑 = 57;

	public const int 切换分流器样式 = 58;

	public const int 扩大地基光标 = 59;

	public const int 缩小地基光标 = 60;

	public const int 采矿机忽略网格吸附 = 61;

	public const int 传送带不吸附建筑 = 62;

	public const int 传送带搭建目标高度升高一级 = 63;

	public const int 传送带搭建目标高度降低一级 = 64;

	public const int 重置传送带搭建目标高度 = 65;

	public const int 切换传送带路径 = 66;

	public const int 向右切换分拣器设置0 = 68;

	public const int 向右切换分拣器设置1 = 69;

	public const int 向左切换分拣器设置 = 70;

	public const int 拿起物品 = 71;

	public const int 拆分物品 = 72;

	public const int 拿起多格同类物品 = 73;

	public const int 拿起全部同类物品 = 74;

	public const int 拿起任意数量同类物品 = 75;

	public const int 放回物品 = 76;

	public const int 转移一组物品 = 77;

	public const int 转移全部物品 = 78;

	public const int 隐藏UI = 79;

	public const int 显示帧率 = 80;

	public const int MAX = 256;

	/// <summary>
	/// Flag bits inside conflictGroup; conflictKeyGroup strips them so they never count as a shared
	/// group.
	/// </summary>
	public const int USE_KEYBOARD = 2048;

	public const int USE_MOUSE = 4096;

	public BuiltinKey(string _name, int _id, int _keyCode, byte _modifier, ECombineKeyAction _action, bool _noneKey, bool _canOverride, int _conflictGroup)
	{
		name = _name;
		id = _id;
		key = new CombineKey(_keyCode, _modifier, _action, _noneKey);
		canOverride = _canOverride;
		conflictGroup = _conflictGroup;
	}

	/// <summary>
	/// Returns false when this binding can't be overridden. It also returns false when
	/// overrideKey[id] equals the effective key of another binding in an overlapping group, meaning
	/// that binding's override, or its default when the override slot IsNull. The id parameter, not
	/// the field, selects both the proposed key and the binding skipped. overrideKey is indexed by
	/// binding id, so it must cover every id in the table.
	/// </summary>
	public bool IsKeyVaild(int id, CombineKey[] overrideKey)
	{
		BuiltinKey[] builtinKeys = DSPGame.key.builtinKeys;
		int count = builtinKeys.Length;
		if (!canOverride)
		{
			return false;
		}
		for (int i = 0; i < count; i++)
		{
			BuiltinKey builtinKey = builtinKeys[i];
			if (builtinKey.id != id)
			{
				if (overrideKey[builtinKey.id].IsNull())
				{
					// Example: groups 4096|3 and 2 reduce to 3 & 2 = 2, so the two keys are
					// compared. A group of only 4096 reduces to 0 and never conflicts.
					if ((conflictKeyGroup & builtinKey.conflictKeyGroup) > 0 && builtinKey.key.IsEquals(overrideKey[id].keyCode, overrideKey[id].modifier, overrideKey[id].noneKey))
					{
						return false;
					}
				}
				else if ((conflictKeyGroup & builtinKey.conflictKeyGroup) > 0 && overrideKey[builtinKey.id].IsEquals(overrideKey[id].keyCode, overrideKey[id].modifier, overrideKey[id].noneKey))
				{
					return false;
				}
			}
		}
		return true;
	}

	public int conflictKeyGroup
	{
		get
		{
			int group = conflictGroup;
			if ((conflictGroup & USE_MOUSE) > 0)
			{
				group &= ~USE_MOUSE;
			}
			if ((conflictGroup & USE_KEYBOARD) > 0)
			{
				group &= ~USE_KEYBOARD;
			}
			return group;
		}
	}
}
