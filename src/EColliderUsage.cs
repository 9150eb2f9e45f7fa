// Collider usage as packed in bits 29-30 of a collider idType: solid, build trigger, independent trigger.
public enum EColliderUsage
{
	Physics = 0,
	Build = 1,
	Through = 2
}
