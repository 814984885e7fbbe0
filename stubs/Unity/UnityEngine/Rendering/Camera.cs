// Stand-in for Unity's Camera (UnityEngine), written from what the game calls: a plain perspective projection, renders nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public static Camera main
		{
			get
			{
				foreach (Camera camera in allCameras)
				{
					if (camera.CompareTag("MainCamera"))
					{
						return camera;
					}
				}
				return null;
			}
		}

		public static Camera[] allCameras
		{
			get
			{
				List<Camera> cameras = new List<Camera>();
				foreach (Camera camera in FindObjectsOfType<Camera>())
				{
					if (camera.isActiveAndEnabled)
					{
						cameras.Add(camera);
					}
				}
				cameras.Sort((a, b) => a.depth.CompareTo(b.depth));
				return cameras.ToArray();
			}
		}

		public float depth { get; set; }

		public float fieldOfView { get; set; } = 60f;

		public float nearClipPlane { get; set; } = 0.3f;

		public float farClipPlane { get; set; } = 1000f;

		public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);

		public RenderTexture targetTexture { get; set; }

		public DepthTextureMode depthTextureMode { get; set; }

		public int pixelWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }

		public int pixelHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }

		public float aspect { get { return pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f; } }

		public void Render()
		{
		}

		public void CopyFrom(Camera other)
		{
			depth = other.depth;
			fieldOfView = other.fieldOfView;
			nearClipPlane = other.nearClipPlane;
			farClipPlane = other.farClipPlane;
			backgroundColor = other.backgroundColor;
			targetTexture = other.targetTexture;
			depthTextureMode = other.depthTextureMode;
			transform.position = other.transform.position;
			transform.rotation = other.transform.rotation;
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float halfHeight = (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * local.z;
			if (Math.Abs(halfHeight) < 1E-06f)
			{
				return new Vector3(pixelWidth * 0.5f, pixelHeight * 0.5f, local.z);
			}
			float x = (local.x / (halfHeight * aspect) + 1f) * 0.5f * pixelWidth;
			float y = (local.y / halfHeight + 1f) * 0.5f * pixelHeight;
			return new Vector3(x, y, local.z);
		}

		public Ray ScreenPointToRay(Vector3 position)
		{
			float tanHalf = (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			float x = (position.x / pixelWidth * 2f - 1f) * tanHalf * aspect;
			float y = (position.y / pixelHeight * 2f - 1f) * tanHalf;
			Vector3 direction = transform.rotation * new Vector3(x, y, 1f);
			return new Ray(transform.position + direction.normalized * nearClipPlane, direction);
		}
	}
}
