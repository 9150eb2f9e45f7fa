/*
 * Shows three performance breakdowns, each as a sector graph plus a scrollable three-column text
 * table: CPU time per work entry, GPU object and vertex counts, and save-data sizes with save and
 * load timings. All figures are read from static arrays on PerformanceMonitor, and in each array
 * index 1 is the denominator for percentages and the figure in the graph's centre. _OnInit binds
 * each graph to its array and copies each entry's level and parent into the graph. _OnOpen fills
 * all tables immediately, and _OnUpdate then refreshes the graphs, the centre texts and the hover
 * tip every frame. The heavier table rebuilds run on a schedule, and the CPU and GPU toggle
 * buttons switch those rebuilds on or off.
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.Profiling;
using UnityEngine.UI;

public class UIPerformancePanel : ManualBehaviour
{
	public UIStatisticsWindow parentWindow;

	public UISectorGraph cpuGraph;

	public UISectorGraph gpuGraph;

	public UISectorGraph dataGraph;

	public UIButton cpuActiveButton;

	public UIButton gpuActiveButton;

	public UIButton dataActiveButton;

	public ScrollRect cpuScrollRect;

	public ScrollRect gpuScrollRect;

	public ScrollRect dataScrollRect;

	public RectTransform cpuContentTrans;

	public RectTransform gpuContentTrans;

	public RectTransform dataContentTrans;

	public Text cpuLabelText;

	public Text cpuValueText1;

	public Text cpuValueText2;

	public Text gpuLabelText;

	public Text gpuValueText1;

	public Text gpuValueText2;

	public Text dataLabelText;

	public Text dataValueText1;

	public Text dataValueText2;

	/// <summary>
	/// Scratch buffer that WriteKMG refills in _OnUpdate, so the count labels are built without a
	/// new builder each frame; the result is trimmed, so padding spaces never reach the label.
	/// </summary>
	private StringBuilder textBuilder;

	/// <summary>
	/// Same as textBuilder, but it ends in "B", which Trim keeps, so the data graph's centre text
	/// carries a byte suffix after the number.
	/// </summary>
	private StringBuilder textBuilderB;

	/// <summary>
	/// While true, the CPU table is rebuilt every sixth update; the CPU button toggles it, and
	/// _OnClose leaves it unchanged.
	/// </summary>
	private bool cpuActive = true;

	/// <summary>
	/// Mirrored into PerformanceMonitor's GPU profiler every frame from the second update on, and
	/// forced back to false by _OnClose.
	/// </summary>
	private bool gpuActive;

	/// <summary>
	/// Total data length at the last RefreshDataStatTexts; _OnUpdate compares it with
	/// dataLengths[1] so the data table is rebuilt only when the total changes.
	/// </summary>
	private long dataTotalDisplaying;

	/// <summary>
	/// Counts _OnUpdate calls and drives the frame &gt; 1, frame == 3 and every-sixth-frame checks;
	/// nothing shown here resets it.
	/// </summary>
	private int frame;

	/// <summary>
	/// Creates the three graphs; the text builders are allocated once here and reused for the
	/// panel's lifetime.
	/// </summary>
	protected override void _OnCreate()
	{
		cpuGraph._Create();
		gpuGraph._Create();
		dataGraph._Create();
		textBuilder = new StringBuilder("         ", 12);
		textBuilderB = new StringBuilder("         B", 12);
	}

	protected override void _OnDestroy()
	{
		cpuGraph._Destroy();
		gpuGraph._Destroy();
		dataGraph._Destroy();
	}

	/// <summary>
	/// Binds each graph to its live PerformanceMonitor array and then copies level and parent entry
	/// by entry into fanDatas, keeping the same indices. Each fanDatas array must be at least as
	/// long as the matching level and parent arrays, or these loops index out of range.
	/// </summary>
	protected override bool _OnInit()
	{
		cpuGraph._Init(PerformanceMonitor.timeCostsShowing);
		gpuGraph._Init(PerformanceMonitor.vertexCountsShowing);
		dataGraph._Init(PerformanceMonitor.dataLengths);
		for (int i = 0; i < PerformanceMonitor.cpuWorkLevels.Length; i++)
		{
			cpuGraph.fanDatas[i].level = PerformanceMonitor.cpuWorkLevels[i];
		}
		for (int j = 0; j < PerformanceMonitor.cpuWorkParents.Length; j++)
		{
			cpuGraph.fanDatas[j].parent = (int)PerformanceMonitor.cpuWorkParents[j];
		}
		for (int k = 0; k < PerformanceMonitor.gpuWorkLevels.Length; k++)
		{
			gpuGraph.fanDatas[k].level = PerformanceMonitor.gpuWorkLevels[k];
		}
		for (int l = 0; l < PerformanceMonitor.gpuWorkParents.Length; l++)
		{
			gpuGraph.fanDatas[l].parent = (int)PerformanceMonitor.gpuWorkParents[l];
		}
		for (int m = 0; m < PerformanceMonitor.dataLenLevels.Length; m++)
		{
			dataGraph.fanDatas[m].level = PerformanceMonitor.dataLenLevels[m];
		}
		for (int n = 0; n < PerformanceMonitor.dataLenParents.Length; n++)
		{
			dataGraph.fanDatas[n].parent = (int)PerformanceMonitor.dataLenParents[n];
		}
		return true;
	}

	protected override void _OnFree()
	{
		cpuGraph._Free();
		gpuGraph._Free();
		dataGraph._Free();
	}

	protected override void _OnRegEvent()
	{
		cpuActiveButton.onClick += OnCpuActiveButtonClick;
		gpuActiveButton.onClick += OnGpuActiveButtonClick;
		dataActiveButton.onClick += OnDataActiveButtonClick;
	}

	protected override void _OnUnregEvent()
	{
		cpuActiveButton.onClick -= OnCpuActiveButtonClick;
		gpuActiveButton.onClick -= OnGpuActiveButtonClick;
		dataActiveButton.onClick -= OnDataActiveButtonClick;
	}

	/// <summary>
	/// Builds all three tables right away, so the panel is filled before the update schedule runs.
	/// It applies the current gpuActive to the profiler and asks for a one-frame GPU sample, so
	/// object and vertex counts arrive even when GPU profiling is off.
	/// </summary>
	protected override void _OnOpen()
	{
		cpuGraph._Open();
		gpuGraph._Open();
		dataGraph._Open();
		RefreshCpuStatTexts();
		RefreshGpuStatTexts();
		RefreshDataStatTexts();
		PerformanceMonitor.SetGpuProfilerActive(gpuActive);
		PerformanceMonitor.SetGpuProfilerForOneFrame();
		// normalizedPosition (0, 1) is the top of the content, so every table opens scrolled to
		// its first row.
		cpuScrollRect.normalizedPosition = new Vector2(0f, 1f);
		gpuScrollRect.normalizedPosition = new Vector2(0f, 1f);
		dataScrollRect.normalizedPosition = new Vector2(0f, 1f);
	}

	/// <summary>
	/// Switches the GPU profiler off and clears gpuActive, so GPU profiling does not continue while
	/// the panel is hidden and is off when the panel reopens.
	/// </summary>
	protected override void _OnClose()
	{
		cpuGraph._Close();
		gpuGraph._Close();
		dataGraph._Close();
		PerformanceMonitor.SetGpuProfilerActive(false);
		gpuActive = false;
		cpuScrollRect.normalizedPosition = new Vector2(0f, 1f);
		gpuScrollRect.normalizedPosition = new Vector2(0f, 1f);
		dataScrollRect.normalizedPosition = new Vector2(0f, 1f);
	}

	protected override void _OnUpdate()
	{
		// Graphs update before the texts, so the centre text and hover tip that follow are written
		// over the graph's state for this frame.
		frame++;
		cpuGraph._Update();
		gpuGraph._Update();
		dataGraph._Update();
		// timeCostsShowing holds seconds, and the custom format appends " ms"; for example
		// 0.016667 becomes "16.67 ms".
		cpuGraph.mainText.text = $"{PerformanceMonitor.timeCostsShowing[1] * 1000.0:0.00 ms}";
		textBuilder.WriteKMG(8, PerformanceMonitor.objectCountsShowing[1], true);
		// The GPU centre text has two lines, the object count and then the vertex count, each
		// followed by a localized unit.
		string text = textBuilder.ToString().Trim() + Localization.Translate("空格单位") + "\r\n";
		textBuilder.WriteKMG(8, PerformanceMonitor.vertexCountsShowing[1], true);
		text = text + textBuilder.ToString().Trim() + Localization.Translate("空格顶点");
		gpuGraph.mainText.text = text;
		textBuilderB.WriteKMG(8, PerformanceMonitor.dataLengths[1], true);
		dataGraph.mainText.text = textBuilderB.ToString().Trim();
		// While the object total is still zero, another one-frame GPU sample is requested each
		// frame until counts arrive.
		if (PerformanceMonitor.objectCountsShowing[1] == 0)
		{
			PerformanceMonitor.SetGpuProfilerForOneFrame();
		}
		cpuActiveButton.highlighted = cpuActive;
		gpuActiveButton.highlighted = gpuActive;
		// The data button has no on/off state, so it is always drawn highlighted.
		dataActiveButton.highlighted = true;
		// The first update skips this, so the profiler state set by _OnOpen holds for that frame;
		// after that, gpuActive is pushed to the profiler every frame.
		if (frame > 1)
		{
			PerformanceMonitor.SetGpuProfilerActive(gpuActive);
		}
		// Only when frame equals 3, the GPU table is rebuilt even if gpuActive is false, so it can
		// pick up counts from the one-frame samples.
		if (frame == 3)
		{
			RefreshGpuStatTexts();
		}
		// At 60 updates per second this rebuilds on frames 6, 12, 18 and so on, about ten times a
		// second.
		if (cpuActive && frame % 6 == 0)
		{
			RefreshCpuStatTexts();
		}
		if (gpuActive && frame % 6 == 0)
		{
			RefreshGpuStatTexts();
		}
		// Covers changes from any source, including the save that OnDataActiveButtonClick
		// triggers.
		if (dataTotalDisplaying != PerformanceMonitor.dataLengths[1])
		{
			RefreshDataStatTexts();
		}
		// Only one hover tip is written per frame, checked in the order CPU, GPU, data, so the
		// first graph with a hovered fan wins.
		if (cpuGraph.hoveredFanIndex >= 0)
		{
			// The tip shows the entry's time and its share of the total; for example, 0.004 s out
			// of 0.016 s reads "4.000 ms   25.00 %".
			cpuGraph.hoverTipText.text = $"{Localization.Translate(PerformanceMonitor.cpuWorkNames[cpuGraph.hoveredFanIndex])}\r\n{PerformanceMonitor.timeCostsShowing[cpuGraph.hoveredFanIndex] * 1000.0:0.000} ms   {PerformanceMonitor.timeCostsShowing[cpuGraph.hoveredFanIndex] / PerformanceMonitor.timeCostsShowing[1] * 100.0:0.00} %";
			// The tip width is the text width rounded to an even number plus 12 of padding; for
			// example, a preferredWidth of 87.3 gives Round(43.65) = 44, then 88, then 100.
			cpuGraph.hoverTipTrans.sizeDelta = new Vector2(Mathf.Round(cpuGraph.hoverTipText.preferredWidth / 2f) * 2f + 12f, cpuGraph.hoverTipTrans.sizeDelta.y);
		}
		else if (gpuGraph.hoveredFanIndex >= 0)
		{
			gpuGraph.hoverTipText.text = $"{Localization.Translate(PerformanceMonitor.gpuWorkNames[gpuGraph.hoveredFanIndex])}\r\n{PerformanceMonitor.vertexCountsShowing[gpuGraph.hoveredFanIndex]:#,##0} Verts";
			gpuGraph.hoverTipTrans.sizeDelta = new Vector2(Mathf.Round(gpuGraph.hoverTipText.preferredWidth / 2f) * 2f + 12f, gpuGraph.hoverTipTrans.sizeDelta.y);
		}
		else if (dataGraph.hoveredFanIndex >= 0)
		{
			dataGraph.hoverTipText.text = $"{Localization.Translate(PerformanceMonitor.dataLenNames[dataGraph.hoveredFanIndex])}\r\n{PerformanceMonitor.dataLengths[dataGraph.hoveredFanIndex]:#,##0} B   {(double)PerformanceMonitor.dataLengths[dataGraph.hoveredFanIndex] / (double)PerformanceMonitor.dataLengths[1] * 100.0:0.00} %";
			dataGraph.hoverTipTrans.sizeDelta = new Vector2(Mathf.Round(dataGraph.hoverTipText.preferredWidth / 2f) * 2f + 12f, dataGraph.hoverTipTrans.sizeDelta.y);
		}
	}

	/// <summary>
	/// Fills three parallel columns (label, milliseconds, percent) with one line per entry, so rows
	/// stay aligned across the three Text components. The order of the calls is the row order on
	/// screen, and entries with no recorded time add no row to any column.
	/// </summary>
	public void RefreshCpuStatTexts()
	{
		StringBuilder stringBuilder = new StringBuilder(1000);
		StringBuilder stringBuilder2 = new StringBuilder(1000);
		StringBuilder stringBuilder3 = new StringBuilder(1000);
		AppendCpuStatEntry(ECpuWorkEntry.Total, stringBuilder, stringBuilder2, stringBuilder3);
		AppendCpuStatEntry(ECpuWorkEntry.GameLogic, stringBuilder, stringBuilder2, stringBuilder3);
		AppendCpuStatEntry(ECpuWorkEntry.UniverseSimulate, stringBuilder, stringBuilder2, stringBuilder3);
		AppendCpuStatEntry(ECpuWorkEntry.Player, stringBuilder, stringBuilder2, stringBuilder3);
		AppendCpuStatEntry(ECpuWorkEntry.LocalPhysics, stringBuilder, stringBuilder2, stringBuilder3);
		AppendCpuStatEntry(ECpuWorkEntry.Factory, stringBuilder, stringBuilder2, stringBuilder3);
		AppendCpuStatEntry(ECpuWorkEntry.Belt, stringBuilder, stringBuilder2, stringBuilder3);
		AppendCpuStatEntry(ECpuWorkEntry.Splitter, stringBuilder, stringBuilder2, stringBuilder3);
		AppendCpuStatEntry(ECpuWorkEntry.LocalCargo, stringBuilder, stringBuilder2, stringBuilder3);
		AppendCpuStatEntry(ECpuWorkEntry.Inserter, stringBuilder, stringBuilder2, stringBuilder3);
		AppendCpuStatEntry(ECpuWorkEntry.PowerSystem, stringBuilder, stringBuilder2, stringBuilder3);
		AppendCpuStatEntry(ECpuWorkEntry.Facility, stringBuilder, stringBuilder2, stringBuilder3);
		// With multithreading on, these six facility entries are left out of the table.
		if (!GameMain.multithreadSystem.multithreadSystemEnable)
		{
			AppendCpuStatEntry(ECpuWorkEntry.Miner, stringBuilder, stringBuilder2, stringBuilder3);
			AppendCpuStatEntry(ECpuWorkEntry.Assembler, stringBuilder, stringBuilder2, stringBuilder3);
			AppendCpuStatEntry(ECpuWorkEntry.Fractionator, stringBuilder, stringBuilder2, stringBuilder3);
			AppendCpuStatEntry(ECpuWorkEntry.Ejector, stringBuilder, stringBuilder2, stringBuilder3);
			AppendCpuStatEntry(ECpuWorkEntry.Lab, stringBuilder, stringBuilder2, stringBuilder3);
			AppendCpuStatEntry(ECpuWorkEntry.Silo, stringBuilder, stringBuilder2, stringBuilder3);
		}
		AppendCpuStatEntry(ECpuWorkEntry.Storage, stringBuilder, stringBuilder2, stringBuilder3);
		AppendCpuStatEntry(ECpuWorkEntry.Construction, stringBuilder, stringBuilder2, stringBuilder3);
		AppendCpuStatEntry(ECpuWorkEntry.Transport, stringBuilder, stringBuilder2, stringBuilder3);
		AppendCpuStatEntry(ECpuWorkEntry.Dispenser, stringBuilder, stringBuilder2, stringBuilder3);
		AppendCpuStatEntry(ECpuWorkEntry.Combat, stringBuilder, stringBuilder2, stringBuilder3);
		AppendCpuStatEntry(ECpuWorkEntry.Defense, stringBuilder, stringBuilder2, stringBuilder3);
		AppendCpuStatEntry(ECpuWorkEntry.Skill, stringBuilder, stringBuilder2, stringBuilder3);
		AppendCpuStatEntry(ECpuWorkEntry.Craft, stringBuilder, stringBuilder2, stringBuilder3);
		AppendCpuStatEntry(ECpuWorkEntry.Enemy, stringBuilder, stringBuilder2, stringBuilder3);
		AppendCpuStatEntry(ECpuWorkEntry.DysonSphere, stringBuilder, stringBuilder2, stringBuilder3);
		AppendCpuStatEntry(ECpuWorkEntry.DysonSwarm, stringBuilder, stringBuilder2, stringBuilder3);
		AppendCpuStatEntry(ECpuWorkEntry.DysonBullet, stringBuilder, stringBuilder2, stringBuilder3);
		AppendCpuStatEntry(ECpuWorkEntry.DysonRocket, stringBuilder, stringBuilder2, stringBuilder3);
		AppendCpuStatEntry(ECpuWorkEntry.Trash, stringBuilder, stringBuilder2, stringBuilder3);
		AppendCpuStatEntry(ECpuWorkEntry.Statistics, stringBuilder, stringBuilder2, stringBuilder3);
		AppendCpuStatEntry(ECpuWorkEntry.LocalAudio, stringBuilder, stringBuilder2, stringBuilder3);
		AppendCpuStatEntry(ECpuWorkEntry.Scenario, stringBuilder, stringBuilder2, stringBuilder3);
		AppendCpuStatEntry(ECpuWorkEntry.Digital, stringBuilder, stringBuilder2, stringBuilder3);
		AppendCpuStatEntry(ECpuWorkEntry.Renderer, stringBuilder, stringBuilder2, stringBuilder3);
		AppendCpuStatEntry(ECpuWorkEntry.DrawCall, stringBuilder, stringBuilder2, stringBuilder3);
		AppendCpuStatEntry(ECpuWorkEntry.UI, stringBuilder, stringBuilder2, stringBuilder3);
		cpuLabelText.text = stringBuilder.ToString();
		cpuValueText1.text = stringBuilder2.ToString();
		cpuValueText2.text = stringBuilder3.ToString();
		// The content height follows the label column's preferred height, less 10, so the
		// ScrollRect's range matches the number of rows.
		cpuContentTrans.sizeDelta = new Vector2(cpuContentTrans.sizeDelta.x, cpuLabelText.preferredHeight - 10f);
	}

	/// <summary>
	/// Appends one row only when the time is above -1.0, so entries marked -1 or lower are skipped
	/// entirely and column alignment is kept.
	/// </summary>
	private void AppendCpuStatEntry(ECpuWorkEntry entry, StringBuilder label, StringBuilder value1, StringBuilder value2)
	{
		double num = PerformanceMonitor.timeCostsShowing[(int)entry];
		if (num > -1.0)
		{
			int num2 = PerformanceMonitor.cpuWorkLevels[(int)entry];
			// A negative level is taken from the parent's level plus one; for example, a parent at
			// level 2 makes this entry level 3 and gives it the "    - " prefix. A parent index of
			// 0 or less leaves the level negative, so the entry falls to the unindented default.
			if (num2 < 0)
			{
				int num3 = (int)PerformanceMonitor.cpuWorkParents[(int)entry];
				if (num3 > 0)
				{
					num2 = PerformanceMonitor.cpuWorkLevels[num3] + 1;
				}
			}
			// Only levels 2 and 3 are indented; levels 0 and 1 and any level still negative print
			// flush left.
			switch (num2)
			{
			case 2:
				label.AppendLine("  > " + Localization.Translate(PerformanceMonitor.cpuWorkNames[(int)entry]));
				break;
			case 3:
				label.AppendLine("    - " + Localization.Translate(PerformanceMonitor.cpuWorkNames[(int)entry]));
				break;
			default:
				label.AppendLine(Localization.Translate(PerformanceMonitor.cpuWorkNames[(int)entry]));
				break;
			}
			double num4 = PerformanceMonitor.timeCostsShowing[1];
			value1.AppendFormat("{0:0.000} ms\r\n", num * 1000.0);
			if (entry == ECpuWorkEntry.Total)
			{
				// The Total row shows a localized theoretical frame rate instead of a percent: 1 /
				// (t + min(t, 0.0018)). For example, t = 0.010 gives 1 / 0.0118 ≈ 84.7, and t =
				// 0.001 gives 1 / 0.002 = 500.
				value2.AppendFormat(Localization.Translate("理论逻辑帧"), 1.0 / (num + Mathf.Min((float)num, 0.0018f)));
				return;
			}
			// Guards the division below; when the total is under 1e-8 s every share prints as "0.0
			// %".
			if (num4 < 1E-08)
			{
				value2.AppendLine("0.0 %");
				return;
			}
			value2.AppendFormat("{0:0.0} %\r\n", num / num4 * 100.0);
		}
	}

	/// <summary>
	/// Works like RefreshCpuStatTexts, but first writes a header row: a blank label opposite the
	/// localized headings of the object and vertex columns.
	/// </summary>
	public void RefreshGpuStatTexts()
	{
		StringBuilder stringBuilder = new StringBuilder(1000);
		StringBuilder stringBuilder2 = new StringBuilder(1000);
		StringBuilder stringBuilder3 = new StringBuilder(1000);
		stringBuilder.AppendLine();
		stringBuilder2.AppendLine(Localization.Translate("物件数量"));
		stringBuilder3.AppendLine(Localization.Translate("顶点数量"));
		AppendGpuStatEntry(EGpuWorkEntry.Total, stringBuilder, stringBuilder2, stringBuilder3);
		AppendGpuStatEntry(EGpuWorkEntry.Universe, stringBuilder, stringBuilder2, stringBuilder3);
		AppendGpuStatEntry(EGpuWorkEntry.Cloud, stringBuilder, stringBuilder2, stringBuilder3);
		AppendGpuStatEntry(EGpuWorkEntry.Player, stringBuilder, stringBuilder2, stringBuilder3);
		AppendGpuStatEntry(EGpuWorkEntry.MechaDrone, stringBuilder, stringBuilder2, stringBuilder3);
		AppendGpuStatEntry(EGpuWorkEntry.Vegetation, stringBuilder, stringBuilder2, stringBuilder3);
		AppendGpuStatEntry(EGpuWorkEntry.Vein, stringBuilder, stringBuilder2, stringBuilder3);
		AppendGpuStatEntry(EGpuWorkEntry.Facility, stringBuilder, stringBuilder2, stringBuilder3);
		AppendGpuStatEntry(EGpuWorkEntry.Preview, stringBuilder, stringBuilder2, stringBuilder3);
		AppendGpuStatEntry(EGpuWorkEntry.Belt, stringBuilder, stringBuilder2, stringBuilder3);
		AppendGpuStatEntry(EGpuWorkEntry.Cargo, stringBuilder, stringBuilder2, stringBuilder3);
		AppendGpuStatEntry(EGpuWorkEntry.Minimap, stringBuilder, stringBuilder2, stringBuilder3);
		AppendGpuStatEntry(EGpuWorkEntry.LogisticCourier, stringBuilder, stringBuilder2, stringBuilder3);
		AppendGpuStatEntry(EGpuWorkEntry.LogisticDrone, stringBuilder, stringBuilder2, stringBuilder3);
		AppendGpuStatEntry(EGpuWorkEntry.LogisticShip, stringBuilder, stringBuilder2, stringBuilder3);
		AppendGpuStatEntry(EGpuWorkEntry.Trash, stringBuilder, stringBuilder2, stringBuilder3);
		AppendGpuStatEntry(EGpuWorkEntry.DysonSwarm, stringBuilder, stringBuilder2, stringBuilder3);
		AppendGpuStatEntry(EGpuWorkEntry.DysonNode, stringBuilder, stringBuilder2, stringBuilder3);
		AppendGpuStatEntry(EGpuWorkEntry.DysonFrame, stringBuilder, stringBuilder2, stringBuilder3);
		AppendGpuStatEntry(EGpuWorkEntry.DysonShell, stringBuilder, stringBuilder2, stringBuilder3);
		AppendGpuStatEntry(EGpuWorkEntry.DysonBullet, stringBuilder, stringBuilder2, stringBuilder3);
		AppendGpuStatEntry(EGpuWorkEntry.DysonRocket, stringBuilder, stringBuilder2, stringBuilder3);
		AppendGpuStatEntry(EGpuWorkEntry.Craft, stringBuilder, stringBuilder2, stringBuilder3);
		AppendGpuStatEntry(EGpuWorkEntry.Enemy, stringBuilder, stringBuilder2, stringBuilder3);
		AppendGpuStatEntry(EGpuWorkEntry.DFCarrier, stringBuilder, stringBuilder2, stringBuilder3);
		AppendGpuStatEntry(EGpuWorkEntry.DFAnt, stringBuilder, stringBuilder2, stringBuilder3);
		AppendGpuStatEntry(EGpuWorkEntry.Skill, stringBuilder, stringBuilder2, stringBuilder3);
		gpuLabelText.text = stringBuilder.ToString();
		gpuValueText1.text = stringBuilder2.ToString();
		gpuValueText2.text = stringBuilder3.ToString();
		gpuContentTrans.sizeDelta = new Vector2(gpuContentTrans.sizeDelta.x, gpuLabelText.preferredHeight - 10f);
	}

	/// <summary>
	/// Skips entries whose object and vertex counts are both zero; rows are not indented, and
	/// "#,##0" groups digits, so 1234567 prints as 1,234,567 with the current culture's separator.
	/// </summary>
	private void AppendGpuStatEntry(EGpuWorkEntry entry, StringBuilder label, StringBuilder value1, StringBuilder value2)
	{
		int num = PerformanceMonitor.objectCountsShowing[(int)entry];
		int num2 = PerformanceMonitor.vertexCountsShowing[(int)entry];
		if (num2 > 0 || num > 0)
		{
			label.AppendLine(Localization.Translate(PerformanceMonitor.gpuWorkNames[(int)entry]));
			value1.AppendFormat("{0:#,##0}\r\n", num);
			value2.AppendFormat("{0:#,##0}\r\n", num2);
		}
	}

	/// <summary>
	/// The first row gives IO timings: save and load costs, each formatted through a localized
	/// format string. Size rows follow in the same three-column layout as the CPU table.
	/// </summary>
	public void RefreshDataStatTexts()
	{
		StringBuilder stringBuilder = new StringBuilder(1000);
		StringBuilder stringBuilder2 = new StringBuilder(1000);
		StringBuilder stringBuilder3 = new StringBuilder(1000);
		stringBuilder.AppendLine(Localization.Translate("IO耗时"));
		stringBuilder2.AppendFormat(Localization.Translate("秒存储"), PerformanceMonitor.saveTimeCost);
		stringBuilder3.AppendFormat(Localization.Translate("秒读取"), PerformanceMonitor.loadTimeCost);
		AppendDataStatEntry(ESaveDataEntry.Total, stringBuilder, stringBuilder2, stringBuilder3);
		AppendDataStatEntry(ESaveDataEntry.Header, stringBuilder, stringBuilder2, stringBuilder3);
		AppendDataStatEntry(ESaveDataEntry.Preference, stringBuilder, stringBuilder2, stringBuilder3);
		AppendDataStatEntry(ESaveDataEntry.History, stringBuilder, stringBuilder2, stringBuilder3);
		AppendDataStatEntry(ESaveDataEntry.Player, stringBuilder, stringBuilder2, stringBuilder3);
		AppendDataStatEntry(ESaveDataEntry.Planet, stringBuilder, stringBuilder2, stringBuilder3);
		AppendDataStatEntry(ESaveDataEntry.Factory, stringBuilder, stringBuilder2, stringBuilder3);
		AppendDataStatEntry(ESaveDataEntry.Entity, stringBuilder, stringBuilder2, stringBuilder3);
		AppendDataStatEntry(ESaveDataEntry.Ruin, stringBuilder, stringBuilder2, stringBuilder3);
		AppendDataStatEntry(ESaveDataEntry.BeltAndCargo, stringBuilder, stringBuilder2, stringBuilder3);
		AppendDataStatEntry(ESaveDataEntry.Storage, stringBuilder, stringBuilder2, stringBuilder3);
		AppendDataStatEntry(ESaveDataEntry.PowerSystem, stringBuilder, stringBuilder2, stringBuilder3);
		AppendDataStatEntry(ESaveDataEntry.Construction, stringBuilder, stringBuilder2, stringBuilder3);
		AppendDataStatEntry(ESaveDataEntry.Facility, stringBuilder, stringBuilder2, stringBuilder3);
		AppendDataStatEntry(ESaveDataEntry.Miner, stringBuilder, stringBuilder2, stringBuilder3);
		AppendDataStatEntry(ESaveDataEntry.Inserter, stringBuilder, stringBuilder2, stringBuilder3);
		AppendDataStatEntry(ESaveDataEntry.Assembler, stringBuilder, stringBuilder2, stringBuilder3);
		AppendDataStatEntry(ESaveDataEntry.Fractionator, stringBuilder, stringBuilder2, stringBuilder3);
		AppendDataStatEntry(ESaveDataEntry.Ejector, stringBuilder, stringBuilder2, stringBuilder3);
		AppendDataStatEntry(ESaveDataEntry.Silo, stringBuilder, stringBuilder2, stringBuilder3);
		AppendDataStatEntry(ESaveDataEntry.Lab, stringBuilder, stringBuilder2, stringBuilder3);
		AppendDataStatEntry(ESaveDataEntry.Transport, stringBuilder, stringBuilder2, stringBuilder3);
		AppendDataStatEntry(ESaveDataEntry.Platform, stringBuilder, stringBuilder2, stringBuilder3);
		AppendDataStatEntry(ESaveDataEntry.DysonSphere, stringBuilder, stringBuilder2, stringBuilder3);
		AppendDataStatEntry(ESaveDataEntry.DysonSwarm, stringBuilder, stringBuilder2, stringBuilder3);
		AppendDataStatEntry(ESaveDataEntry.DysonBullet, stringBuilder, stringBuilder2, stringBuilder3);
		AppendDataStatEntry(ESaveDataEntry.DysonNode, stringBuilder, stringBuilder2, stringBuilder3);
		AppendDataStatEntry(ESaveDataEntry.DysonFrame, stringBuilder, stringBuilder2, stringBuilder3);
		AppendDataStatEntry(ESaveDataEntry.DysonShell, stringBuilder, stringBuilder2, stringBuilder3);
		AppendDataStatEntry(ESaveDataEntry.DysonRocket, stringBuilder, stringBuilder2, stringBuilder3);
		AppendDataStatEntry(ESaveDataEntry.Trash, stringBuilder, stringBuilder2, stringBuilder3);
		AppendDataStatEntry(ESaveDataEntry.Digital, stringBuilder, stringBuilder2, stringBuilder3);
		AppendDataStatEntry(ESaveDataEntry.Statistics, stringBuilder, stringBuilder2, stringBuilder3);
		AppendDataStatEntry(ESaveDataEntry.Combat, stringBuilder, stringBuilder2, stringBuilder3);
		AppendDataStatEntry(ESaveDataEntry.Defense, stringBuilder, stringBuilder2, stringBuilder3);
		AppendDataStatEntry(ESaveDataEntry.Skill, stringBuilder, stringBuilder2, stringBuilder3);
		AppendDataStatEntry(ESaveDataEntry.Craft, stringBuilder, stringBuilder2, stringBuilder3);
		AppendDataStatEntry(ESaveDataEntry.DFRelay, stringBuilder, stringBuilder2, stringBuilder3);
		dataLabelText.text = stringBuilder.ToString();
		dataValueText1.text = stringBuilder2.ToString();
		dataValueText2.text = stringBuilder3.ToString();
		dataContentTrans.sizeDelta = new Vector2(dataContentTrans.sizeDelta.x, dataLabelText.preferredHeight - 10f);
		// Recorded last, so _OnUpdate stops rebuilding until the total changes again.
		dataTotalDisplaying = PerformanceMonitor.dataLengths[1];
	}

	/// <summary>
	/// Appends a row only for positive lengths, so zero-size sections add nothing to any column.
	/// </summary>
	private void AppendDataStatEntry(ESaveDataEntry entry, StringBuilder label, StringBuilder value1, StringBuilder value2)
	{
		long num = PerformanceMonitor.dataLengths[(int)entry];
		if (num > 0)
		{
			int num2 = PerformanceMonitor.dataLenLevels[(int)entry];
			// Parent levels are resolved as in AppendCpuStatEntry, but here level 1 is already
			// indented, giving three tiers of prefixes instead of two.
			if (num2 < 0)
			{
				int num3 = (int)PerformanceMonitor.dataLenParents[(int)entry];
				if (num3 > 0)
				{
					num2 = PerformanceMonitor.dataLenLevels[num3] + 1;
				}
			}
			switch (num2)
			{
			case 1:
				label.AppendLine("  > " + Localization.Translate(PerformanceMonitor.dataLenNames[(int)entry]));
				break;
			case 2:
				label.AppendLine("    - " + Localization.Translate(PerformanceMonitor.dataLenNames[(int)entry]));
				break;
			case 3:
				label.AppendLine("      - " + Localization.Translate(PerformanceMonitor.dataLenNames[(int)entry]));
				break;
			default:
				label.AppendLine(Localization.Translate(PerformanceMonitor.dataLenNames[(int)entry]));
				break;
			}
			long num4 = PerformanceMonitor.dataLengths[1];
			value1.AppendFormat("{0:#,##0}\r\n", num);
			// The Total row gets an empty percent line, so the third column stays aligned with the
			// others.
			if (entry == ESaveDataEntry.Total)
			{
				value2.AppendLine();
			}
			else if (num4 == 0L)
			{
				value2.AppendLine("0.00 %");
			}
			else
			{
				// Longs are cast to double before dividing; for example, 250,000 of 1,000,000
				// bytes prints "25.00 %".
				value2.AppendFormat("{0:0.00} %\r\n", (double)num / (double)num4 * 100.0);
			}
		}
	}

	/// <summary>
	/// Only switches the CPU table's periodic rebuild on or off; the button's int argument is not
	/// used.
	/// </summary>
	public void OnCpuActiveButtonClick(int obj)
	{
		cpuActive = !cpuActive;
	}

	/// <summary>
	/// Applies the new state to the profiler immediately instead of waiting for the next update.
	/// </summary>
	public void OnGpuActiveButtonClick(int obj)
	{
		gpuActive = !gpuActive;
		PerformanceMonitor.SetGpuProfilerActive(gpuActive);
	}

	/// <summary>
	/// Writes a save through SaveAsLastExit, then rebuilds the data table so it shows the sizes
	/// recorded by that save.
	/// </summary>
	public void OnDataActiveButtonClick(int obj)
	{
		GameSave.SaveAsLastExit();
		RefreshDataStatTexts();
	}
}
