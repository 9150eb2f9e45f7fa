// The filter buttons of the bone inspector.
public enum FilterProtoType
{
	CurveX = 0,
	CurveZ = 1,
	Fan = 2,
	Extrude = 3,
	ExtrudeScl = 4
}
