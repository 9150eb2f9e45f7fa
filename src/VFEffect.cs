using UnityEngine;

/// <summary>
/// Base of the pooled visual effects: an effect is opened, closed back into its pool, and reset
/// before reuse. Effects are placed under the shared effect group.
/// </summary>
public abstract class VFEffect : MonoBehaviour
{
	/// <summary>The transform effects are instantiated under.</summary>
	public static Transform effectGroup;

	public abstract void Open();

	public abstract void Close();

	public virtual void Reset()
	{
	}
}
