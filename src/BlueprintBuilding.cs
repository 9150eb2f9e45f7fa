using System.IO;

/// <summary>
/// One building of a blueprint: its item and model, its place in its area (grid offsets and
/// height, yaw; the second set is an inserter's or belt's other end), its links to other
/// buildings of the blueprint with their slots and offsets, and its settings.
/// </summary>
public class BlueprintBuilding
{
	public int index;

	public int areaIndex;

	public float localOffset_x;

	public float localOffset_y;

	public float localOffset_z;

	public float localOffset_x2;

	public float localOffset_y2;

	public float localOffset_z2;

	public float yaw;

	public float yaw2;

	public int itemId;

	public int modelIndex;

	public BlueprintBuilding outputObj;

	public BlueprintBuilding inputObj;

	public int outputToSlot;

	public int inputFromSlot;

	public int outputFromSlot;

	public int inputToSlot;

	public int outputOffset;

	public int inputOffset;

	public int recipeId;

	public int filterId;

	public int[] parameters;

	/// <summary>
	/// Links are written as the positions of the other buildings in the blueprint (-1 for none).
	/// </summary>
	public void Export(BinaryWriter w, int outputPos, int inputPos)
	{
		w.Write(this.index);
		w.Write(this.areaIndex);
		w.Write(this.localOffset_x);
		w.Write(this.localOffset_y);
		w.Write(this.localOffset_z);
		w.Write(this.localOffset_x2);
		w.Write(this.localOffset_y2);
		w.Write(this.localOffset_z2);
		w.Write(this.yaw);
		w.Write(this.yaw2);
		w.Write(this.itemId);
		w.Write(this.modelIndex);
		w.Write(outputPos);
		w.Write(inputPos);
		w.Write(this.outputToSlot);
		w.Write(this.inputFromSlot);
		w.Write(this.outputFromSlot);
		w.Write(this.inputToSlot);
		w.Write(this.outputOffset);
		w.Write(this.inputOffset);
		w.Write(this.recipeId);
		w.Write(this.filterId);
		int count = (this.parameters == null) ? 0 : this.parameters.Length;
		w.Write(count);
		for (int i = 0; i < count; i++)
		{
			w.Write(this.parameters[i]);
		}
	}

	public void Import(BinaryReader r, out int outputPos, out int inputPos)
	{
		this.index = r.ReadInt32();
		this.areaIndex = r.ReadInt32();
		this.localOffset_x = r.ReadSingle();
		this.localOffset_y = r.ReadSingle();
		this.localOffset_z = r.ReadSingle();
		this.localOffset_x2 = r.ReadSingle();
		this.localOffset_y2 = r.ReadSingle();
		this.localOffset_z2 = r.ReadSingle();
		this.yaw = r.ReadSingle();
		this.yaw2 = r.ReadSingle();
		this.itemId = r.ReadInt32();
		this.modelIndex = r.ReadInt32();
		outputPos = r.ReadInt32();
		inputPos = r.ReadInt32();
		this.outputToSlot = r.ReadInt32();
		this.inputFromSlot = r.ReadInt32();
		this.outputFromSlot = r.ReadInt32();
		this.inputToSlot = r.ReadInt32();
		this.outputOffset = r.ReadInt32();
		this.inputOffset = r.ReadInt32();
		this.recipeId = r.ReadInt32();
		this.filterId = r.ReadInt32();
		this.parameters = new int[r.ReadInt32()];
		for (int i = 0; i < this.parameters.Length; i++)
		{
			this.parameters[i] = r.ReadInt32();
		}
	}
}
