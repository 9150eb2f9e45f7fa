/*
 * Runs the base orbital update, then sets visibility by player distance with a gap: shown under
 * 50, hidden over 55, left as it was in between.
 */
using UnityEngine;

public class CM_DaedalusLogic : CosmicMessageLogic
{
	public override void GameTick(long time)
	{
		base.GameTick(time);
		double magnitude = (base.messageData.uPosition - GameMain.mainPlayer.uPosition).magnitude;
		if (magnitude < 50.0)
		{
			base.messageData.isShowMessage = true;
			return;
		}
		if (magnitude > 55.0)
		{
			base.messageData.isShowMessage = false;
		}
	}
}
