// Stand-in for the Unity engine (UnityEngine): Camera keeps its settings and maps screen and world points as an orthographic camera; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum CameraClearFlags { Skybox = 1, Depth = 3 }

	public class Camera : Behaviour
	{
		public float depth { get; set; }
		public int cullingMask { get; set; } = -1;
		public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
		public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
		public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
		public float orthographicSize { get; set; } = 5f;
		float aspect { get { return pixelRect.width / pixelRect.height; } }
		Rect pixelRect { get { Rect r = rect; return new Rect(r.x * Screen.width, r.y * Screen.height, r.width * Screen.width, r.height * Screen.height); } }

		public void CopyFrom(Camera other)
		{
			depth = other.depth; cullingMask = other.cullingMask; backgroundColor = other.backgroundColor; clearFlags = other.clearFlags;
			rect = other.rect; orthographicSize = other.orthographicSize;
			transform.position = other.transform.position;
			transform.rotation = other.transform.rotation;
			gameObject.layer = other.gameObject.layer;
		}

		public static Camera main
		{
			get
			{
				foreach (Camera c in allCameras) if (c.CompareTag("MainCamera")) return c;
				return null;
			}
		}
		public static Camera[] allCameras
		{
			get
			{
				List<Camera> list = EngineLoop.FindObjects(typeof(Camera), false).ConvertAll(o => (Camera)o).FindAll(c => c.enabled);
				list.Sort((a, b) => a.depth.CompareTo(b.depth));
				return list.ToArray();
			}
		}

		Vector3 ScreenToViewportPoint(Vector3 p) { Rect r = pixelRect; return new Vector3((p.x - r.x) / r.width, (p.y - r.y) / r.height, p.z); }
		Vector3 ViewportToScreenPoint(Vector3 p) { Rect r = pixelRect; return new Vector3(r.x + p.x * r.width, r.y + p.y * r.height, p.z); }
		Vector3 ViewportToWorldPoint(Vector3 p)
		{
			float h = orthographicSize * 2f, w = h * aspect;
			return transform.TransformPoint(new Vector3((p.x - 0.5f) * w, (p.y - 0.5f) * h, p.z));
		}
		Vector3 WorldToViewportPoint(Vector3 p)
		{
			Vector3 l = transform.InverseTransformPoint(p);
			float h = orthographicSize * 2f, w = h * aspect;
			return new Vector3(l.x / w + 0.5f, l.y / h + 0.5f, l.z);
		}
		/// <summary>
		/// Unity uses a perspective projection unless the camera is orthographic; this stub always
		/// maps as an orthographic camera, with orthographicSize as half the view height.
		/// </summary>
		public Vector3 ScreenToWorldPoint(Vector3 p) { return ViewportToWorldPoint(ScreenToViewportPoint(p)); }
		public Vector3 WorldToScreenPoint(Vector3 p) { return ViewportToScreenPoint(WorldToViewportPoint(p)); }
	}

	public static class Screen
	{
		public static int width { get; private set; } = 1280;
		public static int height { get; private set; } = 720;
		/// <summary>
		/// Unity also applies the fullscreen flag; this stub ignores it and only stores the size.
		/// </summary>
		public static void SetResolution(int width, int height, bool fullscreen) { Screen.width = width; Screen.height = height; }
	}
}
