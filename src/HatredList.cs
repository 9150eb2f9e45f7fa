/*
 * Keeps an eight-slot table of hatred entries, each a target key with an integer value, and
 * updates it as hatred is added, set, faded, merged, sorted or cleared. Every HateTarget overload
 * first looks for the key among the slots and changes that slot's value. Otherwise a new key may
 * take the min slot if it beats min's value. Each then calls Arrange, so max again holds the
 * largest value and min the smallest. Merge feeds another list's positive slots through the same
 * steps one at a time, Fade scales values down, and RandomPick draws a target weighted by value
 * from the slots close enough to max. Export and Import write and read the slots in one set order.
 */
using System;

/// <summary>
/// Slot rule kept by the update methods: a slot whose value drops to zero or below is emptied to
/// target 0 and value 0. For that reason every HateTarget overload turns away id 0, and a free slot
/// always reads as value 0.
/// </summary>
[Serializable]
public struct HatredList
{
	/// <summary>
	/// After Arrange or Sort this holds the slot with the greatest value; ClearMax and RandomPick
	/// depend on that.
	/// </summary>
	public HatredTarget max;
	/// <summary>
	/// Arrange keeps h1 to h6 in no particular order; only Sort puts them in descending order.
	/// </summary>
	public HatredTarget h1;
	public HatredTarget h2;
	public HatredTarget h3;
	public HatredTarget h4;
	public HatredTarget h5;
	public HatredTarget h6;
	/// <summary>
	/// After Arrange this holds the smallest value, often a free slot at 0, and it is the only slot
	/// a new key is allowed to overwrite.
	/// </summary>
	public HatredTarget min;

	//ターゲットを追加する
	public void HateTarget(int id, int value, EHatredOperation op)
	{
		//加算時は加算値が0か、対象IDが0の場合は処理不要
		if(op==EHatredOperation.Add && value==0 || id==0){return;}

		// The guard above parses as (op is Add and value is 0) or id is 0, since && binds tighter
		// than ||. A Set with value 0 therefore still runs and empties the matching slot through
		// Arrange. Slots are searched in field order, and only the first match is changed.
		if(max.target==id)
		{//最大値ヘイト対象IDと同じにする場合

			// Add sums into the stored value; any other op replaces it. Example: stored 40 with
			// Add 15 gives 55, and with Set 15 gives 15. A result of 0 or less is emptied by
			// Arrange below.
			max.value = op==EHatredOperation.Add ? max.value + value : value;
		}else if(h1.target==id) {//1番目のヘイト対象と同じにする場合

			h1.value = op==EHatredOperation.Add ? h1.value + value : value;
		}else if(h2.target==id) {//2番目のヘイト対象と同じにする場合

			h2.value = op==EHatredOperation.Add ? h2.value + value : value;
		}else if(h3.target==id) {//3番目のヘイト対象と同じにする場合

			h3.value = op==EHatredOperation.Add ? h3.value + value : value;
		}else if(h4.target==id) {//4番目のヘイト対象と同じにする場合

			h4.value = op==EHatredOperation.Add ? h4.value + value : value;
		}else if(h5.target==id) {//5番目のヘイト対象と同じにする場合

			h5.value = op==EHatredOperation.Add ? h5.value + value : value;
		}else if(h6.target==id) {//6番目のヘイト対象と同じにする場合

			h6.value = op==EHatredOperation.Add ? h6.value + value : value;
		}else if(min.target==id) {//最小値ヘイト対象と同じにする場合

			// min is checked for a match before the new-key test, so a key already held in min is
			// updated rather than entered a second time.
			min.value = op==EHatredOperation.Add ? min.value + value : value;
		}else if(min.value<value) {//新規でヘイトを追加で最小値にする場合

			// An unknown key only gets in by beating the current smallest value. With min at 0 (a
			// free slot) any positive value enters. With all eight slots held and min at 12, a new
			// value of 10 is dropped. New keys with a value of 0 or less are dropped while min
			// holds 0 or more.
			min.target = id;
			min.value = value;
		}

		// Reordering the two ends here means the next call's new-key test compares against the
		// true smallest slot. Without it, a second new key would overwrite whatever happened to
		// sit in min.
		this.Arrange();
	}

	//最大ヘイト対象クリア
	public void ClearMax()
	{
		// Arrange then moves the largest remaining slot into max. Example: max cleared, h2 at 70,
		// h4 at 30, the rest free; the highest search picks h2, so max becomes the 70 entry and h2
		// becomes free.
		max.target = 0;
		max.value = 0;

		//整理を行う
		this.Arrange();
	}

	//プレイヤーへのヘイト登録
	public void HateTarget(ETargetType type, int id, int value, EHatredOperation op)
	{
		//加算時は加算値が0か、対象IDが0の場合は処理不要
		if(op==EHatredOperation.Add && value==0 || id==0){return;}

		// Packs the kind into bit 26 and up, with the id below it, so one id under two kinds gives
		// two keys. Example: type 1, id 5 gives 0x04000005. Keys stay distinct only while id is
		// below 0x04000000, and below 0x02000000 once the flag bit of the local overloads is used.
		int t = id | (((int)type)<<26);

		// Matching is on the packed key, so an entry stored by the plain int overloads matches
		// here only if its id already equals the packed value.
		if(max.target==t)
		{//最大値ヘイト対象IDと同じにする場合

			max.value = op==EHatredOperation.Add ? max.value + value : value;
		}else if(h1.target==t) {//1番目のヘイト対象と同じにする場合

			h1.value = op==EHatredOperation.Add ? h1.value + value : value;
		}else if(h2.target==t) {//2番目のヘイト対象と同じにする場合

			h2.value = op==EHatredOperation.Add ? h2.value + value : value;
		}else if(h3.target==t) {//3番目のヘイト対象と同じにする場合

			h3.value = op==EHatredOperation.Add ? h3.value + value : value;
		}else if(h4.target==t) {//4番目のヘイト対象と同じにする場合

			h4.value = op==EHatredOperation.Add ? h4.value + value : value;
		}else if(h5.target==t) {//5番目のヘイト対象と同じにする場合

			h5.value = op==EHatredOperation.Add ? h5.value + value : value;
		}else if(h6.target==t) {//6番目のヘイト対象と同じにする場合

			h6.value = op==EHatredOperation.Add ? h6.value + value : value;
		}else if(min.target==t) {//最小値ヘイト対象と同じにする場合

			min.value = op==EHatredOperation.Add ? min.value + value : value;
		}else if(min.value < value) {//新規ヘイトを追加で最少値になる場合

			// The packed key, not the bare id, is stored, so later lookups and RandomPick results
			// carry the kind in the high bits.
			min.target = t;
			min.value = value;
		}

		this.Arrange();
	}

	//プレイヤーへのヘイト登録
	public void HateTarget(ETargetType type, int id, bool local, int value, EHatredOperation op)
	{
		//加算時は加算値が0か、対象IDが0の場合は処理不要
		if(op==EHatredOperation.Add && value==0 || id==0){return;}

		// Same packing as the overload above; for example, type 2 with id 7 gives 0x08000007.
		int t = id | (((int)type)<<26);
		// A non-local target also gets bit 25, so the local and non-local forms of one id fill two
		// separate slots. Example: type 1, id 5 gives 0x06000005 when local is false and
		// 0x04000005 when local is true.
		if(!local){t |= 0x02000000;}

		if(max.target==t)
		{//最大値ヘイト対象IDと同じにする場合

			max.value = op==EHatredOperation.Add ? max.value + value : value;
		}else if(h1.target==t) {//1番目のヘイト対象と同じにする場合

			h1.value = op==EHatredOperation.Add ? h1.value + value : value;
		}else if(h2.target==t) {//2番目のヘイト対象と同じにする場合

			h2.value = op==EHatredOperation.Add ? h2.value + value : value;
		}else if(h3.target==t) {//3番目のヘイト対象と同じにする場合

			h3.value = op==EHatredOperation.Add ? h3.value + value : value;
		}else if(h4.target==t) {//4番目のヘイト対象と同じにする場合

			h4.value = op==EHatredOperation.Add ? h4.value + value : value;
		}else if(h5.target==t) {//5番目のヘイト対象と同じにする場合

			h5.value = op==EHatredOperation.Add ? h5.value + value : value;
		}else if(h6.target==t) {//6番目のヘイト対象と同じにする場合

			h6.value = op==EHatredOperation.Add ? h6.value + value : value;
		}else if(min.target==t) {//最小値ヘイト対象と同じにする場合

			min.value = op==EHatredOperation.Add ? min.value + value : value;
		}else if(min.value < value) {//新規ヘイトを追加で最少値になる場合

			min.target = t;
			min.value = value;
		}

		this.Arrange();
	}

	//ターゲットを追加する
	public void HateTarget(int id, int value, int maxValue, EHatredOperation op)
	{
		//加算時は加算値が0か、対象IDが0の場合は処理不要
		if(op==EHatredOperation.Add && value==0 || id==0){return;}

		// Same lookup as the first overload, but every write to a slot goes through a three-way
		// test against maxValue.
		if(max.target==id)
		{//最大値ヘイト対象IDと同じにする場合

			// tmp is the candidate result: the stored value plus value for Add, or value alone for
			// Set.
			int tmp = op==EHatredOperation.Add ? max.value + value : value;
			// The test has three outcomes. If the candidate exceeds the cap on a positive change
			// and the slot is already at or past the cap, the slot is left as is. If it exceeds
			// the cap on a positive change from below, it is clamped to maxValue. Otherwise (a
			// change of 0 or less, or a result within the cap) the candidate is stored. Example
			// with cap 100: 90 Add 30 gives 100, 100 Add 5 stays 100, 150 Add 5 stays 150, and 90
			// Add -20 gives 70.
			if(tmp>maxValue && value>0 && max.value>=maxValue)
			{
				//処理なし
			}else if(tmp>maxValue && value>0) {

				max.value = maxValue;
			}else{
				// A Set of 0 or less also lands here, and Arrange then empties the slot.
				max.value = tmp;
			}
		}else if(h1.target==id) {//1番目のヘイト対象と同じにする場合

			int tmp = op==EHatredOperation.Add ? h1.value + value : value;
			// Same three-way cap test, now for h1; the remaining slots repeat it unchanged.
			if(tmp>maxValue && value>0 && h1.value>=maxValue)
			{
				//処理なし
			}else if(tmp>maxValue && value>0) {

				h1.value = maxValue;
			}else{
				h1.value = tmp;
			}
		}else if(h2.target==id) {//2番目のヘイト対象と同じにする場合

			int tmp = op==EHatredOperation.Add ? h2.value + value : value;
			if(tmp>maxValue && value>0 && h2.value>=maxValue)
			{
				//処理なし
			}else if(tmp>maxValue && value>0) {

				h2.value = maxValue;
			}else{
				h2.value = tmp;
			}
		}else if(h3.target==id) {//3番目のヘイト対象と同じにする場合

			int tmp = op==EHatredOperation.Add ? h3.value + value : value;
			if(tmp>maxValue && value>0 && h3.value>=maxValue)
			{
				//処理なし
			}else if(tmp>maxValue && value>0) {

				h3.value = maxValue;
			}else{
				h3.value = tmp;
			}
		}else if(h4.target==id) {//4番目のヘイト対象と同じにする場合

			int tmp = op==EHatredOperation.Add ? h4.value + value : value;
			if(tmp>maxValue && value>0 && h4.value>=maxValue)
			{
				//処理なし
			}else if(tmp>maxValue && value>0) {

				h4.value = maxValue;
			}else{
				h4.value = tmp;
			}
		}else if(h5.target==id) {//5番目のヘイト対象と同じにする場合

			int tmp = op==EHatredOperation.Add ? h5.value + value : value;
			if(tmp>maxValue && value>0 && h5.value>=maxValue)
			{
				//処理なし
			}else if(tmp>maxValue && value>0) {

				h5.value = maxValue;
			}else{
				h5.value = tmp;
			}
		}else if(h6.target==id) {//6番目のヘイト対象と同じにする場合

			int tmp = op==EHatredOperation.Add ? h6.value + value : value;
			if(tmp>maxValue && value>0 && h6.value>=maxValue)
			{
				//処理なし
			}else if(tmp>maxValue && value>0) {

				h6.value = maxValue;
			}else{
				h6.value = tmp;
			}
		}else if(min.target==id) {//最小値ヘイト対象と同じにする場合

			int tmp = op==EHatredOperation.Add ? min.value + value : value;
			if(tmp>maxValue && value>0 && min.value>=maxValue)
			{
				//処理なし
			}else if(tmp>maxValue && value>0) {

				min.value = maxValue;
			}else{
				min.value = tmp;
			}
		}else if(min.value<value) {//新規でヘイトを追加で最小値にする場合

			// A new key is stored first and clamped after. The entry test above used the unclamped
			// value, so a first hit of 250 with cap 100 beats a min of 120 and enters as 100.
			min.target = id;
			min.value = value;
			if(min.value>maxValue)
			{
				min.value = maxValue;
			}
		}

		// Arrange runs after the clamp, so max and min are chosen by the clamped values.
		this.Arrange();
	}

	//オブジェクトへのヘイト登録
	public void HateTarget(EObjectType type, int id, int value, int maxValue, EHatredOperation op)
	{
		//加算時は加算値が0か、対象IDが0の場合は処理不要
		if(op==EHatredOperation.Add && value==0 || id==0){return;}

		// EObjectType uses the same shift as ETargetType and adds no flag bit. An object kind and
		// a target kind with the same numeric value therefore give identical keys and share a
		// slot.
		int t = id | (((int)type)<<26);

		if(max.target==t)
		{//最大値ヘイト対象IDと同じにする場合

			// Same capped update as the int overload, applied to the packed key.
			int tmp = op==EHatredOperation.Add ? max.value + value : value;
			if(tmp>maxValue && value>0 && max.value>=maxValue)
			{
				//処理なし
			}else if(tmp>maxValue && value>0) {

				max.value = maxValue;
			}else{
				max.value = tmp;
			}
		}else if(h1.target==t) {//1番目のヘイト対象と同じにする場合

			int tmp = op==EHatredOperation.Add ? h1.value + value : value;
			if(tmp>maxValue && value>0 && h1.value>=maxValue)
			{
				//処理なし
			}else if(tmp>maxValue && value>0) {

				h1.value = maxValue;
			}else{
				h1.value = tmp;
			}
		}else if(h2.target==t) {//2番目のヘイト対象と同じにする場合

			int tmp = op==EHatredOperation.Add ? h2.value + value : value;
			if(tmp>maxValue && value>0 && h2.value>=maxValue)
			{
				//処理なし
			}else if(tmp>maxValue && value>0) {

				h2.value = maxValue;
			}else{
				h2.value = tmp;
			}
		}else if(h3.target==t) {//3番目のヘイト対象と同じにする場合

			int tmp = op==EHatredOperation.Add ? h3.value + value : value;
			if(tmp>maxValue && value>0 && h3.value>=maxValue)
			{
				//処理なし
			}else if(tmp>maxValue && value>0) {

				h3.value = maxValue;
			}else{
				h3.value = tmp;
			}
		}else if(h4.target==t) {//4番目のヘイト対象と同じにする場合

			int tmp = op==EHatredOperation.Add ? h4.value + value : value;
			if(tmp>maxValue && value>0 && h4.value>=maxValue)
			{
				//処理なし
			}else if(tmp>maxValue && value>0) {

				h4.value = maxValue;
			}else{
				h4.value = tmp;
			}
		}else if(h5.target==t) {//5番目のヘイト対象と同じにする場合

			int tmp = op==EHatredOperation.Add ? h5.value + value : value;
			if(tmp>maxValue && value>0 && h5.value>=maxValue)
			{
				//処理なし
			}else if(tmp>maxValue && value>0) {

				h5.value = maxValue;
			}else{
				h5.value = tmp;
			}
		}else if(h6.target==t) {//6番目のヘイト対象と同じにする場合

			int tmp = op==EHatredOperation.Add ? h6.value + value : value;
			if(tmp>maxValue && value>0 && h6.value>=maxValue)
			{
				//処理なし
			}else if(tmp>maxValue && value>0) {

				h6.value = maxValue;
			}else{
				h6.value = tmp;
			}
		}else if(min.target==t) {//最小値ヘイト対象と同じにする場合

			int tmp = op==EHatredOperation.Add ? min.value + value : value;
			if(tmp>maxValue && value>0 && min.value>=maxValue)
			{
				//処理なし
			}else if(tmp>maxValue && value>0) {

				min.value = maxValue;
			}else{
				min.value = tmp;
			}
		}else if(min.value < value) {//新規ヘイトを追加で最少値になる場合

			// A new object key enters through min and is clamped exactly as in the int overload.
			min.target = t;
			min.value = value;
			if(min.value>maxValue)
			{
				min.value = maxValue;
			}
		}

		this.Arrange();
	}

	//プレイヤーへのヘイト登録
	public void HateTarget(ETargetType type, int id, int value, int maxValue, EHatredOperation op)
	{
		//加算時は加算値が0か、対象IDが0の場合は処理不要
		if(op==EHatredOperation.Add && value==0 || id==0){return;}

		// Same packing as the uncapped ETargetType overload, so entries written by either one
		// match each other.
		int t = id | (((int)type)<<26);

		if(max.target==t)
		{//最大値ヘイト対象IDと同じにする場合

			int tmp = op==EHatredOperation.Add ? max.value + value : value;
			if(tmp>maxValue && value>0 && max.value>=maxValue)
			{
				//処理なし
			}else if(tmp>maxValue && value>0) {

				max.value = maxValue;
			}else{
				max.value = tmp;
			}
		}else if(h1.target==t) {//1番目のヘイト対象と同じにする場合

			int tmp = op==EHatredOperation.Add ? h1.value + value : value;
			if(tmp>maxValue && value>0 && h1.value>=maxValue)
			{
				//処理なし
			}else if(tmp>maxValue && value>0) {

				h1.value = maxValue;
			}else{
				h1.value = tmp;
			}
		}else if(h2.target==t) {//2番目のヘイト対象と同じにする場合

			int tmp = op==EHatredOperation.Add ? h2.value + value : value;
			if(tmp>maxValue && value>0 && h2.value>=maxValue)
			{
				//処理なし
			}else if(tmp>maxValue && value>0) {

				h2.value = maxValue;
			}else{
				h2.value = tmp;
			}
		}else if(h3.target==t) {//3番目のヘイト対象と同じにする場合

			int tmp = op==EHatredOperation.Add ? h3.value + value : value;
			if(tmp>maxValue && value>0 && h3.value>=maxValue)
			{
				//処理なし
			}else if(tmp>maxValue && value>0) {

				h3.value = maxValue;
			}else{
				h3.value = tmp;
			}
		}else if(h4.target==t) {//4番目のヘイト対象と同じにする場合

			int tmp = op==EHatredOperation.Add ? h4.value + value : value;
			if(tmp>maxValue && value>0 && h4.value>=maxValue)
			{
				//処理なし
			}else if(tmp>maxValue && value>0) {

				h4.value = maxValue;
			}else{
				h4.value = tmp;
			}
		}else if(h5.target==t) {//5番目のヘイト対象と同じにする場合

			int tmp = op==EHatredOperation.Add ? h5.value + value : value;
			if(tmp>maxValue && value>0 && h5.value>=maxValue)
			{
				//処理なし
			}else if(tmp>maxValue && value>0) {

				h5.value = maxValue;
			}else{
				h5.value = tmp;
			}
		}else if(h6.target==t) {//6番目のヘイト対象と同じにする場合

			int tmp = op==EHatredOperation.Add ? h6.value + value : value;
			if(tmp>maxValue && value>0 && h6.value>=maxValue)
			{
				//処理なし
			}else if(tmp>maxValue && value>0) {

				h6.value = maxValue;
			}else{
				h6.value = tmp;
			}
		}else if(min.target==t) {//最小値ヘイト対象と同じにする場合

			int tmp = op==EHatredOperation.Add ? min.value + value : value;
			if(tmp>maxValue && value>0 && min.value>=maxValue)
			{
				//処理なし
			}else if(tmp>maxValue && value>0) {

				min.value = maxValue;
			}else{
				min.value = tmp;
			}
		}else if(min.value < value) {//新規ヘイトを追加で最少値になる場合

			min.target = t;
			min.value = value;
			if(min.value>maxValue)
			{
				min.value = maxValue;
			}
		}

		this.Arrange();
	}

	//プレイヤーへのヘイト登録
	public void HateTarget(ETargetType type, int id, bool local, int value, int maxValue, EHatredOperation op)
	{
		//加算時は加算値が0か、対象IDが0の場合は処理不要
		if(op==EHatredOperation.Add && value==0 || id==0){return;}

		int t = id | (((int)type)<<26);
		// With bit 25 added the same way, these keys match those of the uncapped local overload
		// for the same type, id and local.
		if(!local){t |= 0x02000000;}

		if(max.target==t)
		{//最大値ヘイト対象IDと同じにする場合

			int tmp = op==EHatredOperation.Add ? max.value + value : value;
			if(tmp>maxValue && value>0 && max.value>=maxValue)
			{
				//処理なし
			}else if(tmp>maxValue && value>0) {

				max.value = maxValue;
			}else{
				max.value = tmp;
			}
		}else if(h1.target==t) {//1番目のヘイト対象と同じにする場合

			int tmp = op==EHatredOperation.Add ? h1.value + value : value;
			if(tmp>maxValue && value>0 && h1.value>=maxValue)
			{
				//処理なし
			}else if(tmp>maxValue && value>0) {

				h1.value = maxValue;
			}else{
				h1.value = tmp;
			}
		}else if(h2.target==t) {//2番目のヘイト対象と同じにする場合

			int tmp = op==EHatredOperation.Add ? h2.value + value : value;
			if(tmp>maxValue && value>0 && h2.value>=maxValue)
			{
				//処理なし
			}else if(tmp>maxValue && value>0) {

				h2.value = maxValue;
			}else{
				h2.value = tmp;
			}
		}else if(h3.target==t) {//3番目のヘイト対象と同じにする場合

			int tmp = op==EHatredOperation.Add ? h3.value + value : value;
			if(tmp>maxValue && value>0 && h3.value>=maxValue)
			{
				//処理なし
			}else if(tmp>maxValue && value>0) {

				h3.value = maxValue;
			}else{
				h3.value = tmp;
			}
		}else if(h4.target==t) {//4番目のヘイト対象と同じにする場合

			int tmp = op==EHatredOperation.Add ? h4.value + value : value;
			if(tmp>maxValue && value>0 && h4.value>=maxValue)
			{
				//処理なし
			}else if(tmp>maxValue && value>0) {

				h4.value = maxValue;
			}else{
				h4.value = tmp;
			}
		}else if(h5.target==t) {//5番目のヘイト対象と同じにする場合

			int tmp = op==EHatredOperation.Add ? h5.value + value : value;
			if(tmp>maxValue && value>0 && h5.value>=maxValue)
			{
				//処理なし
			}else if(tmp>maxValue && value>0) {

				h5.value = maxValue;
			}else{
				h5.value = tmp;
			}
		}else if(h6.target==t) {//6番目のヘイト対象と同じにする場合

			int tmp = op==EHatredOperation.Add ? h6.value + value : value;
			if(tmp>maxValue && value>0 && h6.value>=maxValue)
			{
				//処理なし
			}else if(tmp>maxValue && value>0) {

				h6.value = maxValue;
			}else{
				h6.value = tmp;
			}
		}else if(min.target==t) {//最小値ヘイト対象と同じにする場合

			int tmp = op==EHatredOperation.Add ? min.value + value : value;
			if(tmp>maxValue && value>0 && min.value>=maxValue)
			{
				//処理なし
			}else if(tmp>maxValue && value>0) {

				min.value = maxValue;
			}else{
				min.value = tmp;
			}
		}else if(min.value < value) {//新規ヘイトを追加で最少値になる場合

			min.target = t;
			min.value = value;
			if(min.value>maxValue)
			{
				min.value = maxValue;
			}
		}

		this.Arrange();
	}

	//ヘイトを減退させる
	public void Fade(float ratio, int c)
	{
		// Only slots whose objectId is above 0 are decayed; the others keep their value. Arrange
		// and Reset never change objectId, so a free slot can still pass this test. Its 0 then
		// becomes -c and is emptied again below.
		if(max.objectId>0)
		{
			// Rounds the scaled value half up, then subtracts the flat amount c. Example with
			// ratio 0.9 and c 3: value 100 gives (int)90.5 = 90, then 87. Value 3 gives (int)3.2 =
			// 3, then 0, and that slot is emptied below.
			max.value = (int)(max.value * ratio + 0.5) - c;
		}

		if(h1.objectId>0)
		{
			h1.value = (int)(h1.value * ratio + 0.5) - c;
		}

		if(h2.objectId>0)
		{
			h2.value = (int)(h2.value * ratio + 0.5) - c;
		}

		if(h3.objectId>0)
		{
			h3.value = (int)(h3.value * ratio + 0.5) - c;
		}

		if(h4.objectId>0)
		{
			h4.value = (int)(h4.value * ratio + 0.5) - c;
		}

		if(h5.objectId>0)
		{
			h5.value = (int)(h5.value * ratio + 0.5) - c;
		}

		if(h6.objectId>0)
		{
			h6.value = (int)(h6.value * ratio + 0.5) - c;
		}

		if(min.objectId>0)
		{
			min.value = (int)(min.value * ratio + 0.5) - c;
		}

		//ヘイトの整理
		if(max.value <= 0)
		{
			// Any slot at 0 or below loses its target here, which keeps the same emptying rule as
			// Arrange.
			max.target = 0;
			max.value = 0;
		}
		if(h1.value <= 0)
		{
			h1.target = 0;
			h1.value = 0;
		}
		if(h2.value <= 0)
		{
			h2.target = 0;
			h2.value = 0;
		}
		if(h3.value <= 0)
		{
			h3.target = 0;
			h3.value = 0;
		}
		if(h4.value <= 0)
		{
			h4.target = 0;
			h4.value = 0;
		}
		if(h5.value <= 0)
		{
			h5.target = 0;
			h5.value = 0;
		}
		if(h6.value <= 0)
		{
			h6.target = 0;
			h6.value = 0;
		}
		// Fade does not call Arrange. When every live slot is decayed with a ratio of 0 or more,
		// scaling keeps the order of values. Slots skipped by the objectId test, however, can
		// leave max or min no longer holding the extremes.
		if(min.value <= 0)
		{
			min.target = 0;
			min.value = 0;
		}
	}

	//リストの最大値、最低値の整理
	public void Arrange()
	{
		//ヘイトの整理
		if(max.value <= 0)
		{
			// Emptying also clears the target, so a dead key stops matching in later lookups and
			// the slot reads as free (value 0) to the new-key test.
			max.target = 0;
			max.value = 0;
		}
		if(h1.value <= 0)
		{
			h1.target = 0;
			h1.value = 0;
		}
		if(h2.value <= 0)
		{
			h2.target = 0;
			h2.value = 0;
		}
		if(h3.value <= 0)
		{
			h3.target = 0;
			h3.value = 0;
		}
		if(h4.value <= 0)
		{
			h4.target = 0;
			h4.value = 0;
		}
		if(h5.value <= 0)
		{
			h5.target = 0;
			h5.value = 0;
		}
		if(h6.value <= 0)
		{
			h6.target = 0;
			h6.value = 0;
		}
		if(min.value <= 0)
		{
			min.target = 0;
			min.value = 0;
		}

		// high and low are ref locals that alias slots inside this struct, so the swaps below
		// exchange whole slots in place.
		ref HatredTarget high = ref max;
		ref HatredTarget low = ref min;

		// The lowest search starts at min and moves only on a strictly smaller value, so on ties
		// min itself stays, and otherwise the earliest field wins. Example: min 20, max 50, h3 5,
		// h5 5 picks h3.
		if(max.value < low.value)
		{
			low = ref max;
		}
		if(h1.value < low.value)
		{
			low = ref h1;
		}
		if(h2.value < low.value)
		{
			low = ref h2;
		}
		if(h3.value < low.value)
		{
			low = ref h3;
		}
		if(h4.value < low.value)
		{
			low = ref h4;
		}
		if(h5.value < low.value)
		{
			low = ref h5;
		}
		if(h6.value < low.value)
		{
			low = ref h6;
		}
		// Swaps the lowest slot into min; when low already refers to min, this leaves everything
		// as it was.
		HatredTarget tmp = low;low = min;min = tmp;

		// The highest search runs after that swap, so it reads min's new contents. Starting at max
		// and moving only on strictly greater values keeps max on ties. Example: max 30, h2 80,
		// min 80 picks h2.
		if(h1.value > high.value)
		{
			high = ref h1;
		}
		if(h2.value > high.value)
		{
			high = ref h2;
		}
		if(h3.value > high.value)
		{
			high = ref h3;
		}
		if(h4.value > high.value)
		{
			high = ref h4;
		}
		if(h5.value > high.value)
		{
			high = ref h5;
		}
		if(h6.value > high.value)
		{
			high = ref h6;
		}
		if(min.value > high.value)
		{
			high = ref min;
		}
		// Swaps the highest slot into max; h1 to h6 end up in whatever order the two swaps leave
		// them.
		tmp = high;high = max;max = tmp;
	}

	//ヘイトのマージ
	public void Merge(ref HatredList other)
	{
		// Each of the other list's slots with a positive value is folded in by the same
		// match-or-enter-via-min rule as HateTarget with Add. Free slots of other (value 0) are
		// skipped.
		if(other.max.value>0)
		{
			// tmp refers to the other list's slot and is only read, so other is left unchanged;
			// taking it by ref avoids copying the whole list.
			ref HatredTarget tmp = ref other.max;

			if(tmp.target==max.target)
			{
				max.value += tmp.value;
			}else if(tmp.target==h1.target) {
				h1.value += tmp.value;
			}else if(tmp.target==h2.target) {
				h2.value += tmp.value;
			}else if(tmp.target==h3.target) {
				h3.value += tmp.value;
			}else if(tmp.target==h4.target) {
				h4.value += tmp.value;
			}else if(tmp.target==h5.target) {
				h5.value += tmp.value;
			}else if(tmp.target==h6.target) {
				h6.value += tmp.value;
			}else if(tmp.target==min.target) {
				min.value += tmp.value;
			}else if(min.value < tmp.value) {
				// An unmatched key takes min only if it beats min's value, so with all eight slots
				// held, the smaller entries of other are dropped.
				min.target = tmp.target;
				min.value = tmp.value;
			}

			// Arrange runs after every incoming entry rather than once at the end. This way min
			// points at the current smallest slot before the next entry is tried; otherwise
			// several new keys would keep overwriting the same slot.
			this.Arrange();
		}

		// The blocks from here to min repeat the max block exactly, so entries are tried in the
		// field order of other: max, h1 to h6, then min.
		if(other.h1.value>0)
		{
			ref HatredTarget tmp = ref other.h1;

			if(tmp.target==max.target)
			{
				max.value += tmp.value;
			}else if(tmp.target==h1.target) {
				h1.value += tmp.value;
			}else if(tmp.target==h2.target) {
				h2.value += tmp.value;
			}else if(tmp.target==h3.target) {
				h3.value += tmp.value;
			}else if(tmp.target==h4.target) {
				h4.value += tmp.value;
			}else if(tmp.target==h5.target) {
				h5.value += tmp.value;
			}else if(tmp.target==h6.target) {
				h6.value += tmp.value;
			}else if(tmp.target==min.target) {
				min.value += tmp.value;
			}else if(min.value < tmp.value) {
				min.target = tmp.target;
				min.value = tmp.value;
			}

			this.Arrange();
		}

		if(other.h2.value>0)
		{
			ref HatredTarget tmp = ref other.h2;

			if(tmp.target==max.target)
			{
				max.value += tmp.value;
			}else if(tmp.target==h1.target) {
				h1.value += tmp.value;
			}else if(tmp.target==h2.target) {
				h2.value += tmp.value;
			}else if(tmp.target==h3.target) {
				h3.value += tmp.value;
			}else if(tmp.target==h4.target) {
				h4.value += tmp.value;
			}else if(tmp.target==h5.target) {
				h5.value += tmp.value;
			}else if(tmp.target==h6.target) {
				h6.value += tmp.value;
			}else if(tmp.target==min.target) {
				min.value += tmp.value;
			}else if(min.value < tmp.value) {
				min.target = tmp.target;
				min.value = tmp.value;
			}

			this.Arrange();
		}

		if(other.h3.value>0)
		{
			ref HatredTarget tmp = ref other.h3;

			if(tmp.target==max.target)
			{
				max.value += tmp.value;
			}else if(tmp.target==h1.target) {
				h1.value += tmp.value;
			}else if(tmp.target==h2.target) {
				h2.value += tmp.value;
			}else if(tmp.target==h3.target) {
				h3.value += tmp.value;
			}else if(tmp.target==h4.target) {
				h4.value += tmp.value;
			}else if(tmp.target==h5.target) {
				h5.value += tmp.value;
			}else if(tmp.target==h6.target) {
				h6.value += tmp.value;
			}else if(tmp.target==min.target) {
				min.value += tmp.value;
			}else if(min.value < tmp.value) {
				min.target = tmp.target;
				min.value = tmp.value;
			}

			this.Arrange();
		}

		if(other.h4.value>0)
		{
			ref HatredTarget tmp = ref other.h4;

			if(tmp.target==max.target)
			{
				max.value += tmp.value;
			}else if(tmp.target==h1.target) {
				h1.value += tmp.value;
			}else if(tmp.target==h2.target) {
				h2.value += tmp.value;
			}else if(tmp.target==h3.target) {
				h3.value += tmp.value;
			}else if(tmp.target==h4.target) {
				h4.value += tmp.value;
			}else if(tmp.target==h5.target) {
				h5.value += tmp.value;
			}else if(tmp.target==h6.target) {
				h6.value += tmp.value;
			}else if(tmp.target==min.target) {
				min.value += tmp.value;
			}else if(min.value < tmp.value) {
				min.target = tmp.target;
				min.value = tmp.value;
			}

			this.Arrange();
		}

		if(other.h5.value>0)
		{
			ref HatredTarget tmp = ref other.h5;

			if(tmp.target==max.target)
			{
				max.value += tmp.value;
			}else if(tmp.target==h1.target) {
				h1.value += tmp.value;
			}else if(tmp.target==h2.target) {
				h2.value += tmp.value;
			}else if(tmp.target==h3.target) {
				h3.value += tmp.value;
			}else if(tmp.target==h4.target) {
				h4.value += tmp.value;
			}else if(tmp.target==h5.target) {
				h5.value += tmp.value;
			}else if(tmp.target==h6.target) {
				h6.value += tmp.value;
			}else if(tmp.target==min.target) {
				min.value += tmp.value;
			}else if(min.value < tmp.value) {
				min.target = tmp.target;
				min.value = tmp.value;
			}

			this.Arrange();
		}

		if(other.h6.value>0)
		{
			ref HatredTarget tmp = ref other.h6;

			if(tmp.target==max.target)
			{
				max.value += tmp.value;
			}else if(tmp.target==h1.target) {
				h1.value += tmp.value;
			}else if(tmp.target==h2.target) {
				h2.value += tmp.value;
			}else if(tmp.target==h3.target) {
				h3.value += tmp.value;
			}else if(tmp.target==h4.target) {
				h4.value += tmp.value;
			}else if(tmp.target==h5.target) {
				h5.value += tmp.value;
			}else if(tmp.target==h6.target) {
				h6.value += tmp.value;
			}else if(tmp.target==min.target) {
				min.value += tmp.value;
			}else if(min.value < tmp.value) {
				min.target = tmp.target;
				min.value = tmp.value;
			}

			this.Arrange();
		}

		// other.min is tried last. Example: this list full with min at 15; an other.min of 10 is
		// dropped, while one of 20 replaces the slot holding 15.
		if(other.min.value>0)
		{
			ref HatredTarget tmp = ref other.min;

			if(tmp.target==max.target)
			{
				max.value += tmp.value;
			}else if(tmp.target==h1.target) {
				h1.value += tmp.value;
			}else if(tmp.target==h2.target) {
				h2.value += tmp.value;
			}else if(tmp.target==h3.target) {
				h3.value += tmp.value;
			}else if(tmp.target==h4.target) {
				h4.value += tmp.value;
			}else if(tmp.target==h5.target) {
				h5.value += tmp.value;
			}else if(tmp.target==h6.target) {
				h6.value += tmp.value;
			}else if(tmp.target==min.target) {
				min.value += tmp.value;
			}else if(min.value < tmp.value) {
				min.target = tmp.target;
				min.value = tmp.value;
			}

			this.Arrange();
		}
	}

	//ヘイトのマージ(最大値有り)
	public void Merge(ref HatredList other, int maxValue)
	{
		// Same per-entry merge as above, but each sum goes through the cap test of the capped
		// HateTarget overloads. Inside these blocks tmp.value is always positive because of the
		// guard, so the value-above-0 terms always hold.
		if(other.max.value>0)
		{
			ref HatredTarget tmp = ref other.max;

			if(tmp.target==max.target)
			{
				// Example with cap 100: stored 80 plus incoming 50 gives 130, which is clamped to
				// 100. Stored 120 plus 50 keeps 120 until the final clamp at the end of the
				// method.
				int c = max.value + tmp.value;
				if(c>maxValue && tmp.value>0 && max.value>=maxValue){
					//処理なし
				}else if(c>maxValue && tmp.value>0) {
	
					max.value = maxValue;
				}else{
					max.value = c;
				}

			}else if(tmp.target==h1.target) {

				int c = h1.value + tmp.value;
				if(c>maxValue && tmp.value>0 && h1.value>=maxValue){
					//処理なし
				}else if(c>maxValue && tmp.value>0) {
	
					h1.value = maxValue;
				}else{
					h1.value = c;
				}

			}else if(tmp.target==h2.target) {

				int c = h2.value + tmp.value;
				if(c>maxValue && tmp.value>0 && h2.value>=maxValue){
					//処理なし
				}else if(c>maxValue && tmp.value>0) {
	
					h2.value = maxValue;
				}else{
					h2.value = c;
				}
			}else if(tmp.target==h3.target) {

				int c = h3.value + tmp.value;
				if(c>maxValue && tmp.value>0 && h3.value>=maxValue){
					//処理なし
				}else if(c>maxValue && tmp.value>0) {
	
					h3.value = maxValue;
				}else{
					h3.value = c;
				}
			}else if(tmp.target==h4.target) {

				int c = h4.value + tmp.value;
				if(c>maxValue && tmp.value>0 && h4.value>=maxValue){
					//処理なし
				}else if(c>maxValue && tmp.value>0) {
	
					h4.value = maxValue;
				}else{
					h4.value = c;
				}
			}else if(tmp.target==h5.target) {

				int c = h5.value + tmp.value;
				if(c>maxValue && tmp.value>0 && h5.value>=maxValue){
					//処理なし
				}else if(c>maxValue && tmp.value>0) {
	
					h5.value = maxValue;
				}else{
					h5.value = c;
				}
			}else if(tmp.target==h6.target) {

				int c = h6.value + tmp.value;
				if(c>maxValue && tmp.value>0 && h6.value>=maxValue){
					//処理なし
				}else if(c>maxValue && tmp.value>0) {
	
					h6.value = maxValue;
				}else{
					h6.value = c;
				}
			}else if(tmp.target==min.target) {

				int c = min.value + tmp.value;
				if(c>maxValue && tmp.value>0 && min.value>=maxValue){
					//処理なし
				}else if(c>maxValue && tmp.value>0) {
	
					min.value = maxValue;
				}else{
					min.value = c;
				}
			}else if(min.value < tmp.value) {
				// A new key is clamped after entry, while the entry test compares min with the
				// unclamped incoming value.
				min.target = tmp.target;
				min.value = tmp.value;
				if(min.value>maxValue)
				{
					min.value = maxValue;
				}
			}

			// As in Merge, min is brought up to date before the next incoming entry is tried.
			this.Arrange();
		}

		if(other.h1.value>0)
		{
			ref HatredTarget tmp = ref other.h1;

			if(tmp.target==max.target)
			{
				int c = max.value + tmp.value;
				if(c>maxValue && tmp.value>0 && max.value>=maxValue){
					//処理なし
				}else if(c>maxValue && tmp.value>0) {
	
					max.value = maxValue;
				}else{
					max.value = c;
				}
			}else if(tmp.target==h1.target) {

				int c = h1.value + tmp.value;
				if(c>maxValue && tmp.value>0 && h1.value>=maxValue){
					//処理なし
				}else if(c>maxValue && tmp.value>0) {
	
					h1.value = maxValue;
				}else{
					h1.value = c;
				}

			}else if(tmp.target==h2.target) {

				int c = h2.value + tmp.value;
				if(c>maxValue && tmp.value>0 && h2.value>=maxValue){
					//処理なし
				}else if(c>maxValue && tmp.value>0) {
	
					h2.value = maxValue;
				}else{
					h2.value = c;
				}
			}else if(tmp.target==h3.target) {

				int c = h3.value + tmp.value;
				if(c>maxValue && tmp.value>0 && h3.value>=maxValue){
					//処理なし
				}else if(c>maxValue && tmp.value>0) {
	
					h3.value = maxValue;
				}else{
					h3.value = c;
				}
			}else if(tmp.target==h4.target) {

				int c = h4.value + tmp.value;
				if(c>maxValue && tmp.value>0 && h4.value>=maxValue){
					//処理なし
				}else if(c>maxValue && tmp.value>0) {
	
					h4.value = maxValue;
				}else{
					h4.value = c;
				}
			}else if(tmp.target==h5.target) {

				int c = h5.value + tmp.value;
				if(c>maxValue && tmp.value>0 && h5.value>=maxValue){
					//処理なし
				}else if(c>maxValue && tmp.value>0) {
	
					h5.value = maxValue;
				}else{
					h5.value = c;
				}
			}else if(tmp.target==h6.target) {

				int c = h6.value + tmp.value;
				if(c>maxValue && tmp.value>0 && h6.value>=maxValue){
					//処理なし
				}else if(c>maxValue && tmp.value>0) {
	
					h6.value = maxValue;
				}else{
					h6.value = c;
				}
			}else if(tmp.target==min.target) {

				int c = min.value + tmp.value;
				if(c>maxValue && tmp.value>0 && min.value>=maxValue){
					//処理なし
				}else if(c>maxValue && tmp.value>0) {
	
					min.value = maxValue;
				}else{
					min.value = c;
				}
			}else if(min.value < tmp.value) {
				min.target = tmp.target;
				min.value = tmp.value;
				if(min.value>maxValue)
				{
					min.value = maxValue;
				}
			}

			this.Arrange();
		}

		if(other.h2.value>0)
		{
			ref HatredTarget tmp = ref other.h2;

			if(tmp.target==max.target)
			{
				int c = (max.value + tmp.value);
				if(c>maxValue && tmp.value>0 && max.value>=maxValue){
					//処理なし
				}else if(c>maxValue && tmp.value>0) {
	
					max.value = maxValue;
				}else{
					max.value = c;
				}
			}else if(tmp.target==h1.target) {

				int c = (h1.value + tmp.value);
				if(c>maxValue && tmp.value>0 && h1.value>=maxValue){
					//処理なし
				}else if(c>maxValue && tmp.value>0) {
	
					h1.value = maxValue;
				}else{
					h1.value = c;
				}
			}else if(tmp.target==h2.target) {

				int c = (h2.value + tmp.value);
				if(c>maxValue && tmp.value>0 && h2.value>=maxValue){
					//処理なし
				}else if(c>maxValue && tmp.value>0) {
	
					h2.value = maxValue;
				}else{
					h2.value = c;
				}

			}else if(tmp.target==h3.target) {

				int c = (h3.value + tmp.value);
				if(c>maxValue && tmp.value>0 && h3.value>=maxValue){
					//処理なし
				}else if(c>maxValue && tmp.value>0) {
	
					h3.value = maxValue;
				}else{
					h3.value = c;
				}
			}else if(tmp.target==h4.target) {

				int c = (h4.value + tmp.value);
				if(c>maxValue && tmp.value>0 && h4.value>=maxValue){
					//処理なし
				}else if(c>maxValue && tmp.value>0) {
	
					h4.value = maxValue;
				}else{
					h4.value = c;
				}
			}else if(tmp.target==h5.target) {

				int c = (h5.value + tmp.value);
				if(c>maxValue && tmp.value>0 && h5.value>=maxValue){
					//処理なし
				}else if(c>maxValue && tmp.value>0) {
	
					h5.value = maxValue;
				}else{
					h5.value = c;
				}
			}else if(tmp.target==h6.target) {

				int c = (h6.value + tmp.value);
				if(c>maxValue && tmp.value>0 && h6.value>=maxValue){
					//処理なし
				}else if(c>maxValue && tmp.value>0) {
	
					h6.value = maxValue;
				}else{
					h6.value = c;
				}
			}else if(tmp.target==min.target) {

				int c = (min.value + tmp.value);
				if(c>maxValue && tmp.value>0 && min.value>=maxValue){
					//処理なし
				}else if(c>maxValue && tmp.value>0) {
	
					min.value = maxValue;
				}else{
					min.value = c;
				}
			}else if(min.value < tmp.value) {
				min.target = tmp.target;
				min.value = tmp.value;
				if(min.value>maxValue)
				{
					min.value = maxValue;
				}
			}

			this.Arrange();
		}

		if(other.h3.value>0)
		{
			ref HatredTarget tmp = ref other.h3;

			if(tmp.target==max.target)
			{
				int c = (max.value + tmp.value);
				if(c>maxValue && tmp.value>0 && max.value>=maxValue){
					//処理なし
				}else if(c>maxValue && tmp.value>0) {
	
					max.value = maxValue;
				}else{
					max.value = c;
				}
			}else if(tmp.target==h1.target) {

				int c = (h1.value + tmp.value);
				if(c>maxValue && tmp.value>0 && h1.value>=maxValue){
					//処理なし
				}else if(c>maxValue && tmp.value>0) {
	
					h1.value = maxValue;
				}else{
					h1.value = c;
				}
			}else if(tmp.target==h2.target) {

				int c = (h2.value + tmp.value);
				if(c>maxValue && tmp.value>0 && h2.value>=maxValue){
					//処理なし
				}else if(c>maxValue && tmp.value>0) {
	
					h2.value = maxValue;
				}else{
					h2.value = c;
				}

			}else if(tmp.target==h3.target) {

				int c = (h3.value + tmp.value);
				if(c>maxValue && tmp.value>0 && h3.value>=maxValue){
					//処理なし
				}else if(c>maxValue && tmp.value>0) {
	
					h3.value = maxValue;
				}else{
					h3.value = c;
				}

			}else if(tmp.target==h4.target) {

				int c = (h4.value + tmp.value);
				if(c>maxValue && tmp.value>0 && h4.value>=maxValue){
					//処理なし
				}else if(c>maxValue && tmp.value>0) {
	
					h4.value = maxValue;
				}else{
					h4.value = c;
				}
			}else if(tmp.target==h5.target) {

				int c = (h5.value + tmp.value);
				if(c>maxValue && tmp.value>0 && h5.value>=maxValue){
					//処理なし
				}else if(c>maxValue && tmp.value>0) {
	
					h5.value = maxValue;
				}else{
					h5.value = c;
				}
			}else if(tmp.target==h6.target) {

				int c = (h6.value + tmp.value);
				if(c>maxValue && tmp.value>0 && h6.value>=maxValue){
					//処理なし
				}else if(c>maxValue && tmp.value>0) {
	
					h6.value = maxValue;
				}else{
					h6.value = c;
				}
			}else if(tmp.target==min.target) {

				int c = (min.value + tmp.value);
				if(c>maxValue && tmp.value>0 && min.value>=maxValue){
					//処理なし
				}else if(c>maxValue && tmp.value>0) {
	
					min.value = maxValue;
				}else{
					min.value = c;
				}
			}else if(min.value < tmp.value) {
				min.target = tmp.target;
				min.value = tmp.value;
				if(min.value>maxValue)
				{
					min.value = maxValue;
				}
			}

			this.Arrange();
		}

		if(other.h4.value>0)
		{
			ref HatredTarget tmp = ref other.h4;

			if(tmp.target==max.target)
			{
				int c = (max.value + tmp.value);
				if(c>maxValue && tmp.value>0 && max.value>=maxValue){
					//処理なし
				}else if(c>maxValue && tmp.value>0) {
	
					max.value = maxValue;
				}else{
					max.value = c;
				}
			}else if(tmp.target==h1.target) {

				int c = (h1.value + tmp.value);
				if(c>maxValue && tmp.value>0 && h1.value>=maxValue){
					//処理なし
				}else if(c>maxValue && tmp.value>0) {
	
					h1.value = maxValue;
				}else{
					h1.value = c;
				}
			}else if(tmp.target==h2.target) {

				int c = (h2.value + tmp.value);
				if(c>maxValue && tmp.value>0 && h2.value>=maxValue){
					//処理なし
				}else if(c>maxValue && tmp.value>0) {
	
					h2.value = maxValue;
				}else{
					h2.value = c;
				}
			}else if(tmp.target==h3.target) {

				int c = (h3.value + tmp.value);
				if(c>maxValue && tmp.value>0 && h3.value>=maxValue){
					//処理なし
				}else if(c>maxValue && tmp.value>0) {
	
					h3.value = maxValue;
				}else{
					h3.value = c;
				}
			}else if(tmp.target==h4.target) {

				int c = (h4.value + tmp.value);
				if(c>maxValue && tmp.value>0 && h4.value>=maxValue){
					//処理なし
				}else if(c>maxValue && tmp.value>0) {
	
					h4.value = maxValue;
				}else{
					h4.value = c;
				}
			}else if(tmp.target==h5.target) {

				int c = (h5.value + tmp.value);
				if(c>maxValue && tmp.value>0 && h5.value>=maxValue){
					//処理なし
				}else if(c>maxValue && tmp.value>0) {
	
					h5.value = maxValue;
				}else{
					h5.value = c;
				}
			}else if(tmp.target==h6.target) {

				int c = (h6.value + tmp.value);
				if(c>maxValue && tmp.value>0 && h6.value>=maxValue){
					//処理なし
				}else if(c>maxValue && tmp.value>0) {
	
					h6.value = maxValue;
				}else{
					h6.value = c;
				}
			}else if(tmp.target==min.target) {

				int c = (min.value + tmp.value);
				if(c>maxValue && tmp.value>0 && min.value>=maxValue){
					//処理なし
				}else if(c>maxValue && tmp.value>0) {
	
					min.value = maxValue;
				}else{
					min.value = c;
				}
			}else if(min.value < tmp.value) {
				min.target = tmp.target;
				min.value = tmp.value;

				if(min.value>maxValue)
				{
					min.value = maxValue;
				}
			}

			this.Arrange();
		}

		if(other.h5.value>0)
		{
			ref HatredTarget tmp = ref other.h5;

			if(tmp.target==max.target)
			{
				int c = (max.value + tmp.value);
				if(c>maxValue && tmp.value>0 && max.value>=maxValue){
					//処理なし
				}else if(c>maxValue && tmp.value>0) {
	
					max.value = maxValue;
				}else{
					max.value = c;
				}
			}else if(tmp.target==h1.target) {

				int c = (h1.value + tmp.value);
				if(c>maxValue && tmp.value>0 && h1.value>=maxValue){
					//処理なし
				}else if(c>maxValue && tmp.value>0) {
	
					h1.value = maxValue;
				}else{
					h1.value = c;
				}
			}else if(tmp.target==h2.target) {

				int c = (h2.value + tmp.value);
				if(c>maxValue && tmp.value>0 && h2.value>=maxValue){
					//処理なし
				}else if(c>maxValue && tmp.value>0) {
	
					h2.value = maxValue;
				}else{
					h2.value = c;
				}
			}else if(tmp.target==h3.target) {

				int c = (h3.value + tmp.value);
				if(c>maxValue && tmp.value>0 && h3.value>=maxValue){
					//処理なし
				}else if(c>maxValue && tmp.value>0) {
	
					h3.value = maxValue;
				}else{
					h3.value = c;
				}
			}else if(tmp.target==h4.target) {

				int c = (h4.value + tmp.value);
				if(c>maxValue && tmp.value>0 && h4.value>=maxValue){
					//処理なし
				}else if(c>maxValue && tmp.value>0) {
	
					h4.value = maxValue;
				}else{
					h4.value = c;
				}
			}else if(tmp.target==h5.target) {

				int c = (h5.value + tmp.value);
				if(c>maxValue && tmp.value>0 && h5.value>=maxValue){
					//処理なし
				}else if(c>maxValue && tmp.value>0) {
	
					h5.value = maxValue;
				}else{
					h5.value = c;
				}
			}else if(tmp.target==h6.target) {

				int c = (h6.value + tmp.value);
				if(c>maxValue && tmp.value>0 && h6.value>=maxValue){
					//処理なし
				}else if(c>maxValue && tmp.value>0) {
	
					h6.value = maxValue;
				}else{
					h6.value = c;
				}
			}else if(tmp.target==min.target) {

				int c = (min.value + tmp.value);
				if(c>maxValue && tmp.value>0 && min.value>=maxValue){
					//処理なし
				}else if(c>maxValue && tmp.value>0) {
	
					min.value = maxValue;
				}else{
					min.value = c;
				}
			}else if(min.value < tmp.value) {
				min.target = tmp.target;
				min.value = tmp.value;
				if(min.value>maxValue)
				{
					min.value = maxValue;
				}
			}

			this.Arrange();
		}

		if(other.h6.value>0)
		{
			ref HatredTarget tmp = ref other.h6;

			if(tmp.target==max.target)
			{
				int c = (max.value + tmp.value);
				if(c>maxValue && tmp.value>0 && max.value>=maxValue){
					//処理なし
				}else if(c>maxValue && tmp.value>0) {
	
					max.value = maxValue;
				}else{
					max.value = c;
				}
			}else if(tmp.target==h1.target) {

				int c = (h1.value + tmp.value);
				if(c>maxValue && tmp.value>0 && h1.value>=maxValue){
					//処理なし
				}else if(c>maxValue && tmp.value>0) {
	
					h1.value = maxValue;
				}else{
					h1.value = c;
				}
			}else if(tmp.target==h2.target) {

				int c = (h2.value + tmp.value);
				if(c>maxValue && tmp.value>0 && h2.value>=maxValue){
					//処理なし
				}else if(c>maxValue && tmp.value>0) {
	
					h2.value = maxValue;
				}else{
					h2.value = c;
				}
			}else if(tmp.target==h3.target) {

				int c = (h3.value + tmp.value);
				if(c>maxValue && tmp.value>0 && h3.value>=maxValue){
					//処理なし
				}else if(c>maxValue && tmp.value>0) {
	
					h3.value = maxValue;
				}else{
					h3.value = c;
				}
			}else if(tmp.target==h4.target) {

				int c = (h4.value + tmp.value);
				if(c>maxValue && tmp.value>0 && h4.value>=maxValue){
					//処理なし
				}else if(c>maxValue && tmp.value>0) {
	
					h4.value = maxValue;
				}else{
					h4.value = c;
				}
			}else if(tmp.target==h5.target) {

				int c = (h5.value + tmp.value);
				if(c>maxValue && tmp.value>0 && h5.value>=maxValue){
					//処理なし
				}else if(c>maxValue && tmp.value>0) {
	
					h5.value = maxValue;
				}else{
					h5.value = c;
				}
			}else if(tmp.target==h6.target) {

				int c = (h6.value + tmp.value);
				if(c>maxValue && tmp.value>0 && h6.value>=maxValue){
					//処理なし
				}else if(c>maxValue && tmp.value>0) {
	
					h6.value = maxValue;
				}else{
					h6.value = c;
				}
			}else if(tmp.target==min.target) {

				int c = (min.value + tmp.value);
				if(c>maxValue && tmp.value>0 && min.value>=maxValue){
					//処理なし
				}else if(c>maxValue && tmp.value>0) {
	
					min.value = maxValue;
				}else{
					min.value = c;
				}
			}else if(min.value < tmp.value) {
				min.target = tmp.target;
				min.value = tmp.value;
				if(min.value>maxValue)
				{
					min.value = maxValue;
				}
			}

			this.Arrange();
		}

		// other.min is handled last here as well, with the same capped steps.
		if(other.min.value>0)
		{
			ref HatredTarget tmp = ref other.min;

			if(tmp.target==max.target)
			{
				int c = (max.value + tmp.value);
				if(c>maxValue && tmp.value>0 && max.value>=maxValue){
					//処理なし
				}else if(c>maxValue && tmp.value>0) {
	
					max.value = maxValue;
				}else{
					max.value = c;
				}
			}else if(tmp.target==h1.target) {

				int c = (h1.value + tmp.value);
				if(c>maxValue && tmp.value>0 && h1.value>=maxValue){
					//処理なし
				}else if(c>maxValue && tmp.value>0) {
	
					h1.value = maxValue;
				}else{
					h1.value = c;
				}
			}else if(tmp.target==h2.target) {

				int c = (h2.value + tmp.value);
				if(c>maxValue && tmp.value>0 && h2.value>=maxValue){
					//処理なし
				}else if(c>maxValue && tmp.value>0) {
	
					h2.value = maxValue;
				}else{
					h2.value = c;
				}
			}else if(tmp.target==h3.target) {

				int c = (h3.value + tmp.value);
				if(c>maxValue && tmp.value>0 && h3.value>=maxValue){
					//処理なし
				}else if(c>maxValue && tmp.value>0) {
	
					h3.value = maxValue;
				}else{
					h3.value = c;
				}
			}else if(tmp.target==h4.target) {

				int c = (h4.value + tmp.value);
				if(c>maxValue && tmp.value>0 && h4.value>=maxValue){
					//処理なし
				}else if(c>maxValue && tmp.value>0) {
	
					h4.value = maxValue;
				}else{
					h4.value = c;
				}
			}else if(tmp.target==h5.target) {

				int c = (h5.value + tmp.value);
				if(c>maxValue && tmp.value>0 && h5.value>=maxValue){
					//処理なし
				}else if(c>maxValue && tmp.value>0) {
	
					h5.value = maxValue;
				}else{
					h5.value = c;
				}
			}else if(tmp.target==h6.target) {

				int c = (h6.value + tmp.value);
				if(c>maxValue && tmp.value>0 && h6.value>=maxValue){
					//処理なし
				}else if(c>maxValue && tmp.value>0) {
	
					h6.value = maxValue;
				}else{
					h6.value = c;
				}
			}else if(tmp.target==min.target) {

				int c = (min.value + tmp.value);
				if(c>maxValue && tmp.value>0 && min.value>=maxValue){
					//処理なし
				}else if(c>maxValue && tmp.value>0) {
	
					min.value = maxValue;
				}else{
					min.value = c;
				}
			}else if(min.value < tmp.value) {
				min.target = tmp.target;
				min.value = tmp.value;
				if(min.value>maxValue)
				{
					min.value = maxValue;
				}
			}

			this.Arrange();
		}

		//最大値の修正
		if(max.value>maxValue)
		{
			// This final pass pulls every slot down to maxValue, including slots the leave-as-is
			// branch kept above the cap; a slot at 120 becomes 100. Clamping never reverses the
			// order of two values, so max and min from the last Arrange still hold the extremes,
			// though ties may appear.
			max.value=maxValue;
		}
		if(h1.value>maxValue)
		{
			h1.value=maxValue;
		}
		if(h2.value>maxValue)
		{
			h2.value=maxValue;
		}
		if(h3.value>maxValue)
		{
			h3.value=maxValue;
		}
		if(h4.value>maxValue)
		{
			h4.value=maxValue;
		}
		if(h5.value>maxValue)
		{
			h5.value=maxValue;
		}
		if(h6.value>maxValue)
		{
			h6.value=maxValue;
		}
		if(min.value>maxValue)
		{
			min.value=maxValue;
		}
	}

	//リセット
	public void Reset()
	{
		// Clears target and value in all eight slots. Arrange is not needed, since every slot now
		// reads 0. objectId is untouched, which still matters to the test in Fade.
		max.target = 0;
		max.value = 0;

		h1.target = 0;
		h1.value = 0;

		h2.target = 0;
		h2.value = 0;

		h3.target = 0;
		h3.value = 0;

		h4.target = 0;
		h4.value = 0;

		h5.target = 0;
		h5.value = 0;

		h6.target = 0;
		h6.value = 0;

		min.target = 0;
		min.value = 0;
	}

	//指定した割合以上でランダム対象者を選出
	public HatredTarget RandomPick(float pick_ratio, ref int rseed)
	{
		// Returns default(HatredTarget) when max is free; while Arrange has run, that means no
		// slot holds hatred.
		if(max.value==0 ||  max.target==0){return default(HatredTarget);}

		//抽選条件(最大値の指定割合以上のやつ）
		double t = max.value*pick_ratio + 0.01;
		// t is the cut-off: besides max, only slots strictly above max.value times pick_ratio,
		// plus 0.01, take part. With pick_ratio at 1 or more, t reaches max.value and max is
		// returned at once. Example: max 200 with ratio 0.5 gives t 100.01, so a slot at 100 is
		// left out and one at 101 is in.
		if(t>=(double)max.value)
		{
			return max;
		}

		// total starts with the weight of max, which always takes part, then adds the value of
		// each slot that passes the cut-off.
		int total = (int)max.value;

		//抽選条件以上のやつの母数合計を取る
		if(h1.value>t){total += h1.value;}
		if(h2.value>t){total += h2.value;}
		if(h3.value>t){total += h3.value;}
		if(h4.value>t){total += h4.value;}
		if(h5.value>t){total += h5.value;}
		if(h6.value>t){total += h6.value;}
		if(min.value>t){total += min.value;}

		// If no other slot passed the cut-off, the draw could only give max, so it is skipped and
		// rseed is not advanced.
		if(total==(int)max.value)
		{
			return max;
		}

		//母数から乱数で誰を引くか決める
		int r = RandomTable.Integer(ref rseed, total);
		//一番標的度が高いキャラの母数を引く
		r -= (int)max.value;
		//負の値になったら一番標的度が高いやつに決まり
		if(r<0)
		{
			// r is walked down through max and then the qualifying slots in field order, and the
			// slot that first takes it below 0 wins. If RandomTable.Integer gives a value from 0
			// to total-1, each slot's chance is its value over total. Example: max 100, h1 60 and
			// t 50.01 give total 160; r 70 picks max, while r 130 goes to 30 and then to -30 at
			// h1.
			return max;
		}

		if(h1.value>t)
		{//抽選条件以上の標的度を持っていたら
			// Each test repeats the cut-off used for total, so the walk passes over exactly the
			// slots that were left out of total.
			r -= (int)h1.value;
			if(r<0)
			{//０より小さくなったらそいつに決まり
				return h1;
			}
		}

		if(h2.value>t)
		{//抽選条件以上の標的度を持っていたら
			r -= (int)h2.value;
			if(r<0)
			{//０より小さくなったらそいつに決まり
				return h2;
			}
		}

		if(h3.value>t)
		{//抽選条件以上の標的度を持っていたら
			r -= (int)h3.value;
			if(r<0)
			{//０より小さくなったらそいつに決まり
				return h3;
			}
		}

		if(h4.value>t)
		{//抽選条件以上の標的度を持っていたら
			r -= (int)h4.value;
			if(r<0)
			{//０より小さくなったらそいつに決まり
				return h4;
			}
		}

		if(h5.value>t)
		{//抽選条件以上の標的度を持っていたら
			r -= (int)h5.value;
			if(r<0)
			{//０より小さくなったらそいつに決まり
				return h5;
			}
		}

		if(h6.value>t)
		{//抽選条件以上の標的度を持っていたら
			r -= (int)h6.value;
			if(r<0)
			{//０より小さくなったらそいつに決まり
				return h6;
			}
		}

		// min is returned without a test once h1 to h6 are passed; when min qualified, this is
		// where r falls inside its share.
		return min;
	}

	/// <summary>
	/// Orders all eight slots by value, largest first, so after Sort h1 to h6 are in order too, not
	/// only the two ends that Arrange sets.
	/// </summary>
	public void Sort()
	{
		// Works on an array built from the slots and writes the result back to the fields at the
		// end.
		HatredTarget[] ht = new HatredTarget[]{max, h1, h2, h3, h4, h5, h6, min}; 

		int n = ht.Length;
		// バブルソート
		for(int i=0; i<n-1; i++)
		{
			// Each pass of this bubble sort moves the smallest remaining value to the end, so pass
			// i can stop i places earlier; 7 passes make 28 comparisons for 8 slots.
			for(int j=0; j<n-i-1; j++)
			{
				// Swaps only on strictly less, so equal values keep their field order, and free
				// slots at 0 sink toward min.
				if(ht[j].value < ht[j+1].value)
				{
					var tmp = ht[j]; ht[j]=ht[j+1]; ht[j+1]= tmp;
				}
			}
		}
	
		max = ht[0];
		h1 = ht[1];
		h2 = ht[2];
		h3 = ht[3];
		h4 = ht[4];
		h5 = ht[5];
		h6 = ht[6];
		min = ht[7];
	}

	/// <summary>
	/// Writes a version byte 0, then the target and value of each slot in the order max, h1 to h6,
	/// min. Import reads them back in the same order, so the two methods must be changed together.
	/// </summary>
	public void Export(System.IO.BinaryWriter w)
	{
		//バージョン
		w.Write((byte)0);

		// objectId is not written; only the target and value of each slot are saved.
		w.Write(max.target);
		w.Write(max.value);

		w.Write(h1.target);
		w.Write(h1.value);

		w.Write(h2.target);
		w.Write(h2.value);

		w.Write(h3.target);
		w.Write(h3.value);

		w.Write(h4.target);
		w.Write(h4.value);

		w.Write(h5.target);
		w.Write(h5.value);

		w.Write(h6.target);
		w.Write(h6.value);

		w.Write(min.target);
		w.Write(min.value);
	}

	/// <summary>
	/// Reads the version byte and discards it, then reads 16 Int32 values in the order Export wrote
	/// them. No Arrange runs, so slots keep their saved positions, and objectId keeps whatever
	/// value it already had.
	/// </summary>
	public void Import(System.IO.BinaryReader r)
	{
		//バージョン
		r.ReadByte();

		max.target = r.ReadInt32();
		max.value = r.ReadInt32();

		h1.target = r.ReadInt32();
		h1.value = r.ReadInt32();

		h2.target = r.ReadInt32();
		h2.value = r.ReadInt32();

		h3.target = r.ReadInt32();
		h3.value = r.ReadInt32();

		h4.target = r.ReadInt32();
		h4.value = r.ReadInt32();

		h5.target = r.ReadInt32();
		h5.value = r.ReadInt32();

		h6.target = r.ReadInt32();
		h6.value = r.ReadInt32();

		min.target = r.ReadInt32();
		min.value = r.ReadInt32();
	}
}
