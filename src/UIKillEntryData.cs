/// <summary>
/// Holds one model's kill total, favorite bit mask and a 600-slot detail series. Free drops the
/// series reference.
/// </summary>
public class UIKillEntryData
{
	public int modelId;

	public long kill;

	public int favoriteMask;

	public long[] detail = new long[600];

	public void Free()
	{
		detail = null;
	}

	public void SetValue(int _modelId, long _kill)
	{
		modelId = _modelId;
		kill = _kill;
	}

	public bool FavoriteMatch(int otherFavoriteMask)
	{
		return (favoriteMask & otherFavoriteMask) != 0;
	}
}
