/*
 * Editor brush base: setting a different sphere closes the brush, stores the sphere, then calls
 * the overridable change hook; the same sphere again does nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public abstract class UIDysonBrush : ManualBehaviour
{
	public void SetDysonSphere(DysonSphere _dysonSphere)
	{
		if (_dysonSphere != this.dysonSphere)
		{
			this._Close();
			this.dysonSphere = _dysonSphere;
			this.OnDysonSphereChange();
		}
	}

	public virtual void OnDysonSphereChange()
	{
	}

	public UIDysonEditor editor;

	public UIDEToolbox toolbox;

	protected DysonSphere dysonSphere;

	public DysonSphereLayer layer;
}
