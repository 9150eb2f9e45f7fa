/*
 * After each render of the attached camera, raises onPostRender and then onPostRenderLate with
 * that camera, then ends the performance monitor's rendering frame.
 */
using System;
using UnityEngine;

public class MainCamera : MonoBehaviour
{
	private Camera _camera;

	public static event Action<Camera> onPostRender;

	public static event Action<Camera> onPostRenderLate;

	private void Awake()
	{
		_camera = GetComponent<Camera>();
	}

	private void OnPostRender()
	{
		Action<Camera> action = MainCamera.onPostRender;
		if (action != null)
			action(_camera);
		action = MainCamera.onPostRenderLate;
		if (action != null)
			action(_camera);
		PerformanceMonitor.EndRenderingFrame();
	}
}
