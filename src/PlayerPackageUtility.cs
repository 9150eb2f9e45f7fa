using System.Collections.Generic;

// Counts what the player carries (package and delivery package) once a tick, so the UI can ask for
// an item's count cheaply, and empties every package when the mecha is redeployed.
public class PlayerPackageUtility
{
	public Player player;

	private Dictionary<int, int> packageItemCounts = new Dictionary<int, int>();

	public PlayerPackageUtility(Player _player)
	{
		this.player = _player;
	}

	public void Free()
	{
		this.packageItemCounts.Clear();
		this.player = null;
	}

	/// <summary>
	/// Rebuilds the totals from scratch each call. The delivery package counts only while it is
	/// unlocked and enabled, and a null package adds nothing.
	/// </summary>
	public void Count()
	{
		this.packageItemCounts.Clear();
		StorageComponent package = this.player.package;
		if (package != null)
		{
			for (int i = 0; i < package.size; i++)
			{
				this.AddCount(package.grids[i].itemId, package.grids[i].count);
			}
		}
		DeliveryPackage deliveryPackage = this.player.deliveryPackage;
		if (deliveryPackage != null && deliveryPackage.unlockedAndEnabled)
		{
			for (int i = 0; i < deliveryPackage.gridLength; i++)
			{
				this.AddCount(deliveryPackage.grids[i].itemId, deliveryPackage.grids[i].count);
			}
		}
	}

	private void AddCount(int itemId, int count)
	{
		// Empty grids and zero counts are skipped, so every stored total is positive.
		if (itemId <= 0 || count <= 0)
		{
			return;
		}
		int num;
		this.packageItemCounts.TryGetValue(itemId, out num);
		// An id not seen yet reads 0, so 30 in the package plus 20 in the delivery package gives
		// 50.
		this.packageItemCounts[itemId] = num + count;
	}

	public int GetPackageItemCount(int itemId)
	{
		int num;
		this.packageItemCounts.TryGetValue(itemId, out num);
		return num;
	}

	public int GetPackageItemCountIncludeHandItem(int itemId)
	{
		int num = this.GetPackageItemCount(itemId);
		// The hand counts only when it holds the same id: 50 packed plus 10 in hand gives 60.
		if (this.player.inhandItemId == itemId && this.player.inhandItemCount > 0)
		{
			num += this.player.inhandItemCount;
		}
		return num;
	}

	// Every carried item goes to the ground as trash.
	public void ThrowAllItemsInAllPackage()
	{
		StorageComponent package = this.player.package;
		if (package != null)
		{
			for (int i = 0; i < package.size; i++)
			{
				if (package.grids[i].itemId > 0 && package.grids[i].count > 0)
				{
					int itemId = package.grids[i].itemId;
					int count = package.grids[i].count;
					int inc;
					package.TakeItemFromGrid(i, ref itemId, ref count, out inc);
					// TakeItemFromGrid may change the id and count, so only what it actually took
					// is thrown.
					if (count > 0)
					{
						this.player.ThrowTrash(itemId, count, inc, 0, 0);
					}
				}
			}
		}
		DeliveryPackage deliveryPackage = this.player.deliveryPackage;
		// This package is emptied whether or not it is unlocked and enabled, unlike in Count.
		if (deliveryPackage != null)
		{
			for (int i = 0; i < deliveryPackage.gridLength; i++)
			{
				if (deliveryPackage.grids[i].itemId > 0 && deliveryPackage.grids[i].count > 0)
				{
					int itemId = deliveryPackage.grids[i].itemId;
					int count = deliveryPackage.grids[i].count;
					int inc;
					deliveryPackage.TakeItemFromGrid(i, ref itemId, ref count, out inc);
					if (count > 0)
					{
						this.player.ThrowTrash(itemId, count, inc, 0, 0);
					}
				}
			}
		}
		this.player.ThrowHandItems();
		// Lookups read 0 until the next Count.
		this.packageItemCounts.Clear();
	}
}
