/*
 * Drives three grid renderers that overlay the local planet while the player builds or plants: the
 * main grid, an altitude grid and a blueprint grid. Start clones each renderer's shared material,
 * so the property writes below change only these renderers and not the shared asset; OnDestroy
 * destroys the clones. Each Update picks the active custom grid, smooths a display scale, chooses
 * tint and reform settings from the command mode, and uploads the platform system's reform data
 * plus a one-frame brush mask into the material's compute buffers. The mask and its GPU buffer
 * belong to one planet: Update rebuilds them through InitReformMap whenever the loaded planet
 * changes, and the game-ended event frees them.
 */
using System;
using UnityEngine;

public class UIBuildingGrid : MonoBehaviour
{
	public Renderer gridRnd;

	public Renderer altGridRnd;

	public Renderer blueprintGridRnd;

	/// <summary>
	/// Clone of gridRnd's material made in Start; every main-grid shader property in Update is
	/// written to this instance.
	/// </summary>
	private Material material;

	private Material altMaterial;

	private Material blueprintMaterial;

	public Color buildColor;

	public Color dismantleColor;

	public Color reformColor;

	public Color upgradeColor;

	public Color downgradeColor;

	public Color blueprintColor;

	/// <summary>
	/// One byte per reform slot of reformMapPlanet's platform system. Update sets the brush cells
	/// to 1 only between the two loops around the GPU upload, so the array is all zero between
	/// frames.
	/// </summary>
	private byte[] reformCursorMap;

	/// <summary>
	/// GPU copy of reformCursorMap with maxReformCount / 4 elements of 4 bytes, so each element
	/// packs four map bytes; for example 1000 slots give 250 elements.
	/// </summary>
	public ComputeBuffer reformCursorBuffer;

	/// <summary>
	/// Planet the map and buffer were sized for, or null when none are allocated; Update compares
	/// it with the current planet to detect a change.
	/// </summary>
	private PlanetData reformMapPlanet;

	/// <summary>
	/// Smoothed grid diameter, kept across frames so the scale can ease toward its target.
	/// </summary>
	private float displayScale;

	private void Start()
	{
		// Instantiate copies the material, and assigning the copy back makes later SetFloat and
		// SetColor calls affect only this renderer.
		material = Instantiate(gridRnd.sharedMaterial);
		gridRnd.sharedMaterial = material;

		altMaterial = Instantiate(altGridRnd.sharedMaterial);
		altGridRnd.sharedMaterial = altMaterial;

		blueprintMaterial = Instantiate(blueprintGridRnd.sharedMaterial);
		blueprintGridRnd.sharedMaterial = blueprintMaterial;

		// Paired with the unsubscribe in OnDestroy so a destroyed component is not called when a
		// game ends.
		GameMain.onGameEnded += OnGameEnded;
	}

	private void OnDestroy()
	{
		if (material != null)
		{
			Destroy(material);
			material = null;
		}
		if (altMaterial != null)
		{
			Destroy(altMaterial);
			altMaterial = null;
		}
		if (blueprintMaterial != null)
		{
			Destroy(blueprintMaterial);
			blueprintMaterial = null;
		}
		GameMain.onGameEnded -= OnGameEnded;
		// The compute buffer holds GPU memory that must be freed with Release rather than left to
		// the garbage collector.
		FreeReformMap();
	}

	private void Update()
	{
		PlanetData localPlanet = GameMain.localPlanet;
		Player mainPlayer = GameMain.mainPlayer;
		PlanetFactory planetFactory = (localPlanet == null) ? null : localPlanet.factory;
		// A planet whose factory is missing or not yet loaded is treated as no planet, which frees
		// the map and hides all grids until loading finishes.
		if (planetFactory == null || !localPlanet.factoryLoaded)
		{
			localPlanet = null;
		}
		// Also runs when the planet becomes null; InitReformMap then only frees and leaves
		// reformMapPlanet null, so it does not run again every frame.
		if (reformMapPlanet != localPlanet)
		{
			InitReformMap(localPlanet);
		}
		PlanetGrid planetGrid = null;
		// activeGridIndex is range-checked against customGrids, so a negative or stale index means
		// no grid is shown.
		if (mainPlayer != null && localPlanet != null && localPlanet.aux != null && localPlanet.aux.activeGridIndex >= 0 && localPlanet.aux.activeGridIndex < localPlanet.aux.customGrids.Count)
		{
			planetGrid = localPlanet.aux.customGrids[localPlanet.aux.activeGridIndex];
		}
		if (planetGrid != null)
		{
			// num2 defaults to the planet diameter. num3 is the diameter of a shell raised 0.2
			// plus 1.3333334 per altitude level; for radius 200 and altitude 2 that is (200 + 0.2
			// + 2.6667) * 2 ≈ 405.73.
			float num = localPlanet.realRadius;
			int altitude = mainPlayer.controller.actionBuild.pathTool.altitude;
			float num2 = num * 2f;
			float num3 = (num + 0.2f + altitude * 1.3333334f) * 2f;
			CommandState cmd = mainPlayer.controller.cmd;
			// While cmd.state is 1 on a non-gas planet, the target diameter follows twice the
			// length of cmd.test. In mode 4 it is kept at least at the raised-surface diameter,
			// 400.4 for radius 200.
			if (cmd.state == 1 && localPlanet.type != EPlanetType.Gas)
			{
				num2 = cmd.test.magnitude * 2f;
				if (cmd.mode == 4)
				{
					float num5 = (num + 0.2f) * 2f;
					num2 = ((num2 > num5) ? num2 : num5);
				}
			}
			// Jumps larger than 10 units snap at once; smaller ones ease 20% per frame, so moving
			// from 400 toward 405 gives 401, then 401.8, and so on.
			if (Mathf.Abs(displayScale - num2) > 10f)
			{
				displayScale = num2;
			}
			else
			{
				displayScale = displayScale * 0.8f + num2 * 0.2f;
			}
			PlatformSystem platformSystem = planetFactory.platformSystem;
			// Number of valid cursor-map indices. It stays 0 when no map exists, so both brush
			// loops below write nothing.
			int num6 = 0;
			if (reformCursorMap != null)
			{
				num6 = reformCursorMap.Length;
				// Asserts the map was sized for this factory's current maxReformCount.
				Assert.False(reformCursorMap.Length != platformSystem.maxReformCount, "断言失败：cursorMap长度不相等");
			}
			PlayerAction_Build actionBuild = mainPlayer.controller.actionBuild;
			BuildTool_Reform reformTool = actionBuild.reformTool;
			ComputeBuffer reformOffsetsBuffer = platformSystem.reformOffsetsBuffer;
			ComputeBuffer reformDataBuffer = platformSystem.reformDataBuffer;
			if (cmd.type == ECommand.Build)
			{
				// During any blueprint mode the main grid is hidden and the blueprint grid takes
				// its place.
				gridRnd.enabled = (actionBuild.blueprintMode == EBlueprintMode.None);
				gridRnd.transform.localScale = new Vector3(displayScale, displayScale, displayScale);
				gridRnd.transform.rotation = planetGrid.rotation;
				altGridRnd.enabled = (altitude > 0);
				altGridRnd.transform.localScale = new Vector3(num3, num3, num3);
				blueprintGridRnd.transform.localScale = new Vector3(num3, num3, num3);
				material.SetFloat("_Segment", (float)planetGrid.segment);
				int[] cursorIndices = reformTool.cursorIndices;
				// Brush cell count, brushSize squared (3 gives 9). Every mode except 4 sets it to
				// 0, so only the reform mode marks cursor cells.
				int num7 = reformTool.brushSize * reformTool.brushSize;
				int mode = cmd.mode;
				Vector4 vector = Vector4.zero;
				if (mode == -1)
				{
					material.SetColor("_TintColor", dismantleColor);
					material.SetFloat("_ReformMode", 0f);
					material.SetFloat("_ZMin", -0.5f);
					num7 = 0;
					if (actionBuild.dismantleTool.cursorType > 0 && actionBuild.dismantleTool.castGround)
					{
						// Grid-aligned box around the dismantle cursor's ground hit. It stays zero
						// when there is no ground hit, and zero is what gets sent to the shader.
						vector = planetGrid.GratboxByCenterSize(actionBuild.dismantleTool.castGroundPos, actionBuild.dismantleTool.cursorSize);
					}
				}
				else if (mode == -2)
				{
					// A non-negative upgradeLevel picks upgradeColor; a negative one picks
					// downgradeColor.
					material.SetColor("_TintColor", (actionBuild.upgradeTool.upgradeLevel >= 0) ? upgradeColor : downgradeColor);
					material.SetFloat("_ReformMode", 0f);
					material.SetFloat("_ZMin", -0.5f);
					num7 = 0;
					if (actionBuild.upgradeTool.cursorType > 0 && actionBuild.upgradeTool.castGround)
					{
						vector = planetGrid.GratboxByCenterSize(actionBuild.upgradeTool.castGroundPos, actionBuild.upgradeTool.cursorSize);
					}
				}
				else if (mode == 4)
				{
					material.SetColor("_TintColor", reformColor);
					material.SetFloat("_ReformMode", 1f);
					material.SetFloat("_ZMin", -1.5f);
					// When disableOrExtra is positive, its center and squared radius are set.
					// Otherwise the _DisableCenter and _DisableSqrDist properties are zeroed.
					material.SetFloat("_DisableOrExtra", (float)reformTool.disableOrExtra);
					if (reformTool.disableOrExtra > 0)
					{
						material.SetVector("_DisableOrExtraCenter", reformTool.disableOrExtraCenter);
						material.SetFloat("_DisableOrExtraSqrDist", reformTool.disableOrExtraSqrRadius);
					}
					else
					{
						material.SetVector("_DisableCenter", Vector4.zero);
						material.SetFloat("_DisableSqrDist", 0f);
					}
				}
				else
				{
					material.SetColor("_TintColor", buildColor);
					material.SetFloat("_ReformMode", 0f);
					material.SetFloat("_ZMin", -0.5f);
					num7 = 0;
				}
				material.SetVector("_CursorGratBox", vector);
				// No brush cells are marked while the pointer is over UI, so no reform highlight
				// shows then.
				if (!VFInput.onGUI)
				{
					for (int i = 0; i < num7; i++)
					{
						int num8 = cursorIndices[i];
						// Indices outside 0..num6-1, including negative entries, are skipped.
						if (num8 >= 0 && num8 < num6)
						{
							reformCursorMap[num8] = 1;
						}
					}
				}
				// When reformData is null, the data buffer is neither filled nor rebound this
				// frame. Offsets and the cursor mask are still uploaded.
				if (platformSystem.reformData != null)
				{
					reformDataBuffer.SetData(platformSystem.reformData);
					material.SetBuffer("_DataBuffer", reformDataBuffer);
				}
				reformOffsetsBuffer.SetData(platformSystem.reformOffsets);
				// The upload happens between marking and clearing, so the GPU receives this
				// frame's brush while the CPU map returns to zero before the next frame.
				reformCursorBuffer.SetData(reformCursorMap);
				material.SetBuffer("_OffsetsBuffer", reformOffsetsBuffer);
				material.SetBuffer("_CursorBuffer", reformCursorBuffer);
				if (!VFInput.onGUI)
				{
					// Uses the same guard and indices as the marking loop, so exactly the bytes
					// set to 1 are reset.
					for (int j = 0; j < num7; j++)
					{
						int num9 = cursorIndices[j];
						if (num9 >= 0 && num9 < num6)
						{
							reformCursorMap[num9] = 0;
						}
					}
				}
				// The altitude grid keeps the state set above when the method returns here.
				if (actionBuild.blueprintMode == EBlueprintMode.None)
				{
					blueprintGridRnd.enabled = false;
					return;
				}
				if (actionBuild.blueprintMode == EBlueprintMode.Copy)
				{
					blueprintMaterial.SetVector("_AnchorPos", Vector4.zero);
					blueprintMaterial.SetColor("_TintColor", blueprintColor);
					// The blueprint shader has a fixed set of 64 numbered box slots. Slots past
					// the active count are zeroed so boxes left over from earlier frames
					// disappear.
					for (int k = 0; k < 64; k++)
					{
						if (k < actionBuild.blueprintCopyTool.curActiveAreaGratBoxCursor)
						{
							blueprintMaterial.SetVector("_CursorGratBox", Vector4.zero);
							blueprintMaterial.SetVector("_CursorGratBox" + k.ToString(), actionBuild.blueprintCopyTool.displayGratBoxArr[k]);
							blueprintMaterial.SetFloat("_CursorGratBoxInfo" + k.ToString(), 0f);
						}
						else
						{
							blueprintMaterial.SetVector("_CursorGratBox", Vector4.zero);
							blueprintMaterial.SetVector("_CursorGratBox" + k.ToString(), Vector4.zero);
							blueprintMaterial.SetFloat("_CursorGratBoxInfo" + k.ToString(), 0f);
						}
					}
					// Preview box and select color depend on the selection method: None clears the
					// box and uses full brightness, Add uses 0.85 and Sub uses 0.15.
					if (actionBuild.blueprintCopyTool.currSelectMethod == BuildTool_BlueprintCopy.SelectMethod.None)
					{
						blueprintMaterial.SetVector("_CursorGratBox", Vector4.zero);
						blueprintMaterial.SetVector("_SelectColor", Vector4.one);
					}
					else if (actionBuild.blueprintCopyTool.currSelectMethod == BuildTool_BlueprintCopy.SelectMethod.Add)
					{
						blueprintMaterial.SetVector("_CursorGratBox", actionBuild.blueprintCopyTool.preSelectGratBox);
						blueprintMaterial.SetVector("_SelectColor", Vector4.one * 0.85f);
					}
					else if (actionBuild.blueprintCopyTool.currSelectMethod == BuildTool_BlueprintCopy.SelectMethod.Sub)
					{
						blueprintMaterial.SetVector("_CursorGratBox", actionBuild.blueprintCopyTool.preSelectGratBox);
						blueprintMaterial.SetVector("_SelectColor", Vector4.one * 0.15f);
					}
					blueprintMaterial.SetFloat("_ShowDivideLine", 1f);
					blueprintMaterial.SetFloat("_DivideLine", actionBuild.blueprintCopyTool.divideLineRad);
					blueprintGridRnd.enabled = true;
					return;
				}
				if (actionBuild.blueprintMode == EBlueprintMode.Paste)
				{
					blueprintMaterial.SetVector("_AnchorPos", actionBuild.blueprintPasteTool.GetAnchorPosition());
					blueprintMaterial.SetVector("_CursorGratBox", Vector4.zero);
					for (int l = 0; l < 64; l++)
					{
						if (l < actionBuild.blueprintPasteTool.gratBoxCursor)
						{
							IntVector4 intVector = actionBuild.blueprintPasteTool.bpGratBoxConditionArr[l];
							blueprintMaterial.SetVector("_CursorGratBox" + l.ToString(), actionBuild.blueprintPasteTool.bpGratBoxArr[l]);
							// Each box's info is 1 when the whole paste cannot be built, and
							// otherwise the sum of the box's four condition components.
							blueprintMaterial.SetFloat("_CursorGratBoxInfo" + l.ToString(), actionBuild.blueprintPasteTool.cannotBuild ? 1f : ((float)(intVector.x + intVector.y + intVector.z + intVector.w)));
						}
						else
						{
							blueprintMaterial.SetVector("_CursorGratBox" + l.ToString(), Vector4.zero);
							blueprintMaterial.SetFloat("_CursorGratBoxInfo" + l.ToString(), 0f);
						}
					}
					blueprintMaterial.SetFloat("_ShowDivideLine", 0f);
					blueprintMaterial.SetColor("_TintColor", blueprintColor);
					blueprintGridRnd.enabled = true;
					return;
				}
			}
			else
			{
				if (cmd.type == ECommand.Plant)
				{
					PlayerAction_Plant actionPlant = mainPlayer.controller.actionPlant;
					// In plant mode the grid shows only while planting or removing.
					gridRnd.enabled = (actionPlant.plantMode || actionPlant.removalMode);
					gridRnd.transform.localScale = new Vector3(displayScale, displayScale, displayScale);
					gridRnd.transform.rotation = planetGrid.rotation;
					material.SetFloat("_Segment", (float)planetGrid.segment);
					Vector4 vector2 = Vector4.zero;
					if (actionPlant.removalMode)
					{
						material.SetColor("_TintColor", dismantleColor);
						material.SetFloat("_ReformMode", 0f);
						material.SetFloat("_ZMin", -0.5f);
						if (actionPlant.removalCursorType > 0 && actionPlant.castGround)
						{
							// As with dismantling, the box stays zero when the removal cursor has
							// no ground hit.
							vector2 = planetGrid.GratboxByCenterSize(actionPlant.castGroundPos, actionPlant.removalCursorSize);
						}
					}
					else
					{
						material.SetColor("_TintColor", buildColor);
						material.SetFloat("_ReformMode", 0f);
						material.SetFloat("_ZMin", -0.5f);
					}
					material.SetVector("_CursorGratBox", vector2);
					return;
				}
				// Any other command hides all three grids.
				gridRnd.enabled = false;
				altGridRnd.enabled = false;
				blueprintGridRnd.enabled = false;
				return;
			}
		}
		else
		{
			gridRnd.enabled = false;
			altGridRnd.enabled = false;
			blueprintGridRnd.enabled = false;
		}
	}

	/// <summary>
	/// Frees any previous map first, so switching planets replaces the buffer instead of leaving it
	/// allocated. With a null planet or factory, everything stays freed.
	/// </summary>
	public void InitReformMap(PlanetData localPlanet)
	{
		FreeReformMap();
		if (localPlanet == null || localPlanet.factory == null)
		{
			return;
		}
		int maxReformCount = localPlanet.factory.platformSystem.maxReformCount;
		reformCursorMap = new byte[maxReformCount];
		// Count / 4 elements of 4 bytes give the buffer the same byte length as the map when
		// maxReformCount is a multiple of 4.
		reformCursorBuffer = new ComputeBuffer(maxReformCount / 4, 4);
		reformMapPlanet = localPlanet;
	}

	/// <summary>
	/// Can be called repeatedly. Clearing reformMapPlanet makes the next Update rebuild the map for
	/// whichever planet is then loaded.
	/// </summary>
	public void FreeReformMap()
	{
		reformCursorMap = null;
		if (reformCursorBuffer != null)
		{
			reformCursorBuffer.Release();
			reformCursorBuffer = null;
		}
		reformMapPlanet = null;
	}

	/// <summary>
	/// If the same planet is still loaded afterward, Update sees reformMapPlanet as null and
	/// reallocates.
	/// </summary>
	public void OnGameEnded()
	{
		FreeReformMap();
	}
}
