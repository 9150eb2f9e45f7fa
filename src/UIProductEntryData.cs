/// <summary>
/// Holds one statistics row: an item id, signed production, consumption and accumulated amounts, a
/// favourite bitmask and a 1200-entry detail history. FavoriteMatch is true when any favourite bit
/// is shared.
/// </summary>
public class UIProductEntryData
{
    public int itemId;
    public long production;
    public long consumption;
    public long accumulated;
    public int favoriteMask;
    public long[] detail;

    public UIProductEntryData() 
    {
        int bufferLength = 10 * 60 * 2;
        this.detail = new long[bufferLength];
    }
    public void Free()
    {
        this.detail = null;
    }

    public void SetValue(int _itemId, long _production, long _consumption, long _accumulated)
    {
        this.itemId = _itemId;
        this.production = _production;
        this.consumption = _consumption;
        this.accumulated = _accumulated;
    }

    public bool FavoriteMatch(int otherFavoriteMask)
    {
        return (this.favoriteMask & otherFavoriteMask) != 0;
    }
}
