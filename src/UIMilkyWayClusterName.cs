/*
 * Keeps one player's name label pinned to that player's cluster on the galaxy view. _OnInit reads
 * the name and resolves the cluster's pool index for the current show mode from the player's seed.
 * Each late update projects the cluster position to the screen and shifts the text sideways by
 * distance and power share, or parks the label off-screen.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIMilkyWayClusterName : ManualBehaviour
{
	[SerializeField]
	public Text nameText;
	[SerializeField]
	public UIMilkyWay uiMilkyWay;
	[SerializeField]
	public MilkyWayData milkyWayData;
	[SerializeField]
	public RectTransform selfTrans;
	[SerializeField]
	public RectTransform textGroupTrans;
	public Color nameColor;

	public ClusterPlayerData clusterPlayer;
	public int clusterIndex = -1;
	public int showMode;
	public float rectXOffsetRat = 0.015f;

	protected override void _OnCreate()
	{
		milkyWayData = null;
		clusterPlayer.SetNull();
		clusterIndex = 0;
		showMode = 0;
	}
	protected override void _OnDestroy()
	{
		milkyWayData = null;
		clusterIndex = 0;
		showMode = 0;
	}
	protected override bool _OnInit()
	{
		milkyWayData = DSPGame.milkyWayLogic.milkyWayData;
		nameText.text = clusterPlayer.name;
		nameText.color = nameColor;
		clusterIndex = milkyWayData.GetClusterContainerByShowMode(showMode).GetClusterIndexBySeed(clusterPlayer.seedKey);
		return true;
	}
	protected override void _OnOpen()
	{

	}
	protected override void _OnClose()
	{

	}
	protected override void _OnFree()
	{
		milkyWayData = null;
		clusterIndex = 0;
		showMode = 0;
	}
	protected override void _OnUpdate()
	{

	}
	protected override void _OnLateUpdate()
	{
		Vector2 position = Vector2.zero;
		uiMilkyWay.GetCurTargetCluster(out ClusterData cluster);
        if (cluster.IsNull()) uiMilkyWay.GetCurHoverCluster(out cluster);
        // The label gives way to the cursor view: it hides when its cluster is the targeted (else
        // hovered) one and the cursor view is above level 0.
        if (cluster.seedKey != clusterPlayer.seedKey || (cluster.seedKey == clusterPlayer.seedKey && uiMilkyWay.uiCursorView.level == 0))
		{
			ClusterContainer _container = milkyWayData.GetClusterContainerByShowMode(showMode);
            // clusterIndex must be above 0 and the point must project onto the screen, otherwise
            // the label is parked at -3000.
            if (clusterIndex > 0 && uiMilkyWay.WorldPointIntoScreen(_container.clusterPool[clusterIndex].pos, out position))
			{
				float dis = (uiMilkyWay.screenCamera.transform.position - _container.clusterPool[clusterIndex].pos).sqrMagnitude;
				// Example: at 1920 px width k is 28; at squared distance 22500 the weight is (1 -
				// 0.25)^2 = 0.5625, so a power ratio of 1 shifts the text 2 + 15 = 17 px, and any
				// squared distance of 90000 or more gives no shift.
				int k = (int)(Screen.width * rectXOffsetRat); //xOffset factor
				float weight = dis / 90000f; //dist factor
				weight = Mathf.Min(weight, 1f);
				weight = 1f - weight;
				weight *= weight;
				float top100Weight = clusterPlayer.genCap / _container.top100Cap; //cap factor
				top100Weight = Mathf.Clamp(top100Weight, 0f, 1.2f);
				Vector2 textGroupTrans_foo = this.textGroupTrans.anchoredPosition;
				selfTrans.anchoredPosition = new Vector2(Mathf.Round(position.x), Mathf.Round(position.y));
				textGroupTrans.anchoredPosition = new Vector2(2 + ((int)(top100Weight * weight * k)), textGroupTrans_foo.y);
				return;
			}
		}
		selfTrans.anchoredPosition = new Vector2(-3000f, -3000f);
	}
}
