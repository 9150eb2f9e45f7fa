// The statistics window (P) as the player opens it and picks its tabs.
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

public class StatisticsTests
{
	// The performance tab, picked by its button, shows the frame's processor times and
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

	// On each tab with combo boxes, each box drops down and takes a pick, which the window
	// follows; 300 frames run with the lists down and nothing logged as an error.
	[Fact]
	public void ComboBoxesDropDownAndTakeAPick()
	{
		Play.NewGame();
		UIStatisticsWindow window = UIRoot.instance.uiGame.statWindow;
		Play.WithoutFaults(() =>
		{
			Play.Key(KeyCode.P);
			foreach ((int tab, UIComboBox[] boxes) in new[]
			{
				(1, new[] { window.productSortBox, window.productTimeBox, window.productAstroBox }),
				(2, new[] { window.powerTimeBox, window.powerAstroBox }),
				(3, new[] { window.researchTimeBox, window.researchAstroBox }),
				(4, new[] { window.dysonTimeBox, window.dysonAstroBox }),
				(8, new[] { window.killSortBox, window.killTimeBox, window.killAstroBox })
			})
			{
				window.OnTabButtonClick(tab);
				Play.Frames(2);
				foreach (UIComboBox box in boxes)
				{
					box.OnPopButtonClick();
					Play.Frames(2);
					UIData[] items = box.m_DropDownContent.GetComponentsInChildren<UIData>();
					Assert.Equal(box.Items.Count, items.Length);
					box.OnSelect(items[items.Length - 1]);
				}
				Play.Frames(300);
				Assert.All(boxes, b => Assert.True(b.isDroppedDown && b.itemIndex == b.Items.Count - 1));
				Assert.Equal(boxes[boxes.Length - 2].itemIndex, window.timeLevel);
				Assert.Equal(boxes[boxes.Length - 1].ItemsData[boxes[boxes.Length - 1].itemIndex], window.astroFilter);
			}
		});
		Play.Key(KeyCode.P);
	}
}
