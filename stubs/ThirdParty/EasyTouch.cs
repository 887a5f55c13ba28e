// Stand-in for HedgehogTeam's EasyTouch (the touch library is not here): the engine's touches become tap and drag events.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace HedgehogTeam.EasyTouch
{
	public class Gesture
	{
		public int touchCount;
		public Vector2 position, startPosition;
		public GameObject pickedObject;
	}

	public static class EasyTouch
	{
		class Finger
		{
			public Vector2 start, last;
			public GameObject picked;
			public bool dragging, ended;
		}

		const float DragThreshold = 5;
		static Dictionary<int, Finger> fingers = new Dictionary<int, Finger>();
		static Action<Gesture> touchUp, dragStart, drag, dragEnd;
		static bool hooked;

		static EasyTouch()
		{
			Engine.OnReset += () =>
			{
				fingers.Clear();
				touchUp = dragStart = drag = dragEnd = null;
				hooked = false;
			};
		}

		public static event Action<Gesture> On_TouchUp { add { Hook(); touchUp += value; } remove { touchUp -= value; } }
		public static event Action<Gesture> On_DragStart { add { Hook(); dragStart += value; } remove { dragStart -= value; } }
		public static event Action<Gesture> On_Drag { add { Hook(); drag += value; } remove { drag -= value; } }
		public static event Action<Gesture> On_DragEnd { add { Hook(); dragEnd += value; } remove { dragEnd -= value; } }

		static void Hook()
		{
			if (!hooked)
				Engine.AddUpdater(Update);
			hooked = true;
		}

		// Drag events, as in EasyTouch, only for a touch that began on an object; a touch-up for every release.
		// A touch stays set until the next SetTouches, so an ended one is remembered and not released again.
		static void Update()
		{
			Dictionary<int, Finger> seen = new Dictionary<int, Finger>();
			for (int i = 0; i < Input.touchCount; i++)
			{
				Touch t = Input.GetTouch(i);
				if (t.phase == TouchPhase.Began || !fingers.TryGetValue(t.fingerId, out Finger f))
					f = new Finger { start = t.position, last = t.position, picked = Pick(t.position) };
				seen[t.fingerId] = f;
				if (f.ended)
					continue;
				Gesture g = new Gesture { touchCount = Input.touchCount, position = t.position, startPosition = f.start, pickedObject = f.picked };
				if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled)
				{
					f.ended = true;
					if (f.dragging)
						dragEnd?.Invoke(g);
					touchUp?.Invoke(g);
					continue;
				}
				if (!f.dragging && f.picked != null && (t.position - f.start).magnitude > DragThreshold)
				{
					f.dragging = true;
					dragStart?.Invoke(g);
				}
				if (f.dragging && t.position != f.last)
					drag?.Invoke(g);
				f.last = t.position;
			}
			fingers = seen;
		}

		// The first object hit from the active cameras whose viewport holds the point, highest depth first.
		static GameObject Pick(Vector2 position)
		{
			float x = position.x / Screen.width, y = position.y / Screen.height;
			foreach (Camera c in Camera.allCameras.OrderByDescending(c => c.depth))
			{
				Rect r = c.rect;
				if (x < r.x || x > r.x + r.width || y < r.y || y > r.y + r.height)
					continue;
				if (Physics.Raycast(c.ScreenPointToRay(position), out RaycastHit hit, Mathf.Infinity, -1))
					return hit.collider.gameObject;
			}
			return null;
		}
	}
}
