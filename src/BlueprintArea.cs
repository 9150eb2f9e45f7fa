using System;

/// <summary>
/// One latitude band of a blueprint. Its grid is width by height cells with areaSegments
/// longitude cells around the planet; it is placed by its anchor offsets from the start corner of
/// its parent area (parentIndex -1 for the primary area).
/// </summary>
[Serializable]
public class BlueprintArea
{
	public int index;

	public int parentIndex;

	public int tropicAnchor;

	public int areaSegments;

	public int anchorLocalOffsetX;

	public int anchorLocalOffsetY;

	public int width;

	public int height;
}
