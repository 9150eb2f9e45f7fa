using System;
using UnityEngine;

/// <summary>
/// A fleet the mecha or a battle base can command: ground or space, its model and icon.
/// </summary>
[Serializable]
public class FleetProto : Proto
{
	public bool IsSpace;

	public string IconPath;

	public int ModelIndex;

	/// <summary>
	/// The space fleets the mecha can be set up with, the first being its default.
	/// </summary>
	public static readonly int[] kMechaFleetSpaceIds = new int[] { 2 };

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
