/*
 * Loads and saves a pattern's binary form. Bytes come from a Resources TextAsset or go to a file
 * on disk, wrapped in a BinaryReader or BinaryWriter and handed to the subclass's Import or
 * Export.
 */
using System.IO;
using UnityEngine;

public abstract class GrowthPattern
{
    public void LoadFromAsset(string respath)
    {
        var textAsset = Resources.Load<TextAsset>(respath);
        // A missing resource returns quietly and leaves the object unchanged; the TextAsset
        // overload has no such check.
        if (textAsset == null)
        {
            return;
        }
        using (MemoryStream stream = new MemoryStream(textAsset.bytes))
        {
            using (BinaryReader r = new BinaryReader(stream))
            {
                this.Import(r);
            }
        }
    }

    public void LoadFromAsset(TextAsset textAsset)
    {
        using (MemoryStream stream = new MemoryStream(textAsset.bytes))
        {
            using (BinaryReader r = new BinaryReader(stream))
            {
                this.Import(r);
            }
        }
    }

    public void SaveToFile(string filename)
    {
        // FileMode.Create overwrites any existing file.
        using (FileStream fs = new FileStream(filename, FileMode.Create, FileAccess.Write))
        {
            using (BinaryWriter w = new BinaryWriter(fs))
            {
                this.Export(w);
            }
        }
    }

    public abstract void Import(BinaryReader r);

    public abstract void Export(BinaryWriter w);
}
