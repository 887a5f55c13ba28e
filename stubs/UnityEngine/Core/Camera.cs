// Stand-in for UnityEngine's Camera (the Unity engine cannot run here).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public bool orthographic;
		public float orthographicSize = 5;
		public float fieldOfView = 60;
		public float nearClipPlane = 0.3f;
		public float depth;
		public Rect rect = new Rect(0, 0, 1, 1);

		public static Camera main
		{
			get { return Array.Find(allCameras, c => c.tag == "MainCamera"); }
		}

		// The enabled cameras of active objects, in creation order.
		public static Camera[] allCameras
		{
			get
			{
				List<Camera> list = new List<Camera>();
				foreach (GameObject go in Engine.objects)
					if (go.GetComponent<Camera>() is Camera c && c.isActiveAndEnabled)
						list.Add(c);
				return list.ToArray();
			}
		}

		public float aspect { get { return rect.width * Screen.width / (rect.height * Screen.height); } }

		// Half the view's height and width at one unit in front of a perspective camera, or in world units for an orthographic one.
		Vector2 HalfExtent(float z)
		{
			float h = orthographic ? orthographicSize : z * (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2);
			return new Vector2(h * aspect, h);
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			Vector2 half = HalfExtent(p.z);
			return new Vector3((rect.x + (p.x / half.x + 1) / 2 * rect.width) * Screen.width, (rect.y + (p.y / half.y + 1) / 2 * rect.height) * Screen.height, p.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			Vector2 half = HalfExtent(position.z);
			float x = ((position.x / Screen.width - rect.x) / rect.width * 2 - 1) * half.x;
			float y = ((position.y / Screen.height - rect.y) / rect.height * 2 - 1) * half.y;
			return transform.position + transform.rotation * new Vector3(x, y, position.z);
		}

		public Ray ScreenPointToRay(Vector3 position)
		{
			Vector3 origin = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
			return new Ray(origin, orthographic ? transform.forward : origin - transform.position);
		}
	}
}
