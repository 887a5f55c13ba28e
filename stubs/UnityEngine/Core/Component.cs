// Stand-in for UnityEngine's Component, Behaviour and MonoBehaviour (the Unity engine cannot run here).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }
		public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
		public string tag { get { return gameObject.tag; } set { gameObject.tag = value; } }

		public T GetComponent<T>()
		{
			return gameObject.GetComponent<T>();
		}

		public Component GetComponent(Type type)
		{
			return gameObject.GetComponent(type);
		}

		public T GetComponentInChildren<T>()
		{
			return gameObject.GetComponentInChildren<T>();
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			return gameObject.GetComponentsInChildren<T>(includeInactive);
		}

		public T GetComponentInParent<T>()
		{
			return gameObject.GetComponentInParent<T>();
		}

		internal virtual void CopyTo(Component to, Dictionary<Object, Object> map)
		{
			CopyFields(this, to, typeof(Component), map);
		}

		internal virtual void Remove()
		{
			destroyed = true;
			gameObject.components.Remove(this);
		}

		internal override void DestroyNow()
		{
			// A Transform is skipped here without any message, while Unity logs an error when
			// asked to destroy a transform component.
			if (!(this is Transform) && !destroyed)
				Remove();
		}

		internal override Object Clone(Transform parent, Vector3? position = null, Quaternion? rotation = null)
		{
			return ((GameObject)gameObject.Clone(parent, position, rotation)).GetComponent(GetType());
		}
	}

	public class Behaviour : Component
	{
		bool on = true;

		public bool enabled
		{
			get { return on; }
			set
			{
				if (on == value)
					return;
				on = value;
				if (gameObject.activeInHierarchy)
					EnabledChanged(value);
			}
		}

		public bool isActiveAndEnabled { get { return on && gameObject.activeInHierarchy; } }

		internal virtual void ActiveChanged(bool active)
		{
		}

		internal virtual void EnabledChanged(bool value)
		{
		}
	}

	public class MonoBehaviour : Behaviour
	{
		static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
		[NonSerialized] bool awoken, onEnabled;
		[NonSerialized] internal bool started;

		internal override void ActiveChanged(bool active)
		{
			if (!active)
			{
				StopAllCoroutines();
				SetOnEnabled(false);
				return;
			}
			if (!awoken)
			{
				awoken = true;
				Engine.behaviours.Add(this);
				Call("Awake");
			}
			SetOnEnabled(enabled && gameObject.activeInHierarchy && !destroyed);
		}

		internal override void EnabledChanged(bool value)
		{
			if (awoken)
				SetOnEnabled(value);
		}

		void SetOnEnabled(bool value)
		{
			if (onEnabled == value)
				return;
			onEnabled = value;
			Call(value ? "OnEnable" : "OnDisable");
		}

		internal override void Remove()
		{
			StopAllCoroutines();
			CancelInvoke();
			SetOnEnabled(false);
			if (awoken)
				Call("OnDestroy");
			base.Remove();
			Engine.behaviours.Remove(this);
		}

		// Calls a message method declared anywhere in the class chain, at any access level.
		internal void Call(string method)
		{
			MethodInfo m = Find(GetType(), method);
			if (m == null)
				return;
			object result = Engine.Guard(() => m.Invoke(this, null));
			if (result is IEnumerator routine)
				StartCoroutine(routine);
		}

		static MethodInfo Find(Type type, string method)
		{
			lock (methods)
			{
				if (methods.TryGetValue((type, method), out MethodInfo m))
					return m;
				for (Type t = type; m == null && t != typeof(MonoBehaviour); t = t.BaseType)
					m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				return methods[(type, method)] = m;
			}
		}

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			// The routine starts even when the owner's object is inactive, while Unity refuses
			// with an error in that case.
			Coroutine c = new Coroutine(this, routine);
			Engine.coroutines.Add(c);
			c.Advance();
			return c;
		}

		// Started by name, so StopCoroutine(methodName) can stop it.
		public Coroutine StartCoroutine(string methodName, object value)
		{
			MethodInfo m = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			Coroutine c = StartCoroutine((IEnumerator)m.Invoke(this, new[] { value }));
			c.name = methodName;
			return c;
		}

		public void StopCoroutine(Coroutine routine)
		{
			if (routine != null)
				routine.done = true;
		}

		public void StopCoroutine(IEnumerator routine)
		{
			Engine.coroutines.ForEach(c => c.done |= c.owner == this && c.routine == routine);
		}

		// Unity stops by name only the coroutines started by name.
		public void StopCoroutine(string methodName)
		{
			Engine.coroutines.ForEach(c => c.done |= c.owner == this && c.name == methodName);
		}

		public void StopAllCoroutines()
		{
			Engine.coroutines.ForEach(c => c.done |= c.owner == this);
		}

		public void Invoke(string methodName, float time)
		{
			InvokeRepeating(methodName, time, -1);
		}

		public void InvokeRepeating(string methodName, float time, float repeatRate)
		{
			Engine.invokes.Add(new Engine.Invocation { owner = this, method = methodName, at = Time.time + time, repeat = repeatRate });
		}

		public void CancelInvoke()
		{
			Engine.invokes.RemoveAll(i => i.owner == this);
		}

		public void CancelInvoke(string methodName)
		{
			Engine.invokes.RemoveAll(i => i.owner == this && i.method == methodName);
		}

		public bool IsInvoking(string methodName)
		{
			return Engine.invokes.Exists(i => i.owner == this && i.method == methodName);
		}
	}

	public class YieldInstruction
	{
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour owner;
		internal readonly IEnumerator routine;
		readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal string name;
		internal bool done;
		object wait;
		float until;
		int frame;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			this.owner = owner;
			this.routine = routine;
			stack.Push(routine);
		}

		// What was yielded: null or an unknown object waits a frame, WaitForSeconds the frame clock,
		// a Coroutine its end, and any object with a public bool isDone (WWW) until that is true.
		internal bool Ready()
		{
			if (done || frame == Time.frameCount)
				return false;
			if (wait is WaitForSeconds)
				return Time.time >= until;
			if (wait is Coroutine c)
				return c.done;
			PropertyInfo isDone = wait?.GetType().GetProperty("isDone", typeof(bool));
			return isDone == null || (bool)isDone.GetValue(wait);
		}

		internal void Advance()
		{
			frame = Time.frameCount;
			while (!done)
			{
				IEnumerator top = stack.Peek();
				object more = Engine.Guard(() => top.MoveNext());
				if (more == null)
					done = true;
				else if (!(bool)more)
				{
					stack.Pop();
					done = stack.Count == 0;
					continue;
				}
				if (top.Current is IEnumerator nested)
				{
					stack.Push(nested);
					continue;
				}
				wait = top.Current;
				if (wait is WaitForSeconds w)
					until = Time.time + w.seconds;
				return;
			}
		}
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	public sealed class WaitForFixedUpdate : YieldInstruction
	{
	}
}
