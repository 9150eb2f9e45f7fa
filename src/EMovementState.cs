// The mecha's way of moving, in order of height: on foot, hovering, drifting in space, sailing between stars.
public enum EMovementState
{
	Walk = 0,
	Drift = 1,
	Fly = 2,
	Sail = 3
}
