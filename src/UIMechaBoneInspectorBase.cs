/*
 * Base for the inspector panels. SetStatic caches shared editor objects, taken from UIRoot and the
 * game data, and clears any bone binding. SetDynamic then binds one bone's armor data and model,
 * or unbinds with 0. SetStatic must run first, because SetDynamic reads mechaArmor and
 * mechaArmorModel.
 */
using System;
using UnityEngine;

public abstract class UIMechaBoneInspectorBase : ManualBehaviour
{
	public float height
	{
		get
		{
			return this._height;
		}
		set
		{
			this._height = value;
			// The height is rounded to the nearest whole pixel.
			this.rectTrans.sizeDelta = new Vector2(this.rectTrans.sizeDelta.x, (float)((int)(this._height + 0.5f)));
		}
	}

	public void SetStatic()
	{
		this.mechaEditor = UIRoot.instance.uiMechaEditor;
		this.boneGroup = this.mechaEditor.boneGroup;
		this.inspector = this.boneGroup.inspector;
		this.rectTrans = (base.transform as RectTransform);
		this.player = (this.data as GameData).mainPlayer;
		this.mecha = this.player.mecha;
		this.mechaArmorModel = this.mechaEditor.mechaArmorModel;
		this.mechaAppearance = this.mechaEditor.mechaAppearance;
		this.mechaArmor = this.mechaEditor.mechaArmor;
		this.selection = this.mechaEditor.selection;
		this.boneId = 0;
		this.boneArmorData = null;
		this.boneArmorModel = null;
	}

	public void SetDynamic(int _boneId)
	{
		this.boneId = _boneId;
		// Only ids above 0 bind; 0 or a negative id clears both references.
		if (this.boneId > 0)
		{
			this.boneArmorData = this.mechaArmor.boneArmors[this.boneId];
			this.boneArmorModel = this.mechaArmorModel.boneModels[this.boneId];
			return;
		}
		this.boneArmorData = null;
		this.boneArmorModel = null;
	}

	[NonSerialized]
	public UIMechaEditor mechaEditor;

	[NonSerialized]
	public UIMechaBoneGroup boneGroup;

	[NonSerialized]
	public UIMechaBoneInspector inspector;

	[NonSerialized]
	public RectTransform rectTrans;

	private float _height;

	[NonSerialized]
	public Player player;

	[NonSerialized]
	public Mecha mecha;

	[NonSerialized]
	public MechaArmorModel mechaArmorModel;

	[NonSerialized]
	public MechaAppearance mechaAppearance;

	[NonSerialized]
	public MechaArmor mechaArmor;

	[NonSerialized]
	public MechaEditorSelection selection;

	[NonSerialized]
	public int boneId;

	[NonSerialized]
	public BoneArmor boneArmorData;

	[NonSerialized]
	public BoneArmorModel boneArmorModel;
}
