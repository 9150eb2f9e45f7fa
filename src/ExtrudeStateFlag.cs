// State of an extrude profile point: 0 is not a key, 1 a smooth key, 2 a crease key.
public enum ExtrudeStateFlag
{
	Rejected = 0,
	Intermediate = 1,
	Modified = 2
}
