/// <summary>
/// Holds computed armor results; Reset clears totals, creates a fresh item bundle and sets
/// consumption to 1.
/// </summary>
public class MechaArmorPropertyDesc
{
	public ItemBundle costItems;

	public double durability;

	public double weight;

	public double consumption;

	public MechaArmorPropertyDesc()
	{
		costItems = new ItemBundle();
	}

	public void Reset()
	{
		costItems = new ItemBundle();
		durability = 0.0;
		weight = 0.0;
		consumption = 1.0;
	}
}
