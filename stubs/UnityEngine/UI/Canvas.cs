// Stands in for Unity's canvas parts: settings are kept, nothing is drawn; a root canvas with a camera fills that
// camera's view, as the engine's screen space - camera canvas; RectTransformUtility does the point conversions as
// plain math on the rectangles.
using System;
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine
{
	public class Canvas : Behaviour
	{
		internal static readonly List<Canvas> all = new List<Canvas>();

		float? scale;

		public Camera worldCamera;

		internal Canvas()
		{
			Canvas.all.Add(this);
		}

		// Before the cameras render, each root canvas with a camera stands in front of it, as a screen space - camera canvas:
		// its rectangle is the screen's size over the scale factor and fills the camera's view. The engine moves the canvas
		// before the camera; here the camera, turned as the canvas, stands back along the canvas's forward axis, so that the
		// canvas and what sits under it keep their place. A canvas within another follows that one.
		internal static void PlaceAll()
		{
			Canvas.all.RemoveAll(c => c.isDestroyed);
			foreach (Canvas c in Canvas.all)
			{
				RectTransform rt = c.transform as RectTransform;
				if (c.worldCamera == null || rt == null || (rt.parentTransform != null && rt.parentTransform.GetComponentInParent<Canvas>() != null))
					continue;
				Vector2 size = new Vector2(Screen.width, Screen.height) / c.scaleFactor;
				rt.anchorMin = rt.anchorMax = Vector2.zero;
				rt.pivot = new Vector2(0.5f, 0.5f);
				rt.sizeDelta = size;
				float distance = size.y * rt.lossyScale.y * 0.5f / (float)Math.Tan(c.worldCamera.fieldOfView * 0.5 * Math.PI / 180.0);
				Transform cam = c.worldCamera.transform;
				cam.rotation = rt.rotation;
				cam.position = rt.position - rt.forward * distance;
			}
		}

		public Rect pixelRect
		{
			get { return new Rect(0f, 0f, Screen.width, Screen.height); }
		}

		// As set, else what a canvas scaler on the same object makes of the screen size.
		public float scaleFactor
		{
			get
			{
				if (this.scale.HasValue)
					return this.scale.Value;
				CanvasScaler scaler = this.GetComponent<CanvasScaler>();
				return scaler != null ? scaler.ScaleFactor : 1f;
			}
			set { this.scale = value; }
		}
	}

	public class CanvasGroup : Behaviour
	{
		float alphaValue = 1f;
		public bool interactable = true;
		public bool blocksRaycasts = true;

		// Kept to 0..1, as the engine's own.
		public float alpha
		{
			get { return this.alphaValue; }
			set { this.alphaValue = Mathf.Clamp01(value); }
		}
	}

	public static class RectTransformUtility
	{
		// A world point to the screen: through the camera, or as is when there is none (an overlay canvas).
		public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
		{
			if (cam == null)
				return new Vector2(worldPoint.x, worldPoint.y);
			Vector3 p = cam.WorldToScreenPoint(worldPoint);
			return new Vector2(p.x, p.y);
		}

		// The screen point on the rectangle's plane, in its local space; false when the ray misses the plane.
		public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
		{
			localPoint = Vector2.zero;
			Vector3 world;
			if (cam == null)
				world = new Vector3(screenPoint.x, screenPoint.y, rect.position.z);
			else
			{
				Ray ray = cam.ScreenPointToRay(screenPoint);
				Vector3 normal = rect.rotation * Vector3.back;
				float denom = Vector3.Dot(normal, ray.direction);
				if (System.Math.Abs(denom) < 1e-6f)
					return false;
				float distance = Vector3.Dot(normal, rect.position - ray.origin) / denom;
				if (distance < 0f)
					return false;
				world = ray.origin + ray.direction * distance;
			}
			Vector3 local = rect.InverseTransformPoint(world);
			localPoint = new Vector2(local.x, local.y);
			return true;
		}

		public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
		{
			Vector2 local;
			return RectTransformUtility.ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out local) && rect.rect.Contains(local);
		}
	}
}
