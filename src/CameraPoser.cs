/*
 * Base class for components that compute a camera pose. Subclasses implement Calculate. cameraPose
 * reads or writes this object's transform together with its own lens fields, and the setter keeps
 * any lens field whose incoming value is not positive. Compare sorts posers by ascending
 * updateOrder.
 */
using UnityEngine;

public abstract class CameraPoser : MonoBehaviour
{
	public float fov = 60f;

	public float near = 0.6f;

	public float far = 10000f;

	public DebugKeyCode debugKey;

	private Transform _trans;

	public int updateOrder;

	public Transform transform
	{
		get
		{
			if (_trans == null)
			{
				_trans = ((Component)this).transform;
			}
			return _trans;
		}
	}

	public CameraPose cameraPose
	{
		get
		{
			return new CameraPose(transform, fov, near, far);
		}
		set
		{
			transform.position = value.position;
			transform.rotation = value.rotation;
			if (value.fov > 0f)
			{
				fov = value.fov;
			}
			if (value.near > 0f)
			{
				near = value.near;
			}
			if (value.far > 0f)
			{
				far = value.far;
			}
		}
	}

	public abstract void Calculate();

	public virtual void Init()
	{
	}

	public virtual void Free()
	{
	}

	public static int Compare(CameraPoser l, CameraPoser r)
	{
		return l.updateOrder - r.updateOrder;
	}
}
