/*
 * One ranked row of a cluster's player list: SetEntry places a cloned row below the template and
 * sets its rank, SetClusterData stores a player's values, and RefreshValue writes them into the
 * texts; SetEmpty zeroes the key so later refreshes write nothing.
 */
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class UIMilkyWayClusterEntry : MonoBehaviour
{
	[SerializeField]
	public RectTransform entryRt;
	[SerializeField]
	public Text rankText;
	[SerializeField]
	public Text usernameText;
	[SerializeField]
	public Text dysonGenText;
	public int ranking;
	private StringBuilder sb;
	private long seedKey;
	private string playerName;
	private long genCap;
	private bool isAnon;
	public void SetEntry(int _index)
	{
		if (_index > 0)
		{
			Vector2 entryPos = entryRt.anchoredPosition;
			// Shifts clone n by n row heights from the template's position, so index 1 sits
			// one row below the template.
			entryRt.anchoredPosition = new Vector2(entryPos.x, entryPos.y - (_index * entryRt.rect.height));
			// Rank is one-based: index 3 gives rank 4, shown as "#04"; index 0 keeps the
			// template's position and rank text.
			int rank = _index + 1;
			string rankTextString = "#" + rank.ToString("D2");
			ranking = rank;
			rankText.text = rankTextString;
		}

		sb = new StringBuilder("         ", 12);
	}
	public void SetClusterData(long _seedKey, string _name, long _genCap, bool _isAnon)
	{
		seedKey = _seedKey;
		playerName = _name;
		genCap = _genCap * 60;
		isAnon = _isAnon;
	}
	public void RefreshValue()
	{
		// A seed key of 0, as left by SetEmpty, makes this refresh a no-op.
		if (seedKey > 0)
		{
			string p_name = playerName;
			if (isAnon) usernameText.text = "匿名".Translate();
			else usernameText.text = p_name;

			StringBuilderUtility.WriteKMG(sb, 8, genCap, true);
			dysonGenText.text = sb.ToString() + "W";
		}
	}
	public void SetEmpty()
	{
		if (sb != null) sb = null;

        seedKey = 0;
        ranking = 0;
	}
}
