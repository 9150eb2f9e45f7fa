using System.IO;

/// <summary>
/// One belt: its speed, its stretch of a cargo path (segIndex to segIndex + segLength, with the
/// belt's own place at segPivotOffset) and the belts it links to. The main input is the input
/// that continues the same path; the other inputs join it from the side.
/// </summary>
public struct BeltComponent
{
	public int id;

	public int entityId;

	public int speed;

	public int segPathId;

	public int segIndex;

	public int segPivotOffset;

	public int segLength;

	public int outputId;

	public int backInputId;

	public int leftInputId;

	public int rightInputId;

	public int mainInputId;

	public void SetEmpty()
	{
		this = default(BeltComponent);
	}

	public void Export(BinaryWriter w)
	{
		w.Write((byte)0);
		w.Write(this.id);
		w.Write(this.entityId);
		w.Write(this.speed);
		w.Write(this.segPathId);
		w.Write(this.segIndex);
		w.Write(this.segPivotOffset);
		w.Write(this.segLength);
		w.Write(this.outputId);
		w.Write(this.backInputId);
		w.Write(this.leftInputId);
		w.Write(this.rightInputId);
		w.Write(this.mainInputId);
	}

	public void Import(BinaryReader r)
	{
		r.ReadByte();
		this.id = r.ReadInt32();
		this.entityId = r.ReadInt32();
		this.speed = r.ReadInt32();
		this.segPathId = r.ReadInt32();
		this.segIndex = r.ReadInt32();
		this.segPivotOffset = r.ReadInt32();
		this.segLength = r.ReadInt32();
		this.outputId = r.ReadInt32();
		this.backInputId = r.ReadInt32();
		this.leftInputId = r.ReadInt32();
		this.rightInputId = r.ReadInt32();
		this.mainInputId = r.ReadInt32();
	}

	public void DebugGUI()
	{
		DGUI.Field("ID", this.id);
		DGUI.Field("Entity Id", this.entityId);
		DGUI.Field("Speed", this.speed);
		DGUI.BeltSegField(this.segPathId, this.segIndex, this.segPivotOffset, this.segLength);
		DGUI.Field("Output", this.outputId);
		DGUI.Field("Back Input", this.backInputId);
		DGUI.Field("Left Input", this.leftInputId);
		DGUI.Field("Right Input", this.rightInputId);
		DGUI.Field("Main Input", this.mainInputId);
	}
}
