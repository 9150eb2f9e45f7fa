// Stands in for Unity's cameras: fields are kept; the point conversions are pure math from the transform and a
// perspective projection; rendering draws nothing.
using System;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public float fieldOfView = 60f;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000f;
		public Color backgroundColor;
		public int cullingMask = -1;
		public DepthTextureMode depthTextureMode;
		public Matrix4x4 projectionMatrix = Matrix4x4.identity;

		Rect? pixelRectSet;
		float? aspectSet;

		// A property, so that a blank camera draws to the screen rather than to a blank texture.
		public RenderTexture targetTexture { get; set; }

		// The first enabled camera tagged MainCamera.
		public static Camera main
		{
			get
			{
				foreach (Object o in Engine.SceneObjects(typeof(Camera)))
				{
					Camera camera = (Camera)o;
					if (camera.enabled && camera.tag == "MainCamera")
						return camera;
				}
				return null;
			}
		}

		public Rect pixelRect
		{
			get
			{
				if (this.pixelRectSet.HasValue)
					return this.pixelRectSet.Value;
				if (this.targetTexture != null)
					return new Rect(0f, 0f, this.targetTexture.width, this.targetTexture.height);
				return new Rect(0f, 0f, Screen.width, Screen.height);
			}
			set { this.pixelRectSet = value; }
		}

		public float aspect
		{
			get
			{
				if (this.aspectSet.HasValue)
					return this.aspectSet.Value;
				Rect r = this.pixelRect;
				return r.height > 0f ? r.width / r.height : 1f;
			}
			set { this.aspectSet = value; }
		}

		float TanHalfFov
		{
			get { return (float)Math.Tan(this.fieldOfView * 0.5 * Math.PI / 180.0); }
		}

		// x and y from 0 to 1 across the view; z the distance in front of the camera along its forward axis.
		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 local = Quaternion.Inverse(this.transform.rotation) * (position - this.transform.position);
			float t = this.TanHalfFov;
			float depth = local.z != 0f ? local.z : 1e-6f;
			float x = local.x / (depth * t * this.aspect);
			float y = local.y / (depth * t);
			return new Vector3((x + 1f) * 0.5f, (y + 1f) * 0.5f, local.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 v = this.WorldToViewportPoint(position);
			Rect r = this.pixelRect;
			return new Vector3(r.x + v.x * r.width, r.y + v.y * r.height, v.z);
		}

		public Vector3 ScreenToViewportPoint(Vector3 position)
		{
			Rect r = this.pixelRect;
			return new Vector3(r.width != 0f ? (position.x - r.x) / r.width : 0f, r.height != 0f ? (position.y - r.y) / r.height : 0f, position.z);
		}

		// A ray from the near plane through the viewport point.
		public Ray ViewportPointToRay(Vector3 position)
		{
			float t = this.TanHalfFov;
			Vector3 local = new Vector3((position.x * 2f - 1f) * t * this.aspect, (position.y * 2f - 1f) * t, 1f);
			Vector3 direction = this.transform.rotation * local;
			return new Ray(this.transform.position + direction * this.nearClipPlane, direction.normalized);
		}

		public Ray ScreenPointToRay(Vector3 position)
		{
			return this.ViewportPointToRay(this.ScreenToViewportPoint(position));
		}

		// There is nothing to draw into.
		public void Render()
		{
		}

		public bool RenderToCubemap(RenderTexture cubemap, int faceMask)
		{
			return false;
		}
	}

	public enum DepthTextureMode
	{
		None = 0,
		Depth = 1
	}
}
