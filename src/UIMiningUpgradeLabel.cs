/*
 * Shows mining-upgrade bonuses beside the miner window. While the parent window shows a miner on
 * the local planet, it reads that miner's type. When a speed bonus or cost reduction applies, it
 * shows both text fields and rebuilds their label and value lines every 30 frames. Disabling hides
 * and clears them and resets the frame counter.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIMiningUpgradeLabel : MonoBehaviour
{
	private void OnDisable()
	{
		if (this.parentWindow != null)
		{
			this.minerType = EMinerType.None;
		}
		this.labelText.gameObject.SetActive(false);
		this.valueText.gameObject.SetActive(false);
		this.labelText.text = "";
		this.valueText.text = "";
		this.frame = 0;
	}

	private void Update()
	{
		GameData data = GameMain.data;
		if (data != null && GameMain.isRunning)
		{
			if (this.parentWindow != null && this.parentWindow.active && this.parentWindow.minerId > 0 && data.localPlanet != null)
			{
				this.minerType = data.localPlanet.factory.factorySystem.minerPool[this.parentWindow.minerId].type;
			}
			if (this.minerType != EMinerType.None)
			{
				GameHistoryData history = data.history;
				// Small margins around 1 keep float noise from counting as a bonus. Cost reduction
				// is not shown for infinite-resource games or water miners.
				bool flag = history.miningSpeedScale > 1.001f;
				bool flag2 = history.miningCostRate < 0.999f && !data.gameDesc.isInfiniteResource && this.minerType != EMinerType.Water;
				bool flag3 = flag || flag2;
				this.labelText.gameObject.SetActive(flag3);
				this.valueText.gameObject.SetActive(flag3);
				// Visibility updates every frame, but the text is rebuilt only on frames divisible
				// by 30, starting at frame 0 after each disable.
				if (this.frame % 30 == 0)
				{
					string text = Localization.Translate("矿物利用加成效果");
					string str = "";
					if (flag)
					{
						text += "\r\n";
						text += Localization.Translate("采矿速度");
						str += "\r\n";
						str += history.miningSpeedScale.ToString("0 %");
					}
					if (flag2)
					{
						text += "\r\n";
						text += Localization.Translate("矿物消耗");
						str += "\r\n";
						// Decimal places grow as the rate shrinks. A rate of 0.35 gives 35, shown
						// as "35.00 %"; 0.005 gives 0.5, shown as "0.5000 %".
						float num = history.miningCostRate * 100f;
						if (num > 50f)
						{
							str = str + num.ToString("0.0") + " %";
						}
						else if (num > 10f)
						{
							str = str + num.ToString("0.00") + " %";
						}
						else if (num > 1f)
						{
							str = str + num.ToString("0.000") + " %";
						}
						else if (num > 0.1)
						{
							str = str + num.ToString("0.0000") + " %";
						}
						else
						{
							str = str + num.ToString("0.00000") + " %";
						}
					}
					this.labelText.text = text;
					this.valueText.text = str;
				}
			}
		}
		this.frame++;
	}

	public Text labelText;

	public Text valueText;

	public EMinerType minerType;

	public UIMinerWindow parentWindow;

	private int frame;
}
