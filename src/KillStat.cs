/*
 * Holds three int arrays and a model index: count has 3600 entries laid out as six 600-entry
 * levels, cursor has one start position per level, and total has seven sums. Export writes a
 * version int and then each array with its length in front. Import reads that layout back into
 * arrays that must already be allocated, clamping to their sizes and skipping surplus values so
 * the stream stays aligned.
 */
using System.IO;

public class KillStat
{
  public int[] count;
  public int[] cursor;
  public int[] total;
  public int modelIndex;

  /// <summary>
  /// Cursors start at each level's base: 0, 600, 1200, 1800, 2400 and 3000.
  /// </summary>
  internal void Init(int _model_index)
  {
    this.count = new int[3600];
    this.cursor = new int[6];
    this.total = new int[7];
    for (int index = 0; index < 6; ++index)
      this.cursor[index] = index * 600;
    this.modelIndex = _model_index;
  }

  /// <summary>
  /// Allocates empty arrays for Import to fill; cursor and modelIndex stay zero until read from the
  /// stream.
  /// </summary>
  public void Init(bool import)
  {
    this.count = new int[3600];
    this.cursor = new int[6];
    this.total = new int[7];
  }

  internal void Free()
  {
    this.modelIndex = 0;
    this.count = (int[]) null;
    this.cursor = (int[]) null;
    this.total = (int[]) null;
  }

  internal void Export(Stream s, BinaryWriter w)
  {
    w.Write(0);
    int _count1 = 3600;
    w.Write(_count1);
    UnsafeIO.WriteInt32Array(s, this.count, _count1);
    int num1 = 6;
    w.Write(num1);
    for (int index = 0; index < num1; ++index)
      w.Write(this.cursor[index]);
    int num2 = 7;
    w.Write(num2);
    for (int index = 0; index < num2; ++index)
      w.Write(this.total[index]);
    w.Write(this.modelIndex);
  }

  internal void Import(Stream s, BinaryReader r)
  {
    r.ReadInt32();
    int count = r.ReadInt32();
    // Clamps the stored length to 0..3600; a stored 4000 reads 3600 values and the loop below
    // discards the other 400.
    int _count1 = count < 0 ? 0 : (count < 3600 ? count : 3600);
    UnsafeIO.ReadInt32Array(s, this.count, _count1);
    for (int index = _count1; index < count; ++index)
      r.ReadInt32();
    int num1 = r.ReadInt32();
    for (int index = 0; index < num1; ++index)
    {
      if (index < 6)
        this.cursor[index] = r.ReadInt32();
      else
        r.ReadInt32();
    }
    int num2 = r.ReadInt32();
    for (int index = 0; index < num2; ++index)
    {
      if (index < 7)
      {
        int num3 = r.ReadInt32();
        // Totals come back as absolute values, so a stored -5 becomes 5.
        this.total[index] = num3 < 0 ? -num3 : num3;
      }
      else
        r.ReadInt32();
    }
    this.modelIndex = r.ReadInt32();
  }
}
