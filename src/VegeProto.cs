using System;
using UnityEngine;

/// <summary>
/// A kind of vegetation or stone: its model, what mining it gives and how long it takes.
/// </summary>
[Serializable]
public class VegeProto : Proto
{
	public EVegeType Type;

	public string IconPath;

	public int ModelIndex;

	public int HpMax;

	public float CircleRadius;

	/// <summary>
	/// Random scale limits: x, y the horizontal range, z, w the vertical range.
	/// </summary>
	public Vector4 ScaleRange;

	public int[] MiningItem;

	public int[] MiningCount;

	public float[] MiningChance;

	public int MiningTime;

	public int MiningEffect;

	public int MiningAudio;

	public int CollideAudio;

	[NonSerialized]
	public PrefabDesc prefabDesc;

	private Sprite _iconSprite;

	public Sprite iconSprite
	{
		get
		{
			return this._iconSprite;
		}
	}

	/// <summary>
	/// Trees and stones are large; detail vegetation and effects are not.
	/// </summary>
	public static bool IsLargeVege(EVegeType type)
	{
		return type == EVegeType.Normal;
	}

	public void Preload()
	{
		this.name = this.Name.Translate();
		if (!string.IsNullOrEmpty(this.IconPath))
		{
			this._iconSprite = Resources.Load<Sprite>(this.IconPath);
		}
		ModelProto modelProto = (this.ModelIndex > 0) ? LDB.models.Select(this.ModelIndex) : null;
		this.prefabDesc = (modelProto != null) ? modelProto.prefabDesc : PrefabDesc.none;
	}
}
