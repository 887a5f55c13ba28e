// Stand-in for the Unity player loop: the stub-only frame driver and registry (the Unity engine cannot run here).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace UnityEngine
{
	public static partial class Engine
	{
		internal class Invocation
		{
			public MonoBehaviour owner;
			public string method;
			public float at, repeat;
		}

		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static readonly List<Invocation> invokes = new List<Invocation>();
		static readonly List<(Object obj, float at)> doomed = new List<(Object, float)>();
		static readonly List<Action> updaters = new List<Action>();
		static readonly ConcurrentQueue<Action> queue = new ConcurrentQueue<Action>();

		public static event Action OnReset;

		public static IEnumerable<GameObject> AllObjects { get { return objects.ToArray(); } }

		public static void RunOnMainThread(Action action)
		{
			queue.Enqueue(action);
		}

		public static void AddUpdater(Action update)
		{
			updaters.Add(update);
		}

		public static void RemoveUpdater(Action update)
		{
			updaters.Remove(update);
		}

		// One frame: Start, queued actions (answers arrive after Start, as in Unity's Update), FixedUpdate, Update, coroutines, Invoke timers, updaters, LateUpdate, destruction.
		public static void Step(float dt)
		{
			Time.deltaTime = dt;
			Time.time += dt;
			Time.frameCount++;
			foreach (MonoBehaviour b in behaviours.ToArray())
				if (b.isActiveAndEnabled && !b.started)
				{
					b.started = true;
					b.Call("Start");
				}
			while (queue.TryDequeue(out Action action))
				Guard(action);
			// FixedUpdate runs once per frame whatever dt is, unlike Unity, which runs it zero or
			// more times at a fixed timestep.
			Send("FixedUpdate");
			Send("Update");
			foreach (Coroutine c in coroutines.ToArray())
				if (c.Ready())
					c.Advance();
			coroutines.RemoveAll(c => c.done);
			foreach (Invocation i in invokes.ToArray())
				if (i.at <= Time.time && invokes.Contains(i))
				{
					if (i.repeat < 0)
						invokes.Remove(i);
					else
						i.at += i.repeat;
					i.owner.Call(i.method);
				}
			foreach (Action update in updaters.ToArray())
				Guard(update);
			Send("LateUpdate");
			foreach ((Object obj, float at) d in doomed.ToArray())
				if (d.at <= Time.time)
				{
					doomed.Remove(d);
					d.obj.DestroyNow();
				}
		}

		static void Send(string method)
		{
			foreach (MonoBehaviour b in behaviours.ToArray())
				if (b.started && b.isActiveAndEnabled)
					b.Call(method);
		}

		internal static void ScheduleDestroy(Object obj, float t)
		{
			doomed.Add((obj, t > 0 ? Time.time + t : float.MinValue));
		}

		// Like Unity, an exception in a script is logged and the frame goes on.
		internal static object Guard(Func<object> action)
		{
			try
			{
				return action();
			}
			catch (Exception e)
			{
				Exception inner = e is System.Reflection.TargetInvocationException && e.InnerException != null ? e.InnerException : e;
				Debug.Log(inner.ToString(), LogType.Exception);
				return null;
			}
		}

		static void Guard(Action action)
		{
			Guard(() =>
			{
				action();
				return null;
			});
		}

		public static void Reset()
		{
			foreach (GameObject go in objects.ToArray())
				if (go.transform.parent == null)
					go.DestroyNow();
			objects.Clear();
			behaviours.Clear();
			coroutines.Clear();
			invokes.Clear();
			doomed.Clear();
			updaters.Clear();
			queue.Clear();
			Time.Reset();
			Input.SetTouches();
			Screen.width = 1136;
			Screen.height = 640;
			OnReset?.Invoke();
		}
	}
}
