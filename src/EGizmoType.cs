/// <summary>
/// Kind of gizmo a build preview shows; None lets the item's own prefab decide.
/// </summary>
public enum EGizmoType
{
	None
}
