/*
 * Builds and tears down a standalone mecha used by the mecha editor. CreateDIY instantiates the
 * player proto's DIY prefab under a parent; Init then creates the armor model and animator before
 * initializing them, and Free reverses this. Per-frame helpers add part colliders once the
 * animator is stable and map editor selection, hover, brush and function state onto part and bone
 * select states. SaturatedColor remaps a color's saturation and brightness.
 */
using UnityEngine;

public class MechaDIY : MonoBehaviour
{
	public Player player;

	public Mecha mecha;

	[System.NonSerialized]
	public UIMechaEditor mechaEditor;

	public MechaDIYAnimator animator;

	public MechaArmorModel mechaArmorModel;

	/// <summary>
	/// Records whether part colliders currently exist, so baking and removal happen once per change
	/// of animator stability.
	/// </summary>
	private bool colliderBaked;

	/// <summary>
	/// Returns null when the proto or the prefab is missing. If the prefab has no MechaDIY, the
	/// instance is destroyed and null is returned. The object is activated only after Init.
	/// </summary>
	public static MechaDIY CreateDIY(Player player, UIMechaEditor editor, Transform parent)
	{
		PlayerProto playerProto = LDB.players.Select(player.protoId);
		if (playerProto != null)
		{
			GameObject gameObject = Resources.Load<GameObject>(playerProto.DIYPath);
			if (gameObject != null)
			{
				GameObject obj = Object.Instantiate(gameObject);
				obj.name = gameObject.name;
				obj.transform.parent = parent;
				obj.transform.localPosition = Vector3.zero;
				obj.transform.localRotation = Quaternion.identity;
				obj.transform.localScale = Vector3.one;
				MechaDIY component = obj.GetComponent<MechaDIY>();
				if (component != null)
				{
					component.Init(player, editor);
					obj.SetActive(value: true);
				}
				else
				{
					Object.Destroy(obj);
				}
				return component;
			}
		}
		return null;
	}

	/// <summary>
	/// Takes a ref so that the caller's field is nulled after Free and destroy.
	/// </summary>
	public static void DestroyDIY(ref MechaDIY diy)
	{
		if (diy != null)
		{
			diy.Free();
			Object.Destroy(diy.gameObject);
			diy = null;
		}
	}

	/// <summary>
	/// Both objects are created before either is initialized. The armor model is initialized with
	/// the player; if it is not player.mechaArmorModel, its isMain becomes false and it reads
	/// diyAppearance.
	/// </summary>
	public void Init(Player _player, UIMechaEditor editor)
	{
		player = _player;
		mechaEditor = editor;
		mecha = player.mecha;
		mechaArmorModel._Create();
		animator._Create();
		mechaArmorModel._Init(_player);
		animator._Init(_player);
	}

	public void Free()
	{
		player = null;
		mecha = null;
		mechaArmorModel._Free();
		animator._Free();
		mechaArmorModel._Destroy();
		animator._Destroy();
	}

	public void UpdateBakingPartColliders()
	{
		if (animator.stable)
		{
			if (!colliderBaked)
			{
				mechaArmorModel.BakePartColliders();
			}
			colliderBaked = true;
			return;
		}
		if (colliderBaked)
		{
			mechaArmorModel.RemovePartColliders();
		}
		colliderBaked = false;
	}

	public void UpdateSelectStates()
	{
		MechaEditorSelection selection = mechaEditor.selection;
		bool num = mechaEditor.leftColorPicker.active || mechaEditor.bottomColorPicker.active;
		PartArmorModel[] array = mechaArmorModel.partModels;
		BoneArmorModel[] array2 = mechaArmorModel.boneModels;
		// The inspector function index applies only when a bone id above zero is selected;
		// otherwise 0 selects the plain selection and hover handling.
		int num2 = ((selection.boneId > 0) ? mechaEditor.boneGroup.inspector.functionIndex : 0);
		PartArmorModel[] array3 = array;
		foreach (PartArmorModel partArmorModel in array3)
		{
			if (partArmorModel == null)
			{
				continue;
			}
			// With the CreateBone brush or function 2, parts whose first palette use is not 2 are
			// marked with state 2 and the rest revert. Function 1 marks every part with state 2.
			if (mechaEditor.brushMode == UIMechaEditor.EBrushMode.CreateBone)
			{
				if (partArmorModel.paletteUse[0] != 2)
				{
					partArmorModel.SetSelectState(2, num);
				}
				else
				{
					partArmorModel.RevertSelectState();
				}
			}
			else if (num2 == 1)
			{
				partArmorModel.SetSelectState(2, num);
			}
			else if (num2 == 2)
			{
				if (partArmorModel.paletteUse[0] != 2)
				{
					partArmorModel.SetSelectState(2, num);
				}
				else
				{
					partArmorModel.RevertSelectState();
				}
			}
			else if (partArmorModel.partId == selection.partId)
			{
				partArmorModel.SetSelectState(1, num);
			}
			else if (partArmorModel.partId == selection.hoverPartId)
			{
				partArmorModel.SetSelectState(-1, num);
			}
			else
			{
				partArmorModel.RevertSelectState();
			}
		}
		BoneArmorModel[] array4 = array2;
		foreach (BoneArmorModel boneArmorModel in array4)
		{
			if (boneArmorModel == null)
			{
				continue;
			}
			// Under functions 1-3, the selected bone always gets state 1 with the flag forced
			// true. The brush mode is not checked for bones.
			if (num2 == 1)
			{
				if (boneArmorModel.boneId == selection.boneId)
				{
					boneArmorModel.SetSelectState(1, true);
				}
				else
				{
					boneArmorModel.SetSelectState(2, num);
				}
			}
			else if (num2 == 2)
			{
				if (boneArmorModel.boneId == selection.boneId)
				{
					boneArmorModel.SetSelectState(1, true);
				}
				else
				{
					boneArmorModel.SetSelectState(2, num);
				}
			}
			else if (num2 == 3)
			{
				if (boneArmorModel.boneId == selection.boneId)
				{
					boneArmorModel.SetSelectState(1, true);
				}
				else if (boneArmorModel.boneId == selection.hoverBoneId)
				{
					boneArmorModel.SetSelectState(-1, num);
				}
				else
				{
					boneArmorModel.RevertSelectState();
				}
			}
			else if (boneArmorModel.boneId == selection.boneId)
			{
				boneArmorModel.SetSelectState(1, num);
			}
			else if (boneArmorModel.boneId == selection.hoverBoneId)
			{
				boneArmorModel.SetSelectState(-1, num);
			}
			else
			{
				boneArmorModel.RevertSelectState();
			}
		}
	}

	/// <summary>
	/// Black maps to gray 0.595, because both its saturation and brightness become 0 and V becomes
	/// 0.7×0.85. White maps to about 0.81, with V about 0.849 before the remap. Saturation never
	/// exceeds 0.9 and brightness is capped at 0.95.
	/// </summary>
	public static Color SaturatedColor(Color color)
	{
		Color.RGBToHSV(color, out var H, out var S, out var V);
		S *= Mathf.Pow(Mathf.Lerp(V, (3f - V - V) * V * V, 0.7f), 0.6f) * 1.3f;
		if (S > 1f)
		{
			S = 1f;
		}
		S = Mathf.Pow(S, 0.8f) * 0.9f;
		// Weighted luminance. The 0.001 term keeps the division finite for black.
		float num = color.r * 0.32f + color.g * 0.43f + color.b * 0.25f;
		float num2 = 0.85f * V / (num + 0.001f);
		V *= num2;
		V = 0.3f * V + 0.7f;
		V *= 0.85f;
		if (V > 0.95f)
		{
			V = 0.95f;
		}
		Color result = Color.HSVToRGB(H, S, V);
		result.a = 1f;
		return result;
	}
}
