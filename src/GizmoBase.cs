/*
 * Base component for gizmos. Open and Close toggle the GameObject, and active requires both an
 * active hierarchy and an enabled component. Reset returns the relate fields to defaults, and
 * PlayAudio plays a named clip at the gizmo or returns null for an empty name.
 */
using UnityEngine;

public class GizmoBase : MonoBehaviour
{
	public bool active
	{
		get
		{
			return base.gameObject.activeInHierarchy && base.enabled;
		}
	}

	public virtual void Open()
	{
		base.gameObject.SetActive(true);
	}

	public virtual void Close()
	{
		base.gameObject.SetActive(false);
	}

	public virtual void Reset()
	{
		this.relateObject = null;
		this.relateId = 0;
		this.relateIndex = -1;
		this.relateType = EObjectType.Entity;
	}

	public VFAudio PlayAudio(string _audioName)
	{
		if (!string.IsNullOrEmpty(_audioName))
		{
			VFAudio vfaudio = VFAudio.Create(_audioName, base.gameObject.transform, Vector3.zero, false, 0, -1, -1L);
			vfaudio.Play();
			return vfaudio;
		}
		return null;
	}

	public object relateObject;

	public int relateId;

	public int relateIndex;

	public EObjectType relateType;
}
