// Collider shape code as packed in bits 24-25 of a collider idType.
public enum EColliderShape
{
	Sphere = 1,
	Capsule = 2,
	Box = 3
}
