// The statistics window (P) as the player opens it and picks its tabs.
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

public class StatisticsTests
{
	// Issue 22: the performance tab, picked by its button, shows the frame's processor times and
	// what the render counted, and its save button the sizes of the save's sections, with nothing
	// logged as an error over 300 frames.
	[Fact]
	public void PerformanceTabShowsTheGamesFigures()
	{
		Play.NewGame();
		PointerEventData click = new PointerEventData { button = PointerEventData.InputButton.Left };
		UIStatisticsWindow window = UIRoot.instance.uiGame.statWindow;
		UIPerformancePanel panel = window.performancePanelUI;
		Play.WithoutFaults(() =>
		{
			Play.Key(KeyCode.P);
			window.horPrfUIBtn.OnPointerClick(click);
			Play.Frames(300);
			panel.dataActiveButton.OnPointerClick(click);
			Play.Frames(2);
		});
		Assert.True(window.active && window.isPerformanceTab);
		Assert.Contains(Localization.Translate(PerformanceMonitor.cpuWorkNames[(int)ECpuWorkEntry.Factory]), panel.cpuLabelText.text);
		Assert.Contains(" ms", panel.cpuValueText1.text);
		Assert.Contains(Localization.Translate(PerformanceMonitor.gpuWorkNames[(int)EGpuWorkEntry.Universe]), panel.gpuLabelText.text);
		Assert.Contains(Localization.Translate(PerformanceMonitor.dataLenNames[(int)ESaveDataEntry.Player]), panel.dataLabelText.text);
		Assert.Contains(PerformanceMonitor.dataLengths[(int)ESaveDataEntry.Total].ToString("#,##0"), panel.dataValueText1.text);
		Play.Key(KeyCode.P);
	}
}
