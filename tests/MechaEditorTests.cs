// The mecha editor, opened from the mecha window's customise button: a part's colours and its hiding, a bone
// with a voxel filter, a design saved under a name and loaded back, applied to the player's mecha.
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

public class MechaEditorTests
{
	// A new game, the mecha window opened with C and its customise button clicked.
	static UIMechaEditor OpenEditor()
	{
		Play.NewGame();
		UIGame uiGame = UIRoot.instance.uiGame;
		Engine.PressKey(KeyCode.C);
		Play.Frames(1);
		Engine.ReleaseKey(KeyCode.C);
		Assert.True(Play.Until(() => uiGame.mechaWindow.active, 10), "C did not open the mecha window");
		uiGame.mechaWindow.armorCustomizeButton.OnPointerClick(Play.leftClick);
		UIMechaEditor editor = UIRoot.instance.uiMechaEditor;
		Assert.True(Play.Until(() => editor.active, 10), "the customise button did not open the editor");
		Play.Frames(30);
		return editor;
	}

	static void CloseEditor(UIMechaEditor editor)
	{
		DSPGame.ResumeGameFromMechaEditor();
		Play.Frames(2);
		Assert.False(editor.active);
	}

	static UIMechaPartEntry PartEntry(UIMechaEditor editor, int partId)
	{
		return editor.partGroup.GetComponentsInChildren<UIMechaPartEntry>(true).First(e => e.partId == partId && e.inited);
	}

	// Bone 1: the Add button starts the bone brush; a click on the bone, once the camera has turned to it, creates it;
	// its entry selects it and the inspector's second tab shows its filters.
	static UIMechaBoneInspectorFilter BoneFilters(UIMechaEditor editor)
	{
		editor.boneGroup.addButton.onClick.Invoke();
		Play.Frames(2);
		Assert.Equal(UIMechaEditor.EBrushMode.CreateBone, editor.brushMode);
		Play.Frames(60);
		Camera camera = editor.cameraController.editorCamera;
		Vector3 onBone = camera.WorldToScreenPoint(editor.mechaArmorModel.boneModels[1].transform.position);
		Engine.MoveMouse(onBone);
		Play.Frames(5);
		Engine.PressKey(KeyCode.Mouse0);
		Play.Frames(1);
		Engine.ReleaseKey(KeyCode.Mouse0);
		Play.Frames(3);
		Assert.NotNull(GameMain.mainPlayer.mecha.diyAppearance.customArmor.boneArmors[1]);
		MechaEditorTests.BoneEntry(editor).labelButton.OnPointerClick(Play.leftClick);
		Play.Frames(3);
		Assert.Equal(1, editor.selection.boneId);
		editor.boneGroup.inspector.funcButton2.onClick.Invoke();
		Play.Frames(3);
		UIMechaBoneInspectorFilter filters = editor.boneGroup.inspector.filterPanel;
		Assert.True(filters.active, "the filter tab did not open");
		return filters;
	}

	static UIMechaBoneEntry BoneEntry(UIMechaEditor editor)
	{
		return editor.boneGroup.GetComponentsInChildren<UIMechaBoneEntry>(true).First(e => e.boneId == 1 && e.inited);
	}

	// Presses the second (confirming) button of the message box opened last.
	static void Confirm()
	{
		UIMessageBox box = UIRoot.instance.overlayCanvasTop.GetComponentsInChildren<UIMessageBox>(true).Last(b => b.gameObject.activeSelf);
		box.transform.Find("Button 2").GetComponent<Button>().onClick.Invoke();
		Play.Frames(2);
	}

	// The selected part's first colour card opens the picker; a colour typed as a hex code is ended like an edit.
	static void TypeHex(UIMechaEditor editor, string hex)
	{
		editor.partGroup.inspector.colorCards.OnCardButtonClick(0);
		Play.Frames(2);
		UIMechaEditorColorPicker picker = editor.leftColorPicker;
		Assert.True(picker.active, "the colour card did not open the picker");
		picker.hexaDecInputField.text = hex;
		picker.hexaDecInputField.onEndEdit.Invoke(hex);
		Play.Frames(3);
		UIMechaEditorColorPicker.CloseCurrent();
		Play.Frames(1);
	}

	[Fact]
	public void ADesignWithABoneIsSavedLoadedAndApplied()
	{
		UIMechaEditor editor = MechaEditorTests.OpenEditor();
		Play.WithoutFaults(() =>
		{
			Mecha mecha = GameMain.mainPlayer.mecha;
			MechaAppearance diy = mecha.diyAppearance;
			// Part 1: chosen from its entry, coloured from its first card's picker, then hidden.
			MechaEditorTests.PartEntry(editor, 1).labelButton.OnPointerClick(Play.leftClick);
			Play.Frames(3);
			Assert.Equal(1, editor.selection.partId);
			editor.partGroup.inspector.colorCards.OnCardButtonClick(0);
			Play.Frames(2);
			editor.leftColorPicker.HInputField.text = "120";
			Play.Frames(3);
			Color32 picked = diy.partColors[1, 0];
			Assert.True(picked.g > picked.r && picked.g > picked.b, "the picker's hue did not colour the part: " + picked);
			Assert.NotEqual(0UL, diy.partCustomMask & (1UL << 1));
			UIMechaEditorColorPicker.CloseCurrent();
			MechaEditorTests.TypeHex(editor, "3366CC");
			Assert.Equal(new Color32(0x33, 0x66, 0xCC, 255), diy.partColors[1, 0]);
			MechaEditorTests.PartEntry(editor, 1).toggleButton.OnPointerClick(Play.leftClick);
			Play.Frames(2);
			Assert.NotEqual(0UL, diy.partHideMask & (1UL << 1));
			MechaEditorTests.PartEntry(editor, 1).labelButton.OnPointerClick(Play.leftClick);
			Play.Frames(3);

			UIMechaBoneInspectorFilter filters = MechaEditorTests.BoneFilters(editor);
			UIMechaBoneEntry boneEntry = MechaEditorTests.BoneEntry(editor);
			filters.filterProtoButtons[(int)FilterProtoType.Fan].OnPointerClick(Play.leftClick);
			Play.Frames(3);
			Assert.Equal(1, diy.customArmor.boneArmors[1].filter_cnt);
			boneEntry.labelButton.OnPointerClick(Play.leftClick);
			Play.Frames(3);

			// Saved under a name, changed, and loaded back from its entry in the load list.
			string file = GameConfig.mechaFolder + "blue-arm.mecha";
			File.Delete(file);
			editor.saveGroup.fileInput.text = "blue-arm";
			editor.saveGroup.OnSaveButtonClick();
			Play.Frames(2);
			Assert.True(File.Exists(file), "the design was not saved");
			UIMessageBox.CloseTopMessage();
			editor.NewMechaAppearance();
			Play.Frames(3);
			Assert.Null(diy.customArmor.boneArmors[1]);
			Assert.Equal(0UL, diy.partHideMask);
			UIMechaLoadFileEntry entry = editor.loadGroup.GetComponentsInChildren<UIMechaLoadFileEntry>(true).First(e => e.filePath.EndsWith("blue-arm.mecha"));
			entry.loadButton.onClick.Invoke();
			MechaEditorTests.Confirm();
			Play.Frames(3);
			Assert.Equal(new Color32(0x33, 0x66, 0xCC, 255), diy.partColors[1, 0]);
			Assert.NotEqual(0UL, diy.partHideMask & (1UL << 1));
			Assert.Equal(1, diy.customArmor.boneArmors[1].filter_cnt);

			// Applied to the player's mecha, with the materials the bone costs.
			foreach (int itemId in ItemProto.mechaMaterials)
			{
				mecha.diyItems.Alter(itemId, 10000);
			}
			editor.matsGroup.OnApplyClick();
			Play.Frames(2);
			UIMessageBox.CloseTopMessage();
			Assert.Equal(new Color32(0x33, 0x66, 0xCC, 255), mecha.appearance.partColors[1, 0]);
			Assert.NotEqual(0UL, mecha.appearance.partHideMask & (1UL << 1));
			Assert.Equal(1, mecha.appearance.customArmor.boneArmors[1].filter_cnt);
			Assert.True(GameMain.mainPlayer.mechaArmorModel.boneModels[1].hasArmorObject, "the player's mecha does not wear the bone");
			MechaEditorTests.CloseEditor(editor);
		});
	}

	// An extrude filter and a curve filter added to a bone from the filter tab show their panels, which
	// run frame after frame with nothing logged.
	[Fact]
	public void AnExtrudeAndACurveFilterRunWithoutFaults()
	{
		UIMechaEditor editor = MechaEditorTests.OpenEditor();
		Play.WithoutFaults(() =>
		{
			UIMechaBoneInspectorFilter filters = MechaEditorTests.BoneFilters(editor);
			filters.filterProtoButtons[(int)FilterProtoType.Extrude].OnPointerClick(Play.leftClick);
			Play.Frames(3);
			Assert.True(filters.extrudePanel.active, "the extrude filter's panel did not open");
			Play.Frames(300);
			filters.filterProtoButtons[(int)FilterProtoType.CurveX].OnPointerClick(Play.leftClick);
			Play.Frames(3);
			Assert.True(filters.curvePanel.active, "the curve filter's panel did not open");
			Play.Frames(300);
			MechaEditorTests.CloseEditor(editor);
		});
	}

	// A hex code shorter than the field's six digits is not taken: the field shows the last code again and
	// the part keeps its colour.
	[Fact]
	public void AShortHexCodeIsNotTaken()
	{
		UIMechaEditor editor = MechaEditorTests.OpenEditor();
		MechaEditorTests.PartEntry(editor, 2).labelButton.OnPointerClick(Play.leftClick);
		Play.Frames(3);
		MechaEditorTests.TypeHex(editor, "CC3366");
		Assert.Equal(new Color32(0xCC, 0x33, 0x66, 255), GameMain.mainPlayer.mecha.diyAppearance.partColors[2, 0]);
		editor.partGroup.inspector.colorCards.OnCardButtonClick(0);
		Play.Frames(2);
		UIMechaEditorColorPicker picker = editor.leftColorPicker;
		picker.hexaDecInputField.text = "12AB";
		picker.hexaDecInputField.onEndEdit.Invoke("12AB");
		Play.Frames(3);
		Assert.Equal("CC3366", picker.hexaDecInputField.text);
		Assert.Equal(new Color32(0xCC, 0x33, 0x66, 255), GameMain.mainPlayer.mecha.diyAppearance.partColors[2, 0]);
		MechaEditorTests.CloseEditor(editor);
	}

	// A file in the mecha folder that is not a saved design is refused when loaded from its list entry.
	[Fact]
	public void AFileOfTheWrongFormIsRefused()
	{
		UIMechaEditor editor = MechaEditorTests.OpenEditor();
		string file = GameConfig.mechaFolder + "not-a-design.mecha";
		File.WriteAllText(file, "a saved game, not a design");
		editor.loadGroup.RefreshFileEntries();
		Play.Frames(2);
		UIMechaLoadFileEntry entry = editor.loadGroup.GetComponentsInChildren<UIMechaLoadFileEntry>(true).First(e => e.filePath.EndsWith("not-a-design.mecha"));
		entry.loadButton.onClick.Invoke();
		MechaEditorTests.Confirm();
		Assert.NotEqual(file, editor.mechaFilename);
		Assert.True(UIMessageBox.CloseTopMessage(), "no message told that the load failed");
		File.Delete(file);
		MechaEditorTests.CloseEditor(editor);
	}
}
